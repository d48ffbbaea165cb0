/*
 * Captures a snapshot of agent state when constructed and renders it as XML text through ToString.
 * The constructor copies the last policy update time, the protection status, the effective
 * policies of all client states, and the authentication status of a protector-type client into
 * private fields. CreateXmlDocument_ builds a new document from those fields on every call: a root
 * element holding one element per setting with a value attribute, followed by a policy list. The
 * fields are read only in the constructor, so later changes to the AgentState do not appear in the
 * output.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Caltavex.Common.Policy;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.InspectorEntities;
using Caltavex.Utils;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Xml;
using System.Security.AccessControl;



namespace Caltavex.Common.Agent
{
	public class ConfigurationSummary
	{
		#region Ctor

		public ConfigurationSummary(AgentState state)
		{
			GetMembersFromConfig_(state);
		}

		#endregion Ctor

		#region Overrides

		public override string ToString()
		{
			return CreateXmlDocument_().OuterXml;
		}

		#endregion Overrides

		#region Private methods

		private void GetMembersFromConfig_(AgentState state)
		{
			// A missing update time becomes an empty string, so the LastPolicyUpdate element is
			// still written, with an empty value attribute.
			lastPolicyUpdate_ = state.LastPolicyUpdate.HasValue ? state.LastPolicyUpdate.ToString() : string.Empty;
			protectionStatus_ = state.ProtectionStatus.ToString();
			
			// Effective polices & Authentication status
			foreach (IClientState clientState in state.ClientStates.Values)
			{
				// Policies from every client are appended in enumeration order without removing
				// duplicates, so a policy reported by two clients is listed twice.
				effectivePolicies_.AddRange(clientState.EffectivePolicies);
				// Only a client with this type string supplies the authentication status. If
				// several clients match, the last one enumerated wins. If none match, the field
				// keeps its Authenticated default.
				if (clientState.ClientType == "$$$protector")
				{
					// Currently knows only for Protector client
					authenticationStatus_ = ((ProtectorControllerState)clientState).AuthenticationStatus;
				}
			}
		}

		#region Xml creators

		private XmlDocument CreateXmlDocument_()
		{
			XmlDocument xmlDocument = new XmlDocument();

			XmlDeclaration xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
			xmlDocument.AppendChild(xmlDeclaration);

			// The root element is filled first and attached only at the end, after the
			// declaration, so the output starts with the declaration.
			XmlNode xmlRootNode = xmlDocument.CreateElement(Xml.XML_ROOT_NAME);

			// Last policy update
			XmlNode xmlLastPolicyUpdateNode = xmlRootNode.AppendChild(xmlDocument.CreateElement(SecurityAgentConfigKeys.LastPolicyUpdate.ToString()));
			XmlUtils.SetAttributeValue((XmlElement)xmlLastPolicyUpdateNode, Xml.XML_ATTR_VALUE, lastPolicyUpdate_, false);

			// Protection status
			XmlNode xmlProtectionStatusNode = xmlRootNode.AppendChild(xmlDocument.CreateElement(SecurityAgentConfigKeys.ProtectionStatus.ToString()));
			XmlUtils.SetAttributeValue((XmlElement)xmlProtectionStatusNode, Xml.XML_ATTR_VALUE, protectionStatus_, false);

			// Authentication status
			XmlNode xmlAuthenticationStatusNode = xmlRootNode.AppendChild(xmlDocument.CreateElement(SecurityAgentConfigKeys.AuthenticationStatus.ToString()));
			// If no protector client was seen, this writes the Authenticated default from the
			// field initializer.
			XmlUtils.SetAttributeValue((XmlElement)xmlAuthenticationStatusNode, Xml.XML_ATTR_VALUE, authenticationStatus_.ToString(), false);

			// Effective policies
			XmlNode xmlPoliciesNode = xmlRootNode.AppendChild(xmlDocument.CreateElement(SecurityAgentConfigKeys.PolicyList.ToString()));
			// An empty policy list still produces an empty PolicyList element.
			foreach (EffectivePolicyInfo policy in effectivePolicies_)
			{
				XmlElement xmlPolicy = xmlDocument.CreateElement(Xml.XML_POLICY_TAG);
				XmlUtils.SetAttributeValue(xmlPolicy, Xml.XML_POLICY_ATTR_FEATURE, policy.Feature, false);
				XmlUtils.SetAttributeValue(xmlPolicy, Xml.XML_POLICY_ATTR_NAME, policy.Name, false);
				XmlUtils.SetAttributeValue(xmlPolicy, Xml.XML_POLICY_ATTR_REVISION, policy.Revision.ToString(), false);
				XmlUtils.SetAttributeValue(xmlPolicy, Xml.XML_POLICY_ATTR_TYPE, policy.Type.ToString(), false);

				xmlPoliciesNode.AppendChild(xmlPolicy);
			}

			xmlDocument.AppendChild(xmlRootNode);

			return xmlDocument;
		}

		#endregion Xml creators

		#endregion Private methods

		#region Members

		private string lastPolicyUpdate_ = String.Empty;
		private string protectionStatus_ = String.Empty;
		private AuthenticationStatus authenticationStatus_ = AuthenticationStatus.Authenticated;
		private List<EffectivePolicyInfo> effectivePolicies_ = new List<EffectivePolicyInfo>();
		
		#endregion Members

		#region Static Members

		/// <summary>
		/// Element and attribute names shared by every node the XML builder creates.
		/// </summary>
		private static class Xml
		{
			public const string XML_ROOT_NAME = "Configuration";
			public const string XML_ATTR_VALUE = "value";

			public const string XML_POLICY_TAG = "Policy";
			public const string XML_POLICY_ATTR_FEATURE = "feature";
			public const string XML_POLICY_ATTR_NAME = "name";
			public const string XML_POLICY_ATTR_REVISION = "revision";
			public const string XML_POLICY_ATTR_TYPE = "type";
		}

		#endregion Static Members
	}
}
