/*
 * Models a directory entry such as a computer, user, group, OU or domain, built through static
 * factories that set its type, key and GUID and then fill the other fields. The private
 * constructor accepts only a named ObjectType other than None and All, so the composite names
 * Container and Devices still pass. Assigning FullDistinguishedName also derives
 * DistinguishedName. Only the User factory fills the translation cache entries that map
 * alternative names to the account name. Equality uses type, key and GUID, and hashing uses type
 * and key.
 */
using System;
using System.Collections.Generic;

namespace Caltavex.Common.Domain
{
    [Serializable]
    public class DirectoryObject
    {
        /// <summary>
        /// Immutable mapping from an alternative name (From) to the name it resolves to (To),
        /// tagged with an object type; only the User factory here creates them.
        /// </summary>
        [Serializable]
        public class TranslationCacheEntry
        {
            private readonly string from_;
            private readonly string to_;
            private readonly ObjectType type_;

            public TranslationCacheEntry(string from, string to, ObjectType type)
            {
                from_ = from;
                to_ = to;
                type_ = type;
            }

            public string From
            {
                get { return from_; }
            }

            public string To
            {
                get { return to_; }
            }

            public ObjectType Type
            {
                get { return type_; }
            }
        }

        /// <summary>
        /// Each single type owns one bit and the composites OR them: Container is OU 8 | Group 4 |
        /// Domain 16 = 28, Devices is User 2 | Computer 1 | MobileDevice 64 = 67, and All is 127.
        /// </summary>
        [Flags]
        public enum ObjectType
        {
            //None should be 0 and nothing else.
            None		= 0x00 << 0,
            Computer 	= 0x01 << 0,
            User		= 0x01 << 1,
            Group		= 0x01 << 2,
            OU			= 0x01 << 3,
            Domain		= 0x01 << 4,
            Organization	= 0x01 << 5,
            MobileDevice = 0x01 << 6,
            Container	= OU | Group | Domain,
            Devices		= User | Computer | MobileDevice,
            All			= Computer | User | Group | OU | Domain | Organization | MobileDevice
        }

        /// <summary>
        /// Type and key are set once and feed GetHashCode, so the hash cannot change while the
        /// object sits in a hash-based collection.
        /// </summary>
        readonly private ObjectType type_;
        readonly private uint pk_;
        private Guid guid_;
        private bool exists_;

        private string name_;
        private string netBiosName_ = string.Empty;
        private string accessibleName_ = string.Empty;
        private string dn_;
        private string fullDn_;
        private string actualNetBiosName_ = string.Empty;
        private string sid_;
        private string description_ = string.Empty;

        private LevelType levelType_;

        private bool isVirtualOU_;

        /// <summary>
        /// Stays null for objects not built by User, so TranslationCacheEntries can return null.
        /// </summary>
        private List<TranslationCacheEntry> translationCacheEntries_;

        private DirectoryObject(ObjectType type, Guid guid, uint id, string name)
        {
            if (!ValidObjectType_(type))
                throw new ArgumentException("Invalid object type: " + type);

            pk_ = id;
            guid_ = guid;
            name_ = name;
            type_ = type;
	}

        private DirectoryObject(ObjectType type, Guid guid, uint id) : this(type, guid, id, string.Empty) { }

        /// <summary>
        /// Current directory object exist in database
        /// </summary>
        /// <param name="type">Directory object type</param>
        /// <param name="id">Primary key</param>
        /// <returns>Directory object</returns>
        public static DirectoryObject ExistingObject(ObjectType type, uint id)
        {
            // Guid and name stay empty, so two existing objects with the same type and key are
            // equal; apart from the name, Exists is what sets this apart from NonExistingObject.
            return new DirectoryObject(type, Guid.Empty, id) {Exists = true};
        }

        public static DirectoryObject NonExistingObject(ObjectType type, uint id, string name)
        {
            return new DirectoryObject(type, Guid.Empty, id, name);
        }

        /// <summary>
        /// A null name throws on ToLower; the initializer runs after the constructor, so type_ is
        /// already Computer when the FullDistinguishedName setter stores the parent DN.
        /// </summary>
        public static DirectoryObject Computer(string name, Guid guid, string dn, string accessibleName)
        {
            return new DirectoryObject(ObjectType.Computer, guid, 0, name.ToLower())
            {
                FullDistinguishedName = dn,
                AccessibleName = accessibleName
            };
        }

