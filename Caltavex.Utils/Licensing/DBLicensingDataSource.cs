using System.Collections.Generic;
using Caltavex.Utils.Config;

namespace Caltavex.Utils.Licensing
{
    /// <summary>
    /// The licence details that the gateway copies from the server database into its configuration:
    /// the items named here (installation, licence key, signature algorithm, toggled features) and
    /// the names of the features that may be toggled.
    /// </summary>
    public class DBLicensingDataSource : ILicensingDataSource
    {
        private readonly IConfiguration config_;
        private readonly string installationItem_;
        private readonly string licenseKeyItem_;
        private readonly string signatureAlgorithmItem_;
        private readonly string toggledFeaturesItem_;
        private readonly ICollection<string> togglableFeatures_;

        public DBLicensingDataSource(IConfiguration config, string installationItem, string licenseKeyItem,
            string signatureAlgorithmItem, string toggledFeaturesItem, ICollection<string> togglableFeatures)
        {
            ArgumentGuard.NotNull(config, "config");
            config_ = config;
            installationItem_ = installationItem;
            licenseKeyItem_ = licenseKeyItem;
            signatureAlgorithmItem_ = signatureAlgorithmItem;
            toggledFeaturesItem_ = toggledFeaturesItem;
            togglableFeatures_ = togglableFeatures;
        }
    }
}
