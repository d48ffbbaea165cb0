/*
 * Wraps a message-center layout as two parsed XML documents: the layout markup and a metadata
 * document whose root element carries attributes such as type, global, show-message, version and
 * visibility. Both are loaded in the constructor, either from strings or from a DefItem. The
 * properties read those root attributes, each with its own default or failure when the attribute
 * is absent. GetTemplate picks a mobile or window template from the layout type and hands it the
 * layout markup.
 */
using System;

using Caltavex.Utils.Xml;
using System.Xml;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Common.Policy.Inspector;
using System.Xml.Schema;
using System.Xml.XPath;

namespace Caltavex.Common.Messaging
{
	/// <summary>
	/// Summary description for MessageCenterLayout.
	/// </summary>
	public class MessageCenterLayout
	{
		private const int version_1 = 1;
		private const int version_2 = 2;

		protected XmlDocument layoutXml_;
		protected XmlDocument metadataXml_;

		public MessageCenterLayout(string layoutXml, string metadataXml)
        {
            this.layoutXml_ = new XmlDocument();
            this.metadataXml_ = new XmlDocument();
            this.layoutXml_.LoadXml(layoutXml);
            this.metadataXml_.LoadXml(metadataXml);
        }

		/// <summary>
		/// PublicInfo supplies the layout markup and Value supplies the metadata; invalid XML in
		/// either makes LoadXml throw.
		/// </summary>
		public MessageCenterLayout(DefItem item)
        {
            XmlDocument layoutXml = new XmlDocument();
            layoutXml.LoadXml(item.PublicInfo);

            XmlDocument metadataXml = new XmlDocument();
            metadataXml.LoadXml(item.Value);

            this.layoutXml_ = layoutXml;
            this.metadataXml_ = metadataXml;
        }

        public static int CurrentVersion
        {
            get { return MessageCenterLayout.version_2; }
        }

        /// <summary>
        /// If GetAttributeValue returns null, the result is false. Otherwise the text must parse as
        /// a boolean, or bool.Parse throws. This differs from the Global property, which passes a
        /// missing value straight to bool.Parse.
        /// </summary>
        public bool IsMessageGlobal()
        {
            string v = XmlUtils.GetAttributeValue(metadataXml_.DocumentElement
                                   , LayoutMetadataXml.IS_GLOBAL_ATTR, false);
            if (v == null)
                return false;
            return bool.Parse(v);
        }

        public bool IsMessageShown()
        {
            string v = XmlUtils.GetAttributeValue(metadataXml_.DocumentElement
                                   , LayoutMetadataXml.SHOW_MESSAGE_ATTR, false);
            if (v == null)
                return false;
            return bool.Parse(v);
        }

