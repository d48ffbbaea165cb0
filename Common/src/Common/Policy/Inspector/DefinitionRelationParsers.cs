/*
 * Converts an item's children between an XML string and dictionaries. ParseChildrenString reads a
 * children root whose element children carry name and entry attributes, producing DefinitionEntry
 * values keyed by name. GetChildrenString writes child elements with name, type and entry
 * attributes taken from IDefItemNode values. An empty string and an empty dictionary both mean no
 * children, so an item without children round-trips through String.Empty.
 */
using System;
using System.Collections.Generic;
using Caltavex.Utils.Xml;
using System.Xml;

namespace Caltavex.Common.Policy.Inspector
{
    /// <summary>
    /// Utility class for parsing Caltavex policies and definitions items
    /// </summary>
    public abstract class DefinitionRelationParsers
    {
        #region SafePolicy tags
        /// <summary>
		/// childreen
		/// </summary>
        public const string TAG_CHILDREN = "children";
		
        /// <summary>
        /// child
        /// </summary>
        public const string TAG_CHILD = "child";
		
        public const string ATTR_NAME = "name";
		
        public const string ATTR_TYPE = "type";
		
        public const string ATTR_ENTRY = "entry";
        #endregion children

        #region Region XML Parsers

        /// <summary>
        /// Parse children string and return an Hash Table 
        /// </summary>
        /// <param name="childrenStr">string representation of children nodes</param>
        /// <returns>Hash Table of defintion entries indexed by definition names</returns>
        public static IDictionary<string, DefinitionEntry> ParseChildrenString(string childrenStr)
        {
            if (childrenStr == null)
            {
                throw new ArgumentNullException("childrenStr");
            }
            Dictionary<string, DefinitionEntry> def = new Dictionary<string, DefinitionEntry>();
            // An empty string yields an empty dictionary without any parsing, which matches the
            // String.Empty that GetChildrenString emits when there are no children.
            if (childrenStr.Length > 0)
            {
                XmlDocument doc = XmlUtils.LoadXml(childrenStr, false);
                // Only the root name is checked; every child node below it is read as an item,
                // whatever its tag name.
                if (doc.DocumentElement.Name != TAG_CHILDREN)
                {
                    throw new ArgumentException("input XML document is not an item children XML");
                }
                foreach (XmlNode item in doc.DocumentElement.ChildNodes)
                {
                    XmlElement itemElt = item as XmlElement;
                    string name = XmlUtils.GetAttributeValue(itemElt, ATTR_NAME, true);
                    string entry = XmlUtils.GetAttributeValue(itemElt, ATTR_ENTRY, true);
                    // Dictionary.Add throws on a repeated key, so two children with the same name
                    // make the whole parse fail. The type attribute written by GetChildrenString
                    // is not read back here.
                    def.Add(name, new DefinitionEntry(entry));
                }
            }
            return def;
        }

        public static string GetChildrenString(IDictionary<string, IDefItemNode> childrenHT)
        {
            if (childrenHT == null)
            {
                throw new System.ArgumentNullException("childrenHT");
            }

            if(childrenHT.Count == 0)
                return String.Empty;
            
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.PreserveWhitespace = false;
            XmlElement root = xmlDoc.CreateElement(TAG_CHILDREN);
            xmlDoc.AppendChild(root);
            // Each dictionary entry becomes one child element, and the elements follow the
            // dictionary's enumeration order.
            foreach(string name in childrenHT.Keys)
            {
                XmlElement child = xmlDoc.CreateElement(TAG_CHILD);
                XmlUtils.SetAttributeValue(child, ATTR_NAME, name, false);
                XmlUtils.SetAttributeValue(child, ATTR_TYPE, childrenHT[name].ObjType.ToString(), false);
                XmlUtils.SetAttributeValue(child, ATTR_ENTRY, childrenHT[name].Entry.ToString(), false);
                root.AppendChild(child);
            }

            return XmlUtils.ToString(root, true);
        }
        #endregion
    }
}
