using System;
using System.IO;

using Caltavex.Common.Events;
using Caltavex.Utils.Collections;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Files;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Xml;

namespace Caltavex
{
    /// <summary>
    /// Class for write events to a file.
    /// batches of events
    /// </summary>
    public class EventSession : IDisposable
    {
        public enum EventSessionBufferTypes
        {
            Key,
            Message,
            Version,
            Header,
            Blob,
            FileShadowName
        }

        private const int BUFFER_TYPE_BUFFER_LENGTH = 1;
        private const int BUFFER_SIZE_BUFFER_LENGTH = 4;
        private const int BUFFER_DATA_COPY_INDEX = BUFFER_TYPE_BUFFER_LENGTH + BUFFER_SIZE_BUFFER_LENGTH;
        private const string SESSION_ID_PREFIX = "";

        // Current SLG Version
        // The version covers the data of the session 
        private const int SLG_VERSION = 6;

        private readonly Tracer tracer_;
        private readonly EventSessionEncryptor encryptor_;
        private IFileRepositoryFile file_;
        private int eventsCount_;
        // The phrase printed at the begining of the trace
        private readonly string traceCommonPhrase_;
        private MemoryStream memoryStream_;
        private FileStream fileStream_;
        private EventSessionStores storeOpt_;
        private readonly int maximumInMemorySize_;
        private bool isInitialized_;
        // for internal access to memory stream and for usebly while changing
        private readonly object synchLock_;
        // readonly thus doesn't have to get the lock for retrieving the property
        private readonly string id_;
        // The root object for locks
        private readonly object synchRoot_;

        private Event.Types eventsType_;

        /// <summary>
        /// Constructor of EventSession Class
        /// </summary>
        /// <param name="file">The IFileRepositoryFile object that will be used.
        /// May be null only if storeOpt is Memory</param>
        /// <param name="eventType">Indication of the type of events that will be sent</param>
        /// <param name="storeOpt">The places where the session will be written</param>
        /// <param name="maxInMemorySize">The maximum in memory size of the buffer</param>
        /// <param name="encryptor">encryptor for the session</param>
        /// <param name="tracer">Shared tracer object</param>
        public EventSession(IFileRepositoryFile file, Event.Types eventType, EventSessionStores storeOpt, int maxInMemorySize,
            EventSessionEncryptor encryptor, Tracer tracer)
        {
            // A file is required only when the Repository flag is set. A Memory-only session may
            // pass null and then takes a fresh GUID as its id.
            if (file == null && ((storeOpt & EventSessionStores.Repository) == EventSessionStores.Repository))
            {
                throw new ArgumentNullException("file");
            }
            file_ = file;

            // The id is fixed at construction, so SessionId can be read without taking the lock.
            id_ = (file != null ? file.Id : Guid.NewGuid().ToString()) ?? "";
            eventsType_ = eventType;
            encryptor_ = encryptor;
            storeOpt_ = storeOpt;
            synchRoot_ = new object();
            synchLock_ = new object();
            maximumInMemorySize_ = maxInMemorySize;
            eventsCount_ = 0;

            traceCommonPhrase_ = "Event Session Id " + id_ + ": ";
            tracer_ = tracer ?? TracerFactory.GetTracer(typeof(EventSession));
        }

        /// <summary>
        /// The destructor of the class
        /// </summary>
        ~EventSession()
        {
            try
            {
                // The finalizer may run on another thread, and only stream handles are released
                // here.
                Dispose_();
            }
            catch (Exception exceptionDetails)
            {
                TraceError_("Failed to close file", exceptionDetails);
            }
        }

        #region IDisposable implemention

        public void Dispose()
        {
            Dispose_();

            GC.SuppressFinalize(this);
        }

        #endregion IDisposable implemention

        #region Properties

        public Event.Types EventType
        {
            get
            {
                return eventsType_;
            }
            set
            {
                eventsType_ = value;
            }
        }

        public object SynchRoot
        {
            get
            {
                return synchRoot_;
            }
        }

