#region Using

using System.Collections.Generic;
using System.Xml;

#endregion

namespace Caltavex.Tools.Troubleshooting.SDT.Core
{
    /// <summary>
    /// String map built from elements like &lt;Param Key="k" Value="v"/&gt;; a repeated key keeps
    /// the last value.
    /// </summary>
    public class XmlParamsDictionary : Dictionary<string, string>
    {
        private const string EntryAttributeKey = "Key";
        private const string EntryAttributeValue = "Value";
        public XmlParamsDictionary()
        {
        }

        public XmlParamsDictionary(XmlNodeList nodes, string nodesName)
                : this(nodes, nodesName, false)
        {
        }

        public XmlParamsDictionary(XmlNodeList nodes, string nodesName, bool requireUniformList)
        {
            AddNodes(nodes,string.Empty,nodesName, requireUniformList);
        }

        public void AddNodes(XmlNodeList nodes, string keyPrefix, string nodesName, bool requireUniformList)
        {
            foreach (XmlNode node in nodes)
            {
                if (node.NodeType == XmlNodeType.Comment)
                {
                    continue;
                }

                // Elements with another name are skipped, or rejected when the list must be
                // uniform.
                if (nodesName != node.Name)
                {
                    if (requireUniformList)
                    {
                        throw new System.ArgumentException(string.Format("Wrong param node {0}, Only {1} nodes are allowed!", node.Name, nodesName));
                    }

                    continue;
                }

                // Key and Value attributes are required; a missing one throws
                // NullReferenceException.
                string key = node.Attributes[EntryAttributeKey].Value;
                // For example, the prefix "Sub." and the key "Path" give "Sub.Path".
                key = string.IsNullOrEmpty(keyPrefix) ? key : keyPrefix+key;
                string value = node.Attributes[EntryAttributeValue].Value;

                this[key] = value;
            }
        }

        public void AddNodes(XmlNodeList nodes, string keyPrefix, string nodesName)
        {
            AddNodes(nodes,keyPrefix,nodesName,false);
        }
    }
}
