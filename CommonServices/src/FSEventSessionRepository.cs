/*
 * Stores event sessions as files in an IFileRepository, one file per session, and rebuilds
 * sessions from those files. Each file name carries the session type as a prefix, "alr_" for
 * alerts and "log_" for everything else, followed by a new GUID and ".slg"; GetEventType_ reads
 * the prefix back when a session is loaded. Every session gets its own EventSessionEncryptor built
 * from the one given to the constructor, which the finalizer closes. Loading by id, by path or in
 * bulk builds each session the same way, with the Repository store and a memory size of 0.
 */
using System;
using System.Collections.Generic;

using Caltavex.Common.Events;
using Caltavex.Utils;
using Caltavex.Utils.Files;
using Caltavex.Utils.Trace;

namespace Caltavex {
  public class FSEventSessionRepository : IEventSessionRepository {
    
    private const string SLG_EXTENSION = ".slg";
    private const string SLG_ALERT_PREFIX = "alr_";
    private const string SLG_LOG_PREFIX = "log_";

    private IFileRepository eventsRepository_;
    private Tracer tracer_;
    private EventSessionEncryptor encryptor_;
    private int maxSessionMemorySize_;

    public FSEventSessionRepository(IFileRepository eventsRepository, EventSessionEncryptor encryptor, int maxSessionMemorySize, Tracer tracer) {
      if(null == eventsRepository) {
        throw new ArgumentNullException("eventsRepository");
      }

      eventsRepository_ = eventsRepository;
      encryptor_ = encryptor;
      maxSessionMemorySize_ = maxSessionMemorySize;
      tracer_ = tracer ?? TracerFactory.GetTracer(typeof(FSEventSessionRepository));
    }

    /// <summary>
    /// Exceptions from Close are logged and not thrown, because an exception escaping a finalizer
    /// would end the process; tracer_ is always set by the constructor.
    /// </summary>
    ~FSEventSessionRepository() {
      try {
        this.encryptor_.Close();
      } catch(Exception ex){
        tracer_.Error(ex);
      }
    }

    public EventSession[] GetSortedSessions(out ICollection<EventRepositoryException> errors) {
      return this.GetSortedSessions_(out errors);
    }

    public EventSession CreateNewEventSession(EventSessionStores storeOpt, Caltavex.Common.Events.Event.Types type) {
      IFileRepositoryFile file = null;
      // Only a Repository store gets a backing file; without that flag the session is built with a
      // null file.
      if((storeOpt & EventSessionStores.Repository) == EventSessionStores.Repository) {
        string fileName = CreateSessionFileName(type);
        file = eventsRepository_.CreateFile(fileName);
      }

      // Each new session gets its own EventSessionEncryptor built from the shared one. Sessions
      // loaded from files get one too, with a memory size of 0.
      EventSession eventSession = new EventSession(file, type, storeOpt, this.maxSessionMemorySize_, new EventSessionEncryptor(this.encryptor_, this.tracer_.Clone("EventSessionEncryptor")), tracer_);
      tracer_.Info("New event session was created by the FS event repository, with Id: {0}", eventSession.SessionId);

      return eventSession;
    }

    public void DeleteSession(string id) {
      this.eventsRepository_.GetFileById(id).Delete();
      tracer_.Info("Deleted session with id {0}", id);
    }

    /// <summary>
    /// Example: Alert gives "alr_&lt;guid&gt;.slg", while EventLog and every other type give
    /// "log_&lt;guid&gt;.slg", so each call yields a new name.
    /// </summary>
    public static string CreateSessionFileName(Caltavex.Common.Events.Event.Types eventType) {
      if(eventType == Common.Events.Event.Types.Alert) {
        return SLG_ALERT_PREFIX + Guid.NewGuid().ToString() + SLG_EXTENSION;
      } else if(eventType == Common.Events.Event.Types.EventLog) {
        return SLG_LOG_PREFIX + Guid.NewGuid().ToString() + SLG_EXTENSION;
      }
      return SLG_LOG_PREFIX + Guid.NewGuid().ToString() + SLG_EXTENSION;
    }

