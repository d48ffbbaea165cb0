using System;
using System.Security.Cryptography;

namespace Caltavex.Utils.Crypto
{
    /// <summary>Gives the platform's SHA-256: the CSP one where the system has it, else the managed one.</summary>
    public static class SHA256CryptoServiceFactory
    {
        public static SHA256 GetSHA256Implementation()
        {
            try
            {
                return new SHA256CryptoServiceProvider();
            }
            catch (PlatformNotSupportedException)
            {
                return new SHA256Managed();
            }
            catch (CryptographicException)
            {
                return new SHA256Managed();
            }
        }
    }
}
