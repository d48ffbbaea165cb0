using System;
using System.Diagnostics;
using System.Data.Common;
using System.Runtime.Remoting.Services;
using Caltavex.Utils;
using Caltavex.Utils.Files;
using Caltavex.Utils.Broadcast;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Scheduler;
using Caltavex.Utils.Trace;
using Caltavex.Utils.DB;
using Caltavex.Utils.Remoting;
using Caltavex.Common.Cluster;

namespace Caltavex
{
    /// <summary>
    /// (Client-Server)
    /// Broadcast service for use by server modules.
    /// 
    /// register
    /// -> clients from all session can broadcast and recieve a message.
    /// -> the broadcast client "keep alive" task rens every X time, calling it's broadcast consumers.
    /// -> incase a consumer needs a keep alive action, it should do it within it's broadcast method.
    /// -> incase a consumer does not reansw on time, it will be considered as failed and removed.
    /// 
    /// (Inter-Process)
    /// uses DB ClusterBroadcast with a background task broadcasting a watch request message (GUID) to other cluster nodes.
    /// </summary>
    public class BroadcastService : IBroadcastService, IMessageBroadcasterServer
    {
        // Broadcast server constants.
        private const int DEFAULT_RETRY_DELAY = 3;
        /// <summary>
        /// Retry count and retry delay handed to the in-process broadcast server; the delay's unit
        /// is defined by MessageBroadcasterServer.
        /// </summary>
        private const int DEFAULT_MAX_RETRIES = 5;
        /// <summary>
        /// Every 10 seconds the sampler task polls the cluster broadcast table for messages from
        /// other nodes.
        /// </summary>
        private static readonly TimeSpan DEFAULT_SAMPLER_PERIOD = new TimeSpan(0/*hours*/, 0/*minutes*/, 10/*seconds*/);

        // Tasks constants.
        private const string SAMPLER_TASK_NAME = "Cluster Broadcaster Service";
        private const string KEEP_ALIVE_TASK_NAME = "Cluster Node Keep Alive";
        /// <summary>
        /// 24*60 = 1440, passed to ClusterNodeDataSource as its inactive-node timeout.
        /// </summary>
        private const int INACTIVE_NODE_TIMEOUT = 24*60;
        /// <summary>
        /// Each node refreshes its own cluster record every 2 minutes.
        /// </summary>
        private static readonly TimeSpan KEEP_ALIVE_PERIOD = new TimeSpan(0/*hours*/, 2/*minutes*/, 0/*seconds*/);

        // Members.
        private readonly Tracer tracer_;
        private readonly IMessageBroadcasterServer broadcastServer_;
        private MessageBroadcasterClient broadcastExportClient_;  // export to DB client.
        private IClusterBroadcastDataSource broadcastDS_;
        private string nodeName_;
        private ClusterNodeRole nodeRole_;


        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastService"/> class.
        /// </summary>
        public BroadcastService()
        {
            // The tracer is keyed by MessageBroadcasterServer rather than this class, so this
            // service's log lines appear under that type.
            tracer_ = TracerFactory.GetTracer(typeof(MessageBroadcasterServer));
            // The in-process server exists from construction, so Register, Unregister and
            // BroadcastMessage work before EnableExternal; only the export methods require it.
            broadcastServer_ = new MessageBroadcasterServer(tracer_,
                                                            new ImmortalitySponsor(tracer_),
                                                            DEFAULT_MAX_RETRIES,
                                                            DEFAULT_RETRY_DELAY);
        }

