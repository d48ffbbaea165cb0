using System;
using System.Collections.Generic;
using System.Text;

namespace Caltavex.Utils
{
    /// <summary>
    /// Parts of LDAP distinguished names such as "CN=Smith\, John,OU=Sales,DC=corp,DC=com"; a
    /// comma escaped with a backslash belongs to its value.
    /// </summary>
    public static class LdapUtils
    {
        /// <summary>The value of the first component: "Sales" for "OU=Sales,DC=corp,DC=com".</summary>
        public static string ExtractName(string dn)
        {
            string first = SplitDn_(dn)[0];
            int equals = first.IndexOf('=');
            return equals < 0 ? first : first.Substring(equals + 1);
        }

        /// <summary>The DN without its first component; empty for a DN of one component.</summary>
        public static string ExtractParentDN(string dn)
        {
            List<string> components = SplitDn_(dn);
            return string.Join(",", components.GetRange(1, components.Count - 1));
        }

        /// <summary>The DNS domain of the DC components: "corp.com" for "OU=Sales,DC=corp,DC=com".</summary>
        public static string ExtractDomainName(string dn)
        {
            List<string> labels = new List<string>();
            foreach (string component in SplitDn_(dn))
            {
                if (component.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                {
                    labels.Add(component.Substring(3));
                }
            }
            return string.Join(".", labels);
        }

        /// <summary>The DN of an ADSI path: "OU=Sales,O=acme" for "LDAP://server:389/OU=Sales,O=acme".</summary>
        public static string ExtractDn(string path)
        {
            ArgumentGuard.NotNull(path);
            int scheme = path.IndexOf("://", StringComparison.Ordinal);
            if (scheme < 0)
                return path;
            int slash = path.IndexOf('/', scheme + 3);
            return slash < 0 ? string.Empty : path.Substring(slash + 1);
        }

        /// <summary>The typeless (dotted) name of a DN: "jo.Sales.acme" for "CN=jo,OU=Sales,O=acme".</summary>
        public static string ExtractTypeLessName(string dn)
        {
            List<string> values = new List<string>();
            foreach (string component in SplitDn_(dn))
            {
                int equals = component.IndexOf('=');
                values.Add(equals < 0 ? component : component.Substring(equals + 1));
            }
            return string.Join(".", values);
        }

        /// <summary>
        /// A typed eDirectory name without its types: "PC1.Sales.acme" for ".CN=PC1.OU=Sales.O=acme";
        /// a name with no types is returned as it is.
        /// </summary>
        public static string ExtractEDirectoryTypeLessName(string name)
        {
            if (name == null || name.IndexOf('=') < 0)
                return name;
            List<string> values = new List<string>();
            foreach (string part in name.TrimStart('.').Split('.'))
            {
                int equals = part.IndexOf('=');
                values.Add(equals < 0 ? part : part.Substring(equals + 1));
            }
            return string.Join(".", values);
        }

        /// <summary>A name with its escaping backslashes removed: "Smith, John" for "Smith\, John".</summary>
        public static string FormatForDisplay(string name)
        {
            if (name == null)
                return null;
            StringBuilder result = new StringBuilder(name.Length);
            for (int i = 0; i < name.Length; i++)
            {
                if (name[i] == '\\' && i + 1 < name.Length)
                    i++;
                result.Append(name[i]);
            }
            return result.ToString();
        }

        /// <summary>A name with its DN special characters escaped: "Smith\, John" for "Smith, John".</summary>
        public static string FormatForSearch(string name)
        {
            if (name == null)
                return null;
            StringBuilder result = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                if ("\\,+\"<>;=/".IndexOf(c) >= 0)
                    result.Append('\\');
                result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// The bytes of a binary attribute value as System.DirectoryServices hands it: a byte array
        /// as it is. Under Mono every value comes as text, decoded from its bytes as UTF-8, which
        /// gives the bytes back unless the text holds U+FFFD, the mark of bytes that were no UTF-8
        /// and are lost.
        /// </summary>
        public static byte[] GetBytes(object value)
        {
            string text = value as string;
            if (text == null)
                return value as byte[];
            if (text.IndexOf('\uFFFD') >= 0)
                throw new FormatException("The binary value was read as text, and bytes of it are lost");
            return Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// Whether an exception is the directory's own error: ADSI's COMException on Windows, and
        /// under Mono the exceptions of the LDAP library its System.DirectoryServices runs on.
        /// </summary>
        public static bool IsDirectoryError(Exception ex)
        {
            return ex is System.Runtime.InteropServices.COMException || ex.GetType().Namespace == "Novell.Directory.Ldap";
        }

        private static List<string> SplitDn_(string dn)
        {
            ArgumentGuard.NotNull(dn);
            List<string> components = new List<string>();
            StringBuilder current = new StringBuilder();
            for (int i = 0; i < dn.Length; i++)
            {
                char c = dn[i];
                if (c == '\\' && i + 1 < dn.Length)
                {
                    current.Append(c).Append(dn[++i]);
                }
                else if (c == ',')
                {
                    components.Add(current.ToString().Trim());
                    current.Length = 0;
                }
                else
                {
                    current.Append(c);
                }
            }
            components.Add(current.ToString().Trim());
            return components;
        }
    }
}
