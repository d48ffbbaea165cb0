/*
 * Reads an Active Directory forest or a single naming context under an impersonated Windows
 * account, and turns search results into DirectoryObject domains, OUs, groups, users and
 * computers. Init stores the credentials, search filters and domain controller settings.
 * BeginSynchronization then picks a domain controller through GetRoot_, builds a static
 * DN-to-NetBIOS table from the domains, and opens the root entry that every Search_ call searches
 * under. EndSynchronization releases that state and writes the DC host name, its invocation ID and
 * the next USN into the config XML. On the next run GetRoot_ uses those three values to limit
 * searches to objects whose uSNChanged is at or above the saved USN, and falls back to a full sync
 * when the invocation ID no longer matches. Separate methods find a user name by SID, check a
 * password against the main directory and then the alternate ones, and look up computers in the
 * global catalog.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.Security.Principal;
using System.Text;
using System.Xml;
using ActiveDs;
using Caltavex.Common.Domain;
using Caltavex.Utils;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Xml;
using Caltavex.Utils.WinOS;
using System.Data;

namespace Caltavex
{
    /// <summary>
    /// Per-sync state lives in instance fields, while the domain table and the name translator are
    /// static and so are shared by every instance of the provider.
    /// </summary>
    public class ActiveDirectoryProvider : IDirectoryProvider
    {
    #region Fields

        /// <summary>
        /// Page size given to each DirectorySearcher in Search_; a value of -1 skips setting
        /// PageSize, so the searcher keeps its own default.
        /// </summary>
        private int pageSize_ = 999;

        #endregion // Fields

        /// <summary>
        /// Attribute names under which EndSynchronization stores the sync checkpoint in the config
        /// element and GetRoot_ reads it back.
        /// </summary>
        static class Keys
        {
            public const string DOMAIN_CONTROLLER = "adDc";
            public const string INVOCATION_ID_GUID = "adIId";
            public const string HIGHEST_USN_INT64 = "adHUsn";
        }

        private string userName_;
        private string userDomain_;
        private string userPassword_;
        private WindowsUserImpersonator impersonator_;

        /// <summary>
        /// Created on first use by GetNetBiosName_ and set back to null by EndSynchronization.
        /// </summary>
        private static ActiveDs.IADsNameTranslate oNameTranslate_ = null;
        /// <summary>
        /// NetBiosName/DN rows filled in BeginSynchronization and queried by UserFromResult_, which
        /// has no null check, so user searches rely on BeginSynchronization having run first.
        /// </summary>
        private static DataTable domains_ = null;

        private ICollection<DirectoryProviderConfig.AlternateDirectoryConfig> alternateDirectories_;
        private Tracer tracer_;

        /// <summary>
        /// Search root opened by BeginSynchronization and disposed by EndSynchronization; Search_
        /// refuses to run while it is null.
        /// </summary>
        private DirectoryEntry root_;
        private bool showEntireForest_;
        private string namingContext_;
        private bool useShortHostNames_;

        /// <summary>
        /// Starts as the caller's request in GetRoot_ and drops to false when a checkpoint value is
        /// missing, no previous DC applies, or the invocation ID differs; Search_ adds the USN
        /// condition only while it is true.
        /// </summary>
        private bool incremental_;
        /// <summary>
        /// Lower bound for uSNChanged in incremental filters, parsed from the saved checkpoint.
        /// </summary>
        private long previousUsn_;
        /// <summary>
        /// The chosen DC's highestCommittedUSN plus one, saved as the next run's lower bound.
        /// Example: highest 5000 is saved as 5001, so the next run's filter reads
        /// uSNChanged&gt;=5001.
        /// </summary>
        private long newUsn_;
        /// <summary>
        /// DNS host name reported by the RootDSE of the server reached; returned as dcPath and
        /// saved in the checkpoint.
        /// </summary>
        private string newDc_;
        /// <summary>
        /// Invocation ID read from the DC's service object; a different value on the next run
        /// forces a full sync.
        /// </summary>
        private Guid newInvocationId_;
        private string[] configuredDCHostNames_;
        private string domainsSearchFilter_;
        private string containersSearchFilter_;
        private string groupsSearchFilter_;
        private string computersSearchFilter_;
        private string usersSearchFilter_;

        private const string DNS_HOST_NAME = "DnsHostName";
        private const string DS_SERVICE_NAME = "dsServiceName";
        private const string HIGHEST_COMMITTED_USN = "highestCommittedUSN";
        private const string INVOCATION_ID = "invocationID";
        /// <summary>
        /// Wraps a base filter so only changed objects match. Example: "(objectCategory=group)"
        /// with 5001 becomes "(&amp;((objectCategory=group))(uSNChanged&gt;=5001))".
        /// </summary>
        private const string USN_CHANGED_FILTER_FORMAT = "(&({0})(uSNChanged>={1}))";

            private const string DOMAIN_SEARCH_FILTER = "(objectCategory=domain)";
    /// <summary>
    /// Containers: organizational units, the builtin domain, lost-and-found objects, and plain
    /// containers named Computers or Users.
    /// </summary>
    private const string OU_SEARCH_FILTER = "(|(objectCategory=organizationalUnit)(objectCategory=builtinDomain)(objectCategory=lostAndFound)(&(objectCategory=container)(|(cn=Computers)(cn=Users))))";
    private const string GROUP_SEARCH_FILTER = "(objectCategory=group)";
        private const string USER_SEARCH_FILTER = "(&(sAMAccountType=805306368))";
    private const string COMPUTER_SEARCH_FILTER = "(objectCategory=computer)";

    /// <summary>
    /// Attribute lists loaded per search; the *FromResult_ methods read only these names, and a
    /// missing attribute comes back as null from the Get*Property_ helpers.
    /// </summary>
    private static readonly string[] CONTAINER_SEARCH_PROPERTIES = { "distinguishedName", "objectGuid" };
        private static readonly string[] GROUP_SEARCH_PROPERTIES = { "distinguishedName", "name", "description", "objectSid", "objectGuid" };
        private static readonly string[] USER_SEARCH_PROPERTIES = { "distinguishedName", "samaccountname", "objectGuid", "objectSid", "userPrincipalName" };
        private static readonly string[] COMPUTER_SEARCH_PROPERTIES = { "distinguishedName", "dnshostname", "objectGuid" };

        /// <summary>
        /// Must run before any other member, since tracer_, the credentials and impersonator_ are
        /// set only here.
        /// </summary>
        public void Init(DirectoryProviderConfig config)
        {
            tracer_ = config.Tracer;
            userName_ = config.WinUser;
            userDomain_ = config.WinDomain;
            userPassword_ = config.WinPassword;
            alternateDirectories_ = config.AlternateDirectories;

            // Each configured filter replaces the built-in default only when it is non-empty.
            domainsSearchFilter_ = string.IsNullOrEmpty(config.DomainsSearchFilter) ? DOMAIN_SEARCH_FILTER : config.DomainsSearchFilter;
            containersSearchFilter_ = string.IsNullOrEmpty(config.ContainersSearchFilter) ? OU_SEARCH_FILTER : config.ContainersSearchFilter;
            groupsSearchFilter_ = string.IsNullOrEmpty(config.GroupsSearchFilter) ? GROUP_SEARCH_FILTER : config.GroupsSearchFilter;
            computersSearchFilter_ = string.IsNullOrEmpty(config.ComputersSearchFilter) ? COMPUTER_SEARCH_FILTER : config.ComputersSearchFilter;
            usersSearchFilter_ = string.IsNullOrEmpty(config.UsersSearchFilter) ? USER_SEARCH_FILTER : config.UsersSearchFilter;

            this.namingContext_ = config.NamingContext;
            // Without a naming context the search switches to forest-wide mode through the global
            // catalog.
            if (string.IsNullOrEmpty(this.namingContext_))
            {
                showEntireForest_ = true;
            }

            // Only the whole string is trimmed before the split, so "dc1, dc2" yields "dc1" and "
            // dc2".
            this.configuredDCHostNames_ = config.DomainControllerHostNames == null ? null : config.DomainControllerHostNames.Trim().Split(new char[] { ',' });
            this.useShortHostNames_ = config.UseShortHostNames;

            impersonator_ = new WindowsUserImpersonator(userName_, userDomain_, userPassword_);
            tracer_.Info("Initialized active directory provider with : \r\nwinUser=" + this.userName_ + "\r\nwinDomain=" + this.userDomain_);
        }

        /// <summary>
        /// Checks connectivity by opening a full, checkpoint-free root and refreshing its property
        /// cache under impersonation. GetRoot_ still overwrites incremental_, newDc_, newUsn_ and
        /// newInvocationId_. Only COMException is wrapped as a connection error;
        /// SOperationAbortedException from GetRoot_ passes through unchanged.
        /// </summary>
        public void Validate()
        {
            try
            {
                // Impersonate runs inside the using block, so the impersonator's Dispose follows
                // the check even when the bind throws.
                using (impersonator_)
                {
                    impersonator_.Impersonate();
                    using (DirectoryEntry root = GetRoot_(false, null))
                    {
                        root.RefreshCache();
                        root.Close();
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                tracer_.Error(ex, "Could not connect to domain controller");

                throw new SOperationAbortedException(ex, Errors.E_ACTIVE_DIRECTORY_CONNECTION_ERROR);
            }
        }

        /// <summary>
        /// Replaces the static table with a new one holding one row per domain result. Enumerating
        /// domainObjects here is what actually runs the lazy domain search.
        /// </summary>
        static void InitializeDomainsTable_(IEnumerable<DirectoryObject> domainObjects)
        {
            // Construct Domains and DN Table
            domains_ = new DataTable();
            domains_.Columns.Add("NetBiosName", typeof(string));
            domains_.Columns.Add("DN", typeof(string));
            foreach (DirectoryObject domainResult in domainObjects)
            {
                string dn = domainResult.DistinguishedName;
                string domain = GetNetBiosName_(dn);
                domains_.Rows.Add(new object[] { domain, dn });
            }
        }

        /// <summary>
        /// Returns the netbios name of the domain specified by the DN OR it will return an empty string
        /// </summary>
        /// <param name="dn"></param>
        /// <returns></returns>
        private static string GetNetBiosName_(string dn)
        {
            // The translator is created once and reused for every domain until EndSynchronization
            // clears it.
            if (null == oNameTranslate_)
            {
                oNameTranslate_ = new NameTranslateClass();
            }

            // Set takes the DN in RFC 1779 distinguished-name form and Get returns the same
            // object's name in NT4 form; COM errors propagate to the caller.
            oNameTranslate_.Set(Convert.ToInt32(ADS_NAME_TYPE_ENUM.ADS_NAME_TYPE_1779), dn);
            return (oNameTranslate_.Get(Convert.ToInt32(ADS_NAME_TYPE_ENUM.ADS_NAME_TYPE_NT4)));
        }
        
        /// <summary>
        /// Returns the user's objectSid in the standard "S-1-..." string form through
        /// SecurityIdentifier, or null when the attribute is absent.
        /// </summary>
        private static string GetForUserSid_(SearchResult result)
        {
            if (!result.Properties.Contains("objectSid"))            
                return null;

            byte[] resultValue = result.Properties["objectSid"][0] as byte[];
            return GetSIDFromByteArray_(resultValue);
        }

        /// <summary>
        /// Same lookup as GetForUserSid_, but formats the SID as backslash-escaped hex bytes
        /// through ConvertSidToString_, the same form GetGroupsMemberships returns for token
        /// groups.
        /// </summary>
        private static string GetSid_(SearchResult result)
        {
            if (!result.Properties.Contains("objectSid"))
                return null;

            byte[] resultValue = result.Properties["objectSid"][0] as byte[];
            return ConvertSidToString_(resultValue);
        }

        /// <summary>
        /// Order matters. A first root, always opened non-incrementally, is used only to search the
        /// domains and fill domains_, which UserFromResult_ needs later. It is then disposed, and
        /// the real root is opened with tryIncremental; that second GetRoot_ call decides
        /// incremental_ and newDc_, and both are passed back to the caller.
        /// </summary>
        public bool BeginSynchronization(bool tryIncremental, XmlElement config, out string dcPath)
        {
            using (impersonator_)
            {
                impersonator_.Impersonate();
                root_ = GetRoot_(false, config);
                // incremental_ is false from the first GetRoot_ call, so this domain search never
                // gets the USN condition and the table lists every domain even on incremental
                // runs.
                IEnumerable<DirectoryObject> domainObjects = Search_(domainsSearchFilter_, CONTAINER_SEARCH_PROPERTIES, DomainFromResult_);
                InitializeDomainsTable_(domainObjects);
                root_.Dispose();
                root_ = null;
                root_ = GetRoot_(tryIncremental, config);
                dcPath = newDc_;

                return incremental_;
            }
        }

        /// <summary>
        /// Static state and the root are released only if a sync was begun. The checkpoint written
        /// to config is whatever the last GetRoot_ call set, so the next BeginSynchronization
        /// compares against that DC, invocation ID and USN.
        /// </summary>
        public void EndSynchronization(XmlElement config)
        {
            if (root_ != null)
            {
                if (null != domains_)
                {
                    domains_.Clear();
                    domains_.Dispose();
                    domains_ = null;
                }
                oNameTranslate_ = null;

                root_.Dispose();
                root_ = null;
            }

            if (config != null)
            {
                XmlUtils.SetAttributeValue(config, Keys.DOMAIN_CONTROLLER, newDc_, false);
                XmlUtils.SetAttributeValue(config, Keys.INVOCATION_ID_GUID, newInvocationId_.ToString(), false);
                // Invariant culture matches the Convert.ToInt64 call in GetRoot_ that parses the
                // value back.
                XmlUtils.SetAttributeValue(config, Keys.HIGHEST_USN_INT64, newUsn_.ToString(CultureInfo.InvariantCulture), false);
            }
        }

        // Returns all objects as IEnumerable<DirectoryObject>
        public IEnumerable<DirectoryObject> GetAllDomainsAndOUs()
        {
            // Being an iterator, nothing here runs, not even this trace or Impersonate, until the
            // caller starts enumerating. OUs are yielded before domains.
            tracer_.Debug(">>> Getting all Domains and OUs");

            try
            {
                impersonator_.Impersonate();
                // Search_ is an iterator too, so these calls only capture their arguments; each
                // query runs when its foreach below begins, under the impersonation started above.
                IEnumerable<DirectoryObject> ous = Search_(containersSearchFilter_, CONTAINER_SEARCH_PROPERTIES, OUFromResult_);
                IEnumerable<DirectoryObject> domains = Search_(domainsSearchFilter_, CONTAINER_SEARCH_PROPERTIES, DomainFromResult_);
                foreach (DirectoryObject ou in ous)
                    yield return ou;

                foreach (DirectoryObject domain in domains)
                    yield return domain;
            }
            finally
            {
                // Runs when enumeration finishes or when the caller disposes the enumerator early,
                // so the impersonator's Dispose is paired with the Impersonate call either way.
                impersonator_.Dispose();
                tracer_.Debug("<<< Got all Domains and OUs");
            }
        }

        public IEnumerable<DirectoryObject> GetAllGroups()
        {
            // Groups come out with their SID in the hex-escaped form from GetSid_.
            tracer_.Debug(">>> Getting all Groups");

            try
            {
                impersonator_.Impersonate();
                // Search_ is lazy, so the query runs when the caller enumerates the result. This
                // method is an iterator too, so that happens before this finally block runs.
                foreach (DirectoryObject group in Search_(groupsSearchFilter_, GROUP_SEARCH_PROPERTIES, GroupFromResult_))
                    yield return group;
            }
            finally
            {
                impersonator_.Dispose();
                tracer_.Debug("<<< Got all Groups");
            }
        }

        public IEnumerable<DirectoryObject> GetAllUsers()
        {
            // UserFromResult_ reads domains_, so this only yields users while the table from
            // BeginSynchronization is still present.
            tracer_.Debug(">>> Getting all Users");

            try
            {
                impersonator_.Impersonate();
                foreach (DirectoryObject user in Search_(usersSearchFilter_, USER_SEARCH_PROPERTIES, UserFromResult_))
                    yield return user;
            }
            finally
            {
                impersonator_.Dispose();
                tracer_.Debug("<<< Got all Users");
            }
        }

        public IEnumerable<DirectoryObject> GetAllComputers()
        {
            // Computer names follow useShortHostNames_ through ComputerFromResult_.
            tracer_.Debug(">>> Getting all Comptuers");

            try
            {
                impersonator_.Impersonate();
                foreach (DirectoryObject computer in Search_(computersSearchFilter_, COMPUTER_SEARCH_PROPERTIES, ComputerFromResult_))
                    yield return computer;
            }
            finally
            {
                impersonator_.Dispose();
                tracer_.Debug("<<< Got all Comptuers");
            }
        }

        /// <summary>
        /// Binds to the object by its DN over LDAP, loads the constructed tokenGroups attribute and
        /// returns each SID in the escaped hex form from ConvertSidToString_. Any failure is logged
        /// and returns null instead of throwing; an object with no token groups gives an empty
        /// array.
        /// </summary>
        public string[] GetGroupsMemberships(string dn)
        {
            tracer_.Debug(">>> Getting groups memberships for {0}", dn);

            try
            {
                // A '/' separates parts of an ADsPath, so slashes inside the DN are escaped:
                // "CN=A/B,DC=x" becomes "CN=A\/B,DC=x".
                dn = dn.Replace("/", "\\/");
                impersonator_.Impersonate();
                using (DirectoryEntry deUser = new DirectoryEntry("LDAP://" + dn))
                {
                    // specifically retrieve the token groups
                    deUser.RefreshCache(new string[] { "tokenGroups" });
                    // The array is sized from the value count, so j fills it exactly, one SID per
                    // value.
                    string[] groups = new string[deUser.Properties["tokenGroups"].Count];
                    int j = 0;
                    // enumerate each token owner
                    foreach (byte[] resultBytes in deUser.Properties["tokenGroups"])
                    {
                        // for some reason you have to convert
                        // the token SID to a string
                        groups[j] = ConvertSidToString_(resultBytes);
                        j++;
                    }
                    deUser.Close();
                    return groups;
                }
            }
            catch (Exception ex)
            {
                tracer_.Warning(ex, "Could not determine group memberships for {0}", dn);
                return null;
            }
            finally
            {
                impersonator_.Dispose();
                tracer_.Debug("<<< Got groups memberships for {0}", dn);
            }
        }

        /// <summary>
        /// Unescapes the DN in two steps. Example: "OU=\#Lab\\Test,DC=x" becomes
        /// "OU=#Lab\Test,DC=x" once the doubled backslash collapses and the escaped '#' loses its
        /// backslash. A missing objectGuid makes the Guid constructor throw, and Search_ then logs
        /// and skips the OU.
        /// </summary>
        private static DirectoryObject OUFromResult_(SearchResult result)
        {
            byte[] guidBytes__ = GetByteArrayProperty_(result, "objectGuid");
            String replaceString = GetStringProperty_(result, "distinguishedName").Replace("\\\\", @"\");
            return DirectoryObject.OU(replaceString.Replace("\\#", "#"), new Guid(guidBytes__));
        }

        /// <summary>
        /// Unlike OUFromResult_, the DN is kept exactly as returned.
        /// </summary>
        private static DirectoryObject DomainFromResult_(SearchResult result)
        {
            byte[] guid = GetByteArrayProperty_(result, "objectGuid");
            return DirectoryObject.Domain(GetStringProperty_(result, "distinguishedName"), new Guid(guid));
        }

        /// <summary>
        /// A missing description becomes an empty string; the SID uses the escaped hex form from
        /// GetSid_.
        /// </summary>
        private static DirectoryObject GroupFromResult_(SearchResult result)
        {
            String dn = GetStringProperty_(result, "distinguishedName");
            string name = LdapUtils.FormatForSearch(GetStringProperty_(result, "name"));
            string sid = GetSid_(result);

            byte[] guidBytes = GetByteArrayProperty_(result, "objectGuid");
            string description = GetStringProperty_(result, "description") ?? string.Empty;

            return DirectoryObject.Group(name, new Guid(guidBytes), dn, sid, description);
        }

        /// <summary>
        /// Builds several name forms for one user: name from sam@domain, a lower-cased domain\sam,
        /// a lower-cased NetBIOS prefix plus sam taken from domains_, and the lower-cased UPN,
        /// which is empty when absent.
        /// </summary>
        private static DirectoryObject UserFromResult_(SearchResult result)
        {
            String dn = GetStringProperty_(result, "distinguishedName");
            string domain = LdapUtils.ExtractDomainName(dn);
            string samAccountName = GetStringProperty_(result, "samaccountname");
            string name = LdapUtils.FormatForSearch(string.Format("{0}@{1}", samAccountName, domain));
            string nameWithNetbiosDomain = domain + "\\" + samAccountName;
            string sid = GetForUserSid_(result);

            byte[] guidBytes_ = GetByteArrayProperty_(result, "objectGuid");

            // Keeps the DN from its first "DC=" onward. Example:
            // "CN=Ann,OU=Staff,DC=corp,DC=local" gives "DC=corp,DC=local", which is then matched
            // against the table's DN column. A DN without "DC=" makes Substring throw, and Search_
            // then logs and skips the user.
            string dnClean_ = dn.Substring(dn.IndexOf("DC="), dn.Length - dn.IndexOf("DC="));

            String userPrincipalName_ = GetStringProperty_(result, "userPrincipalName") ?? string.Empty;

            string netBios = string.Empty;

            // The first matching row supplies the NetBIOS prefix; without a match netBios stays
            // empty.
            DataRow[] result_ = domains_.Select("DN = '" + dnClean_ + "'");

            if (result_.Length > 0)
            {
                // The NetBIOS value is joined to the account name directly, with no separator
                // added here.
                netBios = result_[0]["NetBiosName"] + samAccountName;
            }

            return DirectoryObject.User(name, new Guid(guidBytes_), dn, nameWithNetbiosDomain.ToLower(), sid, netBios.ToLower(), userPrincipalName_.ToLower());
        }

        /// <summary>
        /// An instance method because it reads useShortHostNames_. A missing dnshostname is rebuilt
        /// from the short name and the domain extracted from the DN. The long name is always passed
        /// first, and the display name follows the setting.
        /// </summary>
        private DirectoryObject ComputerFromResult_(SearchResult result)
        {
            String dn = GetStringProperty_(result, "distinguishedName");
            string shortName = LdapUtils.ExtractName(dn);

            byte[] guidBytes_ = GetByteArrayProperty_(result, "objectGuid");
            string longName = GetStringProperty_(result, "dnshostname") ?? String.Format("{0}.{1}", shortName, LdapUtils.ExtractDomainName(dn));
            string name = useShortHostNames_ ? shortName : longName;

            return DirectoryObject.Computer(longName, new Guid(guidBytes_), dn, name);
        }

        private delegate DirectoryObject CreateDirectoryObjectDelegate(SearchResult result);

        /// <summary>
        /// Iterator: the root_ check, the filter wrapping and the query run only on the first
        /// MoveNext, not at call time. It searches the whole subtree under root_, pages by
        /// pageSize_, and logs and skips any result the converter throws on or turns into null. The
        /// searcher and results are disposed when enumeration ends or is abandoned through Dispose.
        /// </summary>
        private IEnumerable<DirectoryObject> Search_(string filter, string[] properties, CreateDirectoryObjectDelegate dlg)
        {
            if (root_ == null)
            {
                throw new InvalidOperationException("BeginSynchronization was not called!");
            }

            if (incremental_)
            {
                filter = string.Format(USN_CHANGED_FILTER_FORMAT, filter, previousUsn_);
            }

            using (DirectorySearcher searcher = new DirectorySearcher(root_, filter, properties, System.DirectoryServices.SearchScope.Subtree))
            {
                // Results are streamed and not cached, since each one is read only once.
                searcher.CacheResults = false;
                if (pageSize_ != -1)
                    searcher.PageSize = pageSize_;

                using (SearchResultCollection results = searcher.FindAll())
                {
                    foreach (SearchResult result in results)
                    {
                        DirectoryObject obj = null;
                        try
                        {
                            obj = dlg(result);
                        }
                        catch (Exception ex)
                        {
                            tracer_.Error(ex, "Error creating object from  {0}", result.Path);
                        }
                        if (null != obj)
                        {
                            yield return obj;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns only the first value; it is null when the attribute is absent or not a string.
        /// </summary>
        private static string GetStringProperty_(SearchResult result, string propertyName)
        {
            if (!result.Properties.Contains(propertyName))
                return null;

            return result.Properties[propertyName][0] as string;
        }

        /// <summary>
        /// Returns only the first value; it is null when the attribute is absent or not a byte
        /// array.
        /// </summary>
        private static byte[] GetByteArrayProperty_(SearchResult result, string propertyName)
        {
            if (!result.Properties.Contains(propertyName))
                return null;

            return result.Properties[propertyName][0] as byte[];
        }

        private static string GetSIDFromByteArray_(byte[] sid)
        {
            SecurityIdentifier si = new SecurityIdentifier(sid, 0);
            return si.Value;
        }

        /// <summary>
        /// Writes each byte as a backslash and two upper-case hex digits, e.g. {0x01, 0xAB} gives
        /// "\01\AB"; the capacity of three characters per byte matches the output length exactly.
        /// </summary>
        private static string ConvertSidToString_(byte[] bytes)
        {
            StringBuilder strSid = new StringBuilder(bytes.Length * 3);
            for (int j = 0; j < bytes.Length; j++)
                strSid.AppendFormat(@"\{0}", bytes[j].ToString("X2"));
            return strSid.ToString();
        }

        /// <summary>
        /// Replaces the characters that have special meaning in an LDAP filter value with
        /// backslash-hex escapes. Example: "a*(b)" becomes "a\2a\28b\29". A null value throws.
        /// </summary>
        private static string EscapeLdapFilterValue_(string value)
        {
            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }

        private string GetDirectoryEntryPath_()
        {
            string globalCatalogCompPath;

            if (userName_ != null)
            {
                string fullUserName_ = WinEnvUtils.GetFullUserName(userName_, userDomain_);
                tracer_.Info("GetDirectoryEntryPath:Using username {0} to find the Global Catalog", fullUserName_);

                using (DirectoryEntry rootDSE_ = new DirectoryEntry("GC:", fullUserName_, userPassword_))
                {
                    System.Collections.IEnumerator children_ = rootDSE_.Children.GetEnumerator();

                    if (!children_.MoveNext())
                    {
                        throw SOperationAbortedException.WithFormat(Errors.E_SOUPRO_ACTIVE_DIRECTORY_CANT_GET_GC, "Failed to access AD Global Catalog with username {0}", fullUserName_);
                    }

                    using (DirectoryEntry current_ = children_.Current as DirectoryEntry)
                    {
                        globalCatalogCompPath = current_.Path.Substring(5);
                    }

                    rootDSE_.Close();
                }
            }
            else
            {
                using (DirectoryEntry rootDSE = new DirectoryEntry("GC:"))
                {
                    System.Collections.IEnumerator children = rootDSE.Children.GetEnumerator();

                    if (false == children.MoveNext())
                    {
                        throw SOperationAbortedException.WithFormat(Errors.E_SOUPRO_ACTIVE_DIRECTORY_CANT_GET_GC, "Failed to access Active Directory Global Catalog");
                    }

                    using (DirectoryEntry current = children.Current as DirectoryEntry)
                    {
                        globalCatalogCompPath = current.Path.Substring(5);
                    }

                    rootDSE.Close();
                }
            }
            return "GC://" + globalCatalogCompPath;
        }

        /// <summary>
        /// Chooses the server and decides whether the run can be incremental. It reads the
        /// checkpoint, tries the configured DCs in order, and otherwise uses the saved DC, the
        /// first global catalog or the naming context. It then reads the RootDSE for the DC name
        /// and USN and the service object for the invocation ID. The caller owns and disposes the
        /// returned entry.
        /// </summary>
        private DirectoryEntry GetRoot_(bool tryIncremental, XmlElement config)
        {
            tracer_.Info("GetRoot:_Try Incremental: {0}", tryIncremental.ToString());
            this.incremental_ = tryIncremental;

            string previousDc = null;
            string previousInvocationId = null;
            string previousUsn = null;
            if (incremental_ && config != null)
            {
                previousDc = XmlUtils.GetAttributeValue(config, Keys.DOMAIN_CONTROLLER, false);
                previousInvocationId = XmlUtils.GetAttributeValue(config, Keys.INVOCATION_ID_GUID, false);
                previousUsn = XmlUtils.GetAttributeValue(config, Keys.HIGHEST_USN_INT64, false);
                // A missing checkpoint attribute forces a full sync, because all three values are
                // needed together.
                if (previousDc == null || previousInvocationId == null || previousUsn == null)
                {
                    this.incremental_ = false;
                }
            }

            string serverPath = null;
            string baseDn = null;
            if (incremental_)
            {
                // seving the dc we connect to, so we will be incremental based on this dc
                baseDn = previousDc;
            }

            // Forest mode goes through the global catalog; single-domain mode uses plain LDAP.
            string prefix = showEntireForest_ ? "GC://" : "LDAP://";

            string dc = null;
            if (configuredDCHostNames_ != null)
            {
                foreach (string dcHostName in configuredDCHostNames_)
                {
                    try
                    {
                        using (DirectoryEntry e = new DirectoryEntry(String.Format("{0}{1}/RootDSE", prefix, dcHostName)))
                        {
                            // Reading Name forces the bind, so an unreachable host throws here and
                            // the loop moves on to the next configured host.
                            string name = e.Name;
                            dc = dcHostName;
                            e.Close();
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        this.tracer_.Warning(ex, "Configured domain controller '{0}' is not accessible", dcHostName);
                    }
                }
                
            }

            // Only a warning; resolution continues as though no DCs were configured.
            if (dc == null && this.configuredDCHostNames_ != null && this.configuredDCHostNames_.Length > 0)
            {
                this.tracer_.Warning("Configured domain controllers are not accessible, DC will be resolved automatically");
            }

            if (!string.IsNullOrEmpty(dc))
            {
                // A configured DC that answers wins. baseDn is cleared here and set again to
                // newDc_ below, so the DC comparison always passes for it.
                serverPath = dc;
                baseDn = null;
            }
            else if (showEntireForest_)
            {
                if (incremental_)
                {
                    // An incremental forest sync reconnects to the DC recorded last time, so the
                    // saved USN refers to the same server.
                    serverPath = baseDn;                    
                }
                else
                {
                    if (userName_ != null)
                    {
                        string fullUserName_ = WinEnvUtils.GetFullUserName(userName_, userDomain_);

                        tracer_.Info("Sending " + fullUserName_ + " as the user in the string");
                        using (DirectoryEntry rootDSE_ = new DirectoryEntry("GC:", fullUserName_, userPassword_))
                        {
                            System.Collections.IEnumerator children_ = rootDSE_.Children.GetEnumerator();

                            if (!children_.MoveNext())
                            {
                                throw SOperationAbortedException.WithFormat(Errors.E_SOUPRO_ACTIVE_DIRECTORY_CANT_GET_GC, "Failed to access Active Directory Global Catalog");
                            }

                            using (DirectoryEntry current_ = children_.Current as DirectoryEntry)
                            {
                                serverPath = current_.Path.Substring(5);
                            }

                            rootDSE_.Close();
                        }
                    }
                    else
                    {
                        using (DirectoryEntry rootDSE = new DirectoryEntry("GC:"))
                        {
                            System.Collections.IEnumerator children = rootDSE.Children.GetEnumerator();

                            if (false == children.MoveNext())
                            {
                                throw SOperationAbortedException.WithFormat(Errors.E_SOUPRO_ACTIVE_DIRECTORY_CANT_GET_GC, "Failed to access Active Directory Global Catalog");
                            }

                            using (DirectoryEntry current = children.Current as DirectoryEntry)
                            {
                                serverPath = current.Path.Substring(5);
                            }

                            rootDSE.Close();
                        }
                    }
                }                
            }
            else
            {
                // In single-domain mode a full sync uses the naming context as the server path,
                // and an incremental one uses the saved DC.
                serverPath =incremental_? baseDn: namingContext_;
            }

            tracer_.Info("GetRoot:Contacting {0}{1}/RootDSE", prefix, serverPath);

            using (DirectoryEntry rootDSE = new DirectoryEntry(String.Format("{0}{1}/RootDSE", prefix, serverPath)))
            {
                // newDc_ is the DNS name of whichever server actually answered.
                newDc_ = rootDSE.Properties[DNS_HOST_NAME].Value as string;
                if (!string.IsNullOrEmpty(dc))
                {
                    baseDn = newDc_; // Set the baseDn to the current DC, so we can check if we are running on the same DC in the future.
                               // When using GC and given a specific DC, do not compare the returned DC (since you may get a different one because of reliablity)
                }

                // Example: saved DC "dc1.corp.local" while RootDSE reports "dc2.corp.local" aborts
                // the run, because USNs from one DC do not apply to another.
                if (newDc_ != baseDn && baseDn != null)
                {
                    throw new SOperationAbortedException(Errors.E_SOUPRO_ACTIVE_DIRECTORY_COULD_NOT_CONNECT_TO_DOMAIN_CONROLLER,
                                                     "Could not contact dc");
                }
                else if (newDc_ != baseDn)
                {
                    // baseDn is null only on a full run without a reachable configured DC, so this
                    // just keeps incremental_ false.
                    tracer_.Info("Previous domain controller is null, running full sync on {0}", newDc_);
                    incremental_ = false;
                }
                else
                {
                    tracer_.Info("Contacting " + newDc_ + " for {0} sync", (incremental_ ? "an incremental" : "a full"));
                }

                // Plus one, so the next run's "uSNChanged>=" filter starts just after the highest
                // change seen now.
                newUsn_ = (Convert.ToInt64(rootDSE.Properties[HIGHEST_COMMITTED_USN].Value) + 1);
                tracer_.Debug("New USN: {0}", newUsn_.ToString());

                string serviceName = rootDSE.Properties[DS_SERVICE_NAME].Value as string;
                rootDSE.Close();
                // Binds over LDAP to the object named by dsServiceName on that exact DC, where
                // invocationID is read.
                using (DirectoryEntry rootInstance = new DirectoryEntry(string.Format("LDAP://{0}/{1}", newDc_, serviceName)))
                {
                    byte[] invocationIdBytes = rootInstance.Properties[INVOCATION_ID].Value as byte[];

                    this.newInvocationId_ = new Guid(invocationIdBytes);
                    if (incremental_)
                    {
                        // Parsed only while still incremental, which implies the value was read
                        // from config above; a malformed GUID string throws FormatException.
                        Guid previousInvocationGuid = new Guid(previousInvocationId);
                        if (newInvocationId_ != previousInvocationGuid)
                        {
                            tracer_.Info("InvocationId does not match");
                            incremental_ = false;
                        }
                    }

                    rootInstance.Close();
                }

                if (incremental_)
                {
                    // Parsed only when the run stays incremental; invariant culture matches the
                    // format EndSynchronization writes.
                    previousUsn_ = Convert.ToInt64(previousUsn, CultureInfo.InvariantCulture);
                    tracer_.Debug("Previous USN: {0}", previousUsn_.ToString());
                }

                this.tracer_.Info("_incremental = " + incremental_.ToString());
                this.tracer_.Info("Returning prefix={0}, basePath={1}", prefix, serverPath);
                // BeginSynchronization keeps this entry in root_ until EndSynchronization disposes
                // it, while Validate disposes it at once.
                return new DirectoryEntry(prefix + serverPath);
            }
        }

        /// <summary>
        /// Returns the text before the first '.', e.g. "ws01.corp.local" gives "ws01"; a name
        /// without a dot or an empty string comes back unchanged, and null throws.
        /// </summary>
        private static string ExtractDomainName_(string compName)
        {
            if (compName == string.Empty) return compName;

            int index = compName.IndexOf('.');
            if (index > -1)
            {
                compName = compName.Substring(0, index);
            }
            return compName;
        }

        /// <summary>
        /// Parses an "S-1-..." string into binary form and hex-encodes it. With formatForSearcher
        /// each byte gets a leading backslash, the form an objectSid filter needs; otherwise the
        /// hex digits are plain. An invalid SID string throws.
        /// </summary>
        private static string ConvertToOctetSid_(string sddlSid, bool formatForSearcher)
        {
            // get a security identifier object for the sid
            SecurityIdentifier sd = new SecurityIdentifier(sddlSid);

            // create a byte array and use the security identifier to
            // write the sid to the array
            byte[] byteSid = new byte[sd.BinaryLength];
            sd.GetBinaryForm(byteSid, 0);

            // create a sid string from the byte array
            StringBuilder directorySID = new StringBuilder();
            for (int counter = 0; counter < byteSid.Length; counter++)
            {
                if (formatForSearcher)
                {
                    directorySID.AppendFormat(@"\{0}", byteSid[counter].ToString("X2"));
                }
                else
                {
                    directorySID.Append(byteSid[counter].ToString("X2"));
                }
            }
            return directorySID.ToString();
        }

        /// <summary>
        /// Uses the credentials from Init; a null rootPath makes GetUsername_ search the first
        /// global catalog.
        /// </summary>
        public string GetUsername(string userID)
        {
            string adminUser = WinEnvUtils.GetFullUserName(this.userName_, this.userDomain_);

            string rootPath = null;
            return GetUsername_(userID, ref rootPath, adminUser, userPassword_);
        }

        /// <summary>
        /// Returns "sam@domain" for the object holding the given SID, or an empty string when
        /// nothing matches, an attribute is missing or any exception occurs. rootPath is by ref, so
        /// a path resolved here is reused by AuthenticateUser_ for the password bind.
        /// </summary>
        private string GetUsername_(string userID, ref string rootPath, string adminUser, string adminPassword)
        {
            // get the string SID from the byte array
            string ret = string.Empty;
            try
            {
                string val = ConvertToOctetSid_(userID, true);
                // An empty rootPath is resolved to the global catalog root found by
                // GetDirectoryEntryPath_.
                rootPath = string.IsNullOrEmpty(rootPath) ? this.GetDirectoryEntryPath_() : rootPath;

                tracer_.Info("Search the username of SID {0} in {1} using admin user {2}", userID, rootPath, adminUser);

                using (var entry = new DirectoryEntry(rootPath, adminUser, adminPassword,
                                                AuthenticationTypes.Secure | AuthenticationTypes.Signing |
                                                AuthenticationTypes.Sealing))
                {
                    using (DirectorySearcher searcher = new DirectorySearcher(entry))
                    {
                        // val already holds the backslash-hex form, so it can go straight into the
                        // filter.
                        searcher.Filter = string.Format("(objectSid={0})", val);
                        searcher.CacheResults = true;
                        SearchResult result = searcher.FindOne();
                        if (result == null)
                        {
                            return string.Empty;
                        }

                        DirectoryEntry user = result.GetDirectoryEntry();

                        if (!(user.Properties.Contains("distinguishedName") && user.Properties.Contains("samaccountname")))
                            return string.Empty;

                        String dn = user.Properties["distinguishedName"].Value.ToString();

                        PropertyValueCollection accountName = user.Properties["samaccountname"];
                        if (accountName.Count == 0)
                            return string.Empty;

                        // The domain part comes from the DN, not from the user's UPN.
                        ret = String.Format("{0}@{1}", accountName[0], LdapUtils.ExtractDomainName(dn));
                    }
                }
            }
            catch (Exception ex)
            {
                tracer_.Warning(ex, "Could not get username");
            }

            tracer_.Info("Found username of ID {0}: {1}", userID, ret);
            return ret;
        }

        /// <summary>
        /// Tries the main directory first and then each alternate one in order, and stops at the
        /// first success. After a failure, username holds the outcome of the last attempt, which is
        /// either empty or a name whose password check failed.
        /// </summary>
        public bool AuthenticateUser(string userID, string password, out string username)
        {
            string adminUser = WinEnvUtils.GetFullUserName(this.userName_, this.userDomain_);

            string rootPath = null;
            if (AuthenticateUser_(userID, password, out username, rootPath, adminUser, userPassword_))
            {
                return true;
            }

            foreach(DirectoryProviderConfig.AlternateDirectoryConfig diff in alternateDirectories_)
            {
                if (AuthenticateUser_(userID, password, out username, diff.RootPath, diff.Username, diff.Password))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves the SID to a user name, then binds as that user with the supplied password. Any
        /// exception from the bind counts as a failed authentication.
        /// </summary>
        private bool AuthenticateUser_(string userID, string password, out string username, string rootPath, string adminUser, string adminPassword)
        {
            username = GetUsername_(userID, ref rootPath, adminUser, adminPassword);
            if (string.IsNullOrEmpty(username))
                return false;

            try
            {
                tracer_.Info("Check the password of the user {0} in {1}", username, rootPath);

                using (var entry = new DirectoryEntry(rootPath, username, password,
                                   AuthenticationTypes.Secure | AuthenticationTypes.Signing | AuthenticationTypes.Sealing))
                {
                    // With the property cache off, InvokeGet must go to the server, so the bind
                    // with the supplied password actually takes place.
                    entry.UsePropertyCache = false;
                    entry.InvokeGet("sAMAccountName");
                }
                return true;
            }
            catch
            {
                tracer_.Warning("Cannot authenticate user {0} in {1}", username, rootPath);
            }

            return false;
        }

        /// <summary>
        /// Expects a fully qualified host name: a name without a dot, or with an empty first label,
        /// returns null. Example: "ws01.corp.local" searches the global catalog for a computer
        /// named "ws01" and returns the first match. Errors while resolving the catalog propagate;
        /// only search and conversion errors return null.
        /// </summary>
        public DirectoryObject GetMachineObject(string machineName)
        {
            using (impersonator_)
            {
            impersonator_.Impersonate();

            tracer_.Info("Search the machine {0}", machineName);

            string compName = ExtractDomainName_(machineName);
            if (string.IsNullOrEmpty(compName) || compName == machineName) return null;

            DirectoryEntry entry = new DirectoryEntry(GetDirectoryEntryPath_());
            // The computer name is escaped before it goes into the filter, so characters such as
            // '*' or '(' match literally.
            using (DirectorySearcher deSearch = new DirectorySearcher(entry, string.Format("(&(objectClass=computer)(Name={0}))", EscapeLdapFilterValue_(compName))))
            {
                try
                {
                    deSearch.CacheResults = true;
                    var result = deSearch.FindOne();
                    if (result == null) return null;

                    return ComputerFromResult_(result);
                }
                catch
                {
                    return null;
                }
            }
            }
        }

        /// <summary>
        /// Unlike GetMachineObject, a name without a dot is searched as given. It returns the GUID
        /// of the first result whose converted Name equals machineName exactly; no match or any
        /// search error gives an empty string.
        /// </summary>
        public string GetMachineGuid(string machineName)
        {
            string guid = string.Empty;

            using (impersonator_)
            {
            impersonator_.Impersonate();

            tracer_.Info("Search the GUID of machine {0}", machineName);

            DirectoryEntry entry = new DirectoryEntry(GetDirectoryEntryPath_());
            using (DirectorySearcher deSearch = new DirectorySearcher(entry, string.Format("(&(objectClass=computer)(Name={0}))", EscapeLdapFilterValue_(ExtractDomainName_(machineName)))))
            {
                try
                {
                    deSearch.CacheResults = true;
                    var res = deSearch.FindAll();
                    foreach (SearchResult result in res)
                    {
                        var compObj = ComputerFromResult_(result);
                        if (compObj.Name == machineName)
                        {
                            guid = compObj.Guid.ToString();
                            break;
                        }
                    }
                }
                catch
                {
                }
            }

                return guid;
            }
        }

        /// <summary>
        /// Read by Search_ when each search starts, so a change affects only searches that begin
        /// afterwards; -1 leaves the searcher's default.
        /// </summary>
        public int PageSize
        {
            get
            {
                return pageSize_;
            }
            set
            {
                pageSize_ = value;
            }
        }
    }
}
