using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Lifetime;

using Caltavex.Utils;
using Caltavex.Utils.Remoting;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    /// <summary>
    /// Base class for all data parser implementations.
    /// Don't undergo threads creation and remote objects creation.
    /// Assumes to be used only by client code operating in the same thread
    /// </summary>
    public abstract class BaseDataParser : CAOBase, IDataParser, IDisposable
    {
        private readonly string name_;
        private IDataParser internalParser_;

        protected Tracer tracer_;        
        protected IDataParserHelper helper_;
        protected Common.Policy.Inspector.Context.IDGenerator idGenerator_;

        private IRawBytesRepository repository_;
        private string tempFilesFolder_;
        

        /// <summary>
        /// Passes a null sponsor, which makes InitializeLifetimeService use the custom 60-minute
        /// lease.
        /// </summary>
        protected BaseDataParser(string name)
            : base((ISponsor)null)
        {
            name_ = name;
        }

        protected BaseDataParser(string name, ISponsor sponsor) : base(sponsor)
        {
            name_ = name;
        }

        ~BaseDataParser()
        {
            Dispose_(false);
        }

        /// <summary>
        /// Don't give up the lifetime rights, and don't count the "remote reference owner" as a reference owner.
        /// !!!This is very important to us since we depend on object to be collected automatically after it is disconnected!!!!
        /// </summary>
        /// <returns>The base lease when a sponsor exists, otherwise a 60 minutes lease renewed by 30 seconds on each call</returns>
        public override object InitializeLifetimeService()
        {
            // When a sponsor exists, it manages the lease and the defaults are kept.
            if (Sponsor != null)
                return base.InitializeLifetimeService();

            ILease lease = (ILease)base.InitializeLifetimeService();

            // Lease properties can only be set while the lease is still in the Initial state.
            if (lease.CurrentState == LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.FromMinutes(60);
                lease.SponsorshipTimeout = TimeSpan.FromMinutes(60);
                // Each remote call extends the remaining lease to at least 30 seconds; without
                // calls the object can be released once the lease expires.
                lease.RenewOnCallTime = TimeSpan.FromSeconds(30);
            }
            return lease;
        }

        /// <summary>
        /// Initialize The data parser (open his internal state)
        /// </summary>
        /// <param name="initArgs">A dictionary that containes any input needed to initialize</param>
        /// <param name="helper">Inspection helper implementatin</param>
        /// <param name="tracer">trace implemnetation</param>
        public virtual void Init(IDictionary<string, string> initArgs, IDataParserHelper helper, Tracer tracer)
        {            
            // Falls back to a class-level tracer, because the Trace helpers dereference tracer_
            // without a null check.
            tracer_ = tracer ?? TracerFactory.GetTracer(typeof(BaseDataParser));
            helper_ = helper;

            InternalInit_(initArgs);
        }

        protected abstract void InternalInit_(IDictionary<string, string> initArgs);

        /// <summary>
        /// Reset the data parser state. Call it before starting to parse a new data stream
        /// </summary>
        public virtual void ResetState()
        {
        }

        public override void Dispose()
        {
            Dispose_(true);
        }

        /// <summary>
        /// Sets the data the Parser should start parsing and extract the first set of text from
        /// </summary>
        public ExtractionResult StartParse(RawBytes data, Common.Policy.Inspector.Context baseCtx, Common.Policy.Inspector.Context.IDGenerator idGenerator)
        {
            // First update helper's parser's queue
            UpdateInspectionPriority_(baseCtx);

            idGenerator_ = idGenerator;
            return StartParse_(data, baseCtx);
        }

        protected abstract ExtractionResult StartParse_(RawBytes data, Common.Policy.Inspector.Context baseCtx);


        /// <summary>
        /// This is the method that should parse the incoming raw data stream and return thenext text chunck.
        /// </summary>
        public virtual ExtractionResult MoveNext(ref RawBytes bytes, out string avilableText, bool extractAll)
        {
            // First update helper's parser's queue
            UpdateInspectionPriority_(GetContext());

            // While a nested parser is active, calls are delegated to it; this parser resumes only
            // after the nested one reaches its end.
            if (internalParser_ != null)
            {
                TraceInfo_("Calling internal parser");
                ExtractionResult extractionResult = internalParser_.MoveNext(ref bytes, out avilableText, extractAll);
                
                if ((extractionResult == ExtractionResult.ReachedEnd) || (extractionResult == ExtractionResult.ReachedEndWithErrors))
                {
                    // Internal parser reached end of data, it should be discarded
                    try
                    {
                        // A failing Dispose is only traced, so a broken nested parser still gets
                        // dropped and parsing continues with this parser.
                        internalParser_.Dispose();
                    }
                    catch(Exception e)
                    {
                        TraceError_(e, "Failed to dispose internal parser");
                    }

                    internalParser_ = null;
                    TraceInfo_("Internal parser was closed");
                }
                else
                    // Return results from internall parser
                    return extractionResult;
            }

            var result = InternalMoveNext_(ref bytes, out avilableText, extractAll);
            // UnknownFormat means the current item is nested data that this parser cannot read, so
            // the helper is asked for a parser suited to it.
            if (result == ExtractionResult.UnknownFormat)
            {
                if (helper_ != null)
                {
                    var ctx = InternalGetContext_();
                    // The current context and id generator are handed to the new parser so that
                    // the ids it generates continue the same sequence.
                    internalParser_ = helper_.GetNewParser(bytes, ctx, idGenerator_, name_);
                    if (internalParser_ == null)
                    {
                        TraceInfo_("The format of the current item is unknown");
                        return ExtractionResult.UnknownFormat;
                    }

                    TraceInfo_("New internal parser was created. Calling MoveNext: - with name {0}", internalParser_.Name);
                    // The first chunk from the new parser is returned right away; later calls
                    // reach it through the branch at the top.
                    return internalParser_.MoveNext(ref bytes, out avilableText, extractAll);
                }

                TraceInfo_("The format of the current item is unknown");
                return ExtractionResult.UnknownFormat;
            }

            return result;

        }

        protected abstract ExtractionResult InternalMoveNext_(ref RawBytes bytes, out string avilableText, bool extractAll);


        /// <summary>
        /// Retrieves the text of the current parsed data
        /// </summary>
        public RawBytes GetText()
        {
            // First update helper's parser's queue
            UpdateInspectionPriority_(GetContext());

            if (internalParser_ == null)
                return InternalGetText_();

            return internalParser_.GetText();
        }

        protected abstract RawBytes InternalGetText_();

        /// <summary>
        /// Retrieves the context of the current parsed data
        /// Assuming that parser's don't need complex Copy Constructor for context
        /// </summary>
        public Common.Policy.Inspector.Context GetContext()
        {
            if (internalParser_ == null)
                return InternalGetContext_();

            return internalParser_.GetContext();
        }

        protected abstract Common.Policy.Inspector.Context InternalGetContext_();

        /// <summary>
        /// Creates a new data parser that is copy of the current data parser. Should be used by the
        /// client code to manage multiple data parsers of the same type.
        /// </summary>
        public virtual IDataParser Clone()
        {
            // The copy is shallow: helper, tracer, repository and any active internal parser are
            // shared with the original.
            return (IDataParser)MemberwiseClone();
        }

        /// <summary>
        /// Used by inspection to check if it can use this parser to parse the passed raw bytes
        /// </summary>
        /// <param name="data">Bytes to parse</param>
        /// <param name="ctx">Context to update</param>
        /// <returns>True if may parser</returns>
        public bool CanParse(RawBytes data, Common.Policy.Inspector.Context ctx)
        {
            // First update helper's parser's queue
            UpdateInspectionPriority_(ctx);

            return CanParse_(data, ctx);            
        }

        /// <summary>
        /// Used by inspection to check if it can use this parser to parse the passed ctx
        /// </summary>
        /// <param name="data">Bytes to parse</param>
        /// <param name="ctx">Context to update</param>
        /// <returns>True if may parser</returns>
        protected abstract bool CanParse_(RawBytes data, Common.Policy.Inspector.Context ctx);

        /// <summary>
        /// Used by inspection to compare parsers  
        /// </summary>
        public string Name
        {
            get { return name_; }
        }

        public virtual IRawBytesRepository RawBytesRepository
        {
            get
            {
                return repository_;
            }
            set
            {
                repository_ = value;
            }
        }

        /// <summary>
        /// The temp files folder that may be used by the Raw Bytes implementation
        /// </summary>
        public string TempFilesFolder
        {
            get
            {
                return tempFilesFolder_;
            }
            set
            {
                tempFilesFolder_ = value;
            }
        }

        
        /// <summary>
        /// Calls helper parser priority update
        /// </summary>
        protected void UpdateInspectionPriority_(Common.Policy.Inspector.Context context)
        {
            if (helper_ != null)
                helper_.UpdateParserPriority(context);
        }
        
        protected IDataParserHelper ParserHelper
        {
            get
            {
                return helper_;
            }
        }

        protected void TraceInfo_(string message, params object[] args)
        {
            tracer_.Info(name_ + " - " + message, args);
        }

        protected RawBytes CreateRawBytes_(string filePath)
        {
            return new RawBytes(filePath, repository_);
        }

        protected RawBytes CreateRawBytes_(string filePath, bool saveToFile, bool deleteWhenDone)
        {
            // Also marks the file's directory for deletion when the RawBytes is disposed.
            return new RawBytes(filePath, repository_, saveToFile, deleteWhenDone) { DeleteFileDirectoryOnDisposal = true };
        }

        protected RawBytes CreateRawBytes_(byte[] dataArr)
        {
            return new RawBytes(dataArr, repository_);
        }

        protected void TraceInfo_(string message)
        {
            tracer_.Info(name_ + " - " + message);
        }

        protected void TraceError_(Exception e, string message, params object[] args)
        {
            tracer_.Error(e, name_ + " - " + message, args);
        }

        protected void TraceError_(string message, params object[] args)
        {
            tracer_.Error(name_ + " - " + message, args);
        }

        protected void TraceError_(Exception e, string message)
        {
            tracer_.Error(e, name_ + " -" + message);
        }

        protected void TraceError_(Exception e)
        {
            tracer_.Error(e, name_);
        }

        private void Dispose_(bool dispose)
        {
            // Disconnects from remoting first, even when called from the finalizer, so remote
            // clients can no longer reach the object.
            RemotingServices.Disconnect(this);
            InternalDispose_(dispose);

            // Called from the finalizer, the method stops here and leaves managed members and base
            // disposal untouched.
            if (!dispose) return;

            if (internalParser_ != null)
            {
                try
                {
                    internalParser_.Dispose();
                }
                catch (Exception e)
                {
                    TraceError_(e, "Failed to dispose internal parser");
                }

                internalParser_ = null;
            }

            base.Dispose();
            // Finalization is suppressed only on explicit Dispose; by then the cleanup has already
            // run.
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Release internal resources allocated by the specific implemnetation, note that 
        /// The dispose might be called by the finalizer, do not Dispose managed code when dispose is false.
        /// </summary>
        /// <param name="dispose">true If the object is not collected and Dispose was called directly by the client</param>
        protected abstract void InternalDispose_(bool dispose);

    }
}
