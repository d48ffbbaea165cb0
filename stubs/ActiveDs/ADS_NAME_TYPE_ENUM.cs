// Stand-in for ActiveDs.ADS_NAME_TYPE_ENUM of Windows' ADSI COM interop (Interop.ActiveDs):
// the name formats NameTranslate converts between.
namespace ActiveDs
{
    public enum ADS_NAME_TYPE_ENUM
    {
        /// <summary>An RFC 1779 distinguished name, "CN=jo,OU=Staff,DC=corp,DC=example,DC=com".</summary>
        ADS_NAME_TYPE_1779 = 1,
        /// <summary>An NT4 account name, "CORP\jo"; for a domain, "CORP\".</summary>
        ADS_NAME_TYPE_NT4 = 3,
    }
}
