using System.IO;
using System.Xml;

namespace Caltavex.Utils.AppStore
{
    /// <summary>
    /// A program's store of named strings (such as a grid's saved column layout), kept in an XML file
    /// of entries: &lt;appStore&gt;&lt;entry key="..."&gt;value&lt;/entry&gt;&lt;/appStore&gt;.
    /// </summary>
    public class AppStoreManager
    {
        private const string ROOT = "appStore";
        private const string ENTRY = "entry";
        private const string KEY = "key";

        private readonly string filePath_;

        public AppStoreManager(string filePath)
        {
            ArgumentGuard.NotNullOrEmpty(filePath, "filePath");
            filePath_ = filePath;
        }

        /// <summary>The string stored under the key, or an empty string when there is none.</summary>
        public string LoadString(string key)
        {
            lock (this)
            {
                XmlElement entry = Find_(Load_(), key);
                return entry == null ? string.Empty : entry.InnerText;
            }
        }

        /// <summary>Stores the string under the key, replacing what was stored there.</summary>
        public void StoreString(string key, string value)
        {
            lock (this)
            {
                XmlDocument doc = Load_();
                XmlElement entry = Find_(doc, key);
                if (entry == null)
                {
                    entry = doc.CreateElement(ENTRY);
                    entry.SetAttribute(KEY, key);
                    doc.DocumentElement.AppendChild(entry);
                }
                entry.InnerText = value ?? string.Empty;
                string directory = Path.GetDirectoryName(Path.GetFullPath(filePath_));
                Directory.CreateDirectory(directory);
                doc.Save(filePath_);
            }
        }

        private XmlDocument Load_()
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(filePath_))
            {
                doc.Load(filePath_);
            }
            else
            {
                doc.AppendChild(doc.CreateElement(ROOT));
            }
            return doc;
        }

        private static XmlElement Find_(XmlDocument doc, string key)
        {
            foreach (XmlElement entry in doc.DocumentElement.GetElementsByTagName(ENTRY))
            {
                if (entry.GetAttribute(KEY) == key)
                {
                    return entry;
                }
            }
            return null;
        }
    }
}
