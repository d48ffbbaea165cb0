/*
 * Holds an installer's descriptive details as plain mutable state: installer and product names,
 * product code and version, publisher contact data and installer type. Three constructors decide
 * how many fields start filled. Any string not supplied starts as an empty string, and the
 * parameterless constructor also sets the type to None. The properties read and write the backing
 * fields with no checks of their own.
 */
namespace Caltavex.Common.Policy.Inspector
{
    /// <summary>
    /// This class handles all the installer properties that will be placed in the policy.
    /// </summary>
    public class InstallerProperties
    {
        private string _InstallerName;
        private string _ProductName;
        private string _ProductCode;
        private string _ProductVersion;
        private string _Manufacturer;
        private string _ContactInformation;
        private string _PublisherWebsite;
        private InstallerType _InstType;

        /// <summary>
        /// The chained assignment gives every string field the same empty value, so a default
        /// instance never returns null until a setter stores one.
        /// </summary>
        public InstallerProperties()
        {
            _InstType = InstallerType.None;
            _InstallerName =
            _ProductName =
            _ProductCode =
            _ProductVersion = "";

            _Manufacturer = 
            _ContactInformation = 
            _PublisherWebsite = "";

        }

        /// <summary>
        /// Stores every argument unchanged, with no null or format checks, so a null passed here is
        /// exactly what the matching property later returns.
        /// </summary>
        public InstallerProperties(string InInstallerName, 
                                   string InProductName, 
                                   string InProductCode,
                                   string InProductVersion, 
                                   string InManufacturer,
                                   string InContactInformation, 
                                   string InPublisherWebsite,
                                   InstallerType InInstallerType)
        {
            _InstallerName = InInstallerName;
            _ProductName = InProductName;
            _ProductCode = InProductCode;
            _ProductVersion = InProductVersion;

            _Manufacturer = InManufacturer;
            _ContactInformation = InContactInformation;
            _PublisherWebsite = InPublisherWebsite;

            _InstType = InInstallerType;
        }

        /// <summary>
        /// For callers that know only the product, manufacturer and type. The other four strings
        /// start empty; for example, ("App", "Vendor", None) leaves ProductCode, ProductVersion,
        /// InstallerName, ContactInformation and PublisherWebsite as "".
        /// </summary>
        public InstallerProperties(string InProductName, string InManufacturer, InstallerType InInstallerType)
        {
            _InstallerName = "";
            _ProductName = InProductName;
            _ProductCode = "";
            _ProductVersion = "";

            _Manufacturer = InManufacturer;
            _ContactInformation = "";
            _PublisherWebsite = "";

            _InstType = InInstallerType;
        }

        /// <summary>
        /// Each property below passes values straight to and from its backing field, so nothing set
        /// through them is validated, trimmed or defaulted.
        /// </summary>
        public string InstallerName
        {
            get { return _InstallerName; }
            set { _InstallerName = value; }
        }

        public string ProductName
        {
            get { return _ProductName; }
            set { _ProductName = value; }
        }

        public string ProductCode
        {
            get { return _ProductCode; }
            set { _ProductCode = value; }
        }

        public string ProductVersion
        {
            get { return _ProductVersion; }
            set { _ProductVersion = value; }
        }

        public string Manufacturer
        {
            get { return _Manufacturer; }
            set { _Manufacturer = value; }
        }

        public string ContactInformation
        {
            get { return _ContactInformation; }
            set { _ContactInformation = value; }
        }

        public string PublisherWebsite
        {
            get { return _PublisherWebsite; }
            set { _PublisherWebsite = value; }
        }

        public InstallerType InstType
        {
            get { return _InstType; }
            set { _InstType = value; }
        }
    }
}
