using System.Collections.Generic;

namespace Caltavex.Utils.Config
{
    /// <summary>A set of named configuration items.</summary>
    public interface IConfiguration
    {
        /// <summary>The item's value; a missing item throws on read.</summary>
        object this[string key] { get; set; }

        bool HasItem(string key);

        int ItemCount { get; }

        ICollection<string> ItemNames { get; }

        /// <summary>Takes the lock that a writer of items must hold; the thread that holds it may write.</summary>
        void AcquireModificationLock();

        void ReleaseModificationLock();

        /// <summary>Raised when a writer that changed items releases the modification lock.</summary>
        event ActionHandler OnConfigurationChange;
    }
}
