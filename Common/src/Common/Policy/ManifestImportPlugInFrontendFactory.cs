using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.Security.Permissions;

using Caltavex.Utils.Services;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy {
	/// <summary>
	/// A concrete implementation of an IImportPlugInFrontendFactory that constructs IImportPlugInFrontends according to an xml description (manifest)
	/// </summary>
	/// <remarks>Format of input xml manifest:
	/// 	<Export ImportPlugIns>
	/// 		<plugIn identifier="[unique identifier]" frontendType="[IImportPlugInFrontend concrete class]" frontendAssembly="[IImportPlugInFrontend concrete class assembly]"/>
	/// 	</Export ImportPlugIns>
	///	</remarks>
	[Service("ImportPlugInFrontendFactory")]
	public class ManifestImportPlugInFrontendFactory: IImportPlugInFrontendFactory {
		#region XML Attributes and Tags

		/// <summary>
		/// Easy namespace to use to access the xml attribute and tag strings
		/// </summary>
		public abstract class XmlAttributes {
			/// <summary>
			/// The Export Import Plug-ins element tag
			/// </summary>
			public const string TAG_PLUGINS  = "exportImportPlugIns";
			/// <summary>
			/// The plug-in element tag
			/// </summary>
			public const string TAG_PLUGIN  = "plugIn";

			/// <summary>
			/// The type (class name) attribute
			/// </summary>
			public const string ATTR_TYPE = "frontendType";
			/// <summary>
			/// The type's assembly attribute
			/// </summary>
			public const string ATTR_ASSEMBLY = "frontendAssembly";
			/// <summary>
			/// The unique identifier atribute
			/// </summary>
			public const string ATTR_IDENTIFIER = "identifier";
			/// <summary>
			/// this version of the XmlAttributes, this value is expected in the root element as the value for ATTR_XML_VERSION
			/// </summary>

			public const string ATTR_XML_VERSION = "version";
		}
		#endregion

		#region Version
		/// <summary>
		/// this version of the class, this value is expected in the root element as the value for ATTR_XML_VERSION
		/// </summary>
		public const int Version = 1;
		#endregion
		
		#region private members
		private List<IImportPlugInFrontend> pluginsFE_;		// The list of managed import plug-ins
		#endregion
		
		#region construction
		/// <summary>
		/// Constructs a new ManifestImportPlugInsManager with the input xml modules manifest
		/// </summary>
		/// <param name="modulesXmlFragment">The xml manifest describing the modules, this is usually a fragment of the export plug-ins body</param>
		/// <exception cref="XmlException">Invalid xml</exception>
		public ManifestImportPlugInFrontendFactory(string modulesXmlFragment) : this(XmlUtils.LoadXml(modulesXmlFragment, true)) {
			
		}
    
		/// <summary>
		/// Constructs a new ManifestImportPlugInFrontendFactory with the input xml modules manifest
		/// </summary>
		/// <param name="modulesXmlDoc">The xml manifest describing the modules, this is usually a body of the export plug-ins</param>
		public ManifestImportPlugInFrontendFactory(XmlDocument modulesXmlDoc) {
			if (modulesXmlDoc == null){
        			throw new ArgumentNullException("modulesXmlDoc");
			}

			XmlDocument doc = modulesXmlDoc;
			// This changes the setting on the caller's document itself.
			doc.PreserveWhitespace = true;
			
			//verify that the input is actually something we expect
			if (doc.DocumentElement.Name != XmlAttributes.TAG_PLUGINS) {
				// The root element must be exportImportPlugIns. The version attribute is not read
				// here.
				throw new System.ArgumentException("input XML document is not a Export Import Plug-ins modules XML");
			}

			// The list is created only after the root check passes.
			pluginsFE_ = new List<IImportPlugInFrontend>();

			this.InitXmlElements_(doc);
    }
		#endregion

		#region IImportPlugInsManager Members

		/// <summary>
		/// Returns the internal list itself, so a caller's changes show in later calls.
		/// </summary>
		public ICollection<IImportPlugInFrontend> GetAllImportPlugIns() {
			return pluginsFE_;
		}

		#endregion // IImportPlugInsManager Members

		#region private methods
		private void InitXmlElements_(XmlDocument modulesXml) {
			XmlElement rootEl = modulesXml.DocumentElement;
			XmlNodeList nodeList;

			// A plain name in SelectNodes matches only direct children of the root named plugIn.
			// Deeper or differently named elements are ignored, and no matches gives an empty
			// list.
			nodeList = rootEl.SelectNodes(XmlAttributes.TAG_PLUGIN);
			InitPlugInsList_(nodeList);
		}

    private void InitPlugInsList_(XmlNodeList modulesList) {
			// Plug-ins are created in document order. The first failure throws out of the
			// constructor and no factory is returned. Failures include a missing attribute (null
			// indexer result), an assembly that cannot load, or an unknown type (GetType with
			// throwOnError true).
			foreach (XmlNode node in modulesList) {
				// Load the module
				String type = node.Attributes[XmlAttributes.ATTR_TYPE].Value;
				String assemblyName = node.Attributes[XmlAttributes.ATTR_ASSEMBLY].Value;
				String identifier = node.Attributes[XmlAttributes.ATTR_IDENTIFIER].Value;
				

				// Load the assembly (if belongs to the agent, would have been loaded)
				Assembly theAssembly = Assembly.Load(assemblyName);

				// Asm.Load doesn't popuplate the class factory (e.g. exePortAssembly.GetType("Caltavex.FDE.Ext.ExternalPort.ExternalportPolicy")),
				// only loads asm incl. static ctor, so if needed, do it yourself
				Type moduleType = theAssembly.GetType(type, true);
				// The concrete type needs a public constructor taking one string identifier, as
				// DummyImportPlugin has. A type that does not implement IImportPlugInFrontend
				// fails the cast with InvalidCastException.
				pluginsFE_.Add((IImportPlugInFrontend) Activator.CreateInstance(moduleType, new object[] {identifier}));
			}
		}

		#endregion
	}
}
