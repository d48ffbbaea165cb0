/*
 * Converts a string-keyed dictionary to and from XML: a dictionary root element holding one item
 * element per entry, each with key, value, type and assembly attributes. SearlizeDictionary turns
 * each value into text with ReflectionUtils.ToString, which may also hand back an assembly name
 * through its ref parameter. DesearlizeDictionary reads those four attributes back and rebuilds
 * each value with ReflectionUtils.GetTypedObject. Both methods are static and share only the names
 * in DictionaryXml.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Caltavex.Utils;
using Caltavex.Utils.Xml;
using Caltavex.Utils.Exceptions;

namespace Caltavex.Common.Events.Inspector
{
    public class DataIncidentXmlHandler
    {
        /// <summary>
        /// This Method takes an Idictionary and searlize it into XML string
        /// </summary>
        /// <param name="dic"></param>
        /// <returns>Xml string of the dictionary</returns>
        public static string SearlizeDictionary(IDictionary<string, object> dic)
        {
            // Null or empty input yields an empty string, not an empty root element;
            // DesearlizeDictionary maps that empty string back to null rather than to an empty
            // dictionary.
            if (null == dic || dic.Count == 0)
                return String.Empty;

            XmlDocument doc = new XmlDocument();

            XmlElement root = doc.CreateElement(DictionaryXml.ROOT_TAG);
            XmlElement item;

            string assembly;

            //write each item in the dictionary
            foreach (KeyValuePair<string, object> kv in dic)
            {

                item = doc.CreateElement(DictionaryXml.ITEM_TAG);

                //write key attribute 
                XmlUtils.SetAttributeValue(item, DictionaryXml.KEY_ATTR, kv.Key, false);
                
                // Reset for each entry so an assembly name left from the previous value is never
                // written for this one.
                assembly = null;
                //write value attribute
                XmlUtils.SetAttributeValue(item, DictionaryXml.VALUE_ATTR, kv.Value == null ? null : ReflectionUtils.ToString(kv.Value, ref assembly), false);

                //write type attributer
                XmlUtils.SetAttributeValue(item, DictionaryXml.TYPE_ATTR, kv.Value == null ? null : kv.Value.GetType().FullName, false);

                //write assembly attribute
                XmlUtils.SetAttributeValue(item, DictionaryXml.ASSEMBLY_ATTR, assembly, false);

                // The root itself is never attached to doc, so its OuterXml alone is the result.
                root.AppendChild(item);
            }

            return root.OuterXml;
        }

        /// <summary>
        /// This method takes an xml string and deserialize it into IDictionary
        /// </summary>
        /// <param name="info">the serialized dictionary</param>
        /// <returns></returns>
        /// <exception cref="FormatException">Thrown when the deseralization of the string to idictionary fails</exception>
        [Throws(typeof(FormatException), "Thrown when the deseralization of the string to idictionary fails")]
        public static IDictionary<string, object> DesearlizeDictionary(string info)
        {
            if (null == info)
                return null;

            if (info.Equals(String.Empty))
                return null;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            try
            {
                doc.LoadXml(info);

                Dictionary<string, object> dic = new Dictionary<string, object>();

                // Indexing doc by the root tag finds the document element only when it is named
                // dictionary; otherwise it is null, SelectNodes throws, and the catch below turns
                // that into a FormatException.
                XmlNodeList nodeList = doc[DictionaryXml.ROOT_TAG].SelectNodes(DictionaryXml.ITEM_TAG);

                string key;
                string typeName;
                string val;
                string assembly;
                object obj;

                foreach (XmlElement node in nodeList)
                {
                    key = XmlUtils.GetAttributeValue(node, DictionaryXml.KEY_ATTR, true);
                    typeName = XmlUtils.GetAttributeValue(node, DictionaryXml.TYPE_ATTR, true);
                    val = XmlUtils.GetAttributeValue(node, DictionaryXml.VALUE_ATTR, true);
                    assembly = XmlUtils.GetAttributeValue(node, DictionaryXml.ASSEMBLY_ATTR, true);

                    // An empty type attribute stands for a null value.
                    obj = typeName.Length == 0 ? null : ReflectionUtils.GetTypedObject(val, typeName, assembly);

                    // Add throws on a duplicate key, which also ends up as a FormatException.
                    dic.Add(key, obj);
                }

                return dic;
            }
            catch (Exception ex)
            {
                // Every failure, from malformed XML to a value that cannot be rebuilt, is reported
                // as one FormatException that keeps the cause as its inner exception.
                throw new FormatException("Failed to parse Searlized dictionary", ex);
            }
        }



        public abstract class DictionaryXml
        {
            public const string ROOT_TAG = "dictionary";
            public const string ITEM_TAG = "item";

            public const string KEY_ATTR = "key";
            public const string VALUE_ATTR = "value";
            public const string TYPE_ATTR = "type";
            public const string ASSEMBLY_ATTR = "assembly";
        }
    }
}
