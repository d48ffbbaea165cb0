using System;
using System.Diagnostics;
using System.Threading;
using System.Xml;

using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.Policy;
using Caltavex.UI.Common.Messaging;
using Caltavex.Utils;
using Caltavex.Utils.Trace;

namespace Agent.App.UI.TrayIconApplication
{
    /// <summary>
    /// The tray application as the agent service sees it (the callback object it registers): the
    /// service's messages go to the Message Center, its inspection begin and end messages also set
    /// the tray icon busy and back; new message-window templates initialize the Message Center;
    /// objects the service needs in the user's session (e.g. the file encryptor) are created here.
    /// </summary>
    internal class MessageCenterProxy : MarshalByRefObject, ISecurityAgentClient
    {
        private readonly MessageCenter messageCenter_;
        private readonly Action configurationUpdated_;
        private readonly Action beginInspected_;
        private readonly Action endInspected_;
        private readonly Tracer tracer_;
        private readonly string proxyId_ = Guid.NewGuid().ToString();

        public MessageCenterProxy(MessageCenter messageCenter, Action configurationUpdated,
                                  Action beginInspected, Action endInspected, Tracer tracer)
        {
            messageCenter_ = messageCenter;
            configurationUpdated_ = configurationUpdated;
            beginInspected_ = beginInspected;
            endInspected_ = endInspected;
            tracer_ = tracer;
        }

        public string ProxyId
        {
            get { return proxyId_; }
        }

        /// <summary>Shows the message and waits for the user; the context comes back with the user's answer.</summary>
        public MessageContext ShowMessage(MessageContext msgCtx)
        {
            NotifyInspection_(msgCtx);
            return messageCenter_.ShowMessage(msgCtx);
        }

        /// <summary>Shows the message without waiting for the user.</summary>
        public void DisplayMessage(MessageContext msgCtx)
        {
            NotifyInspection_(msgCtx);
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    messageCenter_.ShowMessage(msgCtx);
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Failed to display message {0}", msgCtx);
                }
            });
        }

        public void PerformAction(SimonUserActions actionType, object[] actionParameters)
        {
            tracer_.Info("Performing action {0}", actionType);
            switch (actionType)
            {
                case SimonUserActions.OpenExplorer:
                    Process.Start("explorer.exe", string.Join(" ", Array.ConvertAll(actionParameters, Convert.ToString)));
                    break;
                default:
                    tracer_.Warning("Unknown action {0}", actionType);
                    break;
            }
        }

        /// <summary>
        /// The service's new message-window templates (null when only the rest of its configuration
        /// changed) go to the Message Center; then the application reads the configuration again.
        /// </summary>
        public void ConfigurationUpdated(string messageCenterConfig)
        {
            if (messageCenterConfig != null)
            {
                XmlDocument config = new XmlDocument();
                config.LoadXml(messageCenterConfig);
                messageCenter_.Initialize(config);
            }
            configurationUpdated_();
        }

        public SettingsPolicyProperties.TrayIconVisibility VisibilityLevel
        {
            set { messageCenter_.VisibilityLevel = value; }
        }

        /// <summary>The agent's inspection begin and end messages turn the tray icon busy and back.</summary>
        private void NotifyInspection_(MessageContext msgCtx)
        {
            object type;
            if (!msgCtx.TryGetValue(MessageContextItems.AdminMessageType, out type))
            {
                return;
            }
            if (AdminMessageTypes.InspectionBegin.ToString().Equals(type))
            {
                beginInspected_();
            }
            else if (AdminMessageTypes.InspectionEnd.ToString().Equals(type))
            {
                endInspected_();
            }
        }

        /// <summary>A new object of the type, living in this process and handed to the service.</summary>
        public SecuredObject GetUserSessionHostedObject(ReflectionUtils.TypeDetails type)
        {
            tracer_.Info("Creating {0} ({1}) for the service", type.TypeName, type.AssemblyName);
            return new SecuredObject(Activator.CreateInstance(ReflectionUtils.GetType(type.TypeName, type.AssemblyName)));
        }
    }
}
