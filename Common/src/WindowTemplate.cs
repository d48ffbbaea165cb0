using System;
using System.Collections.Generic;
using System.Xml;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Utils.Xml;
using Caltavex.Utils;

namespace Caltavex
{
	/// <summary>
	/// Holds a template of some message window. 
	/// </summary>
	public class WindowTemplate : IMessageTemplate
	{
		#region Nested Types

		public enum LayoutType
		{
			Normal,

			Merged,
		}

		public enum MessageWindowType
		{
			            Fixed,

			            Popup,

			            DelayedPopup,

			            RemoveDelayedPopup,

            Embedded,
		}

        public enum IconTypes
        {
            Allow,

            Block,

            Encryption,

            Exclamation,

            Question,

            ReadOnly,

            AntiVirus,

            Classify,

            HideFileMessages,

            ShowFileMessages,

            UATP,
            }

		#endregion

		#region Fields

        // About this class - It can't impelement IEquatable<WindowTemplate>, because it should appear as IMessageTemplate
        // in service.asmx. Exposing that interface leads to exceptions in new serializer that get stack when trying to iterate
        // over IMessageContext because SerializationException - 
        // """IMessageTemplate, Interface) contains two members with the same name: 'Equals' and 'System.Collections.IEquatable<Caltavex.Common.Agent.Interfaces.IMessageTemplate.Equals>.Equals'.""" 

        private string id_;

		private MessageWindowType type_;

		private readonly XmlDocument config_;

		private readonly Dictionary<string, object> identifiers_;

		private int hashcode_;

        private readonly object lock_;

        private bool supportsMerge_;

        #endregion

		#region Constructors

        public WindowTemplate(string configXml)
		{
			// Only the empty string is rejected here. A null string goes on to LoadXml, which
			// throws its own exception.
			if (configXml == string.Empty)
			{
				throw new ArgumentNullException("configXml");
			}
			config_ = new XmlDocument();
			config_.LoadXml(configXml);
			
			// The lock and the dictionary must exist before LoadConfig_ runs, because it fills
			// identifiers_.
			lock_ = new object();
			identifiers_ = new Dictionary<string, object>();
			LoadConfig_();
		}

        public WindowTemplate(XmlNode config) : this(config.OuterXml)
        {
        }

        #endregion

		#region Properties

		public string Id
		{
			get { return id_; }
		}

		public int IdentifierCount
		{
			get { return identifiers_.Count; }
		}

		public MessageWindowType WindowType
		{
			get { return type_; }
			set
			{
				type_ = value;
				// Fixed windows get width 500 and large subject icons; Popup windows get width 300
				// and small icons. Other types change only the stored type and leave the XML as it
				// is.
				switch (type_)
				{
					case MessageWindowType.Fixed:
						config_.DocumentElement.SetAttributeValue(Xml.width, "500", true);
						foreach (XmlNode layout in GetLayouts_())
						{
							// This needs every layout to contain a components/subject element.
							GetLayoutSubject_(layout).SetAttributeValue(Xml.largeIcon, "true", false);
						}
						break;
					case MessageWindowType.Popup:
						config_.DocumentElement.SetAttributeValue(Xml.width, "300", true);
						foreach (XmlNode layout in GetLayouts_())
						{
							GetLayoutSubject_(layout).SetAttributeValue(Xml.largeIcon, "false", false);
						}
						break;
					default:
						return;
				}
			}
		}

		public bool SupportsMerge
		{
			get { return supportsMerge_; }
		}

		public bool ShowDontReportButton
		{
			get
			{
				string val = config_.DocumentElement.GetAttributeValue(Xml.showDismissButton, false);
				// A missing attribute means false. Any value other than "True" or "False"
				// (ignoring case) makes bool.Parse throw.
				return val != null && bool.Parse(val);
			}
			set
			{
				config_.DocumentElement.SetAttributeValue(Xml.showDismissButton, value.ToString(), false);
			}
		}

		public bool ShowAssistanceInfo
		{
			get
			{
				string val = config_.DocumentElement.GetAttributeValue(Xml.showAssistanceInfo, false);
				return val != null && bool.Parse(val);
			}
			set
			{
				config_.DocumentElement.SetAttributeValue(Xml.showAssistanceInfo, value.ToString(), false);
			}
		}

