using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

/** Abstract Discovery Configuration
  * 
  * Sample xml syntax for file discovery:
  *
  * <discoveryConfiguration>
  *     <fileDiscoveryConfiguration type="..."> (comments go here)
  *     </fileDiscoveryConfiguration>
  * </discoveryConfiguration>
  *
  * Each child element names the configuration type in its "type" attribute;
  * that type's static FromXml method is invoked to build the configuration.
  */

namespace Caltavex
{
    /// <summary>
    /// Holds discovery configurations keyed by child element name. ToXml writes one child per entry
    /// under the discoveryConfiguration root.
    /// </summary>
    public class DiscoveryConfiguration
    {
        public Dictionary<string, IDiscoveryConfiguration> Configurations
        {
            get { return configurations_; }
        }

        public XmlElement ToXml(XmlDocument doc)
        {
            var result = doc.CreateElement(Xml.ROOT_TAG);
            foreach (string key in configurations_.Keys)
            {
                result.AppendChild(configurations_[key].ToXml(doc));
            }

            return result;
        }

        public static DiscoveryConfiguration FromXml(XmlElement element)
        {
            var result = new DiscoveryConfiguration();
            foreach (XmlNode childNode in element.ChildNodes)
            {
                // Apart from comments, every child node must be an element, because of the cast
                // below.
                if (childNode.NodeType == XmlNodeType.Comment) continue; // ignore comments.
                var childElement = (XmlElement)childNode;
                // The type attribute must hold a name Type.GetType can resolve. A
                // namespace-qualified full name, as FileDiscoveryConfiguration writes, resolves
                // only from the calling assembly or mscorlib.
                var typeInfo = Type.GetType(childElement.GetAttribute(Xml.CHILD_TYPE_ATTR));
                // The named type must expose a public static FromXml(XmlElement), which is called
                // by reflection.
                var conf = typeInfo.GetMethod("FromXml").Invoke(null, new object[] { childElement }) as IDiscoveryConfiguration;
                // Entries are keyed by element name, so a later child with the same name replaces
                // an earlier one.
                result.Configurations[childElement.Name] = conf;
            }

            return result;
        }

        public class Xml
        {
            public const string ROOT_TAG = "discoveryConfiguration";
            public const string CHILD_TYPE_ATTR = "type";
        }

        private readonly Dictionary<string, IDiscoveryConfiguration> configurations_ = new Dictionary<string, IDiscoveryConfiguration>();
    }
}
