using Caltavex.Utils;
using Caltavex.Common.Policy;
using Caltavex.Utils.Exceptions;

namespace Caltavex.Common.Agent.Interfaces
{
    /// <summary>
    /// Contract for the agent's client side, through which the service reaches the user's session
    /// to show messages, run actions and take configuration changes.
    /// </summary>
    public interface ISecurityAgentClient
    {
        /// <summary>
        /// Shows a Message window to the user, waiting for user action and returning the action's context
        /// </summary>
        MessageContext ShowMessage(MessageContext msgCtx);

        /// <summary>
        /// Shows a Message window to the user, Not waiting for user action
        /// </summary>
        void DisplayMessage(MessageContext msgCtx);

        /// <summary>
        /// Performs an action on the client. i.e. open file browser..
        /// </summary>
        void PerformAction(SimonUserActions actionType, object[] actionParameters);

        /// <summary>
        /// Gets current proxy Id
        /// </summary>
        string ProxyId { get; }

        /// <summary>
        /// Notifies On Configuration Updates
        /// </summary>
        void ConfigurationUpdated(string messageCenterConfig);

        /// <summary>
        /// Determine the visibilty level of the Caltavex tray icon
        /// </summary>
        SettingsPolicyProperties.TrayIconVisibility VisibilityLevel { set; }

        /// <summary>
        /// Get SecuredObject for the user session.
        /// In case of our Service, will return UserSession hosted object
        /// </summary>
        SecuredObject GetUserSessionHostedObject(ReflectionUtils.TypeDetails type);
    }
}
