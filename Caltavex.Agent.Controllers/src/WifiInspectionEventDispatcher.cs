/*
 * Fills WiFi-scoped events with attributes copied from an incident's context, as a specialization
 * of the base inspection dispatcher. AddToEvent_ reads the first incident entry's context, and
 * AddContextIfExists_ writes each known parameter under the event attribute that ParamToAttribute_
 * chooses. Missing parameters are skipped, except authentication and encryption, which fall back
 * to Open and Off.
 */
using System;
using Caltavex.Utils.Trace;
using Caltavex.Common.Events;
using Caltavex.Common.Policy;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
	/// <summary>
	/// WiFi event Inspection.
	/// </summary>
	public class WifiInspectionEventDispatcher : BaseInspectionEventDispatcher
	{
        public WifiInspectionEventDispatcher(IEventsDispatcher eventsDispatcher, Tracer tracer)
			: base(eventsDispatcher, tracer)
		{			
		}

        protected override Event.Scopes GetEventScope_()
        {
            return Event.Scopes.WiFi;
        }
        
        protected override void AddToEvent_(AgentIncidentInfo incident, Event eve)
        {
            // Only the first incident entry's context is read, so the incident must hold at least
            // one entry.
            Context context = ((IncidentInfo)incident).Incident[0].Context;

            // Sequence is always set to "-1", whatever the context holds.
            eve[Event.Attributes.Sequence] = Convert.ToString(-1);
            AddContextIfExists_(eve, context, "Port", null);
            AddContextIfExists_(eve, context, "LinkType", null);
            AddContextIfExists_(eve, context, "SSID", null);
            AddContextIfExists_(eve, context, "MACAddress", null);
            AddContextIfExists_(eve, context, "Authentication", Convert.ToString((int)WifiAuthTypes.Open));
            AddContextIfExists_(eve, context, "Encryption", Convert.ToString((int)WifiEncryptTypes.Off));
        }

        private void AddContextIfExists_(Event ev, Context context, string param, string defaultValue)
        {
            if (context.Contains(param))
            {
                // Only the first value of the parameter's list is copied.
                ev[ParamToAttribute_(param)] = context[param][0];                
            }
            else if (defaultValue != null)
            {
                ev[ParamToAttribute_(param)] = defaultValue;
            }
        }

        /// <summary>
        /// Any parameter name without a case throws, so a new context key must also be mapped here;
        /// LinkType is stored as BuiltinGroup.
        /// </summary>
        private string ParamToAttribute_(string param)
        {
            switch (param)
            {
                case "Port":
                    return Event.Attributes.Port;
                case "LinkType":
                    return Event.Attributes.BuiltinGroup;
                case "SSID":
                    return Event.Attributes.SSID;
                case "MACAddress":
                    return Event.Attributes.MAC;
                case "Authentication":
                    return Event.Attributes.NetworkAuth;
                case "Encryption":
                    return Event.Attributes.NetworkEncrypt;
                default:
                    throw new Exception("Context parameter does not exist in Wifi " + param);
            }
        }
	}
}
