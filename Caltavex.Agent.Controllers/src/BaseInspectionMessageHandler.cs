using System;
using System.Text;
using System.Diagnostics;

using Caltavex.Utils.Trace;
using Caltavex.Common.Events;
using Caltavex.Common.Policy;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.DataInspector;

namespace Caltavex
{
    /// <summary>
    /// Base class of Message Handlers for different agents subscribed to Inspection
    /// </summary>
    public abstract class BaseInspectionMessageHandler : IInspectionMessageHandler
    {
        #region private members
        private const UInt32 BROADCAST_SESSION_ID = 999; // we need to supply value we're supposed to ignore...

        /// <summary>
        /// Handles calling the plugin for displaying inspection messages
        /// </summary>
        private IEndUserMessageHandler messageHandler_;
        #endregion

        #region protected members
        /// <summary>
        /// class member for trace - with name of the concrete agent
        /// </summary>
        protected Tracer tracer_;
        #endregion

        #region public methods
        /// <summary>
        /// Constructor for  BaseInspectionMessageHandler
        /// </summary>
        /// <param name="messageHander">handle for plugin for displaying messages to user</param>
        /// <param name="tracer">agent's tracer</param>
        public BaseInspectionMessageHandler(IEndUserMessageHandler messageHander, Tracer tracer)
        {
            messageHandler_ = messageHander;
            this.tracer_ = tracer;
        }

