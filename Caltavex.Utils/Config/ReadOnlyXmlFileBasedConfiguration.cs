using System;
using System.Collections.Generic;
using System.Xml;
using Caltavex.Utils.Xml;

namespace Caltavex.Utils.Config
{
    /// <summary>
    /// The items of one section of an XML file, read once: the first element named like the
    /// section, anywhere in the file, holds items of the form &lt;add key="..." value="..."/&gt;; an
    /// item with a type="System.Double" (or other type name) attribute holds a value of that type.
    /// </summary>
    public class ReadOnlyXmlFileBasedConfiguration : IConfiguration
    {
        private const string ITEM_KEY = "key";
        private const string ITEM_VALUE = "value";
        private const string ITEM_TYPE = "type";
        private readonly Dictionary<string, object> items_ = new Dictionary<string, object>();

        public ReadOnlyXmlFileBasedConfiguration(string file, string sectionName)
        {
            XmlElement section = XmlUtils.Load(file, false).GetElementsByTagName(sectionName)[0] as XmlElement;
            if (section == null)
            {
                throw new XmlException(string.Format("No section <{0}> in {1}", sectionName, file));
            }
            foreach (XmlNode node in section.ChildNodes)
            {
                XmlElement item = node as XmlElement;
                if (item != null && item.HasAttribute(ITEM_KEY))
                {
                    items_[item.GetAttribute(ITEM_KEY)] = ConfigurationUtils.ValueFromText(item.GetAttribute(ITEM_VALUE), item.GetAttribute(ITEM_TYPE));
                }
            }
        }

        public object this[string key]
        {
            get { return items_[key]; }
            set { throw new NotSupportedException("The configuration is read-only"); }
        }

        public bool HasItem(string key)
        {
            return items_.ContainsKey(key);
        }

        public int ItemCount
        {
            get { return items_.Count; }
        }

        public ICollection<string> ItemNames
        {
            get { return items_.Keys; }
        }

        public void AcquireModificationLock()
        {
            throw new NotSupportedException("The configuration is read-only");
        }

        public void ReleaseModificationLock()
        {
            throw new NotSupportedException("The configuration is read-only");
        }

        /// <summary>A read-only configuration never changes.</summary>
        public event ActionHandler OnConfigurationChange
        {
            add { }
            remove { }
        }
    }
}
