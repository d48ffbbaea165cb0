using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Caltavex.Utils
{
    /// <summary>Certificates of the local machine's stores.</summary>
    public static class CertificateUtils
    {
        /// <summary>
        /// Whether the certificate (base64 DER) is in the local machine's store; when install is set,
        /// a missing one is added. The certificate must have the given thumbprint (hex, spaces
        /// allowed), or it is refused.
        /// </summary>
        public static bool CheckCertificate(StoreName storeName, string certificate, string thumbprint, bool install)
        {
            ArgumentGuard.NotNull(certificate, "certificate");
            ArgumentGuard.NotNull(thumbprint, "thumbprint");
            X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(certificate));
            if (!string.Equals(cert.Thumbprint, thumbprint.Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase))
            {
                throw new CryptographicException(string.Format("The certificate's thumbprint {0} is not {1}", cert.Thumbprint, thumbprint));
            }

            X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
            store.Open(install ? OpenFlags.ReadWrite : OpenFlags.ReadOnly);
            try
            {
                if (store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false).Count > 0)
                {
                    return true;
                }
                if (install)
                {
                    store.Add(cert);
                }
                return install;
            }
            finally
            {
                store.Close();
            }
        }
    }
}
