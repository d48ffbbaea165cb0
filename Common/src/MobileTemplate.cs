/*
 * Builds a mobile message template from an XML string: the constructor loads the XML into an
 * XmlDocument and parses a templateId attribute plus the typed parts under a layout element into
 * one subject and a map of bodies keyed by MobileBodyType. Each part holds a format string and a
 * single value, and reading its text formats the two together. Setters change only the values.
 * Serializing walks the same loaded document again and writes the current id and values back into
 * it. Cloning serializes the template and re-parses the result under a new id.
 */
using System;
using System.Collections.Generic;
using Caltavex.Utils.Xml;
using System.Xml;

namespace Caltavex
{
	public class MobileTemplate : IMessageTemplate
	{
		/// <summary>
		/// Pairs a format string with one argument. Text is rebuilt on every read, so changing
		/// Value is enough to change the output.
		/// </summary>
		class TemplatedText
		{
			public TemplatedText()
			{
			}

			public TemplatedText(string template, string value)
			{
				Template = template;
				Value = value;
			}

            public string Text
            {
                get
                {
                    // With Template "Hello {0}" and Value "Ann", this yields "Hello Ann".
                    return String.Format(Template, Value);
                }
            }

			public string Template;
			public string Value;
		}

        /// <summary>
        /// Element and attribute names that both parsing and serialization look up.
        /// </summary>
        static class Xml
        {
            public const string Layout = "layout";
            public const string MobileMessegePart = "mobileMessegePart";
            public const string MobileBodyType = "mobileBodyType";
            public const string Template = "Template";
            public const string Text = "Text";
            public const string Value = "Value";
            
            public const string Type = "type";
            public const string TemplateId = "templateId";
        }

		/// <summary>
		/// Stays null unless the layout contains a Subject part, and Subject needs it to be set.
		/// </summary>
		private TemplatedText subject_;
            
		private Dictionary<MobileBodyType, TemplatedText> bodies_;
		/// <summary>
		/// Keeps the loaded document so that serialization can write current values into its
		/// existing structure rather than build new XML.
		/// </summary>
		private XmlDocument config_;
			
        private string id_;

		public MobileTemplate(string message)
		{
            bodies_ = new Dictionary<MobileBodyType, TemplatedText>();
            config_ = new XmlDocument();
			config_.LoadXml(message);
			Parse_(config_.DocumentElement);
		}

        public string Subject
        {
            get
            {
                return subject_.Text;
            }
            set
            {
                // Only the argument changes; the format string read from the XML is kept.
                subject_.Value = value;
            }
        }

        public string Description
        {
            get
            {
                return Subject;
            }
        }

        public string Id
        {
            get
            {
                return id_;
            }
        }

        public string GetBody(MobileBodyType bodyType)
        {
            // Throws KeyNotFoundException when the XML had no body of this type.
            return bodies_[bodyType].Text;
        }

        public void SetBody(MobileBodyType bodyType, string value)
        {
            bodies_[bodyType].Value = value;
        }

        public override string ToString()
        {
			return ToXml_().OuterXml;
        }

		public XmlNode ToXml()
		{
			return ToXml_();
		}

        public IMessageTemplate CloneToSpecific(bool addIdentificationKey)
        {
            // ToString first writes this instance's id and values into config_, so the clone is
            // parsed with the current subject and bodies. An Id of "welcome" then becomes
            // "welcome_" followed by a new GUID.
            MobileTemplate clone = new MobileTemplate(ToString());
			string random = Guid.NewGuid().ToString();
            clone.id_ = Id + "_" + random;

            return clone;
        }

		private void Parse_(XmlElement xmlElement)
		{
            id_ = XmlUtils.GetAttributeValue(xmlElement, Xml.TemplateId, true);
            XmlElement layoutEle = XmlUtils.GetChildElement(xmlElement, Xml.Layout, false);
            // Every child node of layout is cast to XmlElement, so each one must be an element
            // with a type attribute naming a MobileMessegePart value.
            foreach (XmlElement messegePartEle in layoutEle.ChildNodes)
            {
                MobileMessegePart messegePart = (MobileMessegePart)Enum.Parse(typeof(MobileMessegePart), XmlUtils.GetAttributeValue(messegePartEle, Xml.Type, true));
                switch (messegePart)
                {
                    case MobileMessegePart.Subject:
                        ParseSubject_(messegePartEle);
                        break;
                    case MobileMessegePart.Body:
                        ParseBody_(messegePartEle);
                        break;
                    default:
                        // Part types other than Subject and Body are rejected.
                        throw new NotImplementedException(messegePart.ToString());
                }
            }
		}

