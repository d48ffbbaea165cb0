/*
 * Policy body for the mobile feature, stored as a flat series of definition elements, an optional
 * inline-definitions element and an optional settings element. InitDefinitions_ sorts the root's
 * children into named definitions, inline definitions and settings. ToString writes them back in
 * that layout, so Clone is a round trip through that text. Settings are kept as serialized XML in
 * a "Settings" attribute of the root element and are rebuilt on every read.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Security.Cryptography;
using Caltavex.Common.InspectorEntities;
using Caltavex.Utils;
using Caltavex.Utils.Xml;
using Caltavex.Utils.Crypto;

namespace Caltavex.Common.Policy.Inspector
{
    [Serializable]
    public class MobilePolicyBody : BasePolicyBody
    {
        public const int Version_3_4_6 = 1;
        public static readonly int Version = 1;

        public MobilePolicyBody()
            : this(string.Empty)
        { }

        public MobilePolicyBody(string bodyString)
            : base(bodyString)
        {
            // A new empty body gets one definitions_ entry under a fresh GUID-suffixed key with no
            // definition; ToString skips null entries, so it never appears in the output.
            if (bodyString.Length == 0)
            {
                definitions_.Add(SECURITY_RULES_PREFIX + Guid.NewGuid().ToString(), null);
            }
        }

        #region Overrides
        /// <summary>
        /// Settings are recovered from the stored "xml" text, starting at the first "&lt;Settings";
        /// a match at position 0, or no match, leaves default settings.
        /// </summary>
        public MobilePolicyBody(SerializationInfo info, StreamingContext ctxt)
            :base(info, ctxt)
        {
            string bodyString = (string)info.GetValue("xml", typeof(string));
            int index = bodyString.IndexOf("<Settings");
            Settings = (index > 0) ? new MobilePolicySettings(bodyString.Substring(index)) : new MobilePolicySettings();
        }

        //Clone the object
        public override BasePolicyBody Clone()
        {
            // The clone is rebuilt from ToString, so its definitions carry no modifications
            // descriptors.
            return new MobilePolicyBody(ToString());
        }
        #endregion

        #region Properties and functions

        public override string FeatureName
        {
            get { return "$$$mobile"; }
        }

        public override int BodyVersion
        {
            get { return Version; }
        }

        public MobilePolicySettings Settings
        {
            get
            {
                // A missing attribute yields default settings. Each read parses a new object, so
                // changes to a returned object persist only when it is assigned back.
                string value = XmlUtils.GetAttributeValue(this.rootElement_, "Settings", false);
                return value != null ? new MobilePolicySettings(value) : new MobilePolicySettings();
            }
            set
            {
                XmlUtils.SetAttributeValue(this.rootElement_, "Settings", value.ToString(), false);
            }
        }

        /// <summary>
        /// Get policy xml, without digital signature
        /// </summary>
        public override string ToString()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement xe = doc.CreateElement("root");
            doc.AppendChild(xe);
            foreach (PolicyDefinition def in definitions_.Values)
            {
                if (def == null) continue;
                // The descriptor is detached only while the XML is produced, which leaves it out
                // of the output, and is then restored on the live definition.
                DefModifications original = def.ModificationsDescriptor;
                def.ModificationsDescriptor = null;
                xe.AppendChild(doc.ImportNode(def.ToXml().DocumentElement, true));
                def.ModificationsDescriptor = original;
            }
            if (inlineDefinitions_.Count > 0)
            {
                XmlElement children = doc.CreateElement(TAG_INLINE_DEFINITIONS_);
                xe.AppendChild(children);
                foreach (PolicyDefinition def in inlineDefinitions_)
                {
                    children.AppendChild(doc.ImportNode(def.ExportDefinition().DocumentElement, true));
                }
            }
            // The settings XML is appended only when it differs from a default instance. InnerXml
            // drops the temporary root, so the result is a run of sibling elements.
            return Settings.ToString() != new MobilePolicySettings().ToString() ?
                xe.InnerXml + Settings.ToString() : xe.InnerXml;
        }

        protected override void InitDefinitions_()
        {

            XmlNodeList children = rootElement_.ChildNodes;
            foreach (XmlNode child in children)
            {
                // A definition that fails to import is kept as an offline definition built from
                // the same XML.
                if (child.Name == "definition")
                {
                    PolicyDefinition def;
                    try
                    {
                        def = PolicyDefinition.ImportDefinition(child.OuterXml);
                    }
                    catch (Exception)
                    {
                        def = PolicyDefinition.CreateOfflineDefinition(child.OuterXml, true);
                    }
                    definitions_.Add(def.Name, def);
                }
                else if (child.Name == TAG_INLINE_DEFINITIONS_)
                {
                    foreach (XmlNode node in child.ChildNodes)
                    {
                        PolicyDefinition def;
                        try
                        {
                            def = PolicyDefinition.ImportDefinition(node.OuterXml);
                        }
                        catch (Exception)
                        {
                            def = PolicyDefinition.CreateOfflineDefinition(node.OuterXml, true);
                        }
                        inlineDefinitions_.Add(def);
                    }
                }
                else
                {
                    // Every other child, whatever its name, is read as settings; when there are
                    // several, the last one wins.
                    Settings = new MobilePolicySettings(child.OuterXml);
                }
            }
        }

        #endregion
    }
}
