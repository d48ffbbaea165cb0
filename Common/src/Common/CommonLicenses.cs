/*
 * Exposes one shared, read-only license string for other code to read.
 */
namespace Caltavex.Common
{
	public static class CommonLicenses
	{
		public static readonly string ChilkatLicense = "CHILKAT_UNLOCK_CODE_PLACEHOLDER";
	}
}