        private void ParseSubject_(XmlElement partEle)
        {
            XmlElement bodyTypeEle = XmlUtils.GetChildElement(partEle, Xml.MobileBodyType, false);
            MobileBodyType type;
            TemplatedText text;
            ParseBodyTypeElement_(bodyTypeEle, out type, out text);
            subject_ = text;
        }

        private void ParseBody_(XmlElement partEle)
        {
            MobileBodyType type;
            TemplatedText text;
            foreach (XmlElement bodyTypeEle in partEle.ChildNodes)
            {
                ParseBodyTypeElement_(bodyTypeEle, out type, out text);
                // Dictionary.Add throws if two bodies share a type.
                bodies_.Add(type, text);
            }
        }

        private void ParseBodyTypeElement_(XmlElement partEle, out MobileBodyType type, out TemplatedText text)
        {
            text = new TemplatedText();
            type = (MobileBodyType)Enum.Parse(typeof(MobileBodyType), XmlUtils.GetAttributeValue(partEle, Xml.Type, true));
            XmlElement templateEle = XmlUtils.GetChildElement(partEle, Xml.Template, false);
            text.Template = templateEle.InnerText;
            XmlElement textEle = XmlUtils.GetChildElement(partEle, Xml.Text, false);
            // Value ends up as the inner text of the last child of Text. If Text has no children,
            // Value stays null.
            foreach (XmlNode valueNode in textEle.ChildNodes)
            {
                text.Value = valueNode.InnerText;
            }
        }

        private XmlNode ToXml_()
        {
            // The id is written first so that a clone's new id replaces the templateId it was
            // parsed with.
            XmlUtils.SetAttributeValue(config_.DocumentElement, Xml.TemplateId, id_, false);
            XmlElement layoutEle = XmlUtils.GetChildElement(config_.DocumentElement, Xml.Layout, false);
            foreach (XmlElement messegePartEle in layoutEle.ChildNodes)
            {
                MobileMessegePart messegePart = (MobileMessegePart)Enum.Parse(typeof(MobileMessegePart), XmlUtils.GetAttributeValue(messegePartEle, Xml.Type, true));
                switch (messegePart)
                {
                    case MobileMessegePart.Subject:
                        UpdateSubject_(messegePartEle);
                        break;
                    case MobileMessegePart.Body:
                        UpdateBody_(messegePartEle);
                        break;
                    default:
                        throw new NotImplementedException(messegePart.ToString());
                }
            }

            // Returns the live element of config_, so changes made by a caller change this
            // template's XML.
            return config_.DocumentElement;
        }

        private void UpdateBody_(XmlElement partEle)
        {
            MobileBodyType type;
            foreach (XmlElement bodyTypeEle in partEle.ChildNodes)
            {
                type = (MobileBodyType)Enum.Parse(typeof(MobileBodyType), XmlUtils.GetAttributeValue(bodyTypeEle, Xml.Type, true));
                // The lookup matches because config_ is the same document the bodies were parsed
                // from.
                UpdateText_(bodyTypeEle, bodies_[type]);
            }
        }

        private void UpdateSubject_(XmlElement partEle)
        {
            XmlElement bodyTypeEle = XmlUtils.GetChildElement(partEle, Xml.MobileBodyType, false);
            UpdateText_(bodyTypeEle, subject_);
        }

        private void UpdateText_(XmlElement bodyTypeEle, TemplatedText subject_)
        {
            XmlNode valueNode = XmlUtils.GetChildElement(bodyTypeEle, Xml.Text, false);
            // Writes the value into the first child of Text, or sets Text's own inner text when it
            // has no children.
            if (valueNode.ChildNodes.Count == 0)
                valueNode.InnerText = subject_.Value;
            else
                valueNode.ChildNodes[0].InnerText = subject_.Value;
        }	
	}
}
