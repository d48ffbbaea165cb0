using System;
using System.Xml;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Xml;
using System.Collections.Generic;

namespace Caltavex.Common.Domain
{
    /// <summary>
    /// Settings for one directory provider, kept as attributes on a single XML element. The search
    /// filters, time limit, short-host-name flag and domain controller list are held only in
    /// fields, so ToString never writes them out.
    /// </summary>
    public class DirectoryProviderConfig
    {
        #region members

        private const string ACTIVE_DIRECTORY_PROVIDER = "Caltavex.ActiveDirectoryProvider,Common";
        private const string EDIRECTORY_PROVIDER = "Caltavex.EDirectoryProvider,Common";

        private string winUser_ = null;
        private string winDomain_ = null;
        private string winPassword_ = null;

        private Tracer tracer_ = null;

        private bool useShortHostNames_ = false;
        private string domainControllerHostNames_ = null;

        private DirectoryProviderType providerType_;

        private XmlElement element_ = null;

        private TimeSpan queryTimeLimit_;

        private List<AlternateDirectoryConfig> alternateDirectories_;

        private string domainsSearchFilter_ = null;
        private string containersSearchFilter_ = null;
        private string groupsSearchFilter_ = null;
        private string computersSearchFilter_ = null;
        private string usersSearchFilter_ = null;

        #endregion
        #region ctors

        /// <summary>
        /// Windows credentials default to empty strings, not null.
        /// </summary>
        public DirectoryProviderConfig(string xmlFragment, Tracer tracer) : this(xmlFragment, String.Empty, String.Empty, String.Empty, tracer)
        { }

        public DirectoryProviderConfig(string xmlFragment, string winUser, string winDomain, string winPassword, Tracer tracer) : 
            this(XmlUtils.LoadXml(xmlFragment, false).DocumentElement, winUser, winDomain, winPassword, tracer)
        {}

        /// <summary>
        /// The element is kept by reference, not copied, so the indexer setters and ToString change
        /// the caller's XML in place.
        /// </summary>
        public DirectoryProviderConfig(XmlElement element, string winUser, string winDomain, string winPassword, Tracer tracer)
        {
            this.element_ = element;
            this.tracer_ = tracer;
            this.winUser_ = winUser;
            this.winPassword_ = winPassword;
            this.winDomain_ = winDomain;

            // A missing or unrecognised provider attribute gives DirectoryProviderType.Unknown
            // rather than an exception.
            string name = XmlUtils.GetAttributeValue(this.element_, DirectoryProviderConfig.ConfigKeys.Provider, false);
            this.providerType_ = GetProviderType_(name);

            // Must run after providerType_ and tracer_ are set, because invalid entries are logged
            // through the Tracer property, which clones tracer_ under the provider type name.
            this.ParseAlternateDirectoriesConfig_();
        }

        //creates an empty instance of DirectoryProviderConfig
        private DirectoryProviderConfig()
        {
            // The element has no child nodes, so the alternate directory list ends up empty and
            // the provider type stays at its default value.
            string xmlFragment = "<provider  />";
            this.element_ = XmlUtils.LoadXml(xmlFragment, false).DocumentElement;
            this.tracer_ = TracerFactory.GetTracer(typeof(DirectoryProviderConfig));

            this.ParseAlternateDirectoriesConfig_();
        }
        #endregion
        #region static

        /// <summary>
        /// Reads only the provider type, without building a full config. Here the provider
        /// attribute is requested with the flag set to true, unlike the constructor, which passes
        /// false.
        /// </summary>
        public static DirectoryProviderType GetDirectoryProviderType(string providerConfigXmlFragment)
        {
            XmlDocument doc = new XmlDocument();
            // Setting the resolver to null stops external entities and DTDs in the fragment from
            // being fetched during LoadXml.
            doc.XmlResolver = null;
            doc.LoadXml(providerConfigXmlFragment);

            string providerTypeStr = XmlUtils.GetAttributeValue(doc.DocumentElement, DirectoryProviderConfig.ConfigKeys.Provider, true);

            return DirectoryProviderConfig.GetProviderType_(providerTypeStr);
        }

        public static DirectoryProviderConfig CreateEmpty()
        {
            return new DirectoryProviderConfig();
        }

        #endregion
        #region properties

        /// <summary>
        /// BaseDn used by the provider 
        /// </summary>
        public string BaseDn
        {
            get { return this[DirectoryProviderConfig.ConfigKeys.BaseDn]; }
            set { this[DirectoryProviderConfig.ConfigKeys.BaseDn] = value; }
        }

        /// <summary>
        /// NamingContext user by the provider
        /// </summary>
        public string NamingContext
        {
            get { return this[DirectoryProviderConfig.ConfigKeys.NamingContext]; }
            set { this[DirectoryProviderConfig.ConfigKeys.NamingContext] = value; }
        }