        /// <summary>
        /// Name is stored lowercased, but every translation entry maps to the name as passed,
        /// keeping its case; entries go in the order UPN, name, NetBIOS name, actual NetBIOS name.
        /// </summary>
        public static DirectoryObject User(string name, Guid guid, string dn, string netBiosName, string sid,
            string actualNetBiosName, string upn)
        {
            DirectoryObject ret = new DirectoryObject(ObjectType.User, guid, 0, name.ToLower());
            // Escaped slashes are unescaped before the parent DN is derived: "CN=A\/B,OU=X" is
            // stored as "CN=A/B,OU=X".
            ret.FullDistinguishedName = dn.Replace(@"\/", "/");
            ret.netBiosName_ = netBiosName;
            ret.sid_ = sid;
            ret.actualNetBiosName_ = actualNetBiosName;
            ret.translationCacheEntries_ = new List<TranslationCacheEntry>();
            //HQ1236119(3.4) begins.
            if (!string.IsNullOrEmpty(upn) && string.Compare(upn, name, true) != 0)
                ret.translationCacheEntries_.Add(new TranslationCacheEntry(upn, name, ObjectType.User));
            ret.translationCacheEntries_.Add(new TranslationCacheEntry(name, name, ObjectType.User));
            ret.translationCacheEntries_.Add(new TranslationCacheEntry(netBiosName, name, ObjectType.User));
            //Note that NetBIOS name for 'Domain Users' is NT AUTHORITY, while for 'Authenticated Users' - 'DOMAIN\'!
            //In order to be able to distinguish between those 2 group, we need to convert 'DOMAIN\' to 'NT AUTHORITY',
            //however we still need to keep 'DOMAIN\' translation entry too.
            if (string.Compare(netBiosName, actualNetBiosName, true) != 0)
                ret.translationCacheEntries_.Add(new TranslationCacheEntry(actualNetBiosName, name, ObjectType.User));
            //HQ1236119(3.4) ends.
            return ret;
        }

        /// <summary>
        /// Unlike User and Computer the name keeps its case; Group is a container type, so
        /// DistinguishedName equals the full DN.
        /// </summary>
        public static DirectoryObject Group(string name, Guid guid, string dn, string sid, string description)
        {
            DirectoryObject ret = new DirectoryObject(ObjectType.Group, guid, 0, name);
            ret.FullDistinguishedName = dn;
            ret.description_ = description;
            ret.sid_ = sid;
            return ret;
        }

        /// <summary>
        /// The name is extracted from the dn as passed, escapes included, while
        /// FullDistinguishedName gets the unescaped form; as a container, both DNs match.
        /// </summary>
        public static DirectoryObject OU(string dn, Guid guid)
        {
            DirectoryObject ret = new DirectoryObject(ObjectType.OU, guid, 0, Caltavex.Utils.LdapUtils.ExtractName(dn));
            ret.FullDistinguishedName = dn.Replace(@"\/", "/");
            return ret;
        }

        /// <summary>
        /// The dn is stored without unescaping slashes, and as a container DistinguishedName
        /// receives the same value.
        /// </summary>
        public static DirectoryObject Domain(string dn, Guid guid)
        {
	    	DirectoryObject ret = new DirectoryObject(ObjectType.Domain, guid, 0, Caltavex.Utils.LdapUtils.ExtractDomainName(dn));
            ret.FullDistinguishedName = dn;
            return ret;
        }

        public uint Id
        {
            get { return pk_; }
        }

        public Guid Guid
        {
            get { return guid_; }
        }

        public string Name
        {
            get { return name_; }
            set { name_ = value; }
        }

        public ObjectType Type
        {
            get { return type_; }
        }

        public string ActualNetBiosName
        {
            get { return actualNetBiosName_; }
            set { actualNetBiosName_ = value; }
        }

        public string NetBiosName
        {
            get { return netBiosName_; }
            set { netBiosName_ = value; }
        }

        public string DistinguishedName
        {
            get { return dn_; }
            set { dn_ = value; }
        }

        public string FullDistinguishedName
        {
            get { return fullDn_; }
            set
            {
                fullDn_ = value;
                // The mask is nonzero only for types carrying the OU, Group or Domain bit;
                // Computer, User, Organization and MobileDevice get the parent DN. A later
                // DistinguishedName assignment overrides this until FullDistinguishedName is set
                // again.
                dn_ = (type_ & ObjectType.Container) != 0 ? value : Caltavex.Utils.LdapUtils.ExtractParentDN(fullDn_);
            }
	}

        public string SID
        {
            get { return sid_; }
            set { sid_ = value; }
        }

        public string Description
        {
            get { return description_; }
            set { description_ = value; }
        }

        public bool Exists
        {
            get { return exists_; }
            set { exists_ = value; }
        }

        public string AccessibleName
        {
            get { return accessibleName_; }
            set { accessibleName_ = value; }
        }

        public bool IsVirtualOU
        {
            get { return isVirtualOU_; }
            set { isVirtualOU_ = value; }
        }

        public LevelType LevelType
        {
            get { return levelType_; }
            set { levelType_ = value; }
        }

        public List<TranslationCacheEntry> TranslationCacheEntries
        {
            get { return translationCacheEntries_; }
        }

        /// <summary>
        /// Requires the same runtime type, then matching type, key and GUID; name, DNs and other
        /// fields are ignored.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
                return false;
            if (GetType() != obj.GetType())
                return false;

            DirectoryObject el = (DirectoryObject)obj;
            if (!type_.Equals(el.type_))
                return false;
            if (pk_ != el.pk_)
                return false;

            if (guid_ != el.guid_)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Leaves out the GUID yet stays consistent with Equals, because equal objects always
            // share type and key.
            return type_.GetHashCode() ^ pk_.GetHashCode();
        }

        private static bool ValidObjectType_(ObjectType type)
        {
            // Enum.IsDefined matches only named values, so an unnamed mix such as User | Group (6)
            // is rejected while Container (28) and Devices (67) are accepted.
            return Enum.IsDefined(typeof(ObjectType), type) && (type != ObjectType.All) && (type != ObjectType.None);
        }
    }
}
