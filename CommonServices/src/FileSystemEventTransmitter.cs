/*
 * Delivers event sessions and shadow files by writing them into two target folders, either local
 * or on a network share, optionally under another Windows account. Init stores the raw-bytes
 * repository and two result callbacks, and then SendEvents passes each non-empty batch to
 * SendEvents_ or SendShadows_. Each item is stamped with a fresh GUID serial, written under its
 * own file name in the target folder and reported as Success. An exception ends the batch, and
 * every item not yet counted as written is reported as RetryLater. Each target folder is created
 * first if it is absent, and each folder check or write runs under the impersonator when one was
 * given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Caltavex.Utils.Files;
using Caltavex.Utils;
using Caltavex.Utils.WinOS;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    /// <summary>
    /// This class implements an IEventTransmitter with a FileSystem as the destination (i.e. Local\Network folder)
    /// </summary>
    public class FileSystemEventTransmitter
        : IEventTransmitter
    {
        /// <summary>
        /// Attribute indexes into IFileRepositoryFile: index 1 is read into RawBytes.Id for each
        /// shadow, and index 2 is overwritten with a new GUID string on every send attempt of an
        /// event or shadow.
        /// </summary>
        private const uint ShadowFileNameAttribute_ = 1;
        private const uint TransactionSerialAttribute_ = 2;

        #region Construstor
        /// <summary>
        /// With no impersonator, every folder check and write runs under the process's own account.
        /// </summary>
        public FileSystemEventTransmitter(
            string eventsPath,
            string shadowsPath)
            : this(eventsPath, shadowsPath, null)
        {
        }

        /// <summary>
        /// constructor with impersonation parameters (to be used when Caltavex's services
        /// are working in a Local System navigating to remote FileSystem that the account has no access to).
        /// </summary>
        public FileSystemEventTransmitter(
            string eventsPath,
            string shadowsPath,
            string userName,
            string domain,
            string password)
            : this(eventsPath, shadowsPath, new WindowsUserImpersonator(userName, domain, password))
        {
        }

        /// <summary>
        /// Every constructor ends here. A null impersonator is what each send path checks to choose
        /// a direct write over an impersonated one. The paths are stored as given and are only
        /// checked when a send runs.
        /// </summary>
        private FileSystemEventTransmitter(
            string eventsPath,
            string shadowsPath,
            WindowsUserImpersonator impersonator)
        {
            eventsFolderPath_ = eventsPath;
            shadowsPath_ = shadowsPath;
            impersonator_ = impersonator;
        }
        #endregion Construstor

        #region IDisposable Members

        /// <summary>
        /// Holds nothing to release itself; the impersonator is disposed by the using blocks around
        /// each impersonated step instead.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region IEventTransmitter Members

        /// <summary>
        /// Must run before sending. A callback may be null, and then no result of that kind is
        /// reported; rawBytesRepos_ is passed to each RawBytes built for a shadow.
        /// </summary>
        public void Init(
            IRawBytesRepository rawBytesRepos,
            TransmittedEventSession eventSessionTransmitCallback,
            TransmittedShadow shadowTransmitCallback)
        {
            transmitEventCallback_ = eventSessionTransmitCallback;
            transmitShadowCallback_ = shadowTransmitCallback;
            rawBytesRepos_ = rawBytesRepos;
        }

        /// <summary>
        /// Events go before shadows, and each collection is skipped when null or empty. A failure
        /// in the event batch is caught inside SendEvents_, so the shadows are still sent.
        /// </summary>
        public void SendEvents(ICollection<EventSession> eventSessions, ICollection<IFileRepositoryFile> shadowedData)
        {
            if (eventSessions != null && eventSessions.Count > 0)
            {
                SendEvents_(eventSessions);
            }
            if (shadowedData != null && shadowedData.Count > 0)
            {
                SendShadows_(shadowedData);
            }
        }

        /// <summary>
        /// Always false; SendPersistantEvents is empty to match.
        /// </summary>
        public bool Persistant
        {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// incompleteList starts as a copy of the whole batch and loses each session once its file
        /// is written, so after an exception it holds exactly the sessions to retry. Example: for
        /// sessions A, B and C with a write failure on B, A is reported as Success and B and C as
        /// RetryLater.
        /// </summary>
        private void SendEvents_(ICollection<EventSession> eventSessions)
        {
            List<EventSession> incompleteList = new List<EventSession>(eventSessions);
            try
            {
                // Runs once per batch, before any write. If the folder cannot be created, the
                // exception reaches the catch below and every session is reported as RetryLater.
                ValidateTragetFolder_(eventsFolderPath_);
                foreach (EventSession eventSession in eventSessions)
                {
                    // The serial is set before the write, so a session whose write then fails
                    // still carries the new value.
                    eventSession.RepositoryFile[TransactionSerialAttribute_] = Guid.NewGuid().ToString();

                    string sessionFileName = null;
                    // Sessions stored only in memory have no file yet, so a new name is made from
                    // the event type; other sessions reuse their stored content location.
                    if ((eventSession.StoreOpt & EventSessionStores.Memory) == EventSessionStores.Memory)
                    {
                        sessionFileName = FSEventSessionRepository.CreateSessionFileName(eventSession.EventType);
                    }
                    else
                    {
                        sessionFileName = eventSession.GetContentLocation();
                    }

                    byte[] newContent = eventSession.GetContent();
                    // Only the file-name part is kept, so the copy lands directly in the events
                    // folder whatever directory the source name had. FileMode.Create overwrites
                    // any file with the same name.
                    string fileName = Path.Combine(eventsFolderPath_, Path.GetFileName(sessionFileName));

                    // If impersonation is required, write events directly into target location
                    if (impersonator_ != null)
                    {
                        // Impersonate runs just before the write and the impersonator is disposed
                        // right after it. ValidateTragetFolder_ and the shadow loop repeat this
                        // pattern for each step.
                        impersonator_.Impersonate();
                        using(impersonator_)
                        {
                            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                fs.Write(newContent, 0, newContent.Length);
                                fs.Close();
                            }
                        }
                    }
                    else
                    {
                        // No need to impersonate, store Event to be transmitted directly into destination
                        using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            fs.Write(newContent, 0, newContent.Length);
                            fs.Close();
                        }
                    }

                    // The session is removed before the callback runs. If the success callback
                    // throws, this session is not reported again, the loop ends, and the remaining
                    // sessions get RetryLater.
                    incompleteList.Remove(eventSession);
                    if (transmitEventCallback_ != null)
                    {
                        // Success reports use sessionFileName, which for in-memory sessions is the
                        // newly made name, while the failure report below uses
                        // RepositoryFile.Path.
                        transmitEventCallback_(
                            new FileInfo(sessionFileName), EventTransmitResult.Success);
                    }
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to transmit events");
                // Each RetryLater report has its own try, so one failing callback does not stop
                // the others from being reported.
                if (incompleteList.Count > 0 && transmitEventCallback_ != null)
                {
                    foreach (EventSession eventSession in incompleteList)
                    {
                        try
                        {
                            transmitEventCallback_(
                                new FileInfo(eventSession.RepositoryFile.Path), EventTransmitResult.RetryLater);
                        }
                        catch (Exception ex)
                        {
                            tracer_.Error(ex, "Failed to report session transmission failure. ID- {0}", eventSession.SessionId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same flow as SendEvents_. Each shadow is wrapped in a RawBytes read through
        /// rawBytesRepos_, copied into the shadows folder under its own file name, and reported
        /// through that RawBytes object.
        /// </summary>
        private void SendShadows_(IEnumerable<IFileRepositoryFile> shadowedData)
        {
            List<IFileRepositoryFile> incompleteList = new List<IFileRepositoryFile>(shadowedData);
            try
            {
                ValidateTragetFolder_(shadowsPath_);
                foreach (IFileRepositoryFile fsFile in shadowedData)
                {
                    fsFile[TransactionSerialAttribute_] = Guid.NewGuid().ToString();

                    RawBytes rawBytes =
                        new RawBytes(fsFile.Path, rawBytesRepos_);
                    rawBytes.Id = fsFile[ShadowFileNameAttribute_];

                    // Uses the same file-name rule as the events path, so a same-named shadow is
                    // replaced.
                    string fileName = Path.Combine(shadowsPath_, Path.GetFileName(fsFile.Path));

                    // Impersonate if impersonation settings were configured
                    if (impersonator_ != null)
                    {
                        impersonator_.Impersonate();
                        using(impersonator_)
                        {
                            rawBytes.CopyTo(fileName);
                        }
                    }
                    else
                    {   // No need to impersonate, store Shadow to be transmitted directly into destination
                        rawBytes.CopyTo(fileName);
                    }

                    // As with events, the removal comes before the callback.
                    incompleteList.Remove(fsFile);
                    if (transmitShadowCallback_ != null)
                    {
                        transmitShadowCallback_(rawBytes, EventTransmitResult.Success);
                    }
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to transmit shadow");
                if (incompleteList.Count > 0 && transmitShadowCallback_ != null)
                {
                    // Wraps each unsent IFileRepositoryFile in RawBytes, as on the success path, and
                    // reports it for a later retry.
                    foreach (IFileRepositoryFile fsFile in incompleteList)
                    {
                        try
                        {
                            RawBytes rawBytes = new RawBytes(fsFile.Path, rawBytesRepos_);
                            rawBytes.Id = fsFile[ShadowFileNameAttribute_];
                            transmitShadowCallback_(rawBytes, EventTransmitResult.RetryLater);
                        }
                        catch (Exception ex)
                        {
                            tracer_.Error(ex, "Failed to report shadow transmission failure.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Has nothing to send, since Persistant is false.
        /// </summary>
        public void SendPersistantEvents(
            IEnumerable<string> eventSessions,
            IEnumerable<string> shadowedData)
        {
            // Do nothing - all events are already persistant
        }

        private readonly Tracer tracer_ = TracerFactory.GetTracer(typeof(FileSystemEventTransmitter));
        /// <summary>
        /// Both target folders are kept as given and are created on first use by
        /// ValidateTragetFolder_.
        /// </summary>
        private string eventsFolderPath_;
        private string shadowsPath_;
        private IRawBytesRepository rawBytesRepos_;
        private TransmittedEventSession transmitEventCallback_;
        private TransmittedShadow transmitShadowCallback_;
        /// <summary>
        /// Null when the instance was built without credentials; shared by every send and folder
        /// check of this instance.
        /// </summary>
        private WindowsUserImpersonator impersonator_;


        /// <summary>
        /// Creates the folder when it is missing, under impersonation when configured.
        /// Directory.CreateDirectory also creates any missing parent folders.
        /// </summary>
        private void ValidateTragetFolder_(string folder)
        {
            if (impersonator_ != null)
            {
                impersonator_.Impersonate();
                using(impersonator_)
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }
            }
            else
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
        }
    }
}
