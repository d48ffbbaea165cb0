using System;
using System.Xml;

namespace Caltavex.Utils.Licensing
{
    /// <summary>
    /// Reads a licence file (.lic): an XML document whose root holds the elements userName, email
    /// and licenseKey. Valid when the file reads and all three are present and not empty.
    /// </summary>
    public class LicFileParser
    {
        public LicFileParser(string path)
        {
            ArgumentGuard.NotNullOrEmpty(path);
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                UserName = Text_(doc, "userName");
                Email = Text_(doc, "email");
                LicenseKey = Text_(doc, "licenseKey");
                Valid = !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(LicenseKey);
            }
            catch (Exception)
            {
                Valid = false;
            }
        }

        public bool Valid { get; private set; }

        public string UserName { get; private set; }

        public string Email { get; private set; }

        public string LicenseKey { get; private set; }

        private static string Text_(XmlDocument doc, string name)
        {
            XmlElement element = doc.DocumentElement[name];
            return element == null ? null : element.InnerText.Trim();
        }
    }
}