        /// <summary>
        /// Server user by the provider 
        /// </summary>
        public string Server
        {
            get { return this[DirectoryProviderConfig.ConfigKeys.Server]; }
            set { this[DirectoryProviderConfig.ConfigKeys.Server] = value; }
        }

        /// <summary>
        /// Username user by the provider, when using an eDirectory provider 
        /// </summary>
        public string EDirUser
        {
            get { return this[DirectoryProviderConfig.ConfigKeys.EDirUser]; }
            set { this[DirectoryProviderConfig.ConfigKeys.EDirUser] = value; }
        }

        /// <summary>
        /// IsSecured user by the provider, when using an eDirectory provider 
        /// </summary>
        public bool IsSecured
        {
            get 
            {
                bool isSecured = false;
                // A missing or non-boolean attribute reads as false. The setter writes "True" or
                // "False", which bool.TryParse accepts.
                if (false == bool.TryParse(this[DirectoryProviderConfig.ConfigKeys.IsSecured], out isSecured))
                {
                    return false;
                }
                return isSecured;
            }
            set { this[DirectoryProviderConfig.ConfigKeys.IsSecured] = value.ToString(); }
        }

        /// <summary>
        /// Password user by the provider, when using an eDirectory provider 
        /// </summary>
        public string EDirPassword
        {
            get { return this[DirectoryProviderConfig.ConfigKeys.EDirPassword]; }
            set { this[DirectoryProviderConfig.ConfigKeys.EDirPassword] = value; }
        }

        /// <summary>
        /// Windows username used in order to connect to the directory (full domain\user or just user) 
        /// </summary>
        public string WinUser
        {
            get { return this.winUser_; }
        }

        /// <summary>
        /// Windows domain, can be empty 
        /// </summary>
        public string WinDomain
        {
            get { return this.winDomain_; }
        }

        /// <summary>
        /// The Windows password, used in order to connect to the directory 
        /// </summary>
        public string WinPassword
        {
            get { return this.winPassword_; }
        }

        /// <summary>
        /// A tracer instance, cloned with the provider type as its path.
        /// </summary>
        public Tracer Tracer
        {
            // A new clone is made on every access, named after the current provider type, so
            // changing ProviderType changes the path of later tracers.
            get { return this.tracer_.Clone(this.providerType_.ToString()); }
        }

        /// <summary>
        /// Returns true if host names have to be short host names.
        /// </summary>
        public bool UseShortHostNames
        {
            get { return this.useShortHostNames_; }
            set { this.useShortHostNames_ = value;}
        }

        /// <summary>
        /// Returns the time limit for a directory query (<seealso cref="DirectoryProvider.RetrieveDirectoryObjects"/>). A value of 0 indicates no limit.
        /// </summary>
        public TimeSpan QueryTimeLimit
        {
            get { return this.queryTimeLimit_; }
            set { this.queryTimeLimit_ = value; }
        }

        /// <summary>
        /// Gets or sets a comma-separated list of Domain Controller host names configured in the directory synchronization settings.
        /// </summary>
        public string DomainControllerHostNames
        {
            get { return this.domainControllerHostNames_; }
            set { this.domainControllerHostNames_ = value;}
        }

        /// <summary>
        /// Gets or sets the LDAP filter to use during domain query, can be null.
        /// <para>In case a provider was implemented to ignore this filter, its value is ignored.</para>
        /// <para>Also, in case that this is a multi-domain query, this filter is ignored.</para>
        /// </summary>
        public string DomainsSearchFilter
        {
            get { return this.domainsSearchFilter_; }
            set { this.domainsSearchFilter_ = value; }
        }

        /// <summary>
        /// Gets or sets the LDAP filter to use during container query, can be null or empty.
        /// <para>In case a provider was implemented to ignore this filter, its value is ignored.</para>
        /// </summary>
        public string ContainersSearchFilter
        {
            get { return this.containersSearchFilter_; }
            set { this.containersSearchFilter_ = value; }
        }

        /// <summary>
        /// Gets or sets the LDAP filter to use during group query, can be null or empty.
        /// <para>In case a provider was implemented to ignore this filter, its value is ignored.</para>
        /// </summary>
        public string GroupsSearchFilter
        {
            get { return this.groupsSearchFilter_; }
            set { this.groupsSearchFilter_ = value; }
        }

        /// <summary>
        /// Gets or sets the LDAP filter to use during computer query, can be null or empty.
        /// <para>In case a provider was implemented to ignore this filter, its value is ignored.</para>
        /// </summary>
        public string ComputersSearchFilter
        {
            get { return this.computersSearchFilter_; }
            set { this.computersSearchFilter_ = value; }
        }

