/*
 * The values are explicit and not sequential; DoNotEncrypt is 0, so default(HdeEncryptionMode) is
 * DoNotEncrypt.
 */
namespace Caltavex.Common.Policy
{
	public enum HdeEncryptionMode
	{
		Unlicensed = 3,
		DoNotEncrypt = 0,
		Encrypt = 2,
		NotConfigured = 5
	}
}
