namespace Caltavex.Common.Encryptor
{
	/// <summary>
	/// Types of disk encryption keys
	/// </summary>
	public enum EncryptionKeyType
	{
		/// <summary>
		/// Explicit values, kept for persisted or transmitted data.
		/// </summary>
		ResetKey = 0,
		RecoveryKey = 1,
		OneTimeAccessKey = 2
	}
}
