/*
 * Holds a discovery policy body: named definitions, a list of inline definitions, and a settings
 * object kept as an XML string in an attribute of the root element. ToString writes the
 * definitions, then the inline definitions under their own element, then the settings XML, but
 * only when it differs from the default. InitDefinitions_ reads that layout back by node name.
 * Clone relies on this round trip, and the serialization constructor recovers settings by
 * searching the stored text for the settings fragment.
 */
using System;
using System.Xml;
using System.Runtime.Serialization;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy.Inspector
{
    /// <summary>
    /// <note>Changelog:
    /// Version 5 - 3.4.8
    ///               Add Fixed Drive Files,DB Files,Other Files definitions in Local Storage components as default,
    ///               active components for Fixed Drive
    /// Version 4 - 3.4.7 
    ///               Add Local Storage components
    /// Version 3 - 3.4.5 
    ///               Add Mailbox components 
    /// Version 2 - SP4L 
    ///               Add OCR, IRM, Outlook components		
    ///  Version 1 - SP3 ends at 3.3.300.0
    ///               Files, AD, Network Shares, SharePoint, Lotus, Exchange and Exchange-Owner components
    /// </note>
    /// </summary>
    [Serializable]
    public class DiscoveryPolicyBody : BasePolicyBody
    {
        /// <summary>
        /// Body format versions in increasing order. Version points at the newest one, 5, and
        /// BodyVersion reports it.
        /// </summary>
        public const int Version_3_4_8 = 5;
        public const int Version_3_4_7 = 4;
        public const int Version_3_4_5 = 3;
        public const int Version_SP4L = 2;
        public const int Version_SP3 = 1;

        public static readonly int Version = Version_3_4_8;

        // Construction

        /// <summary>
        /// Low level constructor
        /// </summary>
        public DiscoveryPolicyBody() : this(String.Empty)
        {}

        public DiscoveryPolicyBody(string bodyString) : base(bodyString)
        {
			if(bodyString.Length == 0)
            {
                // An empty body gets one entry under a fresh SECURITY_RULES_PREFIX key with a null
                // definition. ToString skips null entries, so this placeholder never appears in
                // the output.
                definitions_.Add(SECURITY_RULES_PREFIX + Guid.NewGuid().ToString(), null);
            }
        }

        public DiscoveryPolicyBody(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {
            string bodyString = (string)info.GetValue("xml", typeof(string));
            // ToString appends settings after all other content, so the substring from the first
            // "<Settings" to the end is just the settings XML. IndexOf returns -1 when there is no
            // match, which selects default settings.
            int startOfDefinitions = bodyString.IndexOf("<Settings");
            if (startOfDefinitions > 0)
            {
                this.Settings = new DiscoveryPolicySettings(bodyString.Substring(startOfDefinitions));
            }
            else
            {
                this.Settings = new DiscoveryPolicySettings();
            }
        }

        #region Overridden object methods

        public override BasePolicyBody Clone()
        {
            // Copies by serializing and re-parsing, so only what ToString writes carries over into
            // the clone.
            return new DiscoveryPolicyBody(this.ToString());
        }

        #endregion

        #region Overridden BasePolicyBody properties

        public override string FeatureName
        {
            get { return "$$$discovery"; }
        }

        public override int BodyVersion
        {
            get { return DiscoveryPolicyBody.Version; }
        }

        #endregion

        /// <summary>
        /// Write the object into a xml string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            XmlDocument xDoc = new XmlDocument();

            XmlElement xRoot = (XmlElement)xDoc.AppendChild(xDoc.CreateElement("root"));

            foreach (PolicyDefinition def in definitions_.Values)
            {
                if (def == null)
                {
                    continue;
                }

                // The modifications descriptor is detached while the definition is exported, which
                // keeps it out of the XML, and is then restored so the in-memory definition is
                // unchanged.
                DefModifications saveModifications = def.ModificationsDescriptor;
                def.ModificationsDescriptor = null;

                xRoot.AppendChild(xDoc.ImportNode(def.ToXml().DocumentElement, true));

                def.ModificationsDescriptor = saveModifications;
            }

            if (this.inlineDefinitions_.Count > 0)
            {
                XmlElement inlineDefinitionsElement_ = xDoc.CreateElement(TAG_INLINE_DEFINITIONS_);
                xRoot.AppendChild(inlineDefinitionsElement_);
                
                foreach (PolicyDefinition def in inlineDefinitions_)
                {
                    inlineDefinitionsElement_.AppendChild(xDoc.ImportNode(def.ExportDefinition().DocumentElement, true));
                }
            }

            // Settings are compared with a freshly built default by their XML text. Equal settings
            // are left out, so a body with default settings serializes with no settings fragment.
            if (this.Settings.ToString() != new DiscoveryPolicySettings().ToString())
            {
                // The settings XML is appended after the root's inner XML, outside any wrapper
                // element, which is the layout the serialization constructor's search relies on.
                return xRoot.InnerXml + this.Settings.ToString();
            }
            else
            {
                return xRoot.InnerXml;
            }
        }

        /// <summary>
        /// Initialize definition list from current XML policy buffer
        /// </summary>
        protected override void InitDefinitions_()
        {
            XmlNodeList nodes = rootElement_.ChildNodes;

            foreach (XmlNode node in nodes)
            {
                // Nodes are dispatched by name: definitions, the inline container, and anything
                // else is taken as settings XML.
                if (node.Name == "definition")
                {
                    PolicyDefinition definition;
                    try
                    {
                        definition = PolicyDefinition.ImportDefinition(node.OuterXml);
                    }
                    catch (Exception)
                    {
                        // A definition that fails to import is kept as an offline definition built
                        // from the same XML instead of being dropped.
                        definition = PolicyDefinition.CreateOfflineDefinition(node.OuterXml, true);
                    }
                    definitions_.Add(definition.Name, definition);
                }
				else if (node.Name == TAG_INLINE_DEFINITIONS_)
				{
					foreach (XmlNode defNode in node.ChildNodes)
						{
							PolicyDefinition definition;
							try
							{
								definition = PolicyDefinition.ImportDefinition(defNode.OuterXml);
							}
							catch (Exception)
							{
								definition = PolicyDefinition.CreateOfflineDefinition(defNode.OuterXml, true);
							}
							this.inlineDefinitions_.Add(definition);
						}
					continue;
				}
                else
                {
                    // If more than one such node exists, the last one assigned wins.
                    this.Settings = new DiscoveryPolicySettings(node.OuterXml);
                }
            }
        }

        #region Discovery Policy Management

        public DiscoveryPolicySettings Settings
        {
            get
            {
                // The getter builds a new settings object from the attribute on each call. Changes
                // to the returned object take effect only when it is assigned back through the
                // setter.
                string setting = XmlUtils.GetAttributeValue(this.rootElement_, "Settings", false);
                if (setting != null)
                {
                    return new DiscoveryPolicySettings(setting);
                }
                else
                {
                    return new DiscoveryPolicySettings();
                }
            }
            set
            {
                XmlUtils.SetAttributeValue(this.rootElement_, "Settings", value.ToString());
            }
        }

        #endregion
    }
}
