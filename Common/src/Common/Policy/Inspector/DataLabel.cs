/*
 * Email subject, header or footer label that holds at most one text per format (plain, rich,
 * HTML), plus an enabled flag. ToXml writes a DataLabel element with type and enabled attributes
 * and one child per stored format, named after the format. The internal XmlElement constructor
 * parses that same shape back. Clone copies the type, every format and the flag into a new label.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy.Inspector
{
	public class DataLabel:ICloneable
	{
        private static class Lexems
        {
            public const string ROOT = "DataLabel";
            public const string TYPE = "type";
            public const string ENABLED = "enabled";
        }
        public enum Formats
        {
            PlainText,
            RichText,
            HTML
        }
        public enum Types
        {
            EmailSubject,
            EmailHeader,
            EmailFooter
        }

		private Types type_;
		private readonly Dictionary<Formats, string> formats_;
        private bool enabled_;

        /// <summary>
        /// Every constructor chains here, so the format map always exists; Enabled starts false.
        /// </summary>
        private DataLabel()
        {
            formats_ = new Dictionary<Formats, string>();
        }
        public DataLabel(Types labelType):this()
		{
			type_ = labelType;
		}

        /// <summary>
        /// bool.FalseString is passed as the fallback for the enabled attribute; an unknown type
        /// name makes Enum.Parse throw.
        /// </summary>
        internal DataLabel(System.Xml.XmlElement root)
            : this()
        {
            // Load the label type
            type_ = (Types)Enum.Parse(typeof(Types), XmlUtils.GetAttributeValue(root, Lexems.TYPE, true));

            // Load label enabled state
            enabled_ = bool.Parse(XmlUtils.GetAttributeValue(root, Lexems.ENABLED, bool.FalseString, false));

            // Load the contents for different formats
            foreach (System.Xml.XmlNode node in root.ChildNodes)
            {
                // Each child's name must match a Formats member exactly, or Enum.Parse throws; a
                // repeated format makes Add throw.
                formats_.Add((Formats)Enum.Parse(typeof(Formats), node.Name), node.InnerText);
            }
        }

		public XmlElement ToXml(XmlDocument doc)
		{
			// Start with root element
            System.Xml.XmlElement root = doc.CreateElement(Lexems.ROOT);
            // Append the type attribute
            XmlUtils.SetAttributeValue(root, Lexems.TYPE, type_.ToString(), false);
            // Append the enabled attribute
            XmlUtils.SetAttributeValue(root, Lexems.ENABLED, enabled_.ToString(), false);

            // Append the contents of different formats
            XmlElement element;
            // Element names come from the enum names, so Formats.HTML becomes an HTML element, the
            // name the XML constructor parses back.
            foreach (KeyValuePair<Formats, string> dataPair in formats_)
            {
                element = doc.CreateElement(dataPair.Key.ToString());
                element.InnerText = dataPair.Value;
                root.AppendChild(element);
            }

            return root;
		}

        public Object Clone()
        {
            DataLabel clonedObject = new DataLabel(type_);

            // Copy all formats
            foreach (KeyValuePair<Formats, string> dataPair in formats_)
            {
                clonedObject.SetFormat(dataPair.Key, dataPair.Value);
            }

            // Copy enabled state
            clonedObject.Enabled = enabled_;

            return clonedObject;
        }

        public Types Type { get { return type_; } set { type_ = value; } }

        public bool Enabled { get { return enabled_; } set { enabled_ = value; } }

        /// <summary>
        /// Returns null for a format that was never set.
        /// </summary>
        public string GetFormat(Formats format)
        {
            string result;

            formats_.TryGetValue(format, out result);

            return result;
        }

        /// <summary>
        /// Overwrites any text already stored for that format.
        /// </summary>
        public void SetFormat(Formats format, string data)
        {
            formats_[format] = data;
        }

		/// <summary>
		/// Removes only the format texts; the type and the enabled flag stay.
		/// </summary>
		public void Clear()
		{
            formats_.Clear();
		}

		/// <summary>
		/// True when no format is stored or every stored text is null or empty; the enabled flag
		/// plays no part.
		/// </summary>
		public bool IsEmpty()
		{
			foreach (string data in formats_.Values)
			{
				if (!string.IsNullOrEmpty(data))
                    return false;
			}

            return true;
		}
    }
}
