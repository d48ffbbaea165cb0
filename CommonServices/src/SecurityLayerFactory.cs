/*
 * Supplies one shared ISecurityLayer, chosen on the first request. In dev mode or on the Mono
 * runtime it is an unsecured layer; otherwise it is a SecurityLayerWrapper initialised with the
 * adapted application data folder and the storage name SecurityLayer.
 */
using Caltavex.Utils.Resources;
using Caltavex.Common.Agent;
using Caltavex.Utils;

namespace Caltavex
{
    public abstract class SecurityLayerFactory
    {
        private static readonly string SECURITY_LAYER_STORAGE_NAME = "SecurityLayer";
        private static ISecurityLayer singletonInstance_ = null;

        /// <summary>
        /// The choice is made once, so later changes to dev mode do not replace the cached
        /// instance. The unsecured layer is returned without Init being called.
        /// </summary>
        public static ISecurityLayer GetInstance()
        {
            if (singletonInstance_ == null)
            {
                // Run unsecured in case of Dev_Mode
				// Also - this class is not supported on non-microsoft platforms at this time
                if (AgentEnvironmentUtils.DevMode || EnvironmentUtils.IsMonoRuntime())
                {
                    singletonInstance_ = new UnsecureSecurityLayer();
                }
                else 
                {
                    singletonInstance_ = new SecurityLayerWrapper();
                    singletonInstance_.Init(
                        AgentEnvironmentUtils.AdaptPath(BrandingUtils.GetApplicationDataFolder()),
                        SECURITY_LAYER_STORAGE_NAME);
                }
            }
            return singletonInstance_;
        }
    }
}
