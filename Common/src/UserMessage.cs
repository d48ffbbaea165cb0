/*
 * Carries a MessageContext and optional extra data under a fresh Guid and the local creation time,
 * and lets one thread block in WaitUntilHandled until another calls SetHandled. The handled signal
 * is a ManualResetEvent that is excluded from serialization and recreated unsignaled by
 * OnDeserialized. A deserialized copy therefore starts out unhandled, and signalling it does not
 * release waiters on the original.
 */
using System;
using System.Threading;
using System.Runtime.Serialization;

using Caltavex.Common.Agent.Interfaces;

namespace Caltavex
{
    /// <summary>
    /// Describes a message sent from the agent to the service.
    /// </summary>
    [Serializable]
    public class UserMessage
    {
        #region CTORS

        public UserMessage( MessageContext context )
            : this(context, null)
        {
        }

        public UserMessage( MessageContext context, object additionalData )
        {
            // The indexer and ContainsItem dereference the context without checks, so a null one
            // is refused here.
            if ( context == null )
            {
                throw new ArgumentNullException( "context" );
            }

            this.id_ = Guid.NewGuid();
            this.creationDate_ = DateTime.Now;
            this.context_ = context;
            this.additionalData_ = additionalData;
            this.handledEvent_ = new ManualResetEvent(false);
        }

        #endregion


        #region Properties

        public Guid Id
        {
            get { return this.id_; }
        }

        public DateTime CreationDate
        {
            get { return this.creationDate_; }
        }

        /// <summary>
        /// Gets additional data that was provided by the creator of this instance.
        /// </summary>
        public object AdditionalData
        {
            get { return this.additionalData_; }
        }

        public MessageContext Context
        {
            get { return this.context_; }
        }

        /// <summary>
        /// Reads and writes go straight to the shared MessageContext, so changes are seen by anyone
        /// holding Context.
        /// </summary>
        public object this[string contextItemKey]
        {
            get { return this.context_[contextItemKey]; }
            set { this.context_[contextItemKey] = value; }
        }

        #endregion


        #region Methods

        public bool ContainsItem( string contextItemKey )
        {
            return this.context_.ContainsKey(contextItemKey);
        }

        public void WaitUntilHandled()
        {
            // Blocks with no timeout. Once SetHandled has run the event stays set, so this call
            // and every later one return at once.
            this.handledEvent_.WaitOne();
        }

        public void SetHandled()
        {
            this.handledEvent_.Set();
        }

        [OnDeserialized]
        private void OnDeserialized( StreamingContext context )
        {
            this.handledEvent_ = new ManualResetEvent(false);
        }
    
        #endregion


        #region Data Members

        private Guid id_;

        private DateTime creationDate_;

        private MessageContext context_;

        private object additionalData_;

       /// <summary>
        /// Will be set as soon as the message is handled.
        /// </summary>
        [NonSerialized]
        private ManualResetEvent handledEvent_;

        #endregion

    }
}
