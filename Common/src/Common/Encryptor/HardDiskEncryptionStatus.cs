/*
 * Disk encryption states, including two that wait on a restart (4 and 5).
 */
namespace Caltavex.Common.Encryptor
{
    public enum HardDiskEncryptionStatus
    {
        NotEncrypted = 0,
        Encrypted = 1,
        Encrypting = 2,
        Decrypting = 3,
        EncryptingRestartRequired = 4,
        DecryptingRestartRequired = 5
    }
}
