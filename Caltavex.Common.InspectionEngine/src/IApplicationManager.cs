using System.Collections.Generic;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{    
    /// <summary>
    /// Embodies functionality for application control policy management
    /// </summary>
    public interface IApplicationManager
    {
        /// <summary>
        /// Returns XML document string depicting the effective application control'settings
        /// </summary>
        string GetApplicationConfiguration(Context context);
        
        /// <summary>
        /// Called when an application has exited.
        /// </summary>
        void HandleProcessExit(Context context);

        /// <summary>
        /// Called when an a files was accessed by an application/process
        /// </summary>        
        /// <param name="context">contextual information about the event</param>
        /// <param name="dataItems">data items</param>  
        void HandleAppLaunchFileAccess(Context context, IEnumerable<ItemData> dataItems);

		/// <summary>
		/// Updates application context if dataItems contain a known process creator/spawner
		/// </summary>
		bool UpdateApplicationContext(Context contextInfo, IList<ItemData> dataItems);

		/// <summary>
		/// clean up processes which are not in the context of mmssrv any more
		/// </summary>
		void CleanUnusedProcessesInCache();
    }
}
