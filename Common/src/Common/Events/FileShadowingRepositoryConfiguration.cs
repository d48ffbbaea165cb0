/*
 * Wraps one repository XML element and exposes its attributes as typed properties, which read and
 * write the element in place through a private string indexer. Instances come from an existing
 * element, from an XML fragment, or from CreateEmpty, which fills a supplied element with
 * defaults. GetRepository turns the stored type name into a live repository object and initializes
 * it with this configuration. ToXml and Clone hand out deep copies, while GetXml returns the
 * wrapped element itself, so edits made through that element show up in this object.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Events
{
    public class FileShadowingRepositoryConfiguration : ICloneable
    {
        /// <summary>
        /// Assembly-qualified type name that CreateEmpty sets as the default RepositoryType.
        /// Because it names its assembly, Type.GetType in GetRepository can locate it outside the
        /// calling assembly.
        /// </summary>
        public const string REPOSITORY_TYPE = "Caltavex.Backend.Server.Events.FileSystemFileShadowingRepository, Backend.Server";

        readonly XmlElement element_;

        internal FileShadowingRepositoryConfiguration(XmlElement element)
        {
            // Both the element name and the node type must match, or ArgumentException is thrown;
            // every other member assumes element_ is such an element.
            if (element.Name != FileShadowingConfigItems.Repository
                || element.NodeType != XmlNodeType.Element)
            {
                throw new ArgumentException("Invalid File Repository Configuration", "element");
            }
            element_ = element;
        }

        /// <summary>
        /// The fragment is loaded into a new document and its root element is passed on, so the
        /// same name check applies to that root.
        /// </summary>
        private FileShadowingRepositoryConfiguration(String xmlFragment) : this(XmlUtils.LoadXml(xmlFragment, false).DocumentElement)
        { }

        public FileShadowingRepositoryConfiguration Clone()
        {
            // XmlElement.Clone copies the element with all its children, so the new instance never
            // shares nodes with this one.
            return new FileShadowingRepositoryConfiguration(element_.Clone() as XmlElement);
        }//Clone

        public Guid Id
        {
            get
            {
                // A missing attribute yields Guid.Empty, while a present but malformed value makes
                // the Guid constructor throw FormatException.
                string strId = XmlUtils.GetAttributeValue(element_, FileShadowingConfigItems.IdGuid, false);
                return strId == null ? Guid.Empty : new Guid(strId);
            }
            set
            {
                this[FileShadowingConfigItems.IdGuid] = value.ToString();
            }
        }

        public String RepositoryType
        {
            get { return this[FileShadowingConfigItems.TypeString]; }
            set { this[FileShadowingConfigItems.TypeString] = value; }
        }

        public String Location
        {
            get { return this[FileShadowingConfigItems.LocationString]; }
            set { this[FileShadowingConfigItems.LocationString] = value; }
        }

        public String Username
        {
            get { return this[FileShadowingConfigItems.UsernameString]; }
            set { this[FileShadowingConfigItems.UsernameString] = value; }
        }

        public String Password
        {
            get { return this[FileShadowingConfigItems.PasswordString]; }
            set { this[FileShadowingConfigItems.PasswordString] = value; }
        }

        public bool Enabled
        {
            // Booleans are written with the invariant culture as "True" or "False" and parsed back
            // the same way, so the stored text does not depend on locale.
            get { return Convert.ToBoolean(this[FileShadowingConfigItems.EnabledBool], System.Globalization.CultureInfo.InvariantCulture); }
            set { this[FileShadowingConfigItems.EnabledBool] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        }

        public bool Compression
        {
            get { return Convert.ToBoolean(this[FileShadowingConfigItems.CompressionBool], System.Globalization.CultureInfo.InvariantCulture); }
            set { this[FileShadowingConfigItems.CompressionBool] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        }

        public bool Encryption
        {
            get { return Convert.ToBoolean(this[FileShadowingConfigItems.EncryptionBool], System.Globalization.CultureInfo.InvariantCulture); }
            set { this[FileShadowingConfigItems.EncryptionBool] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        }

        public bool UseEndpointSettings
        {
            get { return Convert.ToBoolean(this[FileShadowingConfigItems.UseEndpointSettingsBool], System.Globalization.CultureInfo.InvariantCulture); }
            set { this[FileShadowingConfigItems.UseEndpointSettingsBool] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        }

        public IFileShadowingRepository GetRepository(System.Collections.IDictionary additionalConfig)
        {
            // The type must resolve and have a public parameterless constructor. If the name does
            // not resolve, Type.GetType returns null and CreateInstance throws.
            Type repositoryType = Type.GetType(this.RepositoryType);
            IFileShadowingRepository repoObject = (IFileShadowingRepository)Activator.CreateInstance(repositoryType);

            // Init receives this wrapper itself, plus the caller's extra settings, before the
            // object is returned.
            repoObject.Init(this, additionalConfig);

            return repoObject;
        }

        public static FileShadowingRepositoryConfiguration CreateEmpty(XmlElement element)
        {
            // The object initializer runs after the constructor's check and writes every default
            // into the caller's element. For example, Enabled is stored as "True" and Compression
            // as "False".
            return new FileShadowingRepositoryConfiguration(element)
            {
                Enabled = true,
                Location = string.Empty,
                Username = string.Empty,
                Password = string.Empty,
                RepositoryType = REPOSITORY_TYPE,
                Compression = false,
                Encryption = false,
                UseEndpointSettings = true
            };
        }

        public static FileShadowingRepositoryConfiguration FromXmlString(String xmlFragment)
        {
            // The fragment's root must itself be a Repository element, or the constructor throws.
            return new FileShadowingRepositoryConfiguration(xmlFragment.Clone() as String);
        }

        public XmlElement ToXml()
        {
            return element_.Clone() as XmlElement;
        }

        /// <summary>
        /// Returns the wrapped element without copying, unlike ToXml.
        /// </summary>
        internal XmlElement GetXml()
        {
            return element_;
        }

        /// <summary>
        /// Every property except Id reads through this indexer with a third argument of true; Id
        /// calls with false and checks the result for null.
        /// </summary>
        private String this[String key]
        {
            get
            {
                return XmlUtils.GetAttributeValue(element_, key, true);
            }
            set
            {
                XmlUtils.SetAttributeValue(element_, key, value);
            }
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
