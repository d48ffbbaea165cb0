using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Caltavex.Utils.Xml
{
    /// <summary>Helpers for reading and writing XML documents and elements; the element helpers are
    /// also extension methods.</summary>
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

        /// <summary>Parses an XML string into a new document (whitespace-only nodes are dropped).</summary>
        public static XmlDocument LoadXml(string xml)
        {
            return LoadXml(xml, false);
        }

        /// <summary>Parses an XML string into a new document; whitespace-only nodes are kept only when asked for.</summary>
        public static XmlDocument LoadXml(string xml, bool preserveWhitespace)
        {
            XmlDocument document = new XmlDocument();
            document.PreserveWhitespace = preserveWhitespace;
            document.LoadXml(xml);
            return document;
        }

        /// <summary>The first child element of that name; null when there is none, unless it is mandatory.</summary>
        public static XmlElement GetChildElement(this XmlElement parent, string name, bool mandatory)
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

        /// <summary>The first child element of that name; null when there is none, unless it is mandatory.</summary>
        public static XmlElement GetFirstMatchingChildXmlElement(this XmlElement parent, string tagName, bool mandatory)
        {
            return GetFirstMatchingChildXmlElement(parent, tagName, null, null, mandatory);
        }

        /// <summary>The first child element of that name whose attribute has that value (any such child when
        /// attributeName is null); null when there is none, unless it is mandatory.</summary>
        public static XmlElement GetFirstMatchingChildXmlElement(this XmlElement parent, string tagName,
            string attributeName, string attributeValue, bool mandatory)
        {
            string[] match = attributeName == null ? new string[0] : new string[] { attributeName, attributeValue };
            XmlElement element = GetFirstMatchingChildXmlElement(parent, tagName, match);
            if (element == null && mandatory)
            {
                throw new XmlException(attributeName == null
                    ? string.Format("Element <{0}> has no child element <{1}>", parent.Name, tagName)
                    : string.Format("Element <{0}> has no child element <{1} {2}=\"{3}\">", parent.Name, tagName, attributeName, attributeValue));
            }
            return element;
        }

        /// <summary>The first child element of that name whose attributes hold all the given values,
        /// given as pairs of name and value; null when there is none.</summary>
        public static XmlElement GetFirstMatchingChildXmlElement(this XmlElement parent, string tagName,
            params string[] attributeNamesAndValues)
        {
            if (attributeNamesAndValues.Length % 2 != 0)
            {
                throw new ArgumentException("Attribute names and values must come in pairs", "attributeNamesAndValues");
            }
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.NodeType != XmlNodeType.Element || child.Name != tagName)
                {
                    continue;
                }
                XmlElement element = (XmlElement)child;
                bool matches = true;
                for (int i = 0; matches && i < attributeNamesAndValues.Length; i += 2)
                {
                    XmlAttribute attribute = element.GetAttributeNode(attributeNamesAndValues[i]);
                    matches = attribute != null && attribute.Value == attributeNamesAndValues[i + 1];
                }
                if (matches)
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>The node the XPath expression selects from node; mandatory.</summary>
        public static XmlNode GetNode(this XmlNode node, string xpath)
        {
            return GetNode(node, xpath, true);
        }

        /// <summary>The first node the XPath expression selects from node; null when there is none, unless it is mandatory.</summary>
        public static XmlNode GetNode(this XmlNode node, string xpath, bool mandatory)
        {
            XmlNode result = node.SelectSingleNode(xpath);
            if (result == null && mandatory)
            {
                throw new XmlException(string.Format("Node <{0}> has no node at \"{1}\"", node.Name, xpath));
            }
            return result;
        }

        /// <summary>Whether the element has the attribute.</summary>
        public static bool AttributeExists(this XmlElement element, string attributeName)
        {
            return element.HasAttribute(attributeName);
        }

        /// <summary>The value of a mandatory attribute.</summary>
        public static string GetAttributeValue(this XmlNode node, string attributeName)
        {
            return GetAttributeValue(node, attributeName, true);
        }

        /// <summary>The value of the attribute; null when it is missing, unless it is mandatory.</summary>
        public static string GetAttributeValue(this XmlNode node, string attributeName, bool mandatory)
        {
            XmlAttribute attribute = node.Attributes == null ? null : node.Attributes[attributeName];
            if (attribute == null)
            {
                if (mandatory)
                {
                    throw new XmlException(string.Format("Element <{0}> has no attribute \"{1}\"", node.Name, attributeName));
                }
                return null;
            }
            return attribute.Value;
        }

        /// <summary>The value of the attribute, or defaultValue when it is missing.</summary>
        public static string GetAttributeValue(this XmlNode node, string attributeName, string defaultValue)
        {
            return GetAttributeValue(node, attributeName, defaultValue, false);
        }

        /// <summary>The value of the attribute, or defaultValue when it is missing; a value that was written
        /// through XmlEscape is decoded back when decode is set.</summary>
        public static string GetAttributeValue(this XmlNode node, string attributeName, string defaultValue, bool decode)
        {
            string value = GetAttributeValue(node, attributeName, false);
            if (value == null)
            {
                return defaultValue;
            }
            return decode ? XmlDecodeValue(value) : value;
        }

        /// <summary>Sets the attribute, adding it when it is missing.</summary>
        public static void SetAttributeValue(this XmlNode node, string attributeName, string value)
        {
            SetAttributeValue(node, attributeName, value, false);
        }

        /// <summary>Sets the attribute; when mustExist is set, a missing attribute is an error instead of being added.</summary>
        public static void SetAttributeValue(this XmlNode node, string attributeName, string value, bool mustExist)
        {
            XmlElement element = node as XmlElement;
            if (element == null)
            {
                throw new XmlException(string.Format("Node <{0}> is not an element", node.Name));
            }
            if (mustExist && !element.HasAttribute(attributeName))
            {
                throw new XmlException(string.Format("Element <{0}> has no attribute \"{1}\"", element.Name, attributeName));
            }
            element.SetAttribute(attributeName, value);
        }

        /// <summary>Every attribute of the node, name to value (names are case sensitive).</summary>
        public static IDictionary GetAttributeValueMap(this XmlNode node)
        {
            Hashtable map = new Hashtable();
            if (node.Attributes != null)
            {
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    map[attribute.Name] = attribute.Value;
                }
            }
            return map;
        }

        /// <summary>The values of one attribute over the child elements of that name, in document order;
        /// a child without the attribute is an error when it is mandatory and is skipped otherwise.</summary>
        public static IList<string> GetChildElementsAttributeValues(this XmlElement parent, string tagName,
            string attributeName, bool mandatory)
        {
            List<string> values = new List<string>();
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == tagName)
                {
                    string value = GetAttributeValue(child, attributeName, mandatory);
                    if (value != null)
                    {
                        values.Add(value);
                    }
                }
            }
            return values;
        }

        /// <summary>Appends a new child element holding the text to parent and returns it.</summary>
        public static XmlElement AddChildElement(this XmlElement parent, XmlDocument document, string name, string text)
        {
            XmlElement child = document.CreateElement(name);
            if (text != null)
            {
                child.InnerText = text;
            }
            parent.AppendChild(child);
            return child;
        }

        /// <summary>Gives the element a new name: a new element takes its place and its children (and, when
        /// copyAttributes is set, its attributes). Returns the new element.</summary>
        public static XmlElement RenameNode(this XmlElement element, string newName, bool copyAttributes)
        {
            XmlDocument document = element.OwnerDocument;
            XmlElement renamed = document.CreateElement(newName, element.NamespaceURI);
            if (copyAttributes)
            {
                while (element.Attributes.Count > 0)
                {
                    renamed.Attributes.Append(element.Attributes[0]);
                }
            }
            while (element.HasChildNodes)
            {
                renamed.AppendChild(element.FirstChild);
            }
            if (element.ParentNode != null)
            {
                element.ParentNode.ReplaceChild(renamed, element);
            }
            return renamed;
        }

        /// <summary>The node's XML, without declaration; indented when asked for.</summary>
        public static string ToString(this XmlNode node, bool indent)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = indent;
            settings.OmitXmlDeclaration = true;
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(new StringWriter(text, CultureInfo.InvariantCulture), settings))
            {
                node.WriteTo(writer);
            }
            return text.ToString();
        }

        /// <summary>Replaces the five XML special characters by their entities; null stays null.</summary>
        public static string XmlEscape(this string value)
        {
            if (value == null)
            {
                return null;
            }
            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '&': escaped.Append("&amp;"); break;
                    case '<': escaped.Append("&lt;"); break;
                    case '>': escaped.Append("&gt;"); break;
                    case '"': escaped.Append("&quot;"); break;
                    case '\'': escaped.Append("&apos;"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }

        private static readonly Regex EntityPattern = new Regex("&(amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);", RegexOptions.Compiled);

        /// <summary>Turns the XML entities and character references back into characters (the reverse of
        /// XmlEscape); null stays null.</summary>
        public static string XmlDecodeValue(this string value)
        {
            if (value == null)
            {
                return null;
            }
            return EntityPattern.Replace(value, delegate(Match match)
            {
                string entity = match.Groups[1].Value;
                switch (entity)
                {
                    case "amp": return "&";
                    case "lt": return "<";
                    case "gt": return ">";
                    case "quot": return "\"";
                    case "apos": return "'";
                }
                int code = entity.StartsWith("#x", StringComparison.Ordinal)
                    ? int.Parse(entity.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                    : int.Parse(entity.Substring(1), CultureInfo.InvariantCulture);
                return char.ConvertFromUtf32(code);
            });
        }
    }
}
