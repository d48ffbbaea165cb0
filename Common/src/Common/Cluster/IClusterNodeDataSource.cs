/*
 * Storage contract for cluster node records. Each per-node member names a node by server name
 * together with a ClusterNodeRole, so one server name can be addressed separately under each role.
 */
using System;

namespace Caltavex.Common.Cluster
{
    public interface IClusterNodeDataSource : IDisposable
    {
        bool IsNodeActive(string serverName, ClusterNodeRole nodeRole);
        ClusterNode GetNodeData(string serverName, ClusterNodeRole nodeRole);

        /// <summary>
        /// Returns an int id for the server-and-role pair, unlike GetNodeData, which returns the
        /// whole ClusterNode.
        /// </summary>
        int GetNodeID(string serverName, ClusterNodeRole nodeRole);
        ClusterNode[] GetAllNodes();
        /// <summary>
        /// The overloads differ only in the filter they take: none, a minute count, or a role.
        /// </summary>
        ClusterNode[] GetActiveNodes(int inactiveMinutes);
        ClusterNode[] GetActiveNodes();
        ClusterNode[] GetActiveNodes(ClusterNodeRole role);
        /// <summary>
        /// Gives a ulong, the same type as the ids passed to UpdateLastBroadcastID.
        /// </summary>
        ulong GetMinimumBroadcastID();

        void UpdateNodeInfo(ClusterNode node);
        void UpdateTimeStamp(string serverName, ClusterNodeRole nodeRole);
        void UpdateLastBroadcastID(string serverName, ClusterNodeRole nodeRole, ulong broadcastID);
        /// <summary>
        /// The node info is passed as a plain string here, while UpdateNodeInfo takes a full
        /// ClusterNode.
        /// </summary>
        void InsertNode(string serverName, ClusterNodeRole nodeRole, string nodeInfo);

        /// <returns>return count of deleted records</returns>
        int DeleteInactiveNodes();

        /// <returns>return count of deleted records</returns>
        int DeleteAllNodes();

        /// <summary>
        /// Unlike the bulk deletes above it, this returns no count.
        /// </summary>
        void DeleteNode(string serverName, ClusterNodeRole nodeRole);
    }
}
