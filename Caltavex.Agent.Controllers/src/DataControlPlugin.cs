using System;
using System.Xml;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Events;
using Caltavex.Common.InspectionEngine.InspectionJobs;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    /// <summary>
    /// Data-control entry points that the native hooks call through the plugin manager. A hook
    /// sends an inspector message (the XML that IncidentXmlParser reads, naming its channel); the
    /// plugin builds an inspection job with that channel's pre-processor, labeler, encryptor and
    /// event dispatcher, runs it until the security decision is ready and answers with it:
    /// &lt;inspectionResult result="Block" action="Block"&gt; holding the data modifications
    /// (labels, encrypted attachments) the hook applies.
    /// </summary>
    public class DataControlPlugin : IPlugin
    {
        private const string SECURITY_FEATURE = "$$$inspector";

        private readonly IDataInspector dataInspector_;
        private readonly Tracer tracer_;
        private readonly IConfiguration serviceConfig_;
        private readonly IEventsDispatcher eventsDispatcher_;
        private readonly IEndUserMessageHandler endUserMessageHandler_;
        private readonly IRawBytesRepository rawBytesRepository_;

        public DataControlPlugin(IDataInspector dataInspector, Tracer tracer, IConfiguration serviceConfig,
            IEventsDispatcher eventsDispatcher, IEndUserMessageHandler endUserMessageHandler)
        {
            dataInspector_ = dataInspector;
            tracer_ = tracer;
            serviceConfig_ = serviceConfig;
            eventsDispatcher_ = eventsDispatcher;
            endUserMessageHandler_ = endUserMessageHandler;
            rawBytesRepository_ = AgentUtils.CreateRawBytesRepository();
        }

        public string Name
        {
            get { return "DataControlPlugin"; }
        }

        /// <summary>
        /// Inspects the data of one inspector message and answers with the decision. A message
        /// that cannot be inspected is answered with the result InspectionError.
        /// </summary>
        [Executable]
        public string Inspect(string message)
        {
            IInspectionStatus status = null;
            Channels channel = Channels.Unrecognized;
            try
            {
                if (AgentUtils.IsDebugSDPAgentSet())
                {
                    tracer_.Info("Inspect called with " + message);
                }
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(message);
                channel = (Channels)Enum.Parse(typeof(Channels), doc.DocumentElement.GetAttribute(IncidentXmlParser.Xml.CHANNEL_ATTR));
                status = dataInspector_.Inspect(CreateJob_(channel, message));
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to inspect the message of a plugin");
            }
            return CreateAnswer_(status, channel);
        }

        private InspectionJob CreateJob_(Channels channel, string message)
        {
            IDataEncryptor encryptor = null;
            IDataLabeler labeler = null;
            IInspectionEventDispatcher dispatcher = new InspectorInspectionEventDispatcher(eventsDispatcher_, rawBytesRepository_, tracer_);
            BaseChannelPreProcessor preProcessor;
            switch (channel)
            {
                case Channels.Email:
                    encryptor = new EmailDataEncryptor(DIUtils.GetComponent<IFileEncryptorFactory>());
                    labeler = new EmailDataLabeler();
                    preProcessor = new InspectorEmailChannelPreProcessor(encryptor);
                    break;
                case Channels.CloudStorage:
                    encryptor = new CloudStorageDataEncryptor(DIUtils.GetComponent<IFileEncryptorFactory>());
                    preProcessor = new CloudStorageChannelPreProcessor(encryptor);
                    break;
                case Channels.Web:
                case Channels.Webmail:
                    preProcessor = new WebChannelPreProcessor();
                    break;
                case Channels.ExternalStorage:
                    preProcessor = new ExternalStorageChannelPreProcessor();
                    break;
                case Channels.LocalPrinter:
                case Channels.NetworkPrinter:
                    preProcessor = new LocalPrinterChannelPreProcessor();
                    break;
                case Channels.NetworkShare:
                    preProcessor = new NetworkSharesChannelPreProcessor();
                    break;
                case Channels.WPD:
                    preProcessor = new WPDChannelPreProcessor();
                    break;
                case Channels.FTP:
                    preProcessor = new FTPChannelPreProcessor();
                    break;
                case Channels.Wifi:
                    preProcessor = new WifiChannelPreProcessor();
                    dispatcher = new WifiInspectionEventDispatcher(eventsDispatcher_, tracer_);
                    break;
                case Channels.ApplicationGroup:
                    preProcessor = new ApplicationGroupsChannelPreProcessor();
                    break;
                default:
                    throw new NotSupportedException("No data control for channel " + channel);
            }

            return new InspectionJob(GetConfigItem_("ActiveUser"), GetConfigItem_("ActiveUserId"),
                preProcessor, dispatcher, labeler, encryptor,
                new InspectorInspectionMessageHandler(serviceConfig_, endUserMessageHandler_, tracer_), SECURITY_FEATURE, tracer_)
            {
                Priority = SchedulerPriority.Highest,
                YMData = message
            };
        }

        /// <summary>
        /// The active user's items are set once a user logs on; until then the job has no user.
        /// </summary>
        private string GetConfigItem_(string name)
        {
            return serviceConfig_.HasItem(name) ? Convert.ToString(serviceConfig_[name]) : null;
        }

        private static string CreateAnswer_(IInspectionStatus status, Channels channel)
        {
            SecurityDecision decision = status != null && status.IsSecurityActionReady ? status.Decision : new SecurityDecision();
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("inspectionResult");
            doc.AppendChild(root);
            root.SetAttribute("result", SecurityAnalyzer.SecurityActionToInspectionReturnValue(decision.Action, channel).ToString());
            root.SetAttribute("action", decision.Action.ToString());
            foreach (IDataModificationRequest modification in decision.DataModifications)
            {
                root.AppendChild(modification.ToXML(doc));
            }
            return doc.OuterXml;
        }

        /// <summary>
        /// Sends the incidents of data control as Data events, with the shadow copies the
        /// monitoring level asks for.
        /// </summary>
        private class InspectorInspectionEventDispatcher : ShadowedInspectionEventDispatcher
        {
            public InspectorInspectionEventDispatcher(IEventsDispatcher eventsDispatcher, IRawBytesRepository rawBytesRepository, Tracer tracer)
                : base(eventsDispatcher, rawBytesRepository, tracer)
            {
            }

            protected override Event.Scopes GetEventScope_()
            {
                return Event.Scopes.Data;
            }
        }
    }
}
