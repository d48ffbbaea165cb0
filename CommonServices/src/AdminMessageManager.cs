using System;
using System.Diagnostics;

using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.Policy;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    /// <summary>
    /// This builds a MessageContext for each admin message type and hands it to the display or send
    /// callback that the owner supplies.
    /// </summary>
    public class AdminMessageManager
    {
        public delegate void DisplayMessageToAllUsersDelegate(MessageContext msgContext);
        public delegate MessageContext SendMessageToAllUsersDelegate(MessageContext msgContext);

        private const int WINDOWS_SESSION_ID_PARAMETER_INDEX = 5;

        public AdminMessageManager(DisplayMessageToAllUsersDelegate displayMessageCallback, SendMessageToAllUsersDelegate sendMessageCallback, Tracer tracer)
        {
            displayMessageCallback_ = displayMessageCallback;
            sendMessageCallback_ = sendMessageCallback;
            tracer_ = tracer;
        }

        #region Public Methods

        /// <summary>
        /// Send administrative message to agent in session zero (main desktop)
        /// </summary>
        /// <param name="messageType">Constant of the message type</param>
        /// <param name="messageParameters">Array of parameters for the text message</param>
        public void DisplayAdminMessage(AdminMessageTypes messageType, params object[] messageParameters)
        {
            tracer_.Debug("Displaying message of type {0} to user", messageType);
            MessageContext msgContext = SetMessageContext_(messageType, messageParameters);
            displayMessageCallback_(msgContext);
        }

        /// <summary>
        /// Send administrative message to agent in session zero (main desktop)
        /// </summary>
        /// <param name="messageType">Constant of the message type</param>
        /// <param name="messageParameters">Array of parameters for the text message</param>
        public MessageContext SendAdminMessage(AdminMessageTypes messageType, params object[] messageParameters)
        {
            tracer_.Info("Sending message of type {0} to user", messageType);
            MessageContext msgContext = SetMessageContext_(messageType, messageParameters);
            return sendMessageCallback_(msgContext);
        }
        #endregion
        #region Private Methods
        /// <summary>
        ///  Set message context according to AdminMessageType
        /// </summary>
        /// <param name="messageType">Message type</param>
        /// <param name="messageParameters">Array of parameters of the message</param>
        /// <returns> Message context</returns>
        private MessageContext SetMessageContext_(AdminMessageTypes messageType, object[] messageParameters)
        {
            MessageContext msgContext = SetBaseContext_(messageType);
            // Message types not listed here get only the base scope and type fields.
            switch (messageType)
            {
                case AdminMessageTypes.SuspendProtection:
                    // The first parameter must be boxed as a long; any other boxed type makes this
                    // unboxing cast throw.
                    msgContext[MessageContextItems.Duration] = (long)messageParameters[0];
                    break;
                case AdminMessageTypes.SENT_TO_DEVICE_STOP:
                case AdminMessageTypes.RECEIVED_FROM_DEVICE_STOP:
                case AdminMessageTypes.SENT_TO_DEVICE_COMPLETE:
                case AdminMessageTypes.RECEIVED_FROM_DEVICE_COMPLETE:
                    msgContext[MessageContextItems.TransactionId] = messageParameters[0];
                    break;
                case AdminMessageTypes.BLOCK:
                case AdminMessageTypes.READ_ONLY:
                case AdminMessageTypes.ENCRYPT:
                case AdminMessageTypes.NO_ENCRYPTION:
                case AdminMessageTypes.ALLOW:
                case AdminMessageTypes.ALERT:
                case AdminMessageTypes.SAVE_BACKUP_DATA:
                    // The device message types need at least four parameters, in the order name,
                    // port, type and extra text.
                    msgContext[MessageContextItems.DeviceName] = messageParameters[0];
                    msgContext[MessageContextItems.DevicePort] = messageParameters[1];
                    msgContext[MessageContextItems.DeviceType] = messageParameters[2];
                    string str = Convert.ToString(messageParameters[3]);
                    // An empty or null fourth parameter leaves SecretParams unset rather than
                    // storing an empty string.
                    if (!String.IsNullOrEmpty(str))
                    {
                        msgContext[MessageContextItems.SecretParams] = str;
                    }
                    //In WinXP we don't have parameter in messageParameters
                    //and in Win7 we do, so we should handle it here
                    //For this is not user storm case
                    if (messageParameters.Length > WINDOWS_SESSION_ID_PARAMETER_INDEX)
                    {
                        msgContext[MessageContextItems.WindowsSessionId_Uint] = Convert.ToUInt32(messageParameters[WINDOWS_SESSION_ID_PARAMETER_INDEX]);
                    }
                    break;
            }
            return msgContext;
        }

        /// <summary>
        /// Set base message context that is not depend on message type
        /// </summary>
        /// <param name="messageType">Message type</param>
        /// <returns> Message context</returns>
        private MessageContext SetBaseContext_(AdminMessageTypes messageType)
        {
            var context = new MessageContext();
            // Every message is marked with the GUI scope and carries its type name as a string.
            context[MessageContextItems.Scope] = Common.Events.Event.Scopes.GUI.ToString();
            context[MessageContextItems.AdminMessageType] = messageType.ToString();
            return context;
        }
        #endregion Private Methods

        #region Members
        private DisplayMessageToAllUsersDelegate displayMessageCallback_;
        private SendMessageToAllUsersDelegate sendMessageCallback_;
        Tracer tracer_;
        #endregion Members
    }
}