		public string Description
		{
			get
			{
				// The getter reads only the first layout and assumes at least one exists. It
				// returns null when there is no message control and an empty string when the
				// control has no text. The setter writes every layout and needs the message
				// control in each.
				XmlElement eleMessage = GetLayoutComponentByCtlId_(GetLayouts_()[0], MessageContextItems.MessageControlId);
				if (eleMessage == null)
				{
					return null;
				}
				string text = eleMessage.GetAttributeValue(Xml.text, true);
				return text ?? string.Empty;
			}
			set
			{
				foreach (XmlNode layout in GetLayouts_())
				{
					XmlElement eleMessage = GetLayoutComponentByCtlId_(layout, MessageContextItems.MessageControlId);
					eleMessage.SetAttributeValue(Xml.text, value, true);
				}
			}
		}

		public bool ActionLinkPresent
		{
			get { return GetLayoutComponentByCtlId_(GetLayouts_()[0], MessageContextItems.ActionLinkControlId) != null; }
		}

		public bool JustificationMultiSelectionPresent
		{
			get { return GetLayoutComponentByCtlId_(GetLayouts_()[0], MessageContextItems.JustificationMultiSelectionControlId) != null; }
		}

		public bool JustificationFreeTextPresent
		{
			get { return GetLayoutComponentByCtlId_(GetLayouts_()[0], MessageContextItems.JustificationFreeTextControlId) != null; }
		}

		public bool ManualClassificationCheckListPresent
		{
			get { return GetLayoutComponentByCtlId_(GetLayouts_()[0], MessageContextItems.ManualClassificationCheckListControlId) != null; }
		}

		public string IdentificationKey
		{
			get
			{
				if (identifiers_.ContainsKey(MessageContextItems.IdentificationKey))
				{
					// The identifier object is returned as its string form; when the key is absent
					// the result is empty, never null.
					return identifiers_[MessageContextItems.IdentificationKey].ToString();
				}
				return string.Empty;
			}
		}

		#endregion

		#region Overriden Methods

		public override bool Equals(object obj)
		{
			// Equality depends only on the identifier sets, not on id, window type or layout XML.
			// Two templates with the same identifiers are equal even if their windows differ.
			lock (lock_)
			{
				if (obj == null)
				{
					return false;
				}

				if (ReferenceEquals(this, obj))
				{
					return true;
				}

				if (GetType() != obj.GetType())
				{
					return false;
				}

				var that = (WindowTemplate)obj;
				// With equal counts, checking that every key here exists in the other with an
				// equal value is enough to prove the two dictionaries hold the same pairs.
				if (identifiers_.Count != that.identifiers_.Count)
				{
					return false;
				}

				foreach (KeyValuePair<string, object> pair in identifiers_)
				{
					if (that.identifiers_.ContainsKey(pair.Key) == false)
					{
						return false;
					}
					if (that.identifiers_[pair.Key].Equals(pair.Value) == false)
					{
						return false;
					}
				}

				return true;
			}
		}

