/*
 * Event data holding a message context and an interactive flag, both fixed at construction, plus a
 * writable returned context.
 */
using Caltavex.Common.Agent.Interfaces;

namespace Caltavex
{
    public class SimonMessageCallbackEventArgs
    {
        private MessageContext msgContext_;
        private bool interactive_;
        private MessageContext returnedMessageContext_;

        public SimonMessageCallbackEventArgs(MessageContext msgContext, bool interactive)
        {
            msgContext_ = msgContext;
            interactive_ = interactive;
        }

        public MessageContext MessageContext
        {
            get { return msgContext_; }
        }

        public bool Interactive
        {
            get { return interactive_; }
        }

        /// <summary>
        /// The only writable member; it stays null unless something sets it after construction, so
        /// readers must expect null.
        /// </summary>
        public MessageContext ReturnedMessageContext
        {
            get { return returnedMessageContext_; }
            set { returnedMessageContext_ = value; }
        }
    }
}
