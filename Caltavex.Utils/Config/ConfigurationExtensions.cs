namespace Caltavex.Utils.Config
{
    /// <summary>Operations on any configuration, made of its own members.</summary>
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// Adds the other configuration's items, replacing those of the same name; the caller holds
        /// this configuration's modification lock.
        /// </summary>
        public static void AddAllItems(this IConfiguration config, IConfiguration other)
        {
            foreach (string name in other.ItemNames)
            {
                config[name] = other[name];
            }
        }

        /// <summary>Keeps writers out until ReleaseReadLock, so several reads see the same items.</summary>
        public static void AcquireReadLock(this IConfiguration config)
        {
            config.AcquireModificationLock();
        }

        public static void ReleaseReadLock(this IConfiguration config)
        {
            config.ReleaseModificationLock();
        }
    }
}