        /// <summary>
        /// Check if a UserMessage matches the template.
        /// </summary>
        /// <param name="msg">UserMessage to check.</param>
        /// <returns>true if the template identifiers are a subset of the UserMessage's.</returns>
        public bool IsMatch(UserMessage msg)
        {
            lock (lock_)
            {
                if (msg == null)
                {
                    throw new ArgumentNullException("msg");
                }

                foreach (KeyValuePair<string, object> pair in identifiers_)
                {
                    if (msg.ContainsItem(pair.Key) == false)
                    {
                        return false;
                    }

                    if (msg[pair.Key].Equals(pair.Value) == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Retrieves the value of an identifier in a template xml without initializing a full object.
        /// </summary>
        /// <param name="template">The full template.</param>
        /// <param name="identifierName">The identifier name whose value needed.</param>
        /// <returns>The value od the identifier.</returns>
        public static object RetrieveIdentifierValue(string template, string identifierName)
        {
            // Empty input gives an empty string instead of an exception. Malformed XML still
            // throws from the constructor.
            if (string.IsNullOrEmpty(template))
            {
                return string.Empty;
            }

            WindowTemplate temp = new WindowTemplate(template);
            if (!temp.identifiers_.ContainsKey(identifierName))
            {
                return string.Empty;
            }

            return temp.identifiers_[identifierName];
        }

		public override int GetHashCode()
		{
			// The hash is computed at construction and updated when a clone's identification
			// key is replaced, so it stays in step with Equals.
			return hashcode_;
		}

        #endregion

		#region Methods

        /// <summary>
        /// Gets the associated XML config.
        /// </summary>
        /// <returns>The template XML configuration.</returns>
        public XmlNode GetConfig()
        {
            // A clone is returned so that callers cannot change this template's document through
            // it.
            return config_.DocumentElement.Clone();
        }

		public IMessageTemplate CloneToSpecific(bool addIdentificationKey)
		{
			// The clone is parsed from this template's XML, so it starts with the same
			// identifiers. ToXml first writes the current id and type into that XML.
			var newTemplate = new WindowTemplate(ToXml());
			string newKey = Guid.NewGuid().ToString();
			// The clone gets a unique id of the form "<Id>_<guid>"; the same guid becomes the
			// identification key below.
			newTemplate.id_ = Id + "_" + newKey;

			// Override existing identification key to keep all the templates unique
			// Just so it's not added twice.
			if (addIdentificationKey)
			{
				// Setting by indexer replaces any existing key instead of throwing as Add would.
				// The XML identifier element is updated to match so that a reload keeps the new
				// key. The template must already declare an identifier named by IdentificationKey,
				// otherwise eleIdentification is null.
				object oldKey;
				if (newTemplate.identifiers_.TryGetValue(MessageContextItems.IdentificationKey, out oldKey))
				{
					newTemplate.hashcode_ ^= oldKey.GetHashCode();
				}
				newTemplate.hashcode_ ^= newKey.GetHashCode();
				newTemplate.identifiers_[MessageContextItems.IdentificationKey] = newKey;
				var eleIdentification = (XmlElement)newTemplate.config_.DocumentElement.SelectSingleNode
					(
					string.Format("{0}/{1}[@{2}=\"{3}\"]",
								  Xml.Identifiers,
								  Xml.Identifier,
								  Xml.name,
								  MessageContextItems.IdentificationKey)
					);
				eleIdentification.SetAttributeValue(Xml.value, newKey, false);
			}

			return newTemplate;
		}

        /// <summary>
        /// Adds multi selection section to the config. If the multi selection section already exists
        /// just replace the options.
        /// </summary>
        /// <param name="eleMultiSelection">A multi selection xml element.</param>
        /// <param name="eleExpLabel">Explanation label of multi selection.</param>
        public void SetJustificationMultiSelection(XmlElement eleMultiSelection, XmlElement eleExpLabel)
        {
            foreach (XmlNode layout in GetLayouts_())
            {
                // Check if multi selection is already there.
                XmlElement eleMultiSelectionFound = GetLayoutComponentByCtlId_(layout, MessageContextItems.JustificationMultiSelectionControlId);
                if (eleMultiSelectionFound != null)
                {
                    // An existing control keeps its position. Only the default value, the options
                    // and the label text are refreshed. The existing label is assumed to be
                    // present.
                    CopyAttribute_(eleMultiSelection, eleMultiSelectionFound, Xml.defaultValue);
                    eleMultiSelectionFound.InnerXml = eleMultiSelection.InnerXml;

                    // Just copy explanation label.
                    var eleExpLabelFound =
                        GetLayoutComponentByCtlId_(layout,
                                                   MessageContextItems.
                                                       JustificationMultiSelectionExplanationLabelControlId);
                    CopyAttribute_(eleExpLabel, eleExpLabelFound, Xml.text);
                    continue;
                }

                XmlElement eleComponents = GetLayoutComponents_(layout);

                // There isn't any multi-selection, look for message and insert mult-selection and line-space after it.
                XmlNode eleMessage = GetLayoutComponentByCtlId_(layout, MessageContextItems.MessageControlId);
                if (eleMessage != null)
                {
                    // Each InsertAfter goes directly after the message, so the final order is
                    // reversed from the call order: message, line space, label, selection.
                    eleComponents.InsertAfter(config_.ImportNode(eleMultiSelection, true), eleMessage);
                    eleComponents.InsertAfter(config_.ImportNode(eleExpLabel, true), eleMessage);
                    eleComponents.InsertAfter(CreateLineSpace_(), eleMessage);
                    continue;
                }

                // If message isn't found, just append the multi-selection
                eleComponents.AppendChild(config_.ImportNode(eleExpLabel, true));
                eleComponents.AppendChild(config_.ImportNode(eleMultiSelection, true));
            }
        }

        public void RemoveJustificationMultiSelection()
		{
			foreach (XmlNode layout in GetLayouts_())
			{
				XmlElement eleComponents = GetLayoutComponents_(layout);

				var eleJmsc = GetLayoutComponentByCtlId_(layout, MessageContextItems.JustificationMultiSelectionControlId);
				var eleJmsecl = GetLayoutComponentByCtlId_(layout, MessageContextItems.JustificationMultiSelectionExplanationLabelControlId);

                if (eleJmsc != null)
                {
                    eleComponents.RemoveChild(eleJmsc);
                }

                if (eleJmsecl != null)
                {
                    eleComponents.RemoveChild(eleJmsecl);
                }
            }
		}

        public void SetActionLink(XmlElement eleActionLink)
        {
            foreach (XmlNode layout in GetLayouts_())
            {
                // Override the contents of the action link.
                XmlElement eleActionLinkFound = GetLayoutComponentByCtlId_(layout, MessageContextItems.ActionLinkControlId);
                if (eleActionLinkFound != null)
                {
                    eleActionLinkFound.InnerXml = eleActionLink.InnerXml;
                    continue;
                }

                XmlElement eleComponents = GetLayoutComponents_(layout);
                // Add to config - insert the action link after the messageBuilder tag, if not available append.
                XmlNode eleMessage = GetLayoutComponentByCtlId_(layout, MessageContextItems.MessageControlId);
                if (eleMessage == null)
                {
                    eleComponents.AppendChild(config_.ImportNode(eleActionLink, true));
                    continue;
                }

                eleComponents.InsertAfter(config_.ImportNode(eleActionLink, true), eleMessage);
            }
        }

        public void RemoveActionLink()
        {
            foreach (XmlNode layout in GetLayouts_())
            {
                XmlElement eleComponents = GetLayoutComponents_(layout);

                var eleAl = GetLayoutComponentByCtlId_(layout, MessageContextItems.ActionLinkControlId);
                if (eleAl != null)
                {
                    eleComponents.RemoveChild(eleAl);
                }
            }
        }

        public void SetJustificationFreeText(XmlElement eleFreeText, XmlElement eleExpLabel)
		{
			foreach (XmlNode layout in GetLayouts_())
			{
				// Check if free text is already there.
                XmlElement eleFreeTextFound = GetLayoutComponentByCtlId_(layout, MessageContextItems.JustificationFreeTextControlId);
				if (eleFreeTextFound != null)
				{
                    CopyAttribute_(eleFreeText, eleFreeTextFound, Xml.defaultValue);
                    eleFreeTextFound.InnerXml = eleFreeText.InnerXml;

                    // Just copy explanation label.
                    var eleExpLabelFound =
                        GetLayoutComponentByCtlId_(layout,
                                                   MessageContextItems.
                                                       JustificationFreeTextExplanationLabelControlId);
                    CopyAttribute_(eleExpLabel, eleExpLabelFound, Xml.text);
					continue;
				}

				XmlElement eleComponents = GetLayoutComponents_(layout);

				// There isn't any free text, look for message and multi-selection insert free text and line-space after it.
                XmlNode eleMulti = GetLayoutComponentByCtlId_(layout, MessageContextItems.JustificationMultiSelectionControlId);
                XmlNode eleManual = GetLayoutComponentByCtlId_(layout, MessageContextItems.ManualClassificationCheckListControlId);
                // The anchor is chosen in this order: multi-selection, then manual classification
                // list, then message. A line space is added only when the anchor is the
                // multi-selection.
                XmlNode eleInsert = eleMulti ?? eleManual ?? GetLayoutComponentByCtlId_(layout, MessageContextItems.MessageControlId);
				if (eleInsert != null)
				{
					// As above, the later inserts come first: anchor, [line space], label, free
					// text.
					eleComponents.InsertAfter(config_.ImportNode(eleFreeText, true), eleInsert);
					eleComponents.InsertAfter(config_.ImportNode(eleExpLabel, true), eleInsert);
					if (eleMulti != null)
					{
						eleComponents.InsertAfter(CreateLineSpace_(), eleInsert);
					}

					continue;
				}

				// If no anchor is found, just append the free text
				eleComponents.AppendChild(config_.ImportNode(eleExpLabel, true));
				eleComponents.AppendChild(config_.ImportNode(eleFreeText, true));
				
			}
		}

		public void RemoveJustificationFreeText()
		{
			foreach (XmlNode layout in GetLayouts_())
			{
				XmlElement eleComponents = GetLayoutComponents_(layout);
			
				var eleOf = GetLayoutComponentByCtlId_(layout, MessageContextItems.JustificationFreeTextControlId);
				var eleOfl = GetLayoutComponentByCtlId_(layout, MessageContextItems.JustificationFreeTextExplanationLabelControlId);

                if (eleOf != null)
                {
                    eleComponents.RemoveChild(eleOf);
                }

                if (eleOfl != null)
                {
                    eleComponents.RemoveChild(eleOfl);
                }
            }
		}

        public void SetAssistanceInfo(XmlElement eleAssistanceInfo)
		{
            // Embedded windows never get assistance info; both set and remove leave their XML
            // untouched.
            if (type_ == MessageWindowType.Embedded)
            {
                return;
            }

            foreach (XmlNode layout in GetLayouts_())
            {
                // Override the contents of the assistance info.
                XmlElement eleAssistanceInfoFound = GetLayoutComponentByCtlId_(layout, MessageContextItems.AssistanceInfoControlId);
                if (eleAssistanceInfoFound != null)
                {
                    eleAssistanceInfoFound.InnerXml = eleAssistanceInfo.InnerXml;
                    continue;
                }

                XmlElement eleComponents = GetLayoutComponents_(layout);

                // Add to config - insert the assistance info
                eleComponents.AppendChild(config_.ImportNode(eleAssistanceInfo, true));
            }
		}

        public void RemoveAssistanceInfo()
		{
            if (type_ == MessageWindowType.Embedded)
            {
                return;
            }

            foreach (XmlNode layout in GetLayouts_())
			{
                XmlElement eleComponents = GetLayoutComponents_(layout);

                var eleAssistanceInfoFound = GetLayoutComponentByCtlId_(layout, MessageContextItems.AssistanceInfoControlId);
                if (eleAssistanceInfoFound != null)
                {
                    eleComponents.RemoveChild(eleAssistanceInfoFound);
                }
            }
		}

		public XmlNode ToXml()
		{
			// The id and type are written into the live document on every call, and the returned
			// node is that live document element, not a copy.
			config_.DocumentElement.SetAttributeValue(Xml.templateId, id_, true);
			config_.DocumentElement.SetAttributeValue(Xml.type, type_.ToString(), true);
			return config_.DocumentElement;
		}

		public override string ToString()
		{
			return ToXml().OuterXml;
		}

		#endregion

		#region Private Methods

        private XmlNodeList GetLayouts_()
        {
            // Layouts are found only as direct children of a root windowTemplate element.
            return config_.SelectNodes(string.Format("{0}/{1}", Xml.WindowTemplate, Xml.Layout));
        }

        private static XmlElement GetLayoutComponentByCtlId_(XmlNode layout, string ctlId)
        {
            // A component is found by its ctlId attribute among the direct children of components.
            // When several match, the first one wins.
            return (XmlElement)layout.SelectSingleNode(
                    string.Format("{0}/*[@{1}=\"{2}\"]",
                                  Xml.Components,
								  Xml.ctlId,
								  ctlId));
        }

        private static XmlElement GetLayoutComponents_(XmlNode layout)
        {
            return (XmlElement) layout.SelectSingleNode(Xml.Components);
        }

        private static XmlElement GetLayoutSubject_(XmlNode layout)
		{
			return (XmlElement)layout.SelectSingleNode($"{Xml.Components}/{Xml.Subject}");
		}

		private static void CopyAttribute_(XmlElement src, XmlElement dst, string attributeName)
		{
			// The attribute is copied only if the source has it, so an existing target value is
			// never cleared.
			string v = src.GetAttributeValue(attributeName, false);
			if (v != null)
			{
				dst.SetAttributeValue(attributeName, v, false);
			}
		}

		private XmlElement CreateLineSpace_()
		{
			return config_.CreateElement(Xml.LineSpace);
		}

		/// <summary>
		/// Loads the template config.
		/// </summary>
		private void LoadConfig_()
		{
			try
			{
				XmlNodeList nodes = config_.SelectNodes(
					string.Format("{0}/{1}/{2}",
								  Xml.WindowTemplate,
								  Xml.Identifiers,
								  Xml.Identifier));
				foreach (XmlNode node in nodes)
				{
					// A missing name, value, assembly or type attribute makes the indexer return
					// null, and reading Value on it throws. The catch below reports this as an
					// invalid configuration.
					string id = node.Attributes[Xml.name].Value;
					string val = node.Attributes[Xml.value].Value;
					string asm = node.Attributes[Xml.assembly].Value;
					string type = node.Attributes[Xml.type].Value;
					// Each identifier is rebuilt as a typed object from its value, type and
					// assembly attributes. Later matching uses Equals on these objects, so a value
					// typed differently from the message item will not match.
					var obj = ReflectionUtils.GetTypedObject(val, type, asm);
					// Identifier values are XOR-folded into the hash, so the result does not
					// depend on element order. Equals compares the same dictionary, which keeps
					// equal templates on equal hashes. Two identical values cancel out; for
					// example hashes 7 and 7 give 0.
					hashcode_ ^= obj.GetHashCode();
					// Dictionary.Add throws on a repeated identifier name. The catch below turns
					// that into an ArgumentException, so a template that repeats a name cannot be
					// loaded.
					identifiers_.Add(id, obj);
				}
				id_ = config_.DocumentElement.GetAttributeValue(Xml.templateId, true);
				// The type attribute must hold one of the MessageWindowType names exactly; any
				// other text throws and is rethrown as an ArgumentException.
				type_ = (MessageWindowType)Enum.Parse(typeof(MessageWindowType), config_.DocumentElement.GetAttributeValue(Xml.type, true));

				string tempStr = $"{Xml.WindowTemplate}/{Xml.Layout}[@{Xml.type}='{LayoutType.Merged.ToString()}']";
				// Merge is supported only when some layout has type="Merged". This is read once at
				// load time and is not recomputed when the XML changes later.
				supportsMerge_ = (config_.SelectSingleNode(tempStr) != null);
			}
			catch (Exception e)
			{
				// Every load failure, including a null result from the typed-object helper, comes
				// out as an ArgumentException with the original as its inner exception.
				throw new ArgumentException("Invalid configuration supplied.", e);
			}
		}

		#endregion

		#region Xml Consts

		// ReSharper disable MemberHidesStaticFromOuterClass
		// ReSharper disable InconsistentNaming

		public static class Xml
		{
			/// <summary>
			/// windowTemplates.
			/// </summary>
			public static readonly string WindowTemplates = "windowTemplates";

			/// <summary>
			/// windowTemplate.
			/// </summary>
			public static readonly string WindowTemplate = "windowTemplate";

			/// <summary>
			/// identifiers.
			/// </summary>
			public static readonly string Identifiers = "identifiers";

			/// <summary>
			/// identifier.
			/// </summary>
			public static readonly string Identifier = "identifier";
			
			/// <summary>
			/// layout.
			/// </summary>
			public static readonly string Layout = "layout";

			/// <summary>
			/// common.
			/// </summary>
			public static readonly string Common = "common";

			/// <summary>
			/// title.
			/// </summary>
			public static readonly string Title = "title";

			/// <summary>
			/// subject.
			/// </summary>
			public static readonly string Subject = "subject";

			/// <summary>
			/// components.
			/// </summary>
			public static readonly string Components = "components";

			/// <summary>
			/// input.
			/// </summary>
			public static readonly string Input = "input";

			/// <summary>
			/// label.
			/// </summary>
			public static readonly string Label = "label";

			/// <summary>
			/// link.
			/// </summary>
			public static readonly string Link = "link";

			/// <summary>
			/// option.
			/// </summary>
			public static readonly string Option = "option";

            /// <summary>
            /// lineSpace.
            /// </summary>
            public static readonly string LineSpace = "lineSpace";

            /// <summary>
            /// actionlink.
            /// </summary>
            public static readonly string ActionLink = "actionlink";

            /// <summary>
			/// Template id.
			/// </summary>
			public static readonly string templateId = "templateId";

			/// <summary>
			/// Control id.
			/// </summary>
			public static readonly string ctlId = "ctlId";

			/// <summary>
			/// Window type.
			/// </summary>
			public static readonly string type = "type";

			/// <summary>
			/// The time out in seconds till auto response.
			/// </summary>
			public static readonly string timeout = "timeout";

			/// <summary>
			/// Show more info button.
			/// </summary>
			public static readonly string showMoreInfoButton = "showMoreInfoButton";

			/// <summary>
			/// Show dismiss button.
			/// </summary>
			public static readonly string showDismissButton = "showDismissButton";

			/// <summary>
			/// Show assistance info.
			/// </summary>
			public static readonly string showAssistanceInfo = "showAssistanceInfo";
			
			/// <summary>
			/// Submit button text.
			/// </summary>
			public static readonly string submitButtonText = "submitButtonText";

			/// <summary>
			/// Dismiss button text.
			/// </summary>
			public static readonly string dismissButtonText = "dismissButtonText";

			/// <summary>
			/// More info button text.
			/// </summary>
			public static readonly string moreInfoButtonText = "moreInfoButtonText";

			/// <summary>
			/// Assistance info button text.
			/// </summary>
			public static readonly string assistanceInfoButtonText = "assistanceInfoButtonText";

			/// <summary>
			/// Template name.
			/// </summary>
			public static readonly string name = "name";

			/// <summary>
			/// Template value.
			/// </summary>
			public static readonly string value = "value";

			/// <summary>
			/// Template assembly.
			/// </summary>
			public static readonly string assembly = "assembly";

			/// <summary>
			/// Message.
			/// </summary>
			public static readonly string text = "text";

			/// <summary>
			/// Default value.
			/// </summary>
			public static readonly string defaultValue = "defaultValue";

			/// <summary>
			/// Tooltip source.
			/// </summary>
			public static readonly string tooltipSource = "tooltipSource";

			/// <summary>
			/// Tooltip source description.
			/// </summary>
			public static readonly string tooltipSourceDescription = "tooltipSourceDescription";

			/// <summary>
			/// Height.
			/// </summary>
			public static readonly string height = "height";

			/// <summary>
			/// Width.
			/// </summary>
			public static readonly string width = "width";

            /// <summary>
            /// Auto height.
            /// </summary>
            public static readonly string autoHeight = "autoHeight";

            /// <summary>
            /// Help topic.
            /// </summary>
            public static readonly string helpTopic = "helpTopic";

			/// <summary>
			/// Large icon.
			/// </summary>
			public static readonly string largeIcon = "largeIcon";

			/// <summary>
			/// Icon type.
			/// </summary>
			public static readonly string iconType = "iconType";

			/// <summary>
			/// Context Item type.
			/// </summary>
			public static readonly string contextItem = "contextItem";

			/// <summary>
			/// Selected?
			/// </summary>
			public static readonly string selected = "selected";
		}

		// ReSharper restore InconsistentNaming
		// ReSharper restore MemberHidesStaticFromOuterClass
		
		#endregion
	}
}
