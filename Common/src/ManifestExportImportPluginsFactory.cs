/*
 * Reads an export/import plug-in manifest and creates one plug-in object for each plugIn child of
 * its root, in document order. The constructor checks the root name, then for each entry loads the
 * listed assembly by name, resolves the listed type and instantiates it with the identifier
 * attribute as its only constructor argument. Any failure along the way propagates out of the
 * constructor, so no partly filled factory is returned.
 */
using System;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using System.Reflection;
using Caltavex.Utils;
using Caltavex.Utils.Xml;

namespace Caltavex
{
	/// <summary>
	/// Parses the export/import plug-ins XML manifest.
	/// </summary>
	public class ManifestExportImportPluginsFactory : IExportImportPluginsFactory
	{
		#region Members

		private List<IExportImportPlugin> _pluginsBE;
        public const int Version = 1;
		#endregion
		
		#region Construction & finalization

        public ManifestExportImportPluginsFactory(string modulesXmlFragment) : this(XmlUtils.LoadXml(modulesXmlFragment))
        { }

        public ManifestExportImportPluginsFactory(XmlDocument modulesXmlDoc)
        {
            if (modulesXmlDoc == null)
            {
                throw new ArgumentNullException("modulesXmlDoc");
            }

            XmlDocument xmlDoc = modulesXmlDoc;
            // Sets whitespace preservation on the caller's document itself, since xmlDoc is the
            // same object.
            xmlDoc.PreserveWhitespace = true;

            if (xmlDoc.DocumentElement.Name != XmlAttributes.TAG_PLUGINS)
                throw new ArgumentException("input XML document is not a Export Import Plug-ins modules XML");


            _pluginsBE = new List<IExportImportPlugin>();

            _InitXmlElements(xmlDoc);
        }
        #endregion

        #region Public Methods


        public ICollection<IExportImportPlugin> GetAllPlugIns()
        {
           // Returns the internal list itself, so changes a caller makes to it alter what later
           // calls return.
           return _pluginsBE;
        }

        #endregion


        #region Private Methods

        private void _InitXmlElements(XmlDocument modulesXml)
        {
            XmlElement xEle = modulesXml.DocumentElement;

            // SelectNodes with a plain name matches only direct children of the root, so nested
            // plugIn elements are ignored.
            XmlNodeList classesNodes = xEle.SelectNodes(XmlAttributes.TAG_PLUGIN);
            _InitPlugInsList(classesNodes);
        }

        private void _InitPlugInsList(XmlNodeList modulesList)
		{
            string moduleType, moduleAssembly, moduleIdentifier;
            Assembly callingAssembly;
            Type moduleClass;
            foreach (XmlNode moduleNode in modulesList)
			{
                // If an attribute is missing, the indexer returns null and the Value access
                // throws.
                moduleType = moduleNode.Attributes[ XmlAttributes.ATTR_TYPE ].Value;
                moduleAssembly = moduleNode.Attributes[ XmlAttributes.ATTR_ASSEMBLY ].Value;
                moduleIdentifier = moduleNode.Attributes[ XmlAttributes.ATTR_IDENTIFIER ].Value;

                callingAssembly = Assembly.Load(moduleAssembly);
                // With throwOnError set to true, GetType throws when the type is absent instead of
                // returning null.
                moduleClass  = callingAssembly.GetType(moduleType, true);

				// The type needs a public constructor that takes one string argument, and the cast
				// requires it to implement IExportImportPlugin.
				_pluginsBE.Add( (IExportImportPlugin)Activator.CreateInstance(moduleClass, new object[]{moduleIdentifier}));				
			}
        }


        #endregion

        public abstract class XmlAttributes
        {
            public const string TAG_PLUGINS = "exportImportPlugIns";
            public const string TAG_PLUGIN = "plugIn";
            public const string ATTR_TYPE = "backendType";
            public const string ATTR_ASSEMBLY = "backendAssembly";
            public const string ATTR_IDENTIFIER = "identifier";
            public const string ATTR_XML_VERSION = "version";
        }
	}
}
