/*
 * Provides two jobs for the inspection scheduler. LazyInspectionItem wraps an AgentIncidentInfo
 * that was built before the job. It always reports Highest priority and takes its status from that
 * incident. It has no labeler or encryptor. InspectionJob builds its incident on demand:
 * GetAgentIncidentInfo creates a Context seeded with the user name and SID, parses YMData into
 * data bags with IncidentXmlParser, and lets the pre-processor turn them into ItemData. The
 * resulting AgentIncidentInfo is stored in Incident. YMData must be set before that call, because
 * it has only a public setter and is read while parsing.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Caltavex.Utils;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Xml;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Policy.Inspector;
using System.Collections.Generic;

namespace Caltavex
{
    /// <summary>
    /// allows simple status operates on the inspection job
    /// </summary>
    public class LazyInspectionItem : IInspectionJob
    {
        /// <summary>
        /// Supplied by the caller; it is both the value returned by GetAgentIncidentInfo and the
        /// source of Status.
        /// </summary>
        readonly private AgentIncidentInfo incident_;

        public LazyInspectionItem(AgentIncidentInfo incident, IInspectionEventDispatcher inspectionEventDispatcher, IInspectionMessageHandler messageHandler, string securityFeature)
        {
            incident_ = incident;

            InspectionEventDispatcher = inspectionEventDispatcher;
            InspectionMessageHandler = messageHandler;
            SecurityFeature = securityFeature;
        }

        public SchedulerPriority Priority
        {
            get { return SchedulerPriority.Highest; }
        }

        public IInspectionStatus Status
        {
            get { return incident_.InspectionStatus; }
        }

        public IInspectionEventDispatcher InspectionEventDispatcher
        {
            get;
            private set;
        }

        public IInspectionMessageHandler InspectionMessageHandler
        {
            get;
            private set;
        }

        /// <summary>
        /// Ignores repos and returns the incident given to the constructor.
        /// </summary>
        public AgentIncidentInfo GetAgentIncidentInfo(IRawBytesRepository repos)
        {
            return incident_;
        }

        /// <summary>
        /// Always null for this job, as is DataEncryptor.
        /// </summary>
        public IDataLabeler DataLabeler
        {
	        get {return null;}
        }

        public IDataEncryptor DataEncryptor
        {
            get { return null; }
        }

        public string SecurityFeature
        {
            get;
            private set;
        }
    }

}

namespace Caltavex.Common.InspectionEngine.InspectionJobs
{
    public class InspectionJob : IInspectionJob
    {
        readonly IncidentPreProcessor preProcessor_;
        readonly Tracer tracer_;
        readonly string userName_;
        readonly string userSID_;

        /// <summary>
        /// Status starts as a new InspectionStatus. Priority is not assigned here and keeps the
        /// enum's default until a caller sets it.
        /// </summary>
        public InspectionJob(string userName, string userSID, IncidentPreProcessor preProcessor, IInspectionEventDispatcher inspectionEventDispatcher, IDataLabeler dataLabeler, IDataEncryptor dataEncryptor, IInspectionMessageHandler messageHandler, string securityFeature, Tracer tracer)
        {
            userName_ = userName;
            userSID_ = userSID;
            preProcessor_ = preProcessor;
            tracer_ = tracer;

            SecurityFeature = securityFeature;
            InspectionEventDispatcher = inspectionEventDispatcher;
            InspectionMessageHandler = messageHandler;
            Status = new InspectionStatus();

            DataLabeler = dataLabeler;
            DataEncryptor = dataEncryptor;
        }
        
        /// <summary>
        /// Returns null instead of throwing when parsing or pre-processing fails, after tracing the
        /// error. On success the result is also kept in Incident, so each successful call builds a
        /// new incident and replaces the stored one.
        /// </summary>
        public virtual AgentIncidentInfo GetAgentIncidentInfo(IRawBytesRepository repos)
        {
            Caltavex.Common.Policy.Inspector.Context ctx = GetCommonBaseContext_();

            tracer_.Info("GetAgentIncidentInfo: in");
            // The SID read here is used only for the trace message.
            if (ctx.Contains("ActiveUserId"))
            {
                tracer_.Info("GetAgentIncidentInfo: in A. getting Active user");
                string activeUser = ctx["ActiveUserId"][0];
                tracer_.Info("GetAgentIncidentInfo: in A. building display context.user={0}", activeUser);
            }
                
            else
            {
                tracer_.Info("GetAgentIncidentInfo: in A. building display context. no active user in context");
            }
            
            // The same generator instance goes to the parser, the pre-processor and the new
            // incident.
            Caltavex.Common.Policy.Inspector.Context.IDGenerator idGenerator = new Caltavex.Common.Policy.Inspector.Context.IDGenerator();
            try
            {
                // ctx, idGenerator and repos are passed through, so the bags are built against the
                // user context created above.
                List<DataItemBag> dataBag = IncidentXmlParser.ParseMessage(YMData, ctx, idGenerator, repos, tracer_);
                List<ItemData> data = new List<ItemData>();
                // data starts empty and is passed to Process, then to the new incident.
                preProcessor_.Process(ctx, idGenerator, repos, dataBag, data);
                Incident = new AgentIncidentInfo(Status, data, idGenerator, true);
                tracer_.Info("GetAgentIncidentInfo: out. building display context");
                return Incident;
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to parse input from plugin");
                return null;
            }
            
        }

        /// <summary>
        /// Adds ActiveUser and ActiveUserId only for non-empty values. A job without a SID
        /// therefore takes the "no active user" trace branch.
        /// </summary>
        Caltavex.Common.Policy.Inspector.Context GetCommonBaseContext_()
        {
            Caltavex.Common.Policy.Inspector.Context ctx = new Caltavex.Common.Policy.Inspector.Context();

            if (!string.IsNullOrEmpty(userName_))
            {
                ctx.AddInfo("ActiveUser", userName_, true);
            }

            if (!string.IsNullOrEmpty(userSID_))
            {
                ctx.AddInfo("ActiveUserId", userSID_, true);
            }
            return ctx;
        }

        /// <summary>
        /// Unlike the other properties this one is publicly settable.
        /// </summary>
        public SchedulerPriority Priority
        {
            get;
            set;
        }

        public IInspectionStatus Status { get; private set; }

        public IInspectionEventDispatcher InspectionEventDispatcher { get; private set; }
        public IInspectionMessageHandler InspectionMessageHandler { get; private set; }

        /// <summary>
        /// Write-only from outside; it holds the message text that GetAgentIncidentInfo parses.
        /// </summary>
        public string YMData { private get; set; }

        public string SecurityFeature { get; private set; }

        /// <summary>
        /// Null until GetAgentIncidentInfo succeeds; a failed call leaves the previous value in
        /// place.
        /// </summary>
        public AgentIncidentInfo Incident { get; private set; }

        public IDataLabeler DataLabeler { get; private set; }

        public IDataEncryptor DataEncryptor { get; private set; }
    }
}
