using System;
using System.Xml;
using System.Collections.Generic;

using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy.Inspector
{
	/// <summary>
	/// This class represents a policy body of a protector policy.
	/// </summary>
	[System.Serializable]
	public class ProtectorPolicyBody : BasePolicyBody {
		
		#region Constants
		public const string TAG_UI_POLICY = "uiPolicy";

		public const int Version_3_4_9SP2_HF5 = 11;
		public const int Version_3_4_9 = 10;
		public const int Version_3_4_8 = 9;
		public const int Version_3_4_6_RC = 8;
		public const int Version_3_4_5GA = 7;
		public const int Version_3_4_5 = 6;
		public const int Version_SP4L = 5;
		public const int Version_SP4 = 4;
		public const int Version_SP3 = 3;
		public const int Version_SP2 = 2;
		public const int Version_SP1 = 1;
		#endregion
		
		#region Policy Version
		/// <summary>
		/// Policy version
		/// </summary>
		public static readonly int Version = 11;
		#endregion
		
		/// <summary>
		/// Constructor
		/// </summary>
		public ProtectorPolicyBody() {
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public ProtectorPolicyBody(string bodyString) : base(bodyString) {
			// Placeholder entries have null values and GUID-suffixed keys, so they never collide
			// and ToString skips them.
			if (definitions_.Count == 0) {
				// ensure we have valid system policies definitions, even if body string is empty.
				definitions_.Add(END_USER_MESSAGES_PREFIX + Guid.NewGuid().ToString(), null);
				definitions_.Add(SECURITY_RULES_PREFIX + Guid.NewGuid().ToString(), null);
			}
		}

		/// <summary>
		/// Constructor.
		/// This constructor directly wraps the uiPolicy with the Protector policy XML, without parsing it.
		/// </summary>
		public ProtectorPolicyBody(string legacyBodyString, Dictionary<string, PolicyDefinition> definitions, List<PolicyDefinition> inlineDefinitions) : base(legacyBodyString) {
			// Uses the caller's dictionary and list by reference, replacing whatever the base
			// constructor stored; placeholders below are added to the caller's dictionary.
			definitions_ = definitions;
			inlineDefinitions_ = inlineDefinitions;
			if (definitions_.Count == 0) {
				// ensure we have valid system policies definitions, even if body string is empty.
				definitions_.Add(END_USER_MESSAGES_PREFIX + Guid.NewGuid().ToString(), null);
				definitions_.Add(SECURITY_RULES_PREFIX + Guid.NewGuid().ToString(), null);
			}
		}

		/// <summary>
		/// Constructor
		/// Used for deserialization
		/// </summary>
		public ProtectorPolicyBody(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
            : base(info, ctxt) {
        }

		/// <summary>
		/// Creates a new policy from the template policy
		/// </summary>
		public static ProtectorPolicyBody CreateFromBody(ProtectorPolicyBody template) {
			// Takes only the uiPolicy Tag from the template
			return new ProtectorPolicyBody(XmlUtils.GetChildElement(template.rootElement_, TAG_UI_POLICY, false).OuterXml);
		}
		
		/// <summary>
		/// Create a new instance with deep copy of values.
		/// </summary>
		public override BasePolicyBody Clone() {
            // Deep copy round-trips through XML, so null placeholder definitions are dropped and
            // the copy gets placeholders with new GUIDs.
            return new ProtectorPolicyBody(this.ToString());
		}

		/// <summary>
		/// Feature name of the policy
		/// </summary>
		public override string FeatureName {
			get {
				return "$$$protector";
			}
		}

		/// <summary>
		/// Version of the policy body
		/// </summary>
		public override int BodyVersion {
			get {
				// Always the current Version, equal to Version_3_4_9SP2_HF5, never a version read
				// from the XML.
				return Version;
			}
		}

		/// <summary>
		/// Returns the uiPolicy part of the body
		/// </summary>
		public override string GetLegacyBody() {
			if (rootElement_.IsEmpty)
				return string.Empty;

			foreach (XmlNode nodePolicy in rootElement_.ChildNodes) {
				if (nodePolicy.Name == TAG_UI_POLICY) {
					return nodePolicy.OuterXml;
				}
			}
			return string.Empty;
		}
		
		/// <summary>
		/// Returns policy body as string
		/// </summary>
		public override string ToString() {
			if(rootElement_.IsEmpty)
				return string.Empty;

			// Create new clean document
			XmlDocument doc = new XmlDocument();
			// Create new root element
			XmlElement root = doc.CreateElement("root");
			doc.AppendChild(root);
			// Add uiPolicytag
			foreach (XmlNode nodePolicy in rootElement_.ChildNodes) {
				if (nodePolicy.Name == TAG_UI_POLICY) {
					// Only the first uiPolicy element is copied; assigning InnerXml replaces any
					// earlier content of root.
					root.InnerXml = nodePolicy.OuterXml;
					break;
				}
			}

			// Add all the sub policies to the policy
			foreach (PolicyDefinition def in definitions_.Values) {
				if (def != null) {
                    // The modifications descriptor is detached only while serializing, so the
                    // written XML leaves it out and the definition object keeps it afterwards.
                    DefModifications tmp = def.ModificationsDescriptor;
                    def.ModificationsDescriptor = null;
					root.AppendChild(doc.ImportNode(def.ToXml().DocumentElement, true));
                    def.ModificationsDescriptor = tmp;
				}
			}
			// Add inline definitions to the policy
			if (inlineDefinitions_.Count > 0) {
				XmlElement inlineContainterXmlElem = doc.CreateElement(TAG_INLINE_DEFINITIONS_);
				root.AppendChild(inlineContainterXmlElem);
				foreach (PolicyDefinition inlineDef in inlineDefinitions_) {
					inlineContainterXmlElem.AppendChild(doc.ImportNode(inlineDef.ExportDefinition().DocumentElement, true));
				}
			}

			// Returns only the children, so the output is a fragment of sibling elements with no
			// wrapping root element.
			return root.InnerXml;
		}

		
		/// <summary>
		/// Reads the policy structure and saves all the definitions in the policy set.
		/// </summary>		
		protected override void InitDefinitions_() {
			XmlNodeList subXmlList = rootElement_.ChildNodes; 
			// Parses all the definitions of the policy
			foreach (XmlNode nodeDef in subXmlList) {
				if (nodeDef.NodeType != XmlNodeType.Element) {continue;}

				// Discard uiPolicy Tag
				if (nodeDef.Name == TAG_UI_POLICY) {continue;}

				if (nodeDef.Name == TAG_INLINE_DEFINITIONS_) {
					// _inlineGuardDefs folder
					foreach (XmlNode inlineDev in nodeDef.ChildNodes) {
						PolicyDefinition d;
						try {
							d = PolicyDefinition.ImportDefinition(inlineDev.OuterXml);
						} catch (Exception) {
							d = PolicyDefinition.CreateOfflineDefinition(inlineDev.OuterXml, true);
						}
						inlineDefinitions_.Add(d);
					}
					continue;
				}

				// Create a definition to a child node
				PolicyDefinition curDef;
				try {
					curDef = PolicyDefinition.ImportDefinition(nodeDef.OuterXml);
				} catch (Exception) {
					// A definition that fails to import is kept as an offline definition from its
					// raw XML, so one bad entry does not abort parsing.
					curDef = PolicyDefinition.CreateOfflineDefinition(nodeDef.OuterXml, true);
				}
				// Saves the definition
				definitions_.Add(curDef.Name, curDef);
			}
		}
	}
}
