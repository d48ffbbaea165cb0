/*
 * Polls a cluster broadcast store on a schedule and relays broadcasts raised by other nodes to
 * this node's message broadcaster. The task is set up either by the full constructor or by Init,
 * which resolves each dependency by using an XML attribute value as a key into the config
 * dictionary. Both paths end in Init_, which also seeds the read position from the store, so
 * Execute must only run after one of them. Each Execute fetches broadcasts from the current
 * position, relays those not raised by this node in this role, and then saves the new position
 * both in the node store and in sequenceId_.
 */
using System;
using System.Collections.Generic;
using Caltavex.Utils.Trace;
using System.Xml;
using Caltavex.Utils.Xml;
using Caltavex.Utils.Scheduler;
using Caltavex.Utils.Broadcast;

using System.Diagnostics;

namespace Caltavex.Common.Cluster
{
    /// <summary>
    /// Scheduled task with two ways to construct it; the parameterless constructor leaves every
    /// field unset until Init is called.
    /// </summary>
    public class ClusterBroadcastSamplerTask : IInitializableScheduledTask
    {
        #region Members

        private Tracer tracer_;

        private IClusterBroadcastDataSource messagesDS_;
        private IClusterNodeDataSource nodesDS_;
        private IMessageBroadcaster messageBroadcaster_;

        private string serverNode_;
        private ClusterNodeRole serverRole_;

        /// <summary>
        /// Read position passed to GetUnsentBroadcasts; set by Init_ and moved forward only by
        /// Execute.
        /// </summary>
        private UInt64 sequenceId_;

        private string name_;

        /// <summary>
        /// Cached process-wide label built on first read of InstanceID.
        /// </summary>
        private static string instanceId_;


        #endregion

        #region Properties

        /// <summary>
        /// The unique name of the task
        /// </summary>
        public string Name
        {
            get { return name_; }
        }

        #endregion

        #region static

        public static string InstanceID
        {
            get
            {
                if (string.IsNullOrEmpty(instanceId_))
                {
                    // Includes the current process ID, so tasks in different processes get
                    // different labels.
                    instanceId_ = string.Format("ClusterBroadcastSamplerTask[{0}]", Process.GetCurrentProcess().Id);
                }

                return instanceId_;
            }
        }

        #endregion

        #region initialization

        /// <summary>
        /// Needs to be initialized with Init function later on before Execute
        /// </summary>
        public ClusterBroadcastSamplerTask()
        {
        }

        /// <summary>
        /// ctor.
        /// </summary>
        /// <param name="name">The unique name of the task</param>
        public ClusterBroadcastSamplerTask(string name, Tracer tracer, IClusterBroadcastDataSource messagesDS, IClusterNodeDataSource nodesDS, 
            IMessageBroadcaster messageBroadcaster, string nodeName, ClusterNodeRole nodeRole)
        {
            Init_(name, tracer, messagesDS, nodesDS, messageBroadcaster, nodeName, nodeRole);
        }

        /// <summary>
        /// Init from xml
        /// </summary>
        /// <param name="friendlyName">The unique name of the task</param>
        /// <param name="initElement">Initialization data.</param>
        /// <param name="config"></param>
        public void Init(string friendlyName, XmlElement initElement, IDictionary<string, object> config)
        {
            try
            {
                // Each attribute holds the name of a config entry rather than the object itself; a
                // missing entry makes the dictionary indexer throw, and an entry of the wrong type
                // makes the cast throw.
                Tracer tracer = (Tracer)config[XmlUtils.GetAttributeValue(initElement, ClusterBroadcastTaskInitAttributes.clusterBroadcastTracer.ToString(), true)];
                IClusterBroadcastDataSource messagesDS = (IClusterBroadcastDataSource)config[XmlUtils.GetAttributeValue(initElement, ClusterBroadcastTaskInitAttributes.clusterBroadcastDataSource.ToString(), true)];
                IClusterNodeDataSource nodesDS = (IClusterNodeDataSource)config[XmlUtils.GetAttributeValue(initElement, ClusterBroadcastTaskInitAttributes.clusterNodesDataSource.ToString(), true)];
                IMessageBroadcaster messageBroadcaster = (IMessageBroadcaster)config[XmlUtils.GetAttributeValue(initElement, ClusterBroadcastTaskInitAttributes.clientBroadcaster.ToString(), true)];
                string nodeName = (string)config[XmlUtils.GetAttributeValue(initElement, ClusterBroadcastTaskInitAttributes.serverName.ToString(), true)];
                ClusterNodeRole nodeRole = (ClusterNodeRole)config[XmlUtils.GetAttributeValue(initElement, ClusterBroadcastTaskInitAttributes.serverRole.ToString(), true)];

                Init_(friendlyName, tracer, messagesDS, nodesDS, messageBroadcaster, nodeName, nodeRole);
            }
            catch (Exception e)
            {
                // tracer_ is only set once Init_ has run, so a first-time failure here is rethrown
                // without being logged.
                if (tracer_ != null)
                {
                    tracer_.Error(e, e.Message);
                }
                throw;
            }
        }

