/*
 * Storage contract for cluster broadcasts. Messages are registered with an argument and read back
 * past a given sequence id. Used ones are deleted from a minimum id, and the delete reports a row
 * count.
 */
using System;

namespace Caltavex.Common.Cluster
{
    public interface IClusterBroadcastDataSource : IDisposable
    {
        ClusterBroadcast[] GetUnsentBroadcasts(ulong lastSequenceID);
        ulong GetMaxBroadcastID();
        void RegisterClusterBroadcast(string message, object argument);

        /// <returns>return count of deleted records</returns>
        int DeleteUsedMessages(ulong minSequenceID);
        
    }
}