        /// <summary>
        /// Displays a message to the user according to messages type (Inspection/informative) - will send the message only if it receives a valid session ID
        /// </summary>
        /// <param name="context">incident context</param>
        /// <param name="incident">incident info</param>
        /// <param name="message">message to be displayed</param>
        /// <param name="messageType">type of message to display</param>
        /// <returns>true if the decision not changed by the client</returns>
        public bool DisplayMessage(Caltavex.Common.Policy.Inspector.Context context, AgentIncidentInfo incident, string message, InspectionMessageType messageType)
        {
            if (messageType == InspectionMessageType.IncidentOccurred)
            {
                return DisplayInspectionMessage_(context, incident, message);
            }
            else
            {
                return DisplayAdminMessage_(incident, context, messageType);
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Displays administrative messages to the user
        /// </summary>
        /// <param name="incident">incident info</param>
        /// <param name="context">trigerring context</param>
        /// <param name="messageType">type of informative message</param>
        /// <returns>true if the message was sent</returns>
        private bool DisplayAdminMessage_(AgentIncidentInfo incident, Caltavex.Common.Policy.Inspector.Context context, InspectionMessageType messageType)
        {
            // context should have user info
            if (context == null)
            {
                return false;
            }

            MessageContext msgCtx = new MessageContext();
            msgCtx[MessageContextItems.AdminMessageType] = messageType.ToString();
            msgCtx[MessageContextItems.Scope] = Caltavex.Common.Events.Event.Scopes.Data.ToString();

            // Scope and admin type are filled in before this check, but the context is dropped
            // unless the subclass allows this message type.
            if (ShouldSendAdminMessage(context, messageType) == true)
            {
                msgCtx[MessageContextItems.TransactionId] = incident.GUID;

                // 999 is the sentinel for "no session known"; a context without
                // WindowsSessionIdInt32 yields it, and the message then goes to the session-less
                // overload.
                UInt32 sessionId = GetSessionID_(context);
                // need to send the right target session id
                if (sessionId != BROADCAST_SESSION_ID)
                {
                    msgCtx[MessageContextItems.WindowsSessionId_Uint] = sessionId;
                    messageHandler_.DisplayMessage(sessionId, msgCtx); // non blocking call
                } else
                    messageHandler_.DisplayMessage(msgCtx);
                
                // Returning true means only that the message was handed off; the display call does
                // not wait, so nothing about the user's reaction is known here.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Displays inspection messages to the user
        /// </summary>
        /// <param name="context">Triggering context</param>
        /// <param name="incident">Incident info</param>
        /// <param name="message">Message to display</param>
        /// <returns>true if incident decision hasn't changed</returns>
        private bool DisplayInspectionMessage_(Caltavex.Common.Policy.Inspector.Context context, AgentIncidentInfo incident, string message)
        {
            tracer_.Info("Displaying inspection message: {0}", message);
            MessageContext msgCtx = new MessageContext();
            uint sessionId;
            // The shared fields go in first so that the agent-specific fields added next overwrite
            // any key with the same name.
            AddCommonToMessageContext_(context, ref msgCtx, out sessionId);
            AddToMessageContext_(incident, context, ref msgCtx);

            // Save the decision made by the policy before the user (if needed) changes it
            SecurityDecision decision = incident.SecurityDecision;
            msgCtx[MessageContextItems.SecurityAction] = decision.Action.ToString();

            // A message is needed to show a dialog; with none, the outcome depends on the current
            // action alone and no dialog is raised.
            if (!string.IsNullOrEmpty(message))
            {
                msgCtx[MessageContextItems.IdentificationKey] = WindowTemplate.RetrieveIdentifierValue(message, MessageContextItems.IdentificationKey).ToString();
            }
            else
            {
                // allow this to continue regardless of message - it doesn't necessarily need to be displayed
                if ((decision.Action == SecurityActions.AskUserProceed) || (decision.Action == SecurityActions.AskUserAbort) || (decision.Action == SecurityActions.Allow))
                {
                    tracer_.Info("Incident arrived for security action {0} with no message, continuing.", decision.Action);
                    return true;
                }
                if (decision.Action == SecurityActions.EncryptFile)
                {
                    tracer_.Info("No message should be displayed for EncryptFile - continuing.");
                    // Encryption goes ahead without asking, because there is no message to confirm
                    // it with.
                    decision.Action = SecurityActions.EncryptFileProceed;
                    return true;
                }
                // Any other action with no message is blocked, so a missing message never leaves
                // an open prompt as the outcome.
                tracer_.Error("Message for security action {0} arrived with no messages, setting decision to block.", decision.Action);
                decision.Action = SecurityActions.Block;
                return true;
            }

            // If the message center throws, the incident is blocked and the subclass never sees a
            // result.
            MessageContext resultCtx = null;
            try
            {
                if (sessionId == BROADCAST_SESSION_ID)
                    resultCtx = messageHandler_.SendMessage(msgCtx);
                else
                    resultCtx = messageHandler_.SendMessage(sessionId, msgCtx);
            }
            catch (Exception dException)
            {
                tracer_.Error(dException, "Failed to call message center send message");
                decision.Action = SecurityActions.Block;
                return true;
            }

            return ProcessUserMessageResult_(msgCtx, resultCtx, incident);
        }

        /// <summary>
        /// Adds all common fields to messages context
        /// </summary>
        /// <param name="ctx">rule enforcement context</param>
        /// <param name="msgCtx">message context</param>
        /// <param name="sessionId">the active session Id</param>
        private void AddCommonToMessageContext_(Caltavex.Common.Policy.Inspector.Context ctx, ref MessageContext msgCtx, out uint sessionId)
        {
            // The same sentinel test as in the admin path; the session id is added only when it
            // names a real session.
            sessionId = GetSessionID_(ctx);
            if (sessionId != BROADCAST_SESSION_ID)
            {
                msgCtx[MessageContextItems.WindowsSessionId_Uint] = sessionId;
            }

            // add all items from the context to the message context
            if (ctx.Contains("WindowHandleInt32"))
            {
                int windowHandle = (int)ctx.GetNonString("WindowHandleInt32");
                msgCtx[MessageContextItems.ParentWindowHandle_Int] = windowHandle;
            }
            else if (ctx.Contains("ProcessIdInt32"))
            {
                int processId = (int)ctx.GetNonString("ProcessIdInt32");
                // this is an important fallback - for some contexts, window handle is not available, but process ID is
                try
                {
                    Process process = Process.GetProcessById(processId);
                    // A process with no visible main window reports IntPtr.Zero, and then no
                    // parent handle is set.
                    if (process != null && process.MainWindowHandle != IntPtr.Zero)
                    {
                        msgCtx[MessageContextItems.ParentWindowHandle_Int] = process.MainWindowHandle.ToInt32();
                    }
                }
                catch
                {
                    // if that fails - no window title/icon - won't fail send message though.
                }
            }

            StringBuilder sb;
            // Every context key is copied with its values joined by ';', for example "a","b"
            // becomes "a;b". Keys set earlier with the same name are overwritten by this copy.
            foreach (string key in ctx.Keys)
            {
                sb = new StringBuilder();
                foreach (string value in ctx[key])
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(';');
                    }
                    sb.Append(value);
                }
                msgCtx[key] = sb.ToString();
            }
        }

        /// <summary>
        /// Extracts the interactive session ID for messages to be sent to - 
        /// </summary>
        /// <param name="ctx">event context</param>
        /// <returns>the session id - BROADCAST_SESSION_ID if none available</returns>
        private UInt32 GetSessionID_(Caltavex.Common.Policy.Inspector.Context ctx)
        {
            UInt32 sessionId;
            if (ctx != null && ctx.Contains("WindowsSessionIdInt32"))
            {
                sessionId = Convert.ToUInt32(ctx.GetNonString("WindowsSessionIdInt32"));
            }
            else
            {
                // A null context or one without a session id falls back to the broadcast sentinel.
                sessionId = BROADCAST_SESSION_ID;  // invalid Id to reseive messages
            }
            return sessionId;
        }

        /// <summary>
        /// Process the results of sending a user-interactive inspection message
        /// </summary>
        /// <param name="msgCtx">context that was sent as part of the message</param>
        /// <param name="resultCtx">context that was received as the result of the message</param>
        /// <param name="incident">Incident Info</param>
        /// <return>true if we should continue processing using the current security action, false to allow the message handler to override the action</return>
        private bool ProcessUserMessageResult_(MessageContext msgCtx, MessageContext resultCtx, AgentIncidentInfo incident)
        {
            SecurityDecision decision = incident.SecurityDecision;
            // Assume NOK happened when resultCtx is null - otherwise it would display IncidentInfo. 
            if (resultCtx == null)
            {
                decision.Action = SecurityActions.Block;
                return true;
            }

            // A missing DialogResult comes through as empty, and the subclass treats empty as a
            // failed dialog.
            string dlgResult = string.Empty;
            if (resultCtx.ContainsKey(MessageContextItems.DialogResult_String))
            {
                dlgResult = (string)resultCtx[MessageContextItems.DialogResult_String];
            }

            ProcessResult_(incident, resultCtx, dlgResult);
            // Only Cancel returns false; every other answer, including empty, returns true.
            if (dlgResult == "Cancel")
            {
                return false;
            }
            return true;
        }
        #endregion

        #region protected methods
        /// <summary>
        /// This should be implemented by deriving class to decide whether an admin message should be sent
        /// This will depend on the agent and the context
        /// </summary>
        /// <param name="context">context in which we may decide to display an admin message</param>
        /// <param name="messageType">message type we may send</param>
        /// <returns>true iff we should send this type of an admin message</returns>
        protected abstract bool ShouldSendAdminMessage(Caltavex.Common.Policy.Inspector.Context context, InspectionMessageType messageType);

        /// <summary>
        /// This should be overridden by deriving class to add agent specific fields to message context
        /// </summary>
        /// <param name="incident">Incident info</param>
        /// <param name="ctx">Triggering context</param>
        /// <param name="msgCtx">Message context to be filled by the implementation</param>
        protected abstract void AddToMessageContext_(AgentIncidentInfo incident, Caltavex.Common.Policy.Inspector.Context ctx, ref MessageContext msgCtx);

        /// <summary>
        /// This should be overridden by deriving classes to handle result and set incident info accordingly
        /// </summary>
        /// <param name="incident">Incident info</param>
        /// <param name="resultCtx">Context resulting of the user message</param>
        /// <param name="result">Dialog result</param>
        protected abstract void ProcessResult_(AgentIncidentInfo incident, MessageContext resultCtx, string result);
        #endregion
    }
}
