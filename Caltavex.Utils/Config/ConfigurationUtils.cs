using System;
using System.Collections;
using System.Globalization;
using System.Xml;

namespace Caltavex.Utils.Config
{
    /// <summary>
    /// Writes configurations to XML and reads them back with the items' types kept:
    /// &lt;configuration&gt;&lt;add key="name" value="text" type="type"/&gt;...&lt;/configuration&gt;.
    /// The type is left out for strings, and the value for null.
    /// </summary>
    public static class ConfigurationUtils
    {
        public const string ROOT_TAG = "configuration";
        private const string ITEM_TAG = "add";
        private const string ATTR_KEY = "key";
        private const string ATTR_VALUE = "value";
        private const string ATTR_TYPE = "type";

        public static XmlDocument ToXml(IConfiguration config)
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement(ROOT_TAG);
            document.AppendChild(root);
            foreach (string name in config.ItemNames)
            {
                object value = config[name];
                XmlElement item = document.CreateElement(ITEM_TAG);
                item.SetAttribute(ATTR_KEY, name);
                if (value != null)
                {
                    item.SetAttribute(ATTR_VALUE, ValueToString_(value));
                    if (!(value is string))
                    {
                        item.SetAttribute(ATTR_TYPE, TypeName_(value.GetType()));
                    }
                }
                root.AppendChild(item);
            }
            return document;
        }

        public static string WriteToString(IConfiguration config)
        {
            return ToXml(config).DocumentElement.OuterXml;
        }

        /// <summary>Reads a configuration written by WriteToString.</summary>
        public static ReadWriteMemoryConfiguration CreateFromString(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            IDictionary items = new Hashtable();
            FillItemsFromXml(items, document.DocumentElement);
            return new ReadWriteMemoryConfiguration(items);
        }

        /// <summary>Adds the items that are children of the element; other children are skipped.</summary>
        public static void FillItemsFromXml(IDictionary items, XmlElement element)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement item = node as XmlElement;
                if (item == null || item.Name != ITEM_TAG)
                {
                    continue;
                }
                string name = item.GetAttribute(ATTR_KEY);
                if (!item.HasAttribute(ATTR_VALUE))
                {
                    items[name] = null;
                    continue;
                }
                string text = item.GetAttribute(ATTR_VALUE);
                items[name] = item.HasAttribute(ATTR_TYPE)
                    ? ValueFromString_(text, Type.GetType(item.GetAttribute(ATTR_TYPE), true))
                    : text;
            }
        }

        /// <summary>
        /// The text of a value as the items are written, with its type name (null for a string or a
        /// null value, whose text is then null).
        /// </summary>
        public static string ValueToText(object value, out string typeName)
        {
            typeName = value == null || value is string ? null : TypeName_(value.GetType());
            return value == null ? null : ValueToString_(value);
        }

        /// <summary>The value that ValueToText wrote as that text and type name.</summary>
        public static object ValueFromText(string text, string typeName)
        {
            return text == null || string.IsNullOrEmpty(typeName) ? text : ValueFromString_(text, Type.GetType(typeName, true));
        }

        private static string TypeName_(Type type)
        {
            return type.Assembly == typeof(object).Assembly
                ? type.FullName
                : type.FullName + ", " + type.Assembly.GetName().Name;
        }

        private static string ValueToString_(object value)
        {
            if (value is string || value is Enum)
            {
                return value.ToString();
            }
            if (value is byte[])
            {
                return Convert.ToBase64String((byte[])value);
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }
            if (value is TimeSpan)
            {
                return ((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture);
            }
            if (value is IConvertible)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            throw new NotSupportedException(string.Format("A configuration item of type {0} cannot be written", value.GetType()));
        }

        private static object ValueFromString_(string text, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(byte[]))
            {
                return Convert.FromBase64String(text);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.ParseExact(text, "c", CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
