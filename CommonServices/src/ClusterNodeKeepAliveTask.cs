/*
 * Keeps this node's record in the cluster node store current on each scheduled run. Execute reads
 * the node's own info from the state manager and compares it with the stored record. It then does
 * one of three things: it refreshes only the timestamp, it rewrites the info, or it inserts a new
 * record when the store reports none. NodeDataUpdated is raised after a rewrite or an insert, but
 * not after a timestamp refresh.
 */
using System;
using Caltavex.Common.Cluster;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Scheduler;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    public class ClusterNodeKeepAliveTask : IScheduledTask
    {
        public event EventHandler NodeDataUpdated;

        private readonly Tracer tracer_;
        private readonly IClusterNodeDataSource nodesDS_;
        private readonly string name_;

        public ClusterNodeKeepAliveTask(string name, Tracer tracer, IClusterNodeDataSource nodesDS)
        {
            name_ = name;
            tracer_ = tracer;
            nodesDS_ = nodesDS;
        }

        public string Name
        {
            get { return name_; }
        }

        /// <summary>
        /// newState is handed back unchanged, so this task keeps no scheduler state between runs.
        /// Only NodeNotFoundException is caught here, so other store failures reach the scheduler.
        /// </summary>
        public void Execute(bool scheduled, object oldState, out object newState)
        {
            newState = oldState;
            
            var infraNode = DIUtils.GetComponent<IStateManager>().GetClusterNodeInfo();
            var dbg = String.Format(" ClusterNode data in DB for [{0}, {1}]", infraNode.Name, infraNode.Role.ToString());

            try
            {
                var dsNode = nodesDS_.GetNodeData(infraNode.Name, infraNode.Role);                
                if (infraNode.CompareInfoTo(dsNode))                   
                {
                    nodesDS_.UpdateTimeStamp(infraNode.Name, infraNode.Role);
                    tracer_.Debug("Validated" + dbg);
                    return;
                }
                
                nodesDS_.UpdateNodeInfo(infraNode);
                tracer_.Info("Updated" + dbg);
                FireNodeUpdated_();
            }
            catch (NodeNotFoundException)
            {
                nodesDS_.InsertNode(infraNode.Name, infraNode.Role, infraNode.GetInfo());
                tracer_.Info("Added" + dbg);
                FireNodeUpdated_();
            }
        }

        private void FireNodeUpdated_()
        {
            if (NodeDataUpdated != null)
                NodeDataUpdated(this, EventArgs.Empty);
        }
    }
}
