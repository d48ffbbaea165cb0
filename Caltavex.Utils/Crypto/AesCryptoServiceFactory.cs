using System;
using System.Security.Cryptography;

namespace Caltavex.Utils.Crypto
{
    /// <summary>Gives the platform's AES: the CSP one where the system has it, else the managed one.</summary>
    public static class AesCryptoServiceFactory
    {
        public static Aes GetAesImplementation()
        {
            try
            {
                return new AesCryptoServiceProvider();
            }
            catch (PlatformNotSupportedException)
            {
                return new AesManaged();
            }
            catch (CryptographicException)
            {
                return new AesManaged();
            }
        }
    }
}
