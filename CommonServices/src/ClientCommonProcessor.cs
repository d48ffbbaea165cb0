using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using Caltavex.Common.Events;
using Caltavex.Utils.Xml;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Collections;

namespace Caltavex
{
    /// <summary>
    /// This class is responsible for:
    /// 1. Adding Effective policies signature to the event ( if doesnt exists the event )
    /// 2. Adding User attribute to the event ( if doesnt exists the event ) current session user name
    /// </summary>
    public class ClientCommonProcessor : IListProcessor
    {
        /// <summary>
        /// These values are attribute names read from the init element; each attribute holds a key
        /// used to look things up in config or in the info dictionary.
        /// </summary>
        public static class InitAttributes
        {
            public const string TracerKey = "tracerKey";
            public const string UserNameKey = "userNameKey";
            public const string PolicySignatureKey = "policyKey";
            public const string IdKey = "idKey";
        }

        // policy signature key in info
        private string policySigKey_;
        // userName key in info
        private string userNameKey_;
        //Id key in info
        private string idKey_;
        // tracer ref
        private Tracer tracer_;

        #region IListProcessor Members

        /// <summary>
        /// config must map the tracer key to a non-null Tracer; a null value makes Init throw
        /// ArgumentException naming that key.
        /// </summary>
        public void Init(XmlElement initElement, IDictionary<string, object> config)
        {
            string tracerKey = XmlUtils.GetAttributeValue(initElement, InitAttributes.TracerKey, true);

            userNameKey_ = XmlUtils.GetAttributeValue(initElement, InitAttributes.UserNameKey, true);

            policySigKey_ = XmlUtils.GetAttributeValue(initElement, InitAttributes.PolicySignatureKey, true);

            idKey_ = XmlUtils.GetAttributeValue(initElement, InitAttributes.IdKey, true);

            tracer_ = (Tracer)config[tracerKey];
            string format = "config[{0}] = null";
            if (tracer_ == null)
            {
                throw new ArgumentException(String.Format(format, tracerKey));
            }
        }

        /// <summary>
        /// info must be an IDictionary whose three values are strings or null, and every element
        /// must be an Event, or the casts throw. Attributes already on an event are never
        /// overwritten, and a null value is never written.
        /// </summary>
        public bool Process(IList elements, object info)
        {
            // info is a hash, with Id, user and signature
            IDictionary infoDictionary = (IDictionary)info;
            string policySignature = (string)infoDictionary[policySigKey_];
            string user = (string)infoDictionary[userNameKey_];
            string id = (string)infoDictionary[idKey_];
            foreach (Event ev in elements)
            {
                // if we have identifer and incident doesnt have id, than set it
                if (!ev.Contains(Event.Attributes.SecurityIncidentIdentifier) && (id != null))
                {
                    ev[Event.Attributes.SecurityIncidentIdentifier] = id;
                    tracer_.Debug("Event Type {0}, added id attribute '{1}'", ev.Id, id);
                }

                // add policy signature, if exiest
                if (!ev.Contains(Event.Attributes.EffectivePolicies) && (policySignature != null))
                {
                    ev[Event.Attributes.EffectivePolicies] = policySignature;
                    // Whether id is present only changes the trace text, not what is written.
                    if (id == null)
                        tracer_.Debug("Event Type {0}, added policy signature attribute '{1}'",
                                        ev.Id, policySignature);
                    else
                        tracer_.Debug("Event Type {0}, Id {1}, added policy signature attribute '{2}'",
                                        ev.Id, id, policySignature);
                }
                // Add user, if exiest
                if (!ev.Contains(Event.Attributes.User) && (user != null))
                {
                    ev[Event.Attributes.User] = user;
                    if (id == null)
                        tracer_.Debug("Event Type {0}, added user attribute '{1}'",
                                        ev.Id, user);
                    else
                        tracer_.Debug("Event Type {0}, Id {1}, added user attribute '{2}'",
                                        ev.Id, id, user);
                }

            }
            // The result is always true, whatever the input.
            return true;
        }

        #endregion
    }
}
