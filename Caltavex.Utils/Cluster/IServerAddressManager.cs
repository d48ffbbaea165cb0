namespace Caltavex.Utils.Cluster
{
    /// <summary>Walks the addresses of a server cluster, one after the other, for failover.</summary>
    public interface IServerAddressManager
    {
        /// <summary>The address to try now; null when the list is empty.</summary>
        string CurrentAddress { get; }

        /// <summary>Moves to the next address; false when none is left.</summary>
        bool MoveNext();
    }
}
