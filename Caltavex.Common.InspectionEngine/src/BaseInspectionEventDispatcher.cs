using System;
using Caltavex.Common.Events;
using Caltavex.Common.Policy;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    using Context = Common.Policy.Inspector.Context;

    /// <summary>
    /// An abstract class that exposes an interface to sending incidents
    /// </summary>
    public abstract class BaseInspectionEventDispatcher : IInspectionEventDispatcher
    {
        protected IEventsDispatcher eventDispatcher_;
        protected Tracer tracer_;

        /// <summary>
        /// Constructor
        /// </summary>
        protected BaseInspectionEventDispatcher(IEventsDispatcher eventDispatcher, Tracer tracer)
        {
            eventDispatcher_ = eventDispatcher;
            tracer_ = tracer;
        }

        /// <summary>
        /// Sends an event to the events system
        /// </summary>
        /// <param name="incident">An incident containing the event and scope to be sent</param>
        public void SendEvent(AgentIncidentInfo incident)
        {
            // No event is dispatched when the decision has no event action.
            if ((incident.SecurityDecision.Events == EventActions.Ignore) ||
                (incident.SecurityDecision.Events == EventActions.NotDefined))
                return;

            // Only the first incident entry's context is read, so Incident must contain at least
            // one entry.
            var context = incident.Incident[0].Context;

            // When the action maps to the same inspection result as the previous one, no event is
            // raised, which avoids repeating the same incident.
            if (context.Contains("LastInspectionResult") && NoChangeInResult_(context, incident))
                return;

            var eve = new Event(SecurityActionToEventId_(incident.SecurityDecision.Action), GetEventScope_());

            string userName = null;
            // ActiveUser takes precedence over User; when neither key exists the event is
            // dispatched with a null user name.
            if (context.Contains("ActiveUser"))
                userName = context["ActiveUser"][0];
            else if (context.Contains("User"))
                userName = context["User"][0];

            // Subclasses add their source-specific fields before the event is dispatched.
            AddToEvent_(incident, eve);
            Dispatch_(eve, userName, incident.SecurityDecision.Events);
        }

        /// <summary>
        /// Send the event.
        /// </summary>
        protected virtual void Dispatch_(Event eve, string userName, EventActions action)
        {
                eventDispatcher_.Dispatch(eve, null, action, userName);
        }

        /// <summary>
        /// Adds to the event the parameters that are relevant to the agent source type
        /// </summary>
        /// <param name="incident">the incident to send</param>
        /// <param name="eve">an event details object</param>
        protected abstract void AddToEvent_(AgentIncidentInfo incident, Event eve);

        /// <summary>
        /// detects if the incident is different from the last inspection result
        /// </summary>
        /// <param name="context">the context</param>
        /// <param name="incident">incident info</param>
        /// <returns>true if incident is the same as last inspection result, false otherwise</returns>
        private bool NoChangeInResult_(Context context, AgentIncidentInfo incident)
        {
            string lastResultString = context.GetSingleValue("LastInspectionResult");

            InspectionReturnValues prevInspectionResult;
            try
            {
                // An unparseable stored result is traced and treated as a change, so the event is
                // still sent.
                prevInspectionResult = (InspectionReturnValues)Enum.Parse(typeof(InspectionReturnValues), lastResultString);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Error parsing last inspection result: {0}", lastResultString);
                return false;
            }

            var currentInspectionResult =
                SecurityAnalyzer.SecurityActionToInspectionReturnValue(incident.SecurityDecision.Action, incident.Channel);
            
            tracer_.Info("Last result: {0} Current result: {1}",
                               prevInspectionResult, currentInspectionResult);

            if (prevInspectionResult == currentInspectionResult)
                // same action - do not descalate the evnet
                return true;

            return false;
        }

        /// <summary>
        /// Returns the event scope this dispatcher works on
        /// </summary>
        /// <returns>the event scope this dispatcher works on</returns>
        protected abstract Event.Scopes GetEventScope_();

        /// <summary>
        /// Converts the current action to the event it represents
        /// </summary>
        /// <param name="action">current security action</param>
        /// <returns>Event Id that fits the action</returns>
        private static Event.Ids SecurityActionToEventId_(SecurityActions action)
        {
            switch (action)
            {
                case SecurityActions.Allow:
                case SecurityActions.AllowAndShadow:
                    return Event.Ids.ClientAllowed;

                case SecurityActions.Block:
                    return Event.Ids.ClientBlocked;

                case SecurityActions.ReadOnly:
                    return Event.Ids.ClientReadOnly;

                case SecurityActions.Restrict:
                    return Event.Ids.ClientRestricted;

                case SecurityActions.Encrypt:
                    return Event.Ids.ClientAllowedEncrypted;

                case SecurityActions.AskUserProceed:
                    return Event.Ids.ClientAskUserProceed;

                case SecurityActions.AskUserAbort:
                    return Event.Ids.ClientAskUserAbort;

                case SecurityActions.ClassifyProceed:
                    return Event.Ids.ClientClassifyProceed;

                case SecurityActions.ClassifyAbort:
                    return Event.Ids.ClientClassifyAbort;

                case SecurityActions.EncryptFileProceed:
                    return Event.Ids.ClientEncryptFileProceed;

                case SecurityActions.EncryptFileAbort:
                    return Event.Ids.ClientEncryptFileAbort;

                default:
                    // Actions without a mapping are reported as Block events.
                    return Event.Ids.ClientBlocked;
            }
        }



    }
}