    public EventSession GetSessionByPath(string path) {
      // A path outside the repository returns null instead of throwing; a repository path whose
      // file fails to load throws EventRepositoryException from GetSessionById_.
      if(eventsRepository_.IsRepositoryFile(path)) {
        string file_id = eventsRepository_.GetFileByPath(path).Id;
        return this.GetSessionById_(file_id);
      }
      return null;
    }

    public bool IsSessionExists(string tag) {
      if(string.IsNullOrEmpty(tag)) {
        return false;
      }

      // Looks the tag up under tag index 0; a null result counts as no session.
      ICollection<string> file_ids = this.eventsRepository_.GetFileIdsByTagValue(0, tag);
      return file_ids != null && file_ids.Count > 0;
    }

    #region Helper methods

    /// <summary>
    /// Failures are handled per file: each bad file is logged and added to errors with its id, and
    /// the remaining files still load. errors is always a new list, empty when every file loads.
    /// </summary>
    private EventSession[] GetSortedSessions_(out ICollection<EventRepositoryException> errors) {
      errors = new List<EventRepositoryException>();
      ICollection<string> file_ids = this.eventsRepository_.GetFileIds();
      if(file_ids.Count == 0) {
        return new EventSession[] { };
      }

      List<string> file_ids_list = new List<string>(file_ids);
      // Sessions come back in file-id order under the default string comparison.
      file_ids_list.Sort();
      List<EventSession> sessions = new List<EventSession>();

      foreach(string id in file_ids_list) {
        try {
          IFileRepositoryFile file = eventsRepository_.GetFileById(id);
          Caltavex.Common.Events.Event.Types et = GetEventType_(file.Path);
          sessions.Add(new EventSession(file, et, EventSessionStores.Repository, 0, this.CloneEncryptor_(), tracer_));
        } catch(Exception e) {
          string message = string.Format("Failed to load event session file from repository, for file Id {0}", id);
          this.tracer_.Error(e, message);
          errors.Add(new EventRepositoryException(message, e, id));
        }
      }

      this.tracer_.Debug("Sorted event sessions were retrieved");
      return sessions.ToArray();
    }

    private EventSession GetSessionById_(string id) {
      try {
        IFileRepositoryFile file = eventsRepository_.GetFileById(id);
        Caltavex.Common.Events.Event.Types et = GetEventType_(file.Path);
        return new EventSession(file, et, EventSessionStores.Repository, 0, this.CloneEncryptor_(), tracer_);
      } catch(Exception e) {
        string message = string.Format("Failed to load event session file from repository, for file Id {0}", id);
        this.tracer_.Error(e, message);
        throw new EventRepositoryException(message, e, id);
      }
    }

    private EventSessionEncryptor CloneEncryptor_() {
      if(null == this.encryptor_) {
        return null;
      }
      return new EventSessionEncryptor(this.encryptor_, this.tracer_.Clone("EventSessionEncryptor"));
    }

    /// <summary>
    /// The prefix test is case-sensitive. A name with neither prefix is read as EventLog, which
    /// matches how CreateSessionFileName names every non-alert type.
    /// </summary>
    private static Caltavex.Common.Events.Event.Types GetEventType_(String filePath) {
      String fileName = System.IO.Path.GetFileName(filePath);
      if(fileName.StartsWith(SLG_ALERT_PREFIX)) {
        return Caltavex.Common.Events.Event.Types.Alert;
      } else if(fileName.StartsWith(SLG_LOG_PREFIX)) {
        return Caltavex.Common.Events.Event.Types.EventLog;
      } else {
        return Caltavex.Common.Events.Event.Types.EventLog;
      }
    }

    #endregion
  }

  /// <summary>
  /// Carries the id of the file that failed, so a caller of GetSortedSessions can match each entry
  /// in errors to its file.
  /// </summary>
  public class EventRepositoryException : Exception {
    private readonly string fileId_;

    public EventRepositoryException(string message, Exception innerException, string fileId)
      : base(message, innerException) {
      this.fileId_ = fileId;
    }

    public string FileId {
      get { return this.fileId_; }
    }
  }
}