        public string SessionId
        {
            get
            {
                return id_;
            }
        }

        public long Size
        {
            get
            {
                // When a file exists its size is reported even if a memory copy is also held.
                if (file_ != null)
                {
                    return file_.Size;
                }
                if (memoryStream_ != null)
                {
                    return memoryStream_.Length;
                }
                return 0;
            }
        }

        public IFileRepositoryFile RepositoryFile
        {
            get
            {
                return file_;
            }
        }

        /// <summary>
        /// The amount of events sent in this session
        /// </summary>
        public int EventsCount
        {
            get
            {
                return eventsCount_;
            }
        }

        /// <summary>
        /// Indication of wether the session was Initialzied or not
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                lock (synchLock_)
                {
                    return isInitialized_;
                }
            }
        }

        public EventSessionStores StoreOpt
        {
            get
            {
                return storeOpt_;
            }
        }

        #endregion Properties

        #region Initialize

        /// <summary>
        /// Initializes the session
        /// </summary>
        [Throws(Errors.File_IO_Fail, "Thrown when an IO error have occured")]
        [Throws(Errors.Session_Not_Opened, "Throwen if the session's Open method wasn't called")]
        public void Initialize()
        {
            // Open must already have created a stream, because the version and key records are
            // written into whatever streams exist.
            CheckIfOpen_(true);

            try
            {
                // The version must come first and the key second, because every later record is
                // encrypted under the key written here.
                WriteVersion_();
            }
            catch (Exception exceptionDetails)
            {
                TraceError_("Failed to write version", exceptionDetails);
                throw;
            }
            tracer_.Debug("Version was written");

            try
            {
                WriteSessionKey_();
            }
            catch (Exception exceptionDetails)
            {
                TraceError_("Failed to write encryption data", exceptionDetails);
                throw;
            }
            tracer_.Debug("Session key was written");

            // If writing the key fails, the session stays uninitialized and WriteHeader and Write
            // keep throwing.
            isInitialized_ = true;
        }

        /// <summary>
        /// Open the session for writing
        /// </summary>
        [Throws(Errors.File_IO_Fail, "Thrown when an IO error have occured")]
        public void Open()
        {
            // no action is required if the session is already open
            if (IsOpen_())
            {
                return;
            }

            lock (synchLock_)
            {
                // Opening a Repository session whose file stream already exists returns early, so
                // the memory stream is not created on that call.
                if((storeOpt_ & EventSessionStores.Repository) == EventSessionStores.Repository)
                {
                    if (fileStream_ != null)
                    {
                        return;
                    }
                    // buffer size is 4096 by default
                    fileStream_ = file_.GetStream(FileMode.Create, FileAccess.Write, FileShare.Read, 4096, FileOptions.WriteThrough);
                }
				
                if((storeOpt_ & EventSessionStores.Memory) == EventSessionStores.Memory && memoryStream_ == null)
                {
                    memoryStream_ = new MemoryStream();
                }
            }
            tracer_.Debug("Session was opened");
        }

        /// <summary>
        /// Write the header of the file.
        /// </summary>
        /// <param name="headerLine"></param>
        public void WriteHeader(string headerLine)
        {
            CheckIfOpen_(true);

            CheckIfInitialized_();
            try
            {
                WriteTextData_(EventSessionBufferTypes.Header, headerLine);
            }
            catch (Exception exceptionDetails)
            {
                TraceError_("Failed to write header data", exceptionDetails);
                throw;
            }
            tracer_.Debug("Header data was written");
        }
        #endregion Initialize

        #region Operations

        /// <summary>
        /// Writes an event to the session
        /// </summary>
        /// <param name="eventObj"></param>
        [Throws(Errors.File_IO_Fail, "Thrown when an IO error have occured")]
        [Throws(Errors.Session_Not_Opened, "Throwen if the session's Open method wasn't called")]
        public void Write(Event eventObj)
        {
            CheckIfOpen_(true);

            CheckIfInitialized_();

            try
            {
                // The event XML is encoded as UTF-16, encrypted, and framed as a Message record.
                // The counter is only bumped after the write succeeds.
                WriteTextData_(EventSessionBufferTypes.Message, eventObj.ToXml().OuterXml);
                eventsCount_++;
            }
            catch (Exception exceptionDetails)
            {
                TraceError_(string.Format("Failed to write event of type {0}", eventObj.Id), exceptionDetails);
                throw;
            }
            TraceInfo_(string.Format("Written event of type {0} to session", eventObj.Id.ToString()));
        }

        /// <summary>
        /// Writes an buffer to the session
        /// </summary>
        public void WriteBuffer(byte[] content)
        {
            CheckIfOpen_(true);
            try
            {
                if ((storeOpt_ & EventSessionStores.Repository) == EventSessionStores.Repository)
                {
                    fileStream_.Write(content, 0, content.Length);
                }

                if ((storeOpt_ & EventSessionStores.Memory) == EventSessionStores.Memory)
                {
                    memoryStream_.Write(content, 0, content.Length);
                }
            }
            catch (Exception exceptionDetails)
            {
                TraceError_("Failed to write data to event session", exceptionDetails);
                throw;
            }
            TraceInfo_("data written to event session");
        }

        /// <summary>
        /// Ends theus of the open stream
        /// </summary>
        [Throws(Errors.Session_Not_Opened, "Thrown if the session store isn't opened.")]
        [Throws(Errors.File_IO_Fail, "Thrown when an IO error have occured")]
        public void Close()
        {
            CheckIfOpen_(true);
            lock (synchLock_)
            {
                if (fileStream_ != null)
                {
                    fileStream_.Close();
                    fileStream_ = null;
                }

                if (memoryStream_ != null)
                {
                    memoryStream_.Close();
                    memoryStream_ = null;
                }
            }
        }

        /// <summary>
        /// Delete the used files if there are
        /// </summary>
        /// <exception cref="Caltavex.Utils.Exceptions.Errors.File_IO_Fail">
        /// Thrown in case of failure to delete the file.
        /// </exception>
        [Throws(Errors.File_IO_Fail, "Thrown when an IO error have occured")]
        public void Delete()
        {
            // The streams are released before the repository file is deleted.
            lock (synchLock_)
            {
                if (fileStream_ != null)
                {
                    fileStream_.Dispose();
                    fileStream_ = null;
                }

                if (memoryStream_ != null)
                {
                    memoryStream_.Dispose();
                    memoryStream_ = null;
                }

                if (file_ != null)
                {
                    file_.Delete();
                }
            }
        }

        /// <summary>
        /// Returns the content of the session
        /// </summary>
        /// <remarks>
        /// Reads the content of the memory buffer or of the file
        /// </remarks>
        /// <returns>byte[] object of the read data</returns>
        [Throws(Errors.File_IO_Fail, "Thrown when the reading of the data have failed")]
        public byte[] GetContent()
        {
            lock (synchLock_)
            {
                // The memory copy is preferred while it exists. Otherwise the whole file is read
                // back through a separate read stream.
                if (memoryStream_ != null)
                {
                    return memoryStream_.ToArray();
                }

                if (fileStream_ != null)
                {
                    fileStream_.Flush();
                }

                using (FileStream repositoryStream = file_.GetStream(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var content = new byte[repositoryStream.Length];
                    repositoryStream.Read(content, 0, content.Length);
                    return content;
                }
            }
        }

        /// <summary>
        /// Returns the content location for future read from file
        /// </summary>
        public string GetContentLocation()
        {
            lock (synchLock_)
            {
                return file_ != null ? file_.Path : null;
            }
        }

        #endregion Operations

        #region Privates

        private void WriteVersion_()
        {
            WriteData_(EventSessionBufferTypes.Version, BitConverter.GetBytes(SLG_VERSION));
        }

        private void WriteSessionKey_()
        {
            byte[] ssk = encryptor_.GetEncryptedSymethricKey();
            byte[] iv = encryptor_.IV;
            byte[] encryptionData = ListUtils.MergeBytes(new[] { ssk, iv });
            WriteData_(EventSessionBufferTypes.Key, encryptionData);
        }

        private void WriteTextData_(EventSessionBufferTypes type, string text)
        {
            byte[] data = System.Text.Encoding.Unicode.GetBytes(text);
            byte[] encryptedData = encryptor_.Encrypt(data);
            WriteData_(type, encryptedData);
        }

        private void WriteData_(EventSessionBufferTypes type, byte[] buffer)
        {
            lock (synchLock_)
            {
                // no header for version
                byte[] toAdd;
                // The version is written as its raw four bytes, with no type byte and no length,
                // so a reader must take the first four bytes of the session as the version.
                if (type != EventSessionBufferTypes.Version)
                {
                    // Each record is laid out as one type byte, then a four-byte length, then the
                    // payload. A 10-byte payload makes a 15-byte record, with the data starting at
                    // index 5.
                    toAdd = new byte[BUFFER_TYPE_BUFFER_LENGTH + BUFFER_SIZE_BUFFER_LENGTH + buffer.Length];
                    toAdd[0] = (byte)type;
                    byte[] bufferLength = BitConverter.GetBytes(buffer.Length);
                    Array.Copy(bufferLength, 0, toAdd, BUFFER_TYPE_BUFFER_LENGTH, BUFFER_SIZE_BUFFER_LENGTH);
                    Array.Copy(buffer, 0, toAdd, BUFFER_DATA_COPY_INDEX, buffer.Length);
                }
                else
                {
                    toAdd = buffer;
                }

                // This is keyed on the open file stream, not on the Repository flag. A file passed
                // in with a Memory-only store leaves fileStream_ null, so only memory is written.
                if (fileStream_ != null)
                {
                    fileStream_.Write(toAdd, 0, toAdd.Length);
                }
                if (memoryStream_ != null)
                {
                    // dubble check that a file is defiend and get insync to be sure
                    if (fileStream_ != null && (toAdd.Length + memoryStream_.Length) > maximumInMemorySize_)
                    {
                        // From here on the Memory flag is cleared for good, so WriteBuffer stops
                        // writing to memory and GetContent falls back to reading the file.
                        storeOpt_ = EventSessionStores.Repository;
                        memoryStream_.Dispose();
                        memoryStream_ = null;
                    }
                    else
                    {
                        WriteToStream_(toAdd);
                    }
                }
            }
        }

        private void CheckIfOpen_(bool expected)
        {
            if (IsOpen_())
            {
                return;
            }

            if (expected)
            {
                throw new SOperationAbortedException(Errors.Session_Not_Opened, traceCommonPhrase_ + "Session is closed");
            }
        }

        private void CheckIfInitialized_()
        {
            if (!isInitialized_)
            {
                throw new SOperationAbortedException(Errors.Session_Was_Not_Initialized, traceCommonPhrase_ + "Session isn't initialized");
            }
        }

        private bool IsOpen_()
        {
            lock (synchLock_)
            {
                return memoryStream_ != null || fileStream_ != null;
            }
        }

        private void WriteToStream_(byte[] buffer)
        {
            memoryStream_.Write(buffer, 0, buffer.Length);
            tracer_.Debug("Data of size " + buffer.Length + " was written to memory stream");
        }

        private void TraceInfo_(string info)
        {
            tracer_.Info(traceCommonPhrase_ + info);
        }

        private void TraceError_(string errorMsg, Exception error)
        {
            tracer_.Error(error, traceCommonPhrase_ + errorMsg);
        }

        private void Dispose_()
        {
            lock (synchLock_)
            {
                if (fileStream_ != null)
                {
                    fileStream_.Dispose();
                    fileStream_ = null;
                }

                if (memoryStream_ != null)
                {
                    memoryStream_.Dispose();
                    memoryStream_ = null;
                }
            }
        }
        #endregion
    }
}