        /// <summary>
        /// Gets or sets the LDAP filter to use during user query, can be null or empty.
        /// <para>In case a provider was implemented to ignore this filter, its value is ignored.</para>
        /// </summary>
        public string UsersSearchFilter
        {
            get { return this.usersSearchFilter_; }
            set { this.usersSearchFilter_ = value; }
        }

        /// <summary>
        /// Reads and writes raw attributes on the backing element, so any attribute name is
        /// accepted, not only the ConfigKeys names.
        /// </summary>
        public string this[string name]
        {
            get { return XmlUtils.GetAttributeValue(this.element_, name, false); }
            set { XmlUtils.SetAttributeValue(this.element_, name, value, false); }
        }

        public DirectoryProviderType ProviderType
        {
            get { return this.providerType_; }
            set
            {
                this.providerType_ = value;
            }
        }

        /// <summary>
        /// The live list is returned, so callers can add or remove entries. These changes are not
        /// written back to the XML.
        /// </summary>
        public ICollection<AlternateDirectoryConfig> AlternateDirectories
        {
            get { return this.alternateDirectories_; }
        }

        #endregion
        #region Object overrides

        public override string ToString()
        {
            // The provider attribute is refreshed from providerType_ before serialising, so a
            // ProviderType change shows up here. It writes the enum name, not the
            // assembly-qualified form.
            XmlUtils.SetAttributeValue(this.element_, DirectoryProviderConfig.ConfigKeys.Provider, this.providerType_.ToString(), false);
            return XmlUtils.ToString(this.element_, false);
        }

        public override bool Equals(object obj)
        {
            if (null == obj)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            DirectoryProviderConfig directoryProviderConfig = obj as DirectoryProviderConfig;

            // XmlElement does not override Equals, so this is reference equality: two configs
            // parsed from identical XML compare unequal.
            return this.element_.Equals(directoryProviderConfig.element_);
        }

        public override int GetHashCode()
        {
            // Stays consistent with Equals because both use the same element instance.
            return this.element_.GetHashCode();
        }

        #endregion
        #region private methods

        private static DirectoryProviderType GetProviderType_(string providerName)
        {
            // Both the assembly-qualified provider name and the plain enum name are accepted. The
            // comparison is exact and case-sensitive.
            if (ACTIVE_DIRECTORY_PROVIDER == providerName || DirectoryProviderType.ActiveDirectory.ToString() == providerName)
            {
                return DirectoryProviderType.ActiveDirectory;
            }

            if (EDIRECTORY_PROVIDER == providerName || DirectoryProviderType.eDirectory.ToString() == providerName)
            {
                return DirectoryProviderType.eDirectory;
            }

            return DirectoryProviderType.Unknown;
        }

        private void ParseAlternateDirectoriesConfig_()
        {
            this.alternateDirectories_ = new List<AlternateDirectoryConfig>();
            // The list is always created, even when empty, so AlternateDirectories is never null.
            if (0 == this.element_.ChildNodes.Count)
            {
                return;
            }

            AlternateDirectoryConfig alternateDirectoryConfig;

            // The cast throws InvalidCastException if the element has any child node that is not
            // an element, such as text or a comment.
            foreach (XmlElement node in this.element_.ChildNodes)
            {
                alternateDirectoryConfig = new AlternateDirectoryConfig();

                alternateDirectoryConfig.RootPath = XmlUtils.GetAttributeValue(node, ConfigKeys.RootPath, false);
                alternateDirectoryConfig.Username = XmlUtils.GetAttributeValue(node, ConfigKeys.Username, false);
                alternateDirectoryConfig.Password = XmlUtils.GetAttributeValue(node, ConfigKeys.Password, false);

                // Entries missing a path or username are logged and skipped rather than failing
                // the whole config. The password is not checked and is left out of the log.
                if(false == alternateDirectoryConfig.IsValid)
                {
                    this.Tracer.Error("Invalid alternate directory config; RootPath={0} UserName={1}",
                        alternateDirectoryConfig.RootPath,
                        alternateDirectoryConfig.Username);
                    continue;
                }

                this.alternateDirectories_.Add(alternateDirectoryConfig);
            }

        }

        #endregion

        #region private static helper methods

        private static class ConfigKeys
        {
            public const string Provider = "provider";
            public const string BaseDn = "baseDn";
            public const string Server = "server";
            public const string EDirUser = "eDirUser";
            public const string EDirPassword = "eDirPassword";
            public const string IsSecured = "isSecured";
            public const string NamingContext = "namingContext";
            public const string RootPath = "path";
            public const string Username = "username";
            public const string Password = "password";
        }

        public struct AlternateDirectoryConfig
        {
            public string RootPath;
            public string Username;
            public string Password;

            public bool IsValid
            {
                get
                {
                    // A null or empty password is still valid.
                    return !String.IsNullOrEmpty(this.RootPath)
                        && !String.IsNullOrEmpty(this.Username);
                }
            }
        }

        #endregion
    }
}
