/*
 * Reads a Novell eDirectory tree over LDAP through System.DirectoryServices while impersonating a
 * configured Windows account. Each search result becomes a DirectoryObject. Init stores settings
 * and must come first. BeginSynchronization opens the shared root_ that the GetAll* iterators
 * search through Search_, and EndSynchronization disposes it. Validate and GetGroupsMemberships
 * open their own short-lived root instead. Several interface members return fixed values and never
 * query the directory.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Caltavex.Common.Domain;
using Caltavex.Utils.WinOS;

namespace Caltavex
{
	/// <summary>
	/// Provides directory services integration with Novell eDirectory
	/// </summary>
	public class EDirectoryProvider : IDirectoryProvider
	{
		/// <summary>
		/// Builds one DirectoryObject from one result; Search_ logs and skips any result whose
		/// conversion throws.
		/// </summary>
		private delegate DirectoryObject CreateDirectoryObjectDelegate(SearchResult result);

		const string DOMAIN_SEARCH_FILTER = "(objectClass=Organization)";
		const string OU_SEARCH_FILTER = "(objectClass=organizationalUnit)";
		const string GROUP_SEARCH_FILTER = "(objectClass=Group)";
		const string USER_SEARCH_FILTER = "(objectClass=inetOrgPerson)";
		const string COMPUTER_SEARCH_FILTER = "(objectClass=Workstation)";

		/// <summary>
		/// The property lists load only what the matching *FromResult_ converter reads, with GUID
		/// in every list because every converter needs it.
		/// </summary>
		static readonly string[] CONTAINER_SEARCH_PROPERTIES = { "adspath", "GUID" };
		static readonly string[] GROUP_SEARCH_PROPERTIES = { "adspath", "Description", "GUID" };
		static readonly string[] USER_SEARCH_PROPERTIES = { "adspath", "GUID" };
		static readonly string[] COMPUTER_SEARCH_PROPERTIES = { "adspath", "wMNetworkAddress", "GUID" };

		private bool isSecured_;
		private WindowsUserImpersonator impersonator_ = null;
		private Caltavex.Utils.Trace.Tracer tracer_;
		private DirectoryEntry root_ = null;
		private string baseDn_;
		private string user_;
		private string password_;
	  private TimeSpan queryTimeLimit_;

		#region IDirectoryProvider Members
		public void Init(DirectoryProviderConfig config)
		{
			tracer_ = config.Tracer;
			string winUser = config.WinUser;
			string winDomain = config.WinDomain;
			string winPassword = config.WinPassword;
			user_ = config.EDirUser;
			password_  = config.EDirPassword;

			if (!string.IsNullOrEmpty(config.BaseDn))
				baseDn_ = string.Format("LDAP://{0}/{1}", config.Server, config.BaseDn);
			else
				baseDn_ = string.Format("LDAP://{0}", config.Server);
            
			isSecured_ = config.IsSecured;
			queryTimeLimit_ = config.QueryTimeLimit;

			tracer_.Info("Creating eDirectory Provider with windows credentials {0}@{1}, and eDirectory user: {2}",
				winUser, winDomain, user_);

			impersonator_ = new WindowsUserImpersonator(winUser, winDomain, winPassword);
			tracer_.Info("Initialized Edirectory provider with : " +
				"\r\nwinUser=" + winUser +
				"\r\nwinDomain=" + winDomain+
				"\r\nEDirUser=" + user_ +
				"\r\nLDAP://{Server}/{BaseDN}=" + baseDn_);
		}

		/// <summary>
		/// Constructing a DirectoryEntry does not contact the server, so RefreshCache forces the
		/// bind. Only exceptions LdapUtils.IsDirectoryError accepts become
		/// SOperationAbortedException; others propagate unchanged. The using block disposes
		/// impersonator_ on exit.
		/// </summary>
		public void Validate()
		{
			using (impersonator_)
			{
				impersonator_.Impersonate();
				try
				{
					using (DirectoryEntry root = GetRoot_())
					{
						root.RefreshCache(); // this will ensure that we successfully connect before moving forward
					}
				}
				catch (Exception ex) when (Caltavex.Utils.LdapUtils.IsDirectoryError(ex))
				{
					tracer_.Error(ex, "Could not connect to eDirectory server");
					throw new Caltavex.Utils.Exceptions.SOperationAbortedException(ex,
						                                                  Caltavex.Utils.Exceptions.Errors.Communication_DirectoryConnectFailed);
				}
			}
		}

		/// <summary>
		/// root_ is created under impersonation and kept open until EndSynchronization. The false
		/// return asks the caller for a full sync, and dcPath is always empty.
		/// </summary>
		public bool BeginSynchronization(bool tryIncremental, XmlElement config, out string dcPath)
		{
			dcPath = String.Empty;

			using (impersonator_)
			{
				impersonator_.Impersonate();
				root_ = GetRoot_();
			}
			return false; // force a full sync
		}

		public void EndSynchronization(XmlElement config)
		{
			if (root_ != null)
			{
				root_.Dispose();
				root_ = null;
			}
		}

		/// <summary>
		/// Being an iterator, nothing runs until enumeration starts. All OUs are yielded before any
		/// domain, and since Search_ is lazy too, the domain query starts only after the OU results
		/// are exhausted. The finally runs when enumeration completes or the enumerator is disposed
		/// early.
		/// </summary>
		public IEnumerable<DirectoryObject> GetAllDomainsAndOUs()
		{
			tracer_.Debug(">>> Getting all Domains and OUs");
			try
			{
				impersonator_.Impersonate();

				IEnumerable<DirectoryObject> ous = Search_(OU_SEARCH_FILTER,
					CONTAINER_SEARCH_PROPERTIES, OUFromResult_);

				IEnumerable<DirectoryObject> domains = Search_(DOMAIN_SEARCH_FILTER,
				CONTAINER_SEARCH_PROPERTIES, DomainFromResult_);

				foreach (DirectoryObject ou in ous)
				{
					yield return ou;
				}

				foreach (DirectoryObject domain in domains)
				{
					yield return domain;
				}
			}
			finally
			{
				impersonator_.Dispose();
				tracer_.Debug("<<< Got all Domains and OUs");
			}
		}

		public IEnumerable<DirectoryObject> GetAllGroups()
		{
			tracer_.Debug(">>> Getting all Groups");
			try
			{
				// Search_ is an iterator, so the query runs while the caller enumerates. The finally
				// disposes the impersonator and logs "Got" once enumeration ends.
				impersonator_.Impersonate();
				foreach (DirectoryObject obj in Search_(GROUP_SEARCH_FILTER,
					GROUP_SEARCH_PROPERTIES, GroupFromResult_))
					yield return obj;
			}
			finally
			{
				impersonator_.Dispose();
				tracer_.Debug("<<< Got all Groups");
			}
		}

		/// <summary>
		/// Same lazy pattern as GetAllGroups, using the user filter and converter.
		/// </summary>
		public IEnumerable<DirectoryObject> GetAllUsers()
		{
			tracer_.Debug(">>> Getting all Users");
			try
			{
				impersonator_.Impersonate();
				foreach (DirectoryObject obj in Search_(USER_SEARCH_FILTER,
					USER_SEARCH_PROPERTIES, UserFromResult_))
					yield return obj;
			}
			finally
			{
				impersonator_.Dispose();
				tracer_.Debug("<<< Got all Users");
			}
		}

		/// <summary>
		/// Same lazy pattern as GetAllGroups, using the computer filter and converter.
		/// </summary>
		public IEnumerable<DirectoryObject> GetAllComputers()
		{
			tracer_.Debug(">>> Getting all Comptuers");
			try
			{
				impersonator_.Impersonate();
				foreach (DirectoryObject obj in Search_(COMPUTER_SEARCH_FILTER,
					COMPUTER_SEARCH_PROPERTIES, ComputerFromResult_))
					yield return obj;
			}
			finally
			{
				impersonator_.Dispose();
				tracer_.Debug("<<< Got all Comptuers");
			}
		}

		/// <summary>
		/// Opens its own root, so it does not need BeginSynchronization. Any failure, including a
		/// DN without "cn=", is logged and turns into a null return rather than an exception.
		/// </summary>
		public string[] GetGroupsMemberships(string dn)
		{
			tracer_.Debug(">>> Getting groups memberships for {0}", dn);
			try
			{
				impersonator_.Impersonate();
				// Backslash is escaped first so the escapes added for parentheses and asterisks
				// are not escaped again, following LDAP filter escaping. For example "CN=a(b)"
				// becomes "CN=a\28b\29".
				string filter = string.Format("(&(objectClass=Group)(member={0}))", GetPartialDn_(dn).Replace(@"\", @"\5c").Replace("(", @"\28").Replace(")", @"\29").Replace("*", @"\2a"));
				using (DirectoryEntry root = GetRoot_())
				using (DirectorySearcher searcher = new DirectorySearcher(root, filter, new string[] { "GUID" }, SearchScope.Subtree))
				{
					if (queryTimeLimit_ != TimeSpan.Zero)
					{
						searcher.ClientTimeout = queryTimeLimit_;
					}
					using (SearchResultCollection results = searcher.FindAll())
					{
						tracer_.Debug("Found {0} groups", results.Count);
						// The array is sized to the result count, so an entry whose extraction
						// fails stays null instead of shifting later ones.
						string[] ret = new string[results.Count];
						int i = 0;
						foreach (SearchResult result in results)
						{
							try
							{
								ret[i] = GetSid_(result);
							}
							catch (Exception ex)
							{
								tracer_.Error(ex, "Error extracting sid from {0}", result.Path);
							}
							i++;
						}
						return ret;
					}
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
		/// Authentication is not done against eDirectory: it always fails and echoes the id back as
		/// the username.
		/// </summary>
		public bool AuthenticateUser(string userId, string password, out string username)
		{
			username = userId;
			return false;
		}

		public string GetUsername(string userId)
		{
			return userId;
		}

		public string GetMachineGuid(string machineName)
		{
			return string.Empty;
		}

		public DirectoryObject GetMachineObject(string machineName)
		{
			return null; // this is not needed for us
		}

		/// <summary>
		/// Always reports -1; assignments are ignored.
		/// </summary>
		public int PageSize { get { return -1; } set {} }
		#endregion

		/// <summary>
		/// A result with no GUID gives a null byte array, and new Guid then throws; Search_ catches
		/// this and skips the result. The same holds for any GUID value whose length is not 16
		/// bytes.
		/// </summary>
		private static DirectoryObject OUFromResult_(SearchResult result)
		{
			return DirectoryObject.OU(EscapeSlash_(Caltavex.Utils.LdapUtils.ExtractDn(result.Path)), new Guid(GetByteArrayProperty_(result, "GUID")));
		}

		/// <summary>
		/// Unlike the other converters, the domain DN is not passed through EscapeSlash_.
		/// </summary>
		private static DirectoryObject DomainFromResult_(SearchResult result)
		{
			return DirectoryObject.Domain(Caltavex.Utils.LdapUtils.ExtractDn(result.Path), new Guid(GetByteArrayProperty_(result, "GUID")));
		}

		/// <summary>
		/// Only the first Description value is used; a group without one gets an empty string.
		/// </summary>
		private static DirectoryObject GroupFromResult_(SearchResult result)
		{
			string description = result.Properties.Contains("Description") ?
				result.Properties["Description"][0] as string : string.Empty;
			string dn = EscapeSlash_(Caltavex.Utils.LdapUtils.ExtractDn(result.Path));
			return DirectoryObject.Group(Caltavex.Utils.LdapUtils.ExtractTypeLessName(dn), 
				new Guid(GetByteArrayProperty_(result, "GUID")), 
				dn, 
				GetSid_(result), description);
		}

		/// <summary>
		/// The type-less name fills three of the User arguments, and the last argument is always
		/// empty.
		/// </summary>
		private static DirectoryObject UserFromResult_(SearchResult result)
		{
			string dn = EscapeSlash_(Caltavex.Utils.LdapUtils.ExtractDn(result.Path));
			string dnName = Caltavex.Utils.LdapUtils.ExtractTypeLessName(dn);
			return DirectoryObject.User(dnName,
				new Guid(GetByteArrayProperty_(result, "GUID")),
				dn,
				dnName,
				GetSid_(result),
                dnName,
                string.Empty
				);
		}

		/// <summary>
		/// Uses the first wMNetworkAddress value when present and falls back to the type-less name
		/// otherwise.
		/// </summary>
		private static DirectoryObject ComputerFromResult_(SearchResult result)
		{
			string dn = EscapeSlash_(Caltavex.Utils.LdapUtils.ExtractDn(result.Path));
			string dnName = Caltavex.Utils.LdapUtils.ExtractTypeLessName(dn);
			string dnsInfo = result.Properties.Contains("wMNetworkAddress") ?
				(result.Properties["wMNetworkAddress"][0] as string) :
				dnName;
			return DirectoryObject.Computer(dnName,
				new Guid(GetByteArrayProperty_(result, "GUID")),
				dn,
				dnsInfo);
		}

		/// <summary>
		/// Doubles each backslash before display formatting, so "a\b" becomes "a\\b".
		/// </summary>
		private static string EscapeSlash_(string val)
		{
			return Caltavex.Utils.LdapUtils.FormatForDisplay(val.Replace(@"\", @"\\"));
		}

		/// <summary>
		/// Reads the GUID property, not a SID, and returns null when it is absent.
		/// </summary>
		private static string GetSid_(SearchResult result)
		{
			if (!result.Properties.Contains("GUID"))
				return null;
			return ConvertSidToString_(Caltavex.Utils.LdapUtils.GetBytes(result.Properties["GUID"][0]));
		}

		/// <summary>
		/// Returns only the first value of a multi-valued property, or null when the property is
		/// missing.
		/// </summary>
		private static byte[] GetByteArrayProperty_(SearchResult result, string propertyName)
		{
			if (!result.Properties.Contains(propertyName))
				return null;
			return Caltavex.Utils.LdapUtils.GetBytes(result.Properties[propertyName][0]);
		}

		/// <summary>
		/// Writes each byte as a backslash plus two uppercase hex digits, so {0x0A, 0xFF} gives
		/// "\0A\FF". The capacity of three characters per byte fits the result exactly.
		/// </summary>
		private static string ConvertSidToString_(byte[] bytes)
		{
			StringBuilder strSid = new StringBuilder(bytes.Length * 3);
			for (int i = 0; i < bytes.Length; i++)
				strSid.AppendFormat(@"\{0}", bytes[i].ToString("X2"));
			return strSid.ToString();
		}
		
		/// <summary>
		/// The search for "cn=" ignores case, but the substring keeps the original casing.
		/// "OU=Sales,CN=u1,O=Org" returns "CN=u1,O=Org". Without any "cn=", IndexOf gives -1 and
		/// Substring throws.
		/// </summary>
		private static string GetPartialDn_(string fullDn)
		{
			// fullDn is guaranteed to have been generated from our provider so the format is correct
			string lowerCaseDn = fullDn.ToLower();
			// we remove everything until the first CN since we may not have access to the DC.
			int indexOfCn = lowerCaseDn.IndexOf("cn=");
			return fullDn.Substring(indexOfCn, fullDn.Length - indexOfCn);
		}

		/// <summary>
		/// Lazy: the query runs when the caller starts enumerating, and the searcher and results
		/// are disposed when enumeration ends. CacheResults is off and ClientTimeout is set only
		/// for a nonzero limit. Results that throw or convert to null are dropped, so one bad entry
		/// does not end the sync.
		/// </summary>
		private IEnumerable<DirectoryObject> Search_(string filter, string[] properties, CreateDirectoryObjectDelegate dlg)
		{
			if (root_ == null)
				throw new InvalidOperationException("BeginSynchronization was not called!");

			using (DirectorySearcher searcher = new DirectorySearcher(root_, filter, properties, SearchScope.Subtree))
			{
				searcher.CacheResults = false;
				if (queryTimeLimit_ != TimeSpan.Zero)
				{
					searcher.ClientTimeout = queryTimeLimit_;
				}
				using (SearchResultCollection results = searcher.FindAll())
				{
					foreach (SearchResult result in results)
					{
						DirectoryObject dirObj = null;
						try
						{
							dirObj = dlg(result);
						}
						catch (Exception ex)
						{
							tracer_.Error(ex, "Error creating object from {0}", result.Path);
						}

						if (dirObj != null)
							yield return dirObj;
					}
				}
			}
		}

		/// <summary>
		/// Both modes use FastBind with the stored eDirectory credentials. The secured mode adds
		/// the Encryption flag, and the unsecured mode uses ServerBind instead.
		/// </summary>
		private DirectoryEntry GetRoot_()
		{
			if (isSecured_)
			{
				return new DirectoryEntry(baseDn_, user_, password_,
										  AuthenticationTypes.FastBind |
										  AuthenticationTypes.Encryption);
			}

			return new DirectoryEntry(baseDn_, user_, password_,
										  AuthenticationTypes.FastBind |
										  AuthenticationTypes.ServerBind );
		}

	}
}
