using Caltavex.Utils.Debug;

namespace Caltavex {
    /// <summary>
    /// Shared is 0 and is the default value.
    /// </summary>
    public enum StorageType {
        Shared = 0,
        Specific = 1
    }
}