        /// <summary>
        /// Initializer method 
        /// </summary>
        public void EnableExternal()
        {
            // Node name and role must be read before the data source and sampler task are built,
            // because both take them as constructor arguments.
            IStateManager rep = DIUtils.GetComponent<IStateManager>();
            ClusterNode node = rep.GetClusterNodeInfo();
            nodeName_ = node.Name;
            nodeRole_ = node.Role;

            // Init exporter (Used by sub-processes to broadcast messages to other processes).
            InitExport_();

            // Init importer (Used by main process only to recieve broadcasted messages from sub-processes).
            IDBManagerFactory dbManagerFactory = DIUtils.GetComponent<IDBManagerFactory>("ServerDBManagerFactory");
            // The keep-alive task is scheduled here, before broadcastDS_ and the importer exist.
            IClusterNodeDataSource nodesDS = InitClusterNode_(dbManagerFactory);
            // broadcastDS_ must be assigned before InitImport_, which passes it to the sampler
            // task, and before exported messages reach ExportMessage_.
            broadcastDS_ = new ClusterBroadcastDataSource(tracer_.Clone(typeof(ClusterBroadcastDataSource)),
                                                          dbManagerFactory,
                                                          nodeName_,
                                                          nodeRole_);
            // The importer shares nodesDS with the keep-alive task, so both see the same node
            // table.
            InitImport_(nodesDS);
        }

        #region IBroadcastService methods

        public void Register(MessageBroadcasterClient consumer, string message)
        {
            broadcastServer_.Register(consumer, message);
        }

        /// <summary>
        /// Unregisters the specified consumer name.
        /// </summary>
        /// <param name="consumerName">Name of the consumer.</param>
        /// <param name="message">The message.</param>
        public void Unregister(String consumerName, string message)
        {
            broadcastServer_.Unregister(consumerName, message);
        }

        /// <summary>
        /// Unregisters the specified consumer name.
        /// </summary>
        /// <param name="consumerName">Name of the consumer.</param>
        public void Unregister(String consumerName)
        {
            broadcastServer_.Unregister(consumerName);
        }

        /// <summary>
        /// Broadcasts the message.
        /// </summary>
        /// <param name="clientName">Name of the client.</param>
        /// <param name="message">The message.</param>
        /// <param name="arg">The ARG.</param>
        public bool BroadcastMessage(String clientName, string message, object arg)
        {
            return broadcastServer_.BroadcastMessage(clientName, message, arg);
        }

        /// <summary>
        /// Start message broadcast monitoring.
        /// <see cref="MessageBroadcasterClient.Register(string)"/>
        /// </summary>
        /// <param name="message">Message to monitor.</param>
        public void RegisterForExport(string message)
        {
            // broadcastExportClient_ is only set by EnableExternal; without this check the call
            // would fail with a NullReferenceException.
            if (null == broadcastExportClient_)
                throw new InvalidOperationException("Call EnableExternal() first.");

            // A registered message will be written to the cluster table by ExportMessage_ whenever
            // it is broadcast locally.
            broadcastExportClient_.Register(message);
        }

        /// <summary>
        /// Start message broadcast export.
        /// <see cref="MessageBroadcasterClient.Unregister(string)"/>
        /// </summary>
        /// <param name="message">The message.</param>
        public void UnregisterForExport(string message)
        {
            // Same precondition as RegisterForExport.
            if (null == broadcastExportClient_)
                throw new InvalidOperationException("Call EnableExternal() first.");

            broadcastExportClient_.Unregister(message);
        }

        #endregion

        #region Privates

        /// <summary>
        /// Init handling for node updates.
        /// </summary>
        private IClusterNodeDataSource InitClusterNode_(IDBManagerFactory dbManagerFactory)
        {
            IClusterNodeDataSource nodesDS = new ClusterNodeDataSource(tracer_, dbManagerFactory, INACTIVE_NODE_TIMEOUT);
            ClusterNodeKeepAliveTask nodeTask = new ClusterNodeKeepAliveTask(KEEP_ALIVE_TASK_NAME, tracer_, nodesDS);
            // Raised by the keep-alive task when node data changes; it sends an argument-less
            // notification so listeners reload the full node list.
            nodeTask.NodeDataUpdated += delegate(object sender, EventArgs args)
                                        {
                                            // Broadcast an updated clusterNodes message so that
                                            // DM's connection can update it's list
                                            // NOTE: we don't pass the ids of the deleted nodes because when more than
                                            // one node is deleted/added we cant guarantee they will fit into the same message.
                                            broadcastExportClient_.BroadcastMessage("clusterNodesUpdated", null);
                                        };

            ITasksScheduler taskScheduler = DIUtils.GetComponent<ITasksScheduler>();
            // The task must be added before its schedule, since AddSchedule refers to it by name.
            taskScheduler.AddTask(nodeTask);
            taskScheduler.AddSchedule(nodeTask.Name, Schedule.Periodic(KEEP_ALIVE_PERIOD));
            tracer_.Info("Successfully created and scheduled cluster node keep-alive task.");
            return nodesDS;
        }

