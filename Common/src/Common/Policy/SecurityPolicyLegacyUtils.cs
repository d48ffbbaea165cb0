/*
 * Converts security policy XML between format versions 11 and the current one by chaining
 * single-step transforms that edit the document in place. Each step rewrites or adds/removes
 * specific elements and attributes, then stamps the root "version" attribute with its target. The
 * steps rely on that stamp being written last. UpgradePolicy runs the steps upward from the stored
 * version, and DowngradePolicy runs them downward from a serialized string, re-serializing the
 * edited document.
 */
using System;
using System.Xml;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy
{
  //this class provides tools to downgrade policy versions
  public static class SecurityPolicyLegacyUtils
  {
    /// <summary>
    /// Each step runs when the stored version is at or below its source version, so the steps
    /// cascade. A version-13 policy runs 13→14, 14→15 and 15→16. Policies at or above the current
    /// version are left untouched.
    /// </summary>
    public static void UpgradePolicy(SecurityPolicyFormatter defaultPolicy, XmlDocument policy)
    {
      int policyVersion = GetXmlVersion_(policy);
      if (policyVersion >= SecurityPolicyFormatter.Version)
        return;

      //need to use a separate formatter to define the structure of older policies
      if (policyVersion <= 10)
        throw new NotSupportedException(@"Use LegacyUIPolicyFormatter to upgrade protector policies of version 10 and below");

      if (policyVersion <= 11)
      {
        UpgradeVersion11To12_(policy);
      }

      if (policyVersion <= 12)
      {
        UpgradeVersion12To13_(policy);
      }

      if (policyVersion <= 13)
      {
        UpgradeVersion13To14_(policy);
      }

      if (policyVersion <= 14)
      {
        UpgradeVersion14To15_(policy);
      }

      if (policyVersion <= 15)
      {
        UpgradeVersion15To16_(policy);
      }

      // Re-reads the stamp the steps wrote. If the formatter's current version is above the
      // highest step here, the policy stays behind and this throws instead of returning a
      // half-upgraded document.
      int newInternalVersion = GetXmlVersion_(policy);
      if (SecurityPolicyFormatter.Version > newInternalVersion)
      {
        throw new NotImplementedException(string.Format("Forgot to implement policy upgrade code! Policy={0}, Current={1}",
          newInternalVersion,
          SecurityPolicyFormatter.Version));
      }
    }

    /// <summary>
    /// Steps are applied from newest to oldest. Each runs only if the document starts at or above
    /// its source version and the target is below it. For version 16 to target 13 that means 16→15,
    /// 15→14, then 14→13.
    /// </summary>
    public static string DowngradePolicy(string policyBody, int targetVersion)
    {
      XmlDocument doc = new XmlDocument();
      doc.LoadXml(policyBody);
      int version = GetXmlVersion_(doc);

      // An equal version returns the input string itself, not a re-serialized copy.
      if (version == targetVersion)
        return policyBody;

      if (version < targetVersion)
        throw new ArgumentOutOfRangeException("policyBody",
                                              string.Format("Policy version {0} < target version {1}", version,
                                                            targetVersion));

      //need to use a separate formatter to define the structure of older policies
      if (targetVersion < 11)
        throw new NotSupportedException(@"Use LegacyUIPolicyFormatter to handle version 10 and below");

      if (version >= 16 && targetVersion < 16)
      {
        DowngradeVersion16To15_(doc);
      }

      if (version >= 15 && targetVersion < 15)
      {
        DowngradeVersion15To14_(doc);
      }

      if (version >= 14 && targetVersion < 14)
      {
        DowngradeVersion14To13_(doc);
      }

      if (version >= 13 && targetVersion < 13)
      {
        DowngradeVersion13To12_(doc);
      }

      if (version >= 12 && targetVersion < 12)
      {
        DowngradeVersion12To11_(doc);
      }

      // Every path that reaches here edits the loaded document, so the result is its serialized
      // form rather than the input text.
      return doc.OuterXml;
    }

    /// <summary>
    /// Parses the root element's "version" attribute; int.Parse throws FormatException on
    /// non-numeric text.
    /// </summary>
    public static int GetXmlVersion_(XmlDocument policy)
    {
      return int.Parse(XmlUtils.GetAttributeValue(policy.DocumentElement, "version", true));
    }

    /// <summary>
    /// Visits every "security" attribute anywhere in the document. For example, "Allow, AllowSmart"
    /// gains smart="Allow" on its element. Removing the token gives "Allow, ", the comma becomes a
    /// space, and Trim leaves "Allow".
    /// </summary>
    private static void UpgradeVersion11To12_(XmlDocument policy)
    {
      XmlNodeList nodes = policy.DocumentElement.SelectNodes("//@security");
      foreach (XmlAttribute securityAttribute in nodes)
      {
        if (securityAttribute.Value.Contains(ProtectorSecurityActions.AllowSmart.ToString()))
        {
          XmlUtils.SetAttributeValue(securityAttribute.OwnerElement, "smart",
                                        SecurityActions.Allow.ToString(), false);
          securityAttribute.Value =
            securityAttribute.Value.Replace(ProtectorSecurityActions.AllowSmart.ToString(), string.Empty).Replace(',',
                                                                                                                         ' ')
              .Trim();
        }

        // Any value containing an encrypted-allow token collapses to the single Encrypt value,
        // dropping whatever other tokens it held.
        if (securityAttribute.Value.Contains(ProtectorSecurityActions.AllowEncrypted.ToString()) ||
            securityAttribute.Value.Contains(ProtectorSecurityActions.CdDvdAllowEncrypted.ToString()))
        {
          securityAttribute.Value = SecurityActions.Encrypt.ToString();
        }
        else if (securityAttribute.Value == ProtectorSecurityActions.NotConfigured.ToString())
        {
          securityAttribute.Value = SecurityActions.NotDefined.ToString();
        }
      }

      XmlUtils.SetAttributeValue(policy.DocumentElement, "version", (12).ToString(), true);
    }

    /// <summary>
    /// Reverses the 11→12 mapping for every "security" attribute. Encrypt becomes the
    /// CD/DVD-specific legacy token for elements named CdDvd or External, and the generic one for
    /// all others.
    /// </summary>
    private static void DowngradeVersion12To11_(XmlDocument policy)
    {
      foreach (XmlAttribute securityAttribute in policy.DocumentElement.SelectNodes("//@security"))
      {
        if (securityAttribute.Value == SecurityActions.Encrypt.ToString())
        {
          XmlAttribute nameAttribute = securityAttribute.OwnerElement.Attributes["name"];
          if (nameAttribute.Value == BuiltinStorageDeviceGroups.CdDvd.ToString() ||
              nameAttribute.Value == BuiltinStorageDeviceGroups.External.ToString())
          {
            securityAttribute.Value = ProtectorSecurityActions.CdDvdAllowEncrypted.ToString();
          }
          else
          {
            securityAttribute.Value = ProtectorSecurityActions.AllowEncrypted.ToString();
          }
        }

        if (securityAttribute.Value == SecurityActions.NotDefined.ToString())
        {
          securityAttribute.Value = ProtectorSecurityActions.NotConfigured.ToString();
        }

        // Runs after the value mapping, so an element with security="Encrypt" and smart="Allow"
        // ends as "AllowEncrypted, AllowSmart". The smart attribute is removed whatever its value.
        XmlAttribute smartAttribute = securityAttribute.OwnerElement.Attributes["smart"];
        if (smartAttribute != null)
        {
          securityAttribute.OwnerElement.Attributes.Remove(smartAttribute);
          if (smartAttribute.Value == SecurityActions.Allow.ToString())
          {
            securityAttribute.Value +=
              string.Format(", {0}", ProtectorSecurityActions.AllowSmart.ToString());
          }
        }
      }

      XmlUtils.SetAttributeValue(policy.DocumentElement, "version", (11).ToString(), true);
    }

    /// <summary>
    /// Appends a new Android deviceType at the end of deviceTypes. It copies security and
    /// activityLogging from the deviceType named after BuiltinPnpDeviceGroups.IPhones, so Android
    /// starts with that group's settings.
    /// </summary>
    private static void UpgradeVersion12To13_(XmlDocument policy)
    {
      //add android device to removable group
      XmlElement deviceTypesXml = (XmlElement)XmlUtils.GetNode(policy.DocumentElement,
        "descendant::security/restrictedPorts/deviceApproval/detailedPolicy/deviceTypes", true);
      XmlElement removableDevice = (XmlElement)XmlUtils.GetNode(deviceTypesXml,
        string.Format("deviceType[@name='{0}']",
                      BuiltinPnpDeviceGroups.IPhones), true);

      string security = XmlUtils.GetAttributeValue(removableDevice, "security", true);
      string activityLogging = XmlUtils.GetAttributeValue(removableDevice, "activityLogging", true);

      XmlElement android = policy.CreateElement("deviceType");
      deviceTypesXml.AppendChild(android);
      XmlUtils.SetAttributeValue(android, "security", security, false);
      XmlUtils.SetAttributeValue(android, "activityLogging", activityLogging, false);
      XmlUtils.SetAttributeValue(android, "name", BuiltinPnpDeviceGroups.Android.ToString(), false);

      XmlUtils.SetAttributeValue(policy.DocumentElement, "version", (13).ToString(), true);
    }

    /// <summary>
    /// Removes the single deviceType whose name matches BuiltinPnpDeviceGroups.Android under the
    /// same deviceTypes path the upgrade used.
    /// </summary>
    private static void DowngradeVersion13To12_(XmlDocument policy)
    {
      //remove android device
      XmlElement deviceTypesXml = (XmlElement)XmlUtils.GetNode(policy.DocumentElement,
        "descendant::security/restrictedPorts/deviceApproval/detailedPolicy/deviceTypes", true);

      deviceTypesXml.RemoveChild(
        XmlUtils.GetNode(deviceTypesXml,
          string.Format("deviceType[@name='{0}']",
                        BuiltinPnpDeviceGroups.Android), true));

      XmlUtils.SetAttributeValue(policy.DocumentElement, "version", (12).ToString(), true);
    }

    /// <summary>
    /// Appends a Redirected storageType that copies security and activityLogging from the Removable
    /// storageType, so redirected storage starts under the same rules.
    /// </summary>
    private static void UpgradeVersion13To14_(XmlDocument policy)
    {
      //add redirected storage device group (out of existing removable group)
      XmlElement storageTypesXml = (XmlElement)XmlUtils.GetNode(policy.DocumentElement,
        "descendant::security/restrictedPorts/storageApproval/detailedPolicy/storageTypes", true);
      XmlElement removableDevice = (XmlElement)XmlUtils.GetNode(storageTypesXml,
        string.Format("storageType[@name='{0}']",
                      BuiltinStorageDeviceGroups.Removable), true);

      string security = XmlUtils.GetAttributeValue(removableDevice, "security", true);
      string activityLogging = XmlUtils.GetAttributeValue(removableDevice, "activityLogging", true);

      XmlElement redirected = policy.CreateElement("storageType");
      storageTypesXml.AppendChild(redirected);
      XmlUtils.SetAttributeValue(redirected, "security", security, false);
      XmlUtils.SetAttributeValue(redirected, "activityLogging", activityLogging, false);
      XmlUtils.SetAttributeValue(redirected, "name", BuiltinStorageDeviceGroups.Redirected.ToString(), false);

      XmlUtils.SetAttributeValue(policy.DocumentElement, "version", (14).ToString(), true);
    }

    /// <summary>
    /// Removes the Redirected storageType added by the 13→14 step.
    /// </summary>
    private static void DowngradeVersion14To13_(XmlDocument policy)
    {
      //remove redirected storage device group
      XmlElement storageTypesXml = (XmlElement)XmlUtils.GetNode(policy.DocumentElement,
        "descendant::security/restrictedPorts/storageApproval/detailedPolicy/storageTypes", true);

      storageTypesXml.RemoveChild(
        XmlUtils.GetNode(storageTypesXml,
          string.Format("storageType[@name='{0}']",
                        BuiltinStorageDeviceGroups.Redirected), true));

      XmlUtils.SetAttributeValue(policy.DocumentElement, "version", (13).ToString(), true);
    }

    /// <summary>
    /// Uses the first storageApproval/detailedPolicy anywhere in the document. The missing-element
    /// check means running the step on an already-upgraded document adds no duplicate. The new
    /// setting defaults to enabled="False".
    /// </summary>
    private static void UpgradeVersion14To15_(XmlDocument policy)
    {
      //add authorized apps to protector/agentProtector storage settings
      XmlElement storageApprovalXml =
        (XmlElement)XmlUtils.GetNode(policy.DocumentElement, "descendant::storageApproval/detailedPolicy", true);

      //only add if missing (empty policies don't contain this block)
      if (XmlUtils.GetFirstMatchingChildXmlElement(storageApprovalXml, "authorizedAppAccess", false) == null)
      {
        XmlElement pairingXml = policy.CreateElement("authorizedAppAccess");
        XmlUtils.SetAttributeValue(pairingXml, "enabled", bool.FalseString, false);
        storageApprovalXml.AppendChild(pairingXml);
      }

      XmlUtils.SetAttributeValue(policy.DocumentElement, "version", (15).ToString(), true);
    }

    /// <summary>
    /// Both lookups use the same path, so the parent found second is the node that owns pairingXml.
    /// </summary>
    private static void DowngradeVersion15To14_(XmlDocument policy)
    {
      //remove authorized apps setting if present
      XmlElement pairingXml =
        (XmlElement)XmlUtils.GetNode(policy.DocumentElement,
                                    "//security/restrictedPorts/storageApproval/detailedPolicy/authorizedAppAccess",
                                    false);

      //empty policies or policies that have never seen the authorized apps won't have this.
      if (pairingXml != null)
      {
        XmlElement storageApprovalXml = (XmlElement)XmlUtils.GetNode(policy.DocumentElement,
          "//security/restrictedPorts/storageApproval/detailedPolicy", true);
        storageApprovalXml.RemoveChild(pairingXml);
      }

      XmlUtils.SetAttributeValue(policy.DocumentElement, "version", (14).ToString(), true);
    }

    /// <summary>
    /// The new uatp element defaults to Block with Log activity logging. The second AppendChild
    /// gets a node already in the tree, which XmlNode moves rather than copies, so portControl ends
    /// with one uatp as its last child.
    /// </summary>
    private static void UpgradeVersion15To16_(XmlDocument policy)
    {
      //set uatp policies port control settings
      var portControlXml = (XmlElement)XmlUtils.GetNode(policy.DocumentElement, "//security/portControl", true);

      //only add if missing (empty policies don't contain this block)
      if (XmlUtils.GetFirstMatchingChildXmlElement(portControlXml, "uatp", false) == null)
      {
        var uatpXml = policy.CreateElement("uatp");
        XmlUtils.SetAttributeValue(uatpXml, "security", SecurityActions.Block.ToString(), false);
        portControlXml.AppendChild(uatpXml);

        XmlUtils.SetAttributeValue(uatpXml, "activityLogging", EventActions.Log.ToString(), false);
        portControlXml.AppendChild(uatpXml);
      }

      XmlUtils.SetAttributeValue(policy.DocumentElement, "version", (16).ToString(), true);
    }

    /// <summary>
    /// Removes uatp only when present, then stamps version 15 in either case.
    /// </summary>
    private static void DowngradeVersion16To15_(XmlDocument policy)
    {
      //remove uatp port control setting if present
      var uatpXml =
        (XmlElement)XmlUtils.GetNode(policy.DocumentElement, "//security/portControl/uatp",
                                     false);

      //empty policies or policies that have never seen the uatp setting won't have this.
      if (uatpXml != null)
      {
        var portControlXml = (XmlElement)XmlUtils.GetNode(policy.DocumentElement, "//security/portControl", true);
        portControlXml.RemoveChild(uatpXml);
      }

      XmlUtils.SetAttributeValue(policy.DocumentElement, "version", (15).ToString(), true);
    }

  }
}
