using System;
using System.Collections;
using System.Collections.Generic;
using Caltavex.Utils.Trace;
using Caltavex.Common.Events;

namespace Caltavex
{
    public class ClientEventProcessor : BaseEventProcessor
    {
        public ClientEventProcessor(Tracer tracer)
            : base(tracer)
        {            
        }

        /// <summary>
        /// This critical method is used to process events. 
        /// </summary>
        /// <param name="eventsList"></param>
        public void ProcessEvents(IList eventsList, IDictionary additionalData)
        {
            if (eventsList == null)
            {
                throw new ArgumentNullException ("eventsList");
            }

            // eventProcessors_ is inherited from BaseEventProcessor. Only a null list is rejected;
            // an empty list is passed on.
            eventProcessors_.Process(eventsList, additionalData);
        }

        #region Initializtion Attributes

        /// <summary>
        /// These keys name the entries expected in the initialization data passed to the processor.
        /// </summary>
        public abstract class InitKeys
        {
            public const string POLICY_KEY = "policy";
            public const string USER_KEY = "username";
            public const string TRACER_KEY = "tracer";
            public const string ID_KEY = "id";
        }

        #endregion
    }
}
