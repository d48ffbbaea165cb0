/*
 * Exposes two device-world actions as methods, each passing its feature name to the inherited
 * ExecuteFeature without an access area or right.
 */
using Caltavex.Common.Login;

namespace Caltavex.UI.Common.Features
{
	public class DeviceWorldFeaturesInvoker : BaseFeaturesInvoker
	{
		public class Features
		{
			public const string ActivateDeviceWorld = "ActivateDeviceWorld";
			public const string RefreshDeviceWorld = "RefreshClientWorld";
		}

		public void RefreshDeviceWorld(  )
		{
			ExecuteFeature( Features.RefreshDeviceWorld );
		}

		public void ActivateDeviceWorld(  )
		{
			ExecuteFeature( Features.ActivateDeviceWorld );
		}
	}
}
