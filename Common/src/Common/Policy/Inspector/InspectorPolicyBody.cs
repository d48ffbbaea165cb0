/*
 * Keeps the inspector feature's policy body as policy definitions and converts it to and from XML.
 * InitDefinitions_ reads each child of rootElement_ into the keyed definitions_ map, or, for the
 * inline-definitions element, into the inlineDefinitions_ list. ToString writes both back in that
 * same shape, and Clone copies a body by round-tripping through that XML.
 */
namespace Caltavex.Common.Policy.Inspector
{
	using System;
	using System.Web;
	using System.Xml;
	using System.Security.Cryptography;
	using Caltavex.Common.Policy;
	using Caltavex.Utils;


	/// <summary>
	/// Summary description for InspectorPolicyBody.
	/// </summary>
	[Serializable]
	public class InspectorPolicyBody : BasePolicyBody
	{
        

		/// <summary>
		/// BodyVersion reports this value, which is currently Version_3_4_8, or 10.
		/// </summary>
		public static readonly int Version = Version_3_4_8;

		public const int Version_3_4_8 = 10;
        public const int Version_3_4_7 = 9;
        
		public const int Version_SP4L = 2;
		public const int Version_SP3 = 1;
        
        public const int Version_3_4_6 = 4;
        public const int Version_3_4_5 = 3;

						
		public InspectorPolicyBody():this(string.Empty)
		{}
		/// <summary>
		/// An empty body string gets one security-rules entry with a null definition, keyed by the
		/// prefix plus a new GUID. ToString skips null entries, so this entry writes no XML.
		/// </summary>
		public InspectorPolicyBody(string bodyString):base(bodyString)
		{
			//if theare is no policy type must be new add security rules definition
			if(bodyString.Length == 0)
			{	definitions_.Add(SECURITY_RULES_PREFIX+System.Guid.NewGuid().ToString(), null );}

		}
		public InspectorPolicyBody(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext ctxt) : base(info,ctxt)
		{
		}

		public override BasePolicyBody Clone()
		{
		// The copy is built only from what ToString writes.
		return new InspectorPolicyBody( this.ToString() );
		}



		public override string FeatureName
		{
			get
			{
				return "$$$inspector";
			}
		}


		public override int BodyVersion
		{
			get
			{
				return Version;
			}
		}


		public override string ToString()
		{
			
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("root");
			doc.AppendChild(root);

			DefModifications origMod;
			foreach(PolicyDefinition def in definitions_.Values)
			{
				if(def != null)
				{
					origMod = def.ModificationsDescriptor;
					// The modification descriptor is cleared only while the definition is written,
					// which keeps it out of the XML, and is then restored.
					def.ModificationsDescriptor = null;
					root.AppendChild(doc.ImportNode(def.ToXml().DocumentElement, true));
					def.ModificationsDescriptor = origMod;
				}
			}
			if(inlineDefinitions_.Count>0)
			{
				XmlElement inlineDefs = doc.CreateElement(BasePolicyBody.TAG_INLINE_DEFINITIONS_);
				root.AppendChild(inlineDefs);
				foreach(PolicyDefinition def in inlineDefinitions_)
				{
					inlineDefs.AppendChild(doc.ImportNode(def.ExportDefinition().DocumentElement, true));
				}
			}
			// InnerXml drops the root wrapper, so the result is a sequence of sibling elements.
			return root.InnerXml;
		}

		protected override void InitDefinitions_()
		{
				// Ittereate the root node 
			XmlNodeList children = this.rootElement_.ChildNodes;
			XmlNode node;
			PolicyDefinition newDef;
			foreach(XmlNode node1 in children)
			{
				node = node1;

				if(node.Name == TAG_INLINE_DEFINITIONS_)
				{
					foreach(XmlNode innerDef in node.ChildNodes)
					{
						try
						{
							newDef = PolicyDefinition.ImportDefinition(innerDef.OuterXml);
						}
						catch (Exception)
						{
							// A definition that fails to import is kept as an offline definition
							// built from the same XML rather than dropped.
							newDef = PolicyDefinition.CreateOfflineDefinition(innerDef.OuterXml, true);
						}
						inlineDefinitions_.Add(newDef);
					}
					continue;
				}

				try
				{
					newDef = PolicyDefinition.ImportDefinition(node.OuterXml);
				}
				catch (Exception)
				{
					newDef = PolicyDefinition.CreateOfflineDefinition(node.OuterXml, true);
				}

				definitions_.Add(newDef.Name,newDef);
			}
		}

	}


}
