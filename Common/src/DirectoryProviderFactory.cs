/*
 * Holds one process-wide directory provider and creates providers from a configuration.
 * SetDirectoryProviderConfig builds a provider and swaps it into a static field. Provider reads
 * that field back and is null until a config has been set. GetProvider builds a separate instance
 * and leaves the shared one untouched.
 */
using System;
using Caltavex.Common.Domain;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    /// <summary>
    /// This class is used to obtain the IDirectoryProvider instance containing information about the LDAP directory.
    /// </summary>
    public class DirectoryProviderFactory
    {
        private DirectoryProviderFactory() { }

        private static Object provider_ = null;

        public static void SetDirectoryProviderConfig(DirectoryProviderConfig config)
        {
            // The provider is created and initialized before the exchange, so readers never see an
            // uninitialized one; if creation throws, the previous provider stays.
            System.Threading.Interlocked.Exchange(ref provider_, CreateProvider_(config));
        }

        public static IDirectoryProvider Provider
        {
            get
            {
                return provider_ as IDirectoryProvider;
            }
        }

        public static IDirectoryProvider GetProvider(DirectoryProviderConfig config)
        {
            return CreateProvider_(config);
        }

        private static IDirectoryProvider CreateProvider_(DirectoryProviderConfig config)
        {
            IDirectoryProvider newProvider_;

            // Any other type logs a warning through config.Tracer and falls back to Active
            // Directory.
            if (config.ProviderType == DirectoryProviderType.eDirectory)
            {
                newProvider_ = new EDirectoryProvider();
            }
            else if (config.ProviderType == DirectoryProviderType.ActiveDirectory)
            {
                newProvider_ = new ActiveDirectoryProvider();
            }
            else
            {
                // Just in case
                config.Tracer.Warning("Invalid DirectoryProvider type, falling back to ActiveDirectoryProvider.");
                newProvider_ = new ActiveDirectoryProvider();
            }
            // Init runs on every branch, including the fallback.
            newProvider_.Init(config);
            return newProvider_;
        }
    }
}
