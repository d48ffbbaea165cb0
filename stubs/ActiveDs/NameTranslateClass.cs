// Stand-in for ActiveDs.NameTranslateClass of Windows' ADSI COM interop (Interop.ActiveDs).
// Without a domain controller to ask, it translates an RFC 1779 name to the NT4 form by the
// default naming rule: the domain's NetBIOS name is its first DC label in capitals, followed by
// the object's CN when the name is not the domain's own.
using System;
using System.Runtime.InteropServices;

namespace ActiveDs
{
    public class NameTranslateClass : IADsNameTranslate
    {
        private string dn_;

        public void Set(int setType, string name)
        {
            if (setType != (int)ADS_NAME_TYPE_ENUM.ADS_NAME_TYPE_1779)
                throw new COMException("Name type " + setType + " is not supported", unchecked((int)0x80004001));
            dn_ = name;
        }

        public string Get(int formatType)
        {
            if (formatType != (int)ADS_NAME_TYPE_ENUM.ADS_NAME_TYPE_NT4)
                throw new COMException("Name type " + formatType + " is not supported", unchecked((int)0x80004001));
            if (dn_ == null)
                throw new COMException("No name was set", unchecked((int)0x80070057));

            string domain = null;
            string account = string.Empty;
            string[] parts = dn_.Split(',');
            for (int i = 0; i < parts.Length; ++i)
            {
                string[] pair = parts[i].Trim().Split(new[] { '=' }, 2);
                if (pair.Length != 2)
                    continue;
                if (domain == null && pair[0].Equals("DC", StringComparison.OrdinalIgnoreCase))
                    domain = pair[1].ToUpperInvariant();
                else if (i == 0 && pair[0].Equals("CN", StringComparison.OrdinalIgnoreCase))
                    account = pair[1];
            }
            if (domain == null)
                throw new COMException("The name " + dn_ + " has no domain", unchecked((int)0x80072035));
            return domain + "\\" + account;
        }
    }
}
