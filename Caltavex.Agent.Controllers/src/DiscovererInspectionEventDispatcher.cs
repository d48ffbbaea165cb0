using Caltavex.Common.Events;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    /// <summary>
    /// Sends the incidents that the discovery scan finds, as Data events naming the scanned file,
    /// with the shadow copies the monitoring level asks for.
    /// </summary>
    public class DiscovererInspectionEventDispatcher : ShadowedInspectionEventDispatcher
    {
        public DiscovererInspectionEventDispatcher(IEventsDispatcher eventsDispatcher, IRawBytesRepository rawBytesRepository, Tracer tracer)
            : base(eventsDispatcher, rawBytesRepository, tracer)
        {
        }

        protected override Event.Scopes GetEventScope_()
        {
            return Event.Scopes.Data;
        }

        protected override void AddToEvent_(AgentIncidentInfo incident, Event eve)
        {
            base.AddToEvent_(incident, eve);
            Context context = incident.Incident[0].Context;
            if (context.Contains("IncidentDestination"))
            {
                eve[Event.Attributes.DiscoveryFilePath] = context.GetSingleValue("IncidentDestination");
            }
        }
    }
}
