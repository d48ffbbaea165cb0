/*
 * Two string key constants for a provider's server URL and provider id settings.
 */
using System.ComponentModel.Design;

namespace Caltavex.Common.Device
{
	public abstract class ProviderConfigItems
	{
		public const string ServerUrl = "serverUrl";
		public const string ProviderId = "providerId";

	}
}
