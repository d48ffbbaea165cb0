
namespace Caltavex {
    /// <summary>
    /// Shared is 0 and is the default value.
    /// </summary>
    public enum StorageType {
        Shared = 0,
        Specific = 1,
        /// <summary>User policies asked for under the machine's name (the gateway's direct reader).</summary>
        Static = 2,
        // The controllers' names of the two storages.
        PolicyServer = Shared,
        LdapServer = Specific,
        Machine = Shared,
        User = Specific,
        eStorageTypeMachine = Shared,
        eStorageTypeUser = Specific
    }
}
