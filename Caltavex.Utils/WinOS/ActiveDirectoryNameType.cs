namespace Caltavex.Utils.WinOS
{
    /// <summary>The name formats an Active Directory name translation converts between (ADSI's ADS_NAME_TYPE values).</summary>
    public enum ActiveDirectoryNameType
    {
        /// <summary>"CN=jo,OU=Staff,DC=corp,DC=example,DC=com"</summary>
        RFC1779 = 1,
        /// <summary>"corp.example.com/Staff/jo"</summary>
        Canonical = 2,
        /// <summary>"CORP\jo"</summary>
        NT4_DOMAIN = 3,
        Display = 4,
        /// <summary>"jo@corp.example.com"</summary>
        Domain_SimpleName = 5,
        Enterprise_SimpleName = 6,
        Guid = 7,
        Unknown = 8,
        UserPrincipalName = 9
    }
}
