using System;
using System.Xml;

namespace Caltavex.Utils.Xml
{
    /// <summary>Helpers for reading and writing XML documents and elements.</summary>
    public static class XmlUtils
    {
        /// <summary>Loads an XML file; whitespace-only nodes are kept only when asked for.</summary>
        public static XmlDocument Load(string path, bool preserveWhitespace)
        {
            XmlDocument document = new XmlDocument();
            document.PreserveWhitespace = preserveWhitespace;
            document.Load(path);
            return document;
        }

        /// <summary>The first child element of that name; null when there is none, unless it is mandatory.</summary>
        public static XmlElement GetChildElement(XmlElement parent, string name, bool mandatory)
        {
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == name)
                {
                    return (XmlElement)child;
                }
            }
            if (mandatory)
            {
                throw new XmlException(string.Format("Element <{0}> has no child element <{1}>", parent.Name, name));
            }
            return null;
        }
    }
}
