/*
 * Keeps a record of which policies, with their revisions and types, are in effect for each body,
 * stored as an XML document with an EffectivePolicies root that holds one Body element per body
 * type, each with Policy children. Entries added through AddPolicy live only in an in-memory map
 * until ToXml writes them into the document. GetPoliciesByBody, GetPolicyCountByBody and
 * GetPolicyType query the document, not the map, so an added policy is not visible to them until
 * ToXml has run. Body elements are located by their Type attribute through _GetBody.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Caltavex.Common.Policy;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Events {
    public class PoliciesManager {
        /// <summary>
        /// One policy entry, as written into and read back from a Policy element's Name, Revision
        /// and Type attributes.
        /// </summary>
        public struct PolicyInformation {
            public string Name;
            public uint Revision;
            public PolicyTypes PolicyType;
        }

        /// <summary>
        /// The outer key is the body type and the inner key is the policy name; these are the
        /// pending entries that ToXml writes over the matching Body elements.
        /// </summary>
        private IDictionary<string, IDictionary<string, PolicyInformation>>
            _PoliciesByBodies;
        private XmlDocument _document;
        private XmlElement _rootElement;

        #region Xml
        private abstract class XML {
            public const string TAG = "EffectivePolicies";
            public const string BODY = "Body";
            public const string TYPE = "Type";
            public const string POLICY = "Policy";
            public const string NAME = "Name";
            public const string REVISION = "Revision";
        }
        #endregion

        #region CTORS

        public PoliciesManager() {
            _PoliciesByBodies = new Dictionary<string, IDictionary<string, PolicyInformation>>();
            _document = new XmlDocument();
            _rootElement = _document.CreateElement(XML.TAG);
            
            _document.AppendChild(_rootElement);
        }
        /// <summary>
        /// Loads an existing document but starts with an empty map, so a later ToXml rewrites only
        /// bodies added afterwards and keeps the other loaded Body elements as they are.
        /// </summary>
        public PoliciesManager(string xmlString) {
            _document = new XmlDocument();
            _PoliciesByBodies = new Dictionary<string, IDictionary<string, PolicyInformation>>();
            _document.LoadXml(xmlString);
            _rootElement = _document[XML.TAG];
        }
        #endregion

        #region public methods

        public void AddPolicy(string body, string name, uint revision,
            PolicyTypes policyType) {
            PolicyInformation policy;
            policy.Name = name;
            policy.Revision = revision;
            policy.PolicyType = policyType;
            // Creates the inner map on first use of a body; a second policy with the same name in
            // the same body replaces the first, so each name appears once per body.
            if( !_PoliciesByBodies.ContainsKey(body)) {
                _PoliciesByBodies[body] = 
                    new Dictionary<string, PolicyInformation>();
            }
            _PoliciesByBodies[body][policy.Name] = policy;
        }
        public string ToXml() {
            XmlElement documentBodyNode, policyNode;

            // For each body in the map, the existing Body element is removed, rebuilt from the map
            // and appended at the end of the root; Body elements for bodies never passed to
            // AddPolicy are left untouched. The map is not cleared, so calling ToXml again
            // rebuilds the same bodies.
            foreach( string body in _PoliciesByBodies.Keys) {
                XmlNode oldBodyNode = _GetBody(body);
                if( oldBodyNode != null) {
                    oldBodyNode.ParentNode.RemoveChild(oldBodyNode);
                }
                documentBodyNode = _document.CreateElement(XML.BODY);
                XmlUtils.SetAttributeValue(documentBodyNode, XML.TYPE, body);
                foreach( PolicyInformation policy in 
                    _PoliciesByBodies[body].Values) {
                    policyNode = _document.CreateElement(XML.POLICY);
                    XmlUtils.SetAttributeValue(policyNode, XML.NAME, policy.Name);
                    // Revision is written as a decimal string and read back with Convert.ToUInt32
                    // in GetPoliciesByBody.
                    XmlUtils.SetAttributeValue(policyNode, XML.REVISION, 
                        Convert.ToString(policy.Revision));
                    XmlUtils.SetAttributeValue(policyNode, XML.TYPE,
                         policy.PolicyType.ToString());
                    documentBodyNode.AppendChild(policyNode);
                }
                _rootElement.AppendChild(documentBodyNode);
            }
            return _document.OuterXml;
        }
        public Dictionary<string, PolicyInformation> GetPoliciesByBody(string body) {
            Dictionary<string, PolicyInformation> dict = 
                new Dictionary<string, PolicyInformation>();
            XmlNode bodyNode = _GetBody(body);
            if( bodyNode != null) {
                PolicyInformation pi;
                // Builds a new dictionary keyed by policy name from the Policy children; it is
                // empty when the body is absent, and Add throws if two children share a name.
                foreach(XmlElement policyNode in bodyNode.ChildNodes) {
                    pi = new PolicyInformation();
                    pi.Name = policyNode.Attributes[XML.NAME].Value;
                    pi.Revision = 
                        Convert.ToUInt32(policyNode.Attributes[XML.REVISION].Value);
                    pi.PolicyType = (PolicyTypes) 
                        Enum.Parse(typeof(PolicyTypes),
                        policyNode.Attributes[XML.TYPE].Value);
                    dict.Add(pi.Name, pi);
                }
            }
            return dict;
        }
        public int GetPolicyCountByBody(string body) {
            XmlNode bodyNode = _GetBody(body);
            if (bodyNode != null) {
                return bodyNode.ChildNodes.Count;
            }
            return 0;
        }

        /// <summary>
        /// Returns Unknown when the body has no element or no children; otherwise the type comes
        /// from the first Policy child only.
        /// </summary>
        public Policy.PolicyTypes GetPolicyType(string body) {
            PolicyTypes policyType = PolicyTypes.Unknown;
            XmlNode bodyNode = _GetBody(body);
            if( bodyNode != null && bodyNode.ChildNodes.Count > 0) {
                //Every body of binding should include polices of same type
                policyType = (PolicyTypes) Enum.Parse( typeof(PolicyTypes),
                    bodyNode.ChildNodes[0].Attributes[XML.TYPE].Value);
            }
            return policyType;
        }
        #endregion

        #region private methods

        private XmlNode _GetBody(string body) {
            string xpathQuery = string.Format("{0}[@{1}=\"{2}\"]",
                XML.BODY, XML.TYPE, body);
            return _document.DocumentElement.SelectSingleNode(xpathQuery);
        }

        #endregion
    }

}
