/*
 * Keeps a policy body's settings as attributes on one Settings XML element and turns them back
 * into a string. Subclasses either start with an empty element through the parameterless
 * constructor or restore one from XML through the string constructor. They then read and write
 * values with GetAttribute_ and SetAttribute_, and ToString gives XML that the string constructor
 * accepts again.
 */
using System;
using System.Xml;
using System.Xml.XPath;


namespace Caltavex {
	/// <summary>
	/// Summary description for PolicyXmlHolder.
	/// </summary>
    [Serializable]
	public abstract class BasePolicyBodySettings {
        public static class XmlAttributes
        {
            public const string TAG_SETTINGS = "Settings";
        }

        private XmlElement docElement_;

        protected BasePolicyBodySettings() {
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = false;
            docElement_ = doc.CreateElement(XmlAttributes.TAG_SETTINGS);

			doc.AppendChild(docElement_);
		}

        /// <summary>
        /// <see cref="ToString"/>
        /// </summary>
        /// <param name="xmlString"></param>
        protected BasePolicyBodySettings(String xmlString) {
            XmlDocument doc = Utils.Xml.XmlUtils.LoadXml(xmlString, true);
            docElement_ = doc.DocumentElement;

            // The root name check is case-sensitive, so a document whose root is "settings" is
            // rejected with ArgumentException.
            if (docElement_.Name != XmlAttributes.TAG_SETTINGS)
            {
                throw new ArgumentException("Input XML document is not a body settings XML");
            }
		}

		public override string ToString() {
            return Caltavex.Utils.Xml.XmlUtils.ToString(docElement_, false);
		}

		protected void SetAttribute_(string name, string value) {
			Caltavex.Utils.Xml.XmlUtils.SetAttributeValue(docElement_, name, value.ToString(), false);
		}

		protected string GetAttribute_(string name) {
            return Utils.Xml.XmlUtils.GetAttributeValue(docElement_, name, true);
		}
	}
}
