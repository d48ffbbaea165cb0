/*
 * Takes server control commands, runs the matching action against the security agent or the
 * service configuration, and then raises CustomCommandArrived with the same command. The
 * notification is sent for every command, including ones the switch ignores. Failures while
 * dumping the configuration or updating the server URL are caught and traced, so SendCommand still
 * reaches the notification. Exceptions from the direct security agent calls are not caught here,
 * and they skip it.
 */
using System;
using System.IO;

using Caltavex.Common.Agent;
using Caltavex.Utils.Config;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    public class CustomCommands : ICustomCommandsControl, ICustomCommands
    {
        private const string CONFIG_INFO_XML_FILE_NAME = "Configuration.xml";

        private OnCustomCommandArrived customCommandArrived_;
        private readonly IConfiguration serviceConfig_;
        private readonly Tracer tracer_;
        private Common.Agent.Interfaces.ISecurityAgent securityAgent_;

        #region ICustomCommandsControl

        /// <summary>
        /// Explicit accessors over customCommandArrived_ let OnCustomCommandArrived_ invoke the
        /// stored delegate directly instead of going through the event.
        /// </summary>
        public event OnCustomCommandArrived CustomCommandArrived
        {
            add
            {
                customCommandArrived_ += value;
            }
            remove
            {
                customCommandArrived_ -= value;
            }
        }

        #endregion

        #region ICustomCommands

        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceConfig">config object that controls policy server</param>
        public CustomCommands(IConfiguration serviceConfig)
        {
            serviceConfig_ = serviceConfig;
            tracer_ = TracerFactory.GetTracer(typeof(CustomCommands));
        }

        /// <summary>
        /// Commands without a case fall to default and only produce the CustomCommandArrived
        /// notification.
        /// </summary>
        public void SendCommand(ClientConstants.ServerControlCommands command)
        {
            tracer_.Info("Recieved custom command: {0}", command.ToString());
            switch (command)
            {
                case ClientConstants.ServerControlCommands.LogVisibleConfig:
                    // The configuration dump is written only when AgentUtils.IsDebugSDPAgentSet
                    // returns true; otherwise this command has no effect beyond the notification.
                    if (AgentUtils.IsDebugSDPAgentSet())
                    {
                        ConfigurationToFile_();
                    }
                    break;
                case ClientConstants.ServerControlCommands.SENDLOGS:
                // SENDLOGS and TOGGLEUSB_PMode share one action. UInt32.MaxValue is passed in
                // place of a caller's session id, the same value ConfigurationToFile_ passes to
                // GetConfiguration.
                case ClientConstants.ServerControlCommands.TOGGLEUSB_PMode:
                    SecurityAgent.SendLogs(UInt32.MaxValue);
                    break;
                case ClientConstants.ServerControlCommands.TOGGLEUSB_Pnop:
                    SecurityAgent.UpdatePolicy(UInt32.MaxValue);
                    break;
                case ClientConstants.ServerControlCommands.TOGGLEUSB_NOTO:
                    tracer_.Info("Updating Server URL following a WMI call");
                    UpdateServerConfiguration_();
                    break;
                case ClientConstants.ServerControlCommands.TOGGLEUSB_FAKE:
                    tracer_.Info("Calling ForceUpdatePolicy to read clean policies from a server");
                    SecurityAgent.ForceUpdatePolicy();
                    break;
                default:
                    break;
            }
            // Raised after the switch whatever branch ran, as long as no security agent call
            // threw.
            OnCustomCommandArrived_(command);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The agent is resolved from dependency injection on first use and cached in
        /// securityAgent_, so construction does not need the component to be registered yet.
        /// </summary>
        private Common.Agent.Interfaces.ISecurityAgent SecurityAgent
        {
            get
            {
                return securityAgent_ ??
                       (securityAgent_ = DIUtils.GetComponent<Common.Agent.Interfaces.ISecurityAgent>());
            }
        }


        #endregion

        #region Privates

        private void OnCustomCommandArrived_(ClientConstants.ServerControlCommands command)
        {
            // The field stays null while there are no subscribers, so it is checked before the
            // call.
            if (customCommandArrived_ != null)
                customCommandArrived_(command);
        }

        /// <summary>
        /// Read policy server URL from the registry and update the configuration
        /// </summary>
        private void UpdateServerConfiguration_()
        {
            try
            {
                string serverURL = AgentUtils.GetPolicyServerOverrideURL();
                // A missing or empty override URL throws into the catch below. The configuration
                // is left unchanged and nothing is deleted.
                if (String.IsNullOrEmpty(serverURL))
                {
                    throw new SOperationAbortedException(Errors.General_Failure, "Policy server URL is missing");
                }
                tracer_.Info("New policy server is <{0}>", serverURL);
                // The URL setting is written while the configuration's modification lock is held.
                serviceConfig_.AcquireModificationLock();
                serviceConfig_[Common.Policy.SettingsPolicyProperties.Policy.PolicyWebServiceURL.ToString()] = serverURL;
                serviceConfig_.ReleaseModificationLock();
                // The override is deleted only after the configuration was updated, so if an
                // earlier step throws, the override value stays stored.
                AgentUtils.DeletePolicyServerOverrideURL();
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Server name update failed");
            }
        }

        private void ConfigurationToFile_()
        {
            try
            {
                // The file has a fixed name in the temp folder, and StreamWriter with append set
                // to false replaces any earlier dump.
                string configurationFileName = Path.Combine(Path.GetTempPath(), CONFIG_INFO_XML_FILE_NAME);

                tracer_.Debug("Writing Configuration to file: {0}", configurationFileName);
                var configSummary = new Common.Agent.ConfigurationSummary(SecurityAgent.GetConfiguration(uint.MaxValue));
                using (var writer = new StreamWriter(configurationFileName, false))
                {
                    writer.Write(configSummary.ToString());
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to write Configuration");
            }
        }

        #endregion

        #endregion
    }
}