        /// <summary>
        /// The export is a client to send defined messages.
        /// </summary>
        private void InitExport_()
        {
            // Including the process id keeps the client name unique when several processes of this
            // server run on one machine.
            string exportName = String.Format("{0}[{1}]", typeof(BroadcastService).Name, Process.GetCurrentProcess().Id);

            broadcastExportClient_ = new MessageBroadcasterClient(tracer_,
                                                                  broadcastServer_,
                                                                  exportName,
                                                                  new ReferenceBoundSponsor(tracer_, new WeakReference(this)));

            // Add save to cluster DB.
            broadcastExportClient_.AddMessageBroadcastHandler(ExportMessage_, false);

            // Registered up front so that node-list change notifications always reach the other
            // cluster nodes.
            broadcastExportClient_.Register("clusterNodesUpdated");

            tracer_.Info("Successfully created message broadcast DB exporter.");
        }

        /// <summary>
        /// the import is a recieving a message with an out-of-process wrapper around it.
        /// when the wrapper recieves a message, it passes it on to service's broadcast machanism
        /// </summary>
        private void InitImport_(IClusterNodeDataSource nodesDS)
        {
            // We use importTask_'s Name as a unique client identifier that is used to ignore 
            // messages broadcasted by itself, as imported message should not be re-exported to 
            // DB - this may result in an endless loop of importing and exporting a message
            // with scrambled order - definitely NOT what we want.
            string importClientName = String.Format("{0}[{1}]", typeof(ClusterBroadcastSamplerTask).Name, Process.GetCurrentProcess().Id);

            // The import client rebroadcasts messages read from the database into the local server
            // under importClientName.
            MessageBroadcasterClient importClient = new MessageBroadcasterClient(
                                                        tracer_,
                                                        broadcastServer_,
                                                        importClientName,
                                                        new ReferenceBoundSponsor(tracer_, new WeakReference(this)));

            ClusterBroadcastSamplerTask importTask = new ClusterBroadcastSamplerTask(SAMPLER_TASK_NAME,
                                                                                     tracer_,
                                                                                     broadcastDS_,
                                                                                     nodesDS,
                                                                                     importClient,
                                                                                     nodeName_,
                                                                                     nodeRole_);
            ITasksScheduler scheduler = DIUtils.GetComponent<ITasksScheduler>();
            // As with the keep-alive task, the task is added before it is scheduled by name.
            scheduler.AddTask(importTask);
            scheduler.AddSchedule(importTask.Name, Schedule.Periodic(DEFAULT_SAMPLER_PERIOD));

            tracer_.Info("Successfully created and scheduled message broadcast DB importer.");
        }

        private void ExportMessage_(IMessageBroadcaster broadcaster, string sourceName, string message, object arg)
        {
            // Ignore messages sent by this service.
            if (sourceName == ClusterBroadcastSamplerTask.InstanceID)
                return;

            try
            {
                // Database failures are only logged; the local broadcast has already happened and
                // is not rolled back.
                broadcastDS_.RegisterClusterBroadcast(message, arg);
            }
            catch (Exception ex)
            {
                tracer_.Error(ex, "Could not broadcast the message '" + message + "'");
            }
        }

        #endregion
    }
}
