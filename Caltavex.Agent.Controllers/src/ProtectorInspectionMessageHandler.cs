namespace Caltavex
{
    using Caltavex.Common.Agent.Interfaces;
    using Caltavex.Common.Policy;
    using Caltavex.Common.Policy.Inspector;
    using Caltavex.Utils.Trace;
    
    /// <summary>
    /// Handles a single message between Protector and Controller.
    /// </summary>
    public class ProtectorInspectionMessageHandler : BaseInspectionMessageHandler
    {
        /// <summary>
        /// Initializes a new instance of the ProtectorInspectionMessageHandler class.
        /// </summary>
        /// <param name="messageHander">The message handler.</param>
        /// <param name="tracer">The tracer.</param>
        public ProtectorInspectionMessageHandler(
            IEndUserMessageHandler messageHander,
            Tracer tracer)
            : base(messageHander, tracer)
        {
        }

        /// <summary>
        /// Add the additional details to the message context.
        /// </summary>
        /// <param name="incident">The agent incident.</param>
        /// <param name="ctx">The inspection context.</param>
        /// <param name="msgCtx">The message context to be completed with additional info.</param>
        protected override void AddToMessageContext_(AgentIncidentInfo incident, Context ctx, ref MessageContext msgCtx)
        {
            // The tray icon source is stored as the enum member's name string, so whatever reads
            // it must compare by that text rather than by the enum value.
            msgCtx[MessageContextItems.TrayIconSource] = TrayIconSources.File.ToString();
            // The scope is a fixed literal, set the same for every incident and context, since
            // neither parameter is read here.
            msgCtx[MessageContextItems.Scope] = "Simon";
        }

        /// <summary>
        /// Processes the results; nothing is done for this handler.
        /// </summary>
        /// <param name="incident">The agent incident.</param>
        /// <param name="resultCtx">The result context.</param>
        /// <param name="result">The result values.</param>
        protected override void ProcessResult_(AgentIncidentInfo incident, MessageContext resultCtx, string result)
        {
        }

        /// <summary>
        /// Checks the condition to send admin message on message notification.
        /// </summary>
        /// <param name="ctx">The message context of the administrator server message.</param>
        /// <param name="messageType">Type of the message interactions.</param>
        /// <returns>
        /// Always false.
        /// </returns>
        protected override bool ShouldSendAdminMessage(Context ctx, InspectionMessageType messageType)
        {
            // Returning false for every message type means this handler never forwards any
            // inspection message to the administrator server, whatever the incident.
            return false;
        }
    }
}