        #endregion

        #region IScheduledTask Members

        public void Execute(bool scheduled, object oldState, out object newState)
        {
            // Zero means that nothing was handled; the stored position is left unchanged in that
            // case.
            UInt64 newSequnceId = 0;
            bool success = true;

            // The scheduler state is passed through unchanged.
            newState = oldState;        //  this task doesn't work with state objects

            try
            {
                ClusterBroadcast[] broadcastMessages = messagesDS_.GetUnsentBroadcasts(sequenceId_);

                foreach (ClusterBroadcast message in broadcastMessages)
                {
                    // Make sure not to broadcast locally 
                    // DB Broadcaster has a handler for BroadcastMessage events.
                    if (serverRole_ != message.NodeRole || serverNode_ != message.SourceNode)
                    {
                        // Starts as true so that a send which throws is logged but does not stop
                        // the position from advancing.
                        bool thisSent = true;
                        try
                        {
                            thisSent = messageBroadcaster_.BroadcastMessage(message.Message, GetObjectFromByteArray_(message.Argument));
                            // Once any send returns false, success stays false for the rest of
                            // this run and no later ID is recorded.
                            success &= thisSent;
                        }
                        catch (Exception e)
                        {
                            tracer_.Error(e, "Could not treat broadcast message {0} id {1}, continuing", message.Message, message.SequenceID);
                        }
                        if (!thisSent)
                        {
                            tracer_.Warning("ClusterBroadcastSamplerTask - Failed sending message '{0}'", message.Message);
                        }
                    }

                    // Local messages that were skipped still advance the position. For example,
                    // with IDs 5, 6, 7 where the send of 6 returns false, the run records 5, and
                    // the next run reads from 5 again.
                    if (success && newSequnceId < message.SequenceID)
                    {
                        newSequnceId = message.SequenceID;
                    }
                } // foreach message

                if (newSequnceId != 0)
                {
                    // The position is saved per node and role before the in-memory value is
                    // updated; if the store call throws, sequenceId_ keeps its old value.
                    nodesDS_.UpdateLastBroadcastID(serverNode_, serverRole_, newSequnceId);

                    sequenceId_ = newSequnceId;
                }
            }
            catch (Exception e)
            {
                // Any failure, including one from fetching the broadcasts, is only logged, so the
                // scheduler keeps running the task.
                tracer_.Error(e, "Error during execution of ClusterBroadcastSamplerTask");
            }
        }

        #endregion

        /// <summary>
        /// Actual initialization - common code.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="tracer"></param>
        /// <param name="messagesDS"></param>
        private void Init_(string name, Tracer tracer, IClusterBroadcastDataSource messagesDS, IClusterNodeDataSource nodesDS, 
            IMessageBroadcaster messageBroadcaster, string nodeName, ClusterNodeRole nodeRole)
        {
            // Shared by both constructors and Init; every dependency must be assigned before the
            // store is queried below.
            name_ = name;
            tracer_ = tracer;
            messagesDS_ = messagesDS;
            nodesDS_ = nodesDS;
            messageBroadcaster_ = messageBroadcaster;
            serverNode_ = nodeName;
            serverRole_ = nodeRole;

            // Initialize the starting point of the sequnece as the latest sequence ID
            sequenceId_ = messagesDS_.GetMaxBroadcastID();
        }

        /// <summary>
        /// Creates the object from the byte array.
        /// </summary>
        /// <param name="serObject">Object serialization in Byte[].</param>
        /// <returns>The object or null in case of failure.</returns>
        private static object GetObjectFromByteArray_(byte[] serObject)
        {
            // An empty argument means that no argument was sent; a null array throws here instead.
            if (serObject.Length == 0)
            {
                return null;
            }

            System.IO.MemoryStream memStr = new System.IO.MemoryStream(serObject);
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binFormat = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // Reads a single object graph written with the binary formatter from the whole byte
            // array.
            return binFormat.Deserialize(memStr);
        }


        #region Private Types

        /// <summary>
        /// Member names are used through ToString as the XML attribute names that Init reads.
        /// </summary>
        private enum ClusterBroadcastTaskInitAttributes
        {
            clusterBroadcastTracer,
            clusterBroadcastDataSource,
            serverName,
            serverRole,
            clientBroadcaster,
            clusterNodesDataSource,
        }
        #endregion
    }
}
