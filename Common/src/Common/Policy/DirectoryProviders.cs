namespace Caltavex.Common.Policy
{
	public enum DirectoryProviders
	{
		/// <summary>
		/// Starts at 2 to line up with the LDAP provider id; eDirectory is therefore 3.
		/// </summary>
		ActiveDirectory = 2, //Note that this is compatible with LDAP provider id
		eDirectory
	}
}
