/*
 * Declares how messages reach end users: the Display methods return nothing, while the Send
 * methods return a MessageContext, and each form exists with and without a user session id.
 */
using Caltavex.Utils;

using Caltavex.Common.Policy;
using Caltavex.Common.Agent.Interfaces;

namespace Caltavex {
    public interface IEndUserMessageHandler {
        void DisplayMessage(uint userSessionId, MessageContext msgContext);
        void DisplayMessage(MessageContext msgContext);
        MessageContext SendMessage(uint userSessionId, MessageContext msgContext);
        MessageContext SendMessage(MessageContext msgContext);
        void DisplayAdminMessage(AdminMessageTypes messageType, params object[] messageParameters);
        MessageContext SendAdminMessage(AdminMessageTypes messageType, params object[] messageParameters);
        void PerformAction(SimonUserActions actionType, params object[] actionParameters);
        /// <summary>
        /// Returns a SecuredObject hosted in a user session, chosen by type details, with an
        /// overload that names the session.
        /// </summary>
        SecuredObject GetUserSessionHostedObject(Caltavex.Utils.ReflectionUtils.TypeDetails type);
        SecuredObject GetUserSessionHostedObject(uint userSessionId, Caltavex.Utils.ReflectionUtils.TypeDetails type);
    }
}
