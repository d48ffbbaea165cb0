using System;

namespace Caltavex.Utils.WinOS
{
    /// <summary>Active Directory name translation.</summary>
    public static class ActiveDirectoryUtils
    {
        /// <summary>
        /// Translates a user name between formats. Without a directory to ask, a simple name
        /// "jo@corp.example.com" becomes "CORP\jo" by the default naming rule (the domain's NetBIOS
        /// name is its first DNS label in capitals); other translations are not supported.
        /// </summary>
        public static string TranslateName(ActiveDirectoryNameType sourceType, string name, ActiveDirectoryNameType targetType)
        {
            if (sourceType == targetType)
            {
                return name;
            }
            if ((sourceType == ActiveDirectoryNameType.Domain_SimpleName || sourceType == ActiveDirectoryNameType.UserPrincipalName) &&
                targetType == ActiveDirectoryNameType.NT4_DOMAIN)
            {
                int at = name.LastIndexOf('@');
                if (at <= 0 || at == name.Length - 1)
                {
                    throw new ArgumentException(string.Format("'{0}' is not a simple name", name), "name");
                }
                string domain = name.Substring(at + 1).Split('.')[0].ToUpperInvariant();
                return domain + "\\" + name.Substring(0, at);
            }
            throw new NotSupportedException(string.Format("Translating {0} names to {1} is not supported", sourceType, targetType));
        }
    }
}
