/*
 * Names of the two custom group categories, storage control and device control.
 */
namespace Caltavex.Common.Policy
{
	abstract public class CustomGroupsTypes
	{
		public const string STORAGE_CONTROL = "StorageControl";
		public const string DEVICE_CONTROL = "DeviceControl";
	}
}