        /// <summary>
        /// Compares the serialized root elements as strings, so equal content with a different
        /// attribute order compares unequal. A null argument throws. This is an overload rather
        /// than an override of object.Equals, so hash-based collections do not use it.
        /// </summary>
        public bool Equals(MessageCenterLayout layout)
        {
            if ((layout.layoutXml_.DocumentElement.OuterXml == this.layoutXml_.DocumentElement.OuterXml)
                &&
                (layout.metadataXml_.DocumentElement.OuterXml == this.metadataXml_.DocumentElement.OuterXml))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// With no type attribute the result is Inspector. Otherwise the text must name a
        /// MessageCenterLayoutTypes member (case-sensitive) or be a numeric value, or Enum.Parse
        /// throws.
        /// </summary>
        public MessageCenterLayoutTypes LayoutType
        {
            get
            {
                string LayoutType_str = XmlUtils.GetAttributeValue(
                                            metadataXml_.DocumentElement,
                                            LayoutMetadataXml.TYPE_ATTR,
                                            false);
                if (LayoutType_str != null)
                    return (MessageCenterLayoutTypes)System.Enum.Parse(typeof(MessageCenterLayoutTypes), LayoutType_str);
                else
                    return MessageCenterLayoutTypes.Inspector;
            }
        }

        /// <summary>
        /// Reads or writes any attribute of the metadata root by name. Writes change only the
        /// in-memory document, which Metadata then serializes.
        /// </summary>
        public string this[string itemName]
        {
            get
            {
                return XmlUtils.GetAttributeValue(metadataXml_.DocumentElement, itemName, false);
            }
            set
            {
                XmlUtils.SetAttributeValue(metadataXml_.DocumentElement, itemName, value, false);
            }
        }

        /// <summary>
        /// Goes through GetMetadataRootElementAttribute_ and bool.Parse with no default, so a
        /// missing attribute throws. The setter stores lowercase "true" or "false".
        /// </summary>
        public bool ShowMessage
        {
            get
            {
                return bool.Parse(GetMetadataRootElementAttribute_(LayoutMetadataXml.SHOW_MESSAGE_ATTR));
            }
            set
            {
                SetMetadataRootElementAttribute_(LayoutMetadataXml.SHOW_MESSAGE_ATTR, value.ToString().ToLower());
            }
        }

        public bool Global
        {
            get
            {
                return bool.Parse(GetMetadataRootElementAttribute_(LayoutMetadataXml.IS_GLOBAL_ATTR));
            }
            set
            {
                SetMetadataRootElementAttribute_(LayoutMetadataXml.IS_GLOBAL_ATTR, value.ToString().ToLower());
            }
        }

        /// <summary>
        /// A missing or empty attribute reads as 0, below CurrentVersion (2). Non-numeric text
        /// makes Convert.ToInt32 throw.
        /// </summary>
        public int Version
        {
            get
            {
                string verStr = GetMetadataRootElementAttribute_(LayoutMetadataXml.VERSION_ATTR);
                if (string.IsNullOrEmpty(verStr))
                    return 0;
                return Convert.ToInt32(verStr);
            }
        }

        /// <summary>
        /// A layout is visible unless the attribute says otherwise; AlwaysFixed below defaults the
        /// opposite way.
        /// </summary>
        public bool Visible
        {
            get
            {
                string val = GetMetadataRootElementAttribute_(LayoutMetadataXml.VISIBLE_ATTR);
                if (string.IsNullOrEmpty(val))
                    return true;
                return Convert.ToBoolean(val);
            }
        }

        public bool AlwaysFixed
        {
            get
            {
                string val = GetMetadataRootElementAttribute_(LayoutMetadataXml.ALWAYS_FIXED);
                if (string.IsNullOrEmpty(val))
                    return false;
                return Convert.ToBoolean(val);
            }
        }

        /// <summary>
        /// Every type other than Mobile, including the Inspector default, gets a WindowTemplate
        /// built from the layout's OuterXml.
        /// </summary>
        public IMessageTemplate GetTemplate()
        {
            if (this.LayoutType == MessageCenterLayoutTypes.Mobile)
                return new MobileTemplate(this.Layout);
            else
                return new WindowTemplate(this.Layout);
        }

        public string Layout
        {
            get
            {
                return layoutXml_.OuterXml;
            }

            set
            {
                // Reparses into the existing document, so Layout and any template created later
                // reflect the new markup.
                layoutXml_.LoadXml(value);
            }
        }

        public string Metadata
        {
            get
            {
                return metadataXml_.OuterXml;
            }
        }
        /// <summary>
        /// The XmlDocument indexer returns the first child element named layoutMetadata, which is
        /// the document element only when the metadata root has that name. Otherwise the lookup is
        /// null, unlike the DocumentElement-based methods above.
        /// </summary>
        private string GetMetadataRootElementAttribute_(string name)
        {
            return XmlUtils.GetAttributeValue(metadataXml_[LayoutMetadataXml.ROOT_TAG], name, false);
        }
        private void SetMetadataRootElementAttribute_(string name, string value)
        {
            XmlUtils.SetAttributeValue(metadataXml_[LayoutMetadataXml.ROOT_TAG], name, value, false);
        }

    }
}
