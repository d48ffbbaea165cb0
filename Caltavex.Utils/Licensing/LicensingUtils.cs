using System;
using Caltavex.Utils.Exceptions;

namespace Caltavex.Utils.Licensing
{
    /// <summary>
    /// Stand-in for the product's licence key reader, whose key format is not in this tree: it
    /// makes no key and accepts none; every key is refused as invalid licence details.
    /// </summary>
    public static class LicensingUtils
    {
        /// <summary>The licence a key grants on this machine at that time; here every key is refused.</summary>
        public static ILicensingInfo GetLicensingInfo(string licenseKey, DateTime now, string machineFingerprint)
        {
            ArgumentGuard.NotNull(licenseKey, "licenseKey");
            ArgumentGuard.NotNull(machineFingerprint, "machineFingerprint");
            throw new SOperationAbortedException(Errors.InvalidLicenseDetails, "The licence key cannot be read");
        }
    }
}
