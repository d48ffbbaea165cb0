using System;

namespace Caltavex.Common.Cluster
{
    /// <summary>
    /// Immutable record of one cluster broadcast. Every field is set once in the constructor and
    /// only read afterwards.
    /// </summary>
    public class ClusterBroadcast
    {
        #region Members
        private readonly UInt64 sequenceID_;
        private readonly string sourceNode_;
        private readonly ClusterNodeRole nodeRole_;
        private readonly string message_;
        /// <summary>
        /// The array is stored as passed and returned as is by Argument, so a change made to it by
        /// any holder is seen by every reader.
        /// </summary>
        private readonly byte[] argument_;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sequenceID">Broadcast message Seq'.</param>
        /// <param name="sourceNode">The machine name of the DM that originated the message.</param>
        /// <param name="nodeRole">The role of the DM, i.e. EC or BCS</param>
        /// <param name="message">Broadcasted message.</param>
        /// <param name="argument">serialized arguments.</param>
        public ClusterBroadcast(UInt64 sequenceID, string sourceNode, ClusterNodeRole nodeRole, string message, byte[] argument)
        {
            sequenceID_ = sequenceID;
            sourceNode_ = sourceNode;
            nodeRole_ = nodeRole;
            message_ = message;           
            argument_ = argument;
        }
        #endregion

        #region Proeprties
        /// <summary>
        /// Broadcast sequence id.
        /// </summary>
        public UInt64 SequenceID
        {
            // The sampler task keeps the largest of these it has handled and asks its data source
            // only for broadcasts after that value.
            get { return sequenceID_; }
        }

        /// <summary>
        /// The name of the machine where the DM that originated the message.
        /// </summary>
        public string SourceNode
        {
            get { return sourceNode_; }
        }

        /// <summary>
        /// Broadcasted message.
        /// </summary>
        public string Message
        {
            get { return message_; }
        }

        /// <summary>
        /// Message arguments - serialized.
        /// </summary>
        public byte[] Argument
        {
            get { return argument_; }
        }

        /// <summary>
        /// The role of the DM, i.e. EC or BCS. 
        /// </summary>
        public ClusterNodeRole NodeRole
        {
            get { return nodeRole_; }
        }
        #endregion
    }
}
