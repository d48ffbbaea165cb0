using System;
using Caltavex.Common.Events;

namespace Caltavex
{
    public class ClientProcessingException : Exception
    {
        private Caltavex.Common.Events.Event _event;

        public ClientProcessingException(Caltavex.Common.Events.Event eventObj, Exception innerException, string messageFormat, params object[] args)
            : base(String.Format(messageFormat, args), innerException)
        {
            this._event = eventObj;
        }

        /// <summary>
        /// Message arguments are typed as strings only. Use the other overload for non-string
        /// values.
        /// </summary>
        public ClientProcessingException(Caltavex.Common.Events.Event eventObj, string messageFormat, params string[] args)
            : base(String.Format(messageFormat, args))
        {
            this._event = eventObj;
        }

        public override string ToString()
        {
            // _event is not null-checked, so ToString and Message throw when the exception was
            // built with a null event.
            string id = String.Format("Error occured for Event type {0} and sequence {1}: ", _event.Id, _event[Caltavex.Common.Events.Event.Attributes.Sequence]);
            id += base.ToString();

            return id;
        }

        public Caltavex.Common.Events.Event Event
        {
            get
            {
                return this._event;
            }
            set
            {
                this._event = value;
            }
        }

        /// <summary>
        /// The event id and sequence are prefixed to the base message, so the same prefix also
        /// appears in ToString output.
        /// </summary>
        public override string Message
        {
            get
            {
                string id = String.Format("Error occured for Event type {0} and sequence {1}: ", _event.Id, _event[Caltavex.Common.Events.Event.Attributes.Sequence]);
                id += base.Message;

                return id;
            }
        }

    }
}
