using System;
using System.Collections.Generic;
using System.Xml;

using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy
{
    /// <summary>
    /// Reads and edits the legacy protector policy (the uiPolicy element of a protector or encryptor
    /// body): the security and activity logging of ports, of built-in and custom device, storage and
    /// Wi-Fi groups, and of built-in file type groups. Its form (version 16):
    /// <code>
    /// &lt;uiPolicy version="16"&gt;&lt;security&gt;
    ///   &lt;portControl&gt;&lt;port name="WiFi" security="Restrict" activityLogging="Log" establishmentLogging="Log"/&gt;...
    ///     &lt;uatp security="Allow" activityLogging="Log"/&gt;&lt;wiredLan security="Block"&gt;&lt;blockedPort name="WiFi"/&gt;...&lt;/wiredLan&gt;&lt;/portControl&gt;
    ///   &lt;restrictedPorts&gt;
    ///     &lt;deviceApproval&gt;&lt;detailedPolicy&gt;&lt;deviceTypes&gt;&lt;deviceType name="Unknown" security=".." activityLogging=".."/&gt;...
    ///         &lt;/deviceTypes&gt;&lt;customGroups&gt;...
    ///     &lt;storageApproval antiVirusScan="Allow" authorizedAppAccess="Block" autorun="Block"&gt;&lt;detailedPolicy&gt;&lt;storageTypes&gt;
    ///         &lt;storageType name="Internal" security=".." activityLogging=".." fileTypeControl="Read, Write" fileShadowing="Write"
    ///           smartFunctionality="Allow"/&gt;...
    ///         &lt;/storageTypes&gt;&lt;customGroups&gt;&lt;customGroup name=".." type=".." security=".." ...&gt;&lt;members/&gt;&lt;/customGroup&gt;...
    ///     &lt;wifiApproval&gt;&lt;detailedPolicy&gt;&lt;wifiLinks&gt;&lt;wifiLink name="AccessPoint" .../&gt;...&lt;/wifiLinks&gt;&lt;customGroups&gt;...
    ///   &lt;/restrictedPorts&gt;
    ///   &lt;fileTypes&gt;&lt;fileType name="MicrosoftOffice" access="Write" security=".." activityLogging=".."/&gt;...&lt;/fileTypes&gt;
    ///   &lt;securityProperties&gt;&lt;property name="EnableProcessFiltering" type="Boolean"&gt;True&lt;/property&gt;...&lt;/securityProperties&gt;
    /// &lt;/security&gt;&lt;/uiPolicy&gt;
    /// </code>
    /// A setting that is not in the policy reads as NotDefined; setting it adds it.
    /// </summary>
    public class SecurityPolicyFormatter
    {
        /// <summary>The version of the uiPolicy form this class reads and writes.</summary>
        public static readonly int Version = 16;

        /// <summary>
        /// The security properties of a policy, each a property element of the securityProperties
        /// section: &lt;property name="EnableProcessFiltering" type="Boolean"&gt;True&lt;/property&gt;.
        /// </summary>
        public enum SecurityProperties
        {
            InternalHardDiskEncryptionEnabled,
            DOKEncryptionType,
            EnableEncryptDevices,
            EnableCreateEncryptedVolumes,
            AllowNonEncryptedReadOnly,
            BlockUnsupportedBurning,
            EnableProcessFiltering,
            EnableCloudStorageInspection
        }

        /// <summary>How storage devices are encrypted (the DOKEncryptionType property).</summary>
        public enum EncryptionTypes
        {
            WildOutEncryption,
            VirtualVolumeEncryption
        }

        private static class Xml
        {
            public const string TAG_ROOT = "uiPolicy";
            public const string ATTR_VERSION = "version";
            public const string TAG_SECURITY = "security";
            public const string PATH_PORT_CONTROL = "portControl";
            public const string TAG_PORT = "port";
            public const string PATH_DEVICE_APPROVAL = "restrictedPorts/deviceApproval/detailedPolicy";
            public const string PATH_STORAGE_APPROVAL = "restrictedPorts/storageApproval/detailedPolicy";
            public const string PATH_WIFI_APPROVAL = "restrictedPorts/wifiApproval/detailedPolicy";
            public const string TAG_DEVICE_TYPES = "deviceTypes";
            public const string TAG_DEVICE_TYPE = "deviceType";
            public const string TAG_STORAGE_TYPES = "storageTypes";
            public const string TAG_STORAGE_TYPE = "storageType";
            public const string TAG_WIFI_LINKS = "wifiLinks";
            public const string TAG_WIFI_LINK = "wifiLink";
            public const string TAG_CUSTOM_GROUPS = "customGroups";
            public const string TAG_CUSTOM_GROUP = "customGroup";
            public const string TAG_FILE_TYPES = "fileTypes";
            public const string TAG_FILE_TYPE = "fileType";
            public const string ATTR_NAME = "name";
            public const string ATTR_ACCESS = "access";
            public const string ATTR_SECURITY = "security";
            public const string ATTR_LOGGING = "activityLogging";
            public const string ATTR_FILE_TYPE_CONTROL = "fileTypeControl";
            public const string ATTR_FILE_SHADOWING = "fileShadowing";
            public const string ATTR_SMART_FUNCTIONALITY = "smartFunctionality";
            public const string ATTR_ESTABLISHMENT_LOGGING = "establishmentLogging";
            public const string TAG_UATP = "uatp";
            public const string TAG_WIRED_LAN = "wiredLan";
            public const string TAG_BLOCKED_PORT = "blockedPort";
            public const string PATH_STORAGE_APPROVAL_ROOT = "restrictedPorts/storageApproval";
            public const string ATTR_ANTI_VIRUS_SCAN = "antiVirusScan";
            public const string ATTR_AUTHORIZED_APP_ACCESS = "authorizedAppAccess";
            public const string ATTR_AUTORUN = "autorun";
            public const string TAG_SECURITY_PROPERTIES = "securityProperties";
            public const string TAG_PROPERTY = "property";
        }

        private readonly XmlDocument policy_;

        /// <summary>
        /// Parses a uiPolicy element; an empty text gives an empty policy of the current version.
        /// </summary>
        public SecurityPolicyFormatter(string policyXml)
        {
            if (policyXml == null)
            {
                throw new ArgumentNullException("policyXml");
            }
            if (policyXml.Trim().Length == 0)
            {
                policy_ = new XmlDocument();
                XmlElement root = policy_.CreateElement(Xml.TAG_ROOT);
                XmlUtils.SetAttributeValue(root, Xml.ATTR_VERSION, Version.ToString());
                policy_.AppendChild(root);
                return;
            }
            policy_ = XmlUtils.LoadXml(policyXml, false);
            if (policy_.DocumentElement.Name != Xml.TAG_ROOT)
            {
                throw new ArgumentException(string.Format("Not a {0} policy: <{1}>", Xml.TAG_ROOT, policy_.DocumentElement.Name));
            }
        }

        /// <summary>The policy as a uiPolicy element.</summary>
        public override string ToString()
        {
            return XmlUtils.ToString(policy_.DocumentElement, false);
        }

        #region Ports

        public SecurityActions GetSecurityOfPort(Ports port)
        {
            return GetSecurity_(FindNamed_(Xml.PATH_PORT_CONTROL, Xml.TAG_PORT, port.ToString()));
        }

        public EventActions GetLoggingOfPortActivity(Ports port)
        {
            return GetLogging_(FindNamed_(Xml.PATH_PORT_CONTROL, Xml.TAG_PORT, port.ToString()));
        }

        public bool IsSecurityOfPortConfigured(Ports port)
        {
            return GetSecurityOfPort(port) != SecurityActions.NotDefined;
        }

        /// <summary>The logging of a device's connection (establishment) to the port.</summary>
        public EventActions GetLoggingOfPortEstablishment(Ports port)
        {
            return GetEventAction_(FindNamed_(Xml.PATH_PORT_CONTROL, Xml.TAG_PORT, port.ToString()), Xml.ATTR_ESTABLISHMENT_LOGGING);
        }

        /// <summary>The security of USB attached peripherals (UATP).</summary>
        public SecurityActions UATPSecurity
        {
            get { return GetSecurity_(PortControlChild_(Xml.TAG_UATP)); }
        }

        public EventActions UATPLogging
        {
            get { return GetLogging_(PortControlChild_(Xml.TAG_UATP)); }
        }

        /// <summary>The security of the wired LAN while the ports in WiredLanBlockedPorts are connected.</summary>
        public SecurityActions WiredLanSecurity
        {
            get { return GetSecurity_(PortControlChild_(Xml.TAG_WIRED_LAN)); }
        }

        public Ports[] WiredLanBlockedPorts
        {
            get
            {
                List<Ports> ports = new List<Ports>();
                XmlElement wiredLan = PortControlChild_(Xml.TAG_WIRED_LAN);
                if (wiredLan != null)
                {
                    foreach (XmlElement element in ChildElements_(wiredLan, Xml.TAG_BLOCKED_PORT))
                    {
                        ports.Add((Ports)Enum.Parse(typeof(Ports), XmlUtils.GetAttributeValue(element, Xml.ATTR_NAME, true)));
                    }
                }
                return ports.ToArray();
            }
        }

        #endregion

        #region Plug and play devices

        /// <summary>Devices of no known class: the built-in device group Unknown.</summary>
        public void SetSecurityOfUnknownPnpDevices(SecurityActions securityAction)
        {
            XmlElement element = GetOrAddNamed_(Xml.PATH_DEVICE_APPROVAL + "/" + Xml.TAG_DEVICE_TYPES, Xml.TAG_DEVICE_TYPE,
                BuiltinPnpDeviceGroups.Unknown.ToString());
            XmlUtils.SetAttributeValue(element, Xml.ATTR_SECURITY, securityAction.ToString());
        }

        public SecurityActions GetSecurityOfUnknownPnpDevices()
        {
            return GetSecurityOfBuiltinPnpDeviceGroup(BuiltinPnpDeviceGroups.Unknown);
        }

        public EventActions GetLoggingOfUnknownPnpDevicesActivity()
        {
            return GetLoggingOfPnpDevicesActivity(BuiltinPnpDeviceGroups.Unknown);
        }

        public bool IsSecurityOfBuiltinPnpDeviceGroupConfigured(BuiltinPnpDeviceGroups group)
        {
            return GetSecurityOfBuiltinPnpDeviceGroup(group) != SecurityActions.NotDefined;
        }

        public SecurityActions GetSecurityOfBuiltinPnpDeviceGroup(BuiltinPnpDeviceGroups group)
        {
            return GetSecurity_(FindDeviceType_(group));
        }

        public EventActions GetLoggingOfPnpDevicesActivity(BuiltinPnpDeviceGroups group)
        {
            return GetLogging_(FindDeviceType_(group));
        }

        /// <summary>The logging of a custom device group.</summary>
        public EventActions GetLoggingOfPnpDevicesActivity(string customGroupName)
        {
            return GetLogging_(FindCustomGroup_(Xml.PATH_DEVICE_APPROVAL, customGroupName));
        }

        public string[] GetCustomPnpDeviceGroupNames()
        {
            return GetCustomGroupNames_(Xml.PATH_DEVICE_APPROVAL);
        }

        public CustomGroup GetCustomPnpDeviceGroup(string groupName)
        {
            return GetCustomGroup_(Xml.PATH_DEVICE_APPROVAL, groupName);
        }

        public SecurityActions GetSecurityOfCustomPnpDeviceGroup(string groupName)
        {
            return GetSecurity_(FindCustomGroup_(Xml.PATH_DEVICE_APPROVAL, groupName));
        }

        #endregion

        #region Storage devices

        public bool IsSecurityOfBuiltinStorageDeviceGroupConfigured(BuiltinStorageDeviceGroups group)
        {
            return GetSecurityOfBuiltinStorageDeviceGroup(group) != SecurityActions.NotDefined;
        }

        public SecurityActions GetSecurityOfBuiltinStorageDeviceGroup(BuiltinStorageDeviceGroups group)
        {
            return GetSecurity_(FindStorageType_(group));
        }

        public void SetSecurityOfBuiltinStorageDeviceGroup(BuiltinStorageDeviceGroups group, SecurityActions securityAction)
        {
            XmlElement element = GetOrAddNamed_(Xml.PATH_STORAGE_APPROVAL + "/" + Xml.TAG_STORAGE_TYPES, Xml.TAG_STORAGE_TYPE,
                group.ToString());
            XmlUtils.SetAttributeValue(element, Xml.ATTR_SECURITY, securityAction.ToString());
        }

        public EventActions GetLoggingOfStorageDevicesActivity(BuiltinStorageDeviceGroups group)
        {
            return GetLogging_(FindStorageType_(group));
        }

        /// <summary>The logging of a custom storage group.</summary>
        public EventActions GetLoggingOfStorageDevicesActivity(string customGroupName)
        {
            return GetLogging_(FindCustomGroup_(Xml.PATH_STORAGE_APPROVAL, customGroupName));
        }

        public void SetLoggingOfStorageDevicesActivity(BuiltinStorageDeviceGroups group, EventActions loggingAction)
        {
            XmlElement element = GetOrAddNamed_(Xml.PATH_STORAGE_APPROVAL + "/" + Xml.TAG_STORAGE_TYPES, Xml.TAG_STORAGE_TYPE,
                group.ToString());
            XmlUtils.SetAttributeValue(element, Xml.ATTR_LOGGING, loggingAction.ToString());
        }

        /// <summary>The file operations whose files are shadowed on the built-in group (None when unset).</summary>
        public FileTypeControlActions GetFileShadowingActionsOfStorageDevices(BuiltinStorageDeviceGroups group)
        {
            return GetFileTypeControl_(FindStorageType_(group), Xml.ATTR_FILE_SHADOWING);
        }

        /// <summary>The file operations whose files are shadowed on the custom group (None when unset).</summary>
        public FileTypeControlActions GetFileShadowingActionOfStorageDevicesActivity(string customGroupName)
        {
            return GetFileTypeControl_(FindCustomGroup_(Xml.PATH_STORAGE_APPROVAL, customGroupName), Xml.ATTR_FILE_SHADOWING);
        }

        /// <summary>The security of the smart (autorun CD) functionality of the group's devices.</summary>
        public SecurityActions GetSmartFunctionalitySecurityAction(BuiltinStorageDeviceGroups group)
        {
            return GetSecurityAction_(FindStorageType_(group), Xml.ATTR_SMART_FUNCTIONALITY);
        }

        public CustomGroup GetCustomStorageDeviceGroup(string groupName)
        {
            return GetCustomGroup_(Xml.PATH_STORAGE_APPROVAL, groupName);
        }

        public void SetSecurityOfCustomStorageDeviceGroup(string groupName, SecurityActions securityAction)
        {
            XmlElement element = FindCustomGroup_(Xml.PATH_STORAGE_APPROVAL, groupName);
            if (element == null)
            {
                throw new ArgumentException(string.Format("No custom storage device group {0}", groupName), "groupName");
            }
            XmlUtils.SetAttributeValue(element, Xml.ATTR_SECURITY, securityAction.ToString());
        }

        /// <summary>Whether storage devices are scanned for viruses (Allow) when connected.</summary>
        public SecurityActions GetAntiVirusScanMode()
        {
            return GetSecurityAction_(Section_(Xml.PATH_STORAGE_APPROVAL_ROOT, false), Xml.ATTR_ANTI_VIRUS_SCAN);
        }

        public void SetAntiVirusScanMode(SecurityActions securityAction)
        {
            XmlUtils.SetAttributeValue(Section_(Xml.PATH_STORAGE_APPROVAL_ROOT, true), Xml.ATTR_ANTI_VIRUS_SCAN, securityAction.ToString());
        }

        /// <summary>Whether only authorized applications may access storage devices (Allow).</summary>
        public SecurityActions GetAuthorizedAppAccessMode()
        {
            return GetSecurityAction_(Section_(Xml.PATH_STORAGE_APPROVAL_ROOT, false), Xml.ATTR_AUTHORIZED_APP_ACCESS);
        }

        public SecurityActions GetSecurityOfAutorun()
        {
            return GetSecurityAction_(Section_(Xml.PATH_STORAGE_APPROVAL_ROOT, false), Xml.ATTR_AUTORUN);
        }

        /// <summary>The file operations that file type control applies to on the built-in group (None when unset).</summary>
        public FileTypeControlActions GetFileTypeControlActionOfStorageDevicesActivity(BuiltinStorageDeviceGroups group)
        {
            return GetFileTypeControl_(FindStorageType_(group), Xml.ATTR_FILE_TYPE_CONTROL);
        }

        /// <summary>The file operations that file type control applies to on the custom group (None when unset).</summary>
        public FileTypeControlActions GetFileTypeControlActionOfStorageDevicesActivity(string customGroupName)
        {
            return GetFileTypeControl_(FindCustomGroup_(Xml.PATH_STORAGE_APPROVAL, customGroupName), Xml.ATTR_FILE_TYPE_CONTROL);
        }

        public string[] GetCustomStorageDeviceGroupNames()
        {
            List<string> names = new List<string>();
            foreach (XmlElement element in CustomGroupElements_(Xml.PATH_STORAGE_APPROVAL))
            {
                names.Add(XmlUtils.GetAttributeValue(element, Xml.ATTR_NAME, true));
            }
            return names.ToArray();
        }

        public CustomGroup[] GetAllCustomStorageDeviceGroups()
        {
            return GetCustomGroups_(Xml.PATH_STORAGE_APPROVAL);
        }

        public SecurityActions GetSecurityOfCustomStorageDeviceGroup(string groupName)
        {
            return GetSecurity_(FindCustomGroup_(Xml.PATH_STORAGE_APPROVAL, groupName));
        }

        #endregion

        #region Wi-Fi links

        public SecurityActions GetSecurityOfBuiltinWifiLink(BuiltinWifiLinks link)
        {
            return GetSecurity_(FindNamed_(Xml.PATH_WIFI_APPROVAL + "/" + Xml.TAG_WIFI_LINKS, Xml.TAG_WIFI_LINK, link.ToString()));
        }

        public EventActions GetLoggingOfWifiLinkActivity(BuiltinWifiLinks link)
        {
            return GetLogging_(FindNamed_(Xml.PATH_WIFI_APPROVAL + "/" + Xml.TAG_WIFI_LINKS, Xml.TAG_WIFI_LINK, link.ToString()));
        }

        /// <summary>The logging of a custom Wi-Fi link group.</summary>
        public EventActions GetLoggingOfWifiLinkActivity(string customGroupName)
        {
            return GetLogging_(FindCustomGroup_(Xml.PATH_WIFI_APPROVAL, customGroupName));
        }

        public CustomGroup[] GetAllCustomWifiLinkGroups()
        {
            return GetCustomGroups_(Xml.PATH_WIFI_APPROVAL);
        }

        public bool IsSecurityOfBuiltinWifiLinkConfigured(BuiltinWifiLinks link)
        {
            return GetSecurityOfBuiltinWifiLink(link) != SecurityActions.NotDefined;
        }

        public string[] GetCustomWifiLinkGroupNames()
        {
            return GetCustomGroupNames_(Xml.PATH_WIFI_APPROVAL);
        }

        public CustomGroup GetCustomWifiLinkGroup(string groupName)
        {
            return GetCustomGroup_(Xml.PATH_WIFI_APPROVAL, groupName);
        }

        public SecurityActions GetSecurityOfCustomWifiLinkGroup(string groupName)
        {
            return GetSecurity_(FindCustomGroup_(Xml.PATH_WIFI_APPROVAL, groupName));
        }

        #endregion

        #region File types

        /// <summary>Whether the file type group has a setting for writing (isWrite) or for reading.</summary>
        public bool IsBuiltInFileGroupConfigured(RawBuiltinFileTypeGroups fileType, bool isWrite)
        {
            return FindFileType_(fileType, isWrite) != null;
        }

        public SecurityActions GetSecurityOfBuiltInFileTypeGroup(RawBuiltinFileTypeGroups fileType, bool isWrite)
        {
            return GetSecurity_(FindFileType_(fileType, isWrite));
        }

        public EventActions GetLoggingOfBuiltInFileTypeGroup(RawBuiltinFileTypeGroups fileType, bool isWrite)
        {
            return GetLogging_(FindFileType_(fileType, isWrite));
        }

        /// <summary>The security of the files of no built-in group (the AllOthers group).</summary>
        public SecurityActions GetSecurityOfOtherFileTypeGroup(bool isWrite)
        {
            return GetSecurityOfBuiltInFileTypeGroup(RawBuiltinFileTypeGroups.AllOthers, isWrite);
        }

        public EventActions GetLoggingOfOtherFileTypeGroup(bool isWrite)
        {
            return GetLoggingOfBuiltInFileTypeGroup(RawBuiltinFileTypeGroups.AllOthers, isWrite);
        }

        #endregion

        #region Security properties

        /// <summary>The property's value; null when the policy does not set it.</summary>
        public PropertyValue GetSecurityPropertyValue(SecurityProperties property)
        {
            XmlElement section = Section_(Xml.TAG_SECURITY_PROPERTIES, false);
            return section == null ? null : PropertyValue.CreatePropertyValue(
                XmlUtils.GetFirstMatchingChildXmlElement(section, Xml.TAG_PROPERTY, Xml.ATTR_NAME, property.ToString(), false));
        }

        public void SetSecurityPropertyValue(SecurityProperties property, PropertyValue value)
        {
            XmlElement section = Section_(Xml.TAG_SECURITY_PROPERTIES, true);
            XmlElement old = XmlUtils.GetFirstMatchingChildXmlElement(section, Xml.TAG_PROPERTY, Xml.ATTR_NAME, property.ToString(), false);
            XmlElement element = value.ToXml(policy_);
            XmlUtils.SetAttributeValue(element, Xml.ATTR_NAME, property.ToString());
            if (old == null)
            {
                section.AppendChild(element);
            }
            else
            {
                section.ReplaceChild(element, old);
            }
        }

        #endregion

        #region Private

        private XmlElement Security_(bool create)
        {
            XmlElement root = policy_.DocumentElement;
            XmlElement security = XmlUtils.GetChildElement(root, Xml.TAG_SECURITY, false);
            if (security == null && create)
            {
                security = (XmlElement)root.AppendChild(policy_.CreateElement(Xml.TAG_SECURITY));
            }
            return security;
        }

        /// <summary>The element at the path under security; created with its parents when asked for.</summary>
        private XmlElement Section_(string path, bool create)
        {
            XmlElement current = Security_(create);
            foreach (string tag in path.Split('/'))
            {
                if (current == null)
                {
                    return null;
                }
                XmlElement next = XmlUtils.GetChildElement(current, tag, false);
                if (next == null && create)
                {
                    next = (XmlElement)current.AppendChild(policy_.CreateElement(tag));
                }
                current = next;
            }
            return current;
        }

        private XmlElement FindNamed_(string path, string tag, string name)
        {
            XmlElement section = Section_(path, false);
            return section == null ? null : XmlUtils.GetFirstMatchingChildXmlElement(section, tag, Xml.ATTR_NAME, name, false);
        }

        private XmlElement GetOrAddNamed_(string path, string tag, string name)
        {
            XmlElement section = Section_(path, true);
            XmlElement element = XmlUtils.GetFirstMatchingChildXmlElement(section, tag, Xml.ATTR_NAME, name, false);
            if (element == null)
            {
                element = (XmlElement)section.AppendChild(policy_.CreateElement(tag));
                XmlUtils.SetAttributeValue(element, Xml.ATTR_NAME, name);
            }
            return element;
        }

        private XmlElement PortControlChild_(string tag)
        {
            XmlElement portControl = Section_(Xml.PATH_PORT_CONTROL, false);
            return portControl == null ? null : XmlUtils.GetChildElement(portControl, tag, false);
        }

        private XmlElement FindDeviceType_(BuiltinPnpDeviceGroups group)
        {
            return FindNamed_(Xml.PATH_DEVICE_APPROVAL + "/" + Xml.TAG_DEVICE_TYPES, Xml.TAG_DEVICE_TYPE, group.ToString());
        }

        private static List<XmlElement> ChildElements_(XmlElement parent, string tag)
        {
            List<XmlElement> children = new List<XmlElement>();
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.Name == tag)
                {
                    children.Add((XmlElement)node);
                }
            }
            return children;
        }

        private string[] GetCustomGroupNames_(string approvalPath)
        {
            List<string> names = new List<string>();
            foreach (XmlElement element in CustomGroupElements_(approvalPath))
            {
                names.Add(XmlUtils.GetAttributeValue(element, Xml.ATTR_NAME, true));
            }
            return names.ToArray();
        }

        private CustomGroup GetCustomGroup_(string approvalPath, string groupName)
        {
            XmlElement element = FindCustomGroup_(approvalPath, groupName);
            return element == null ? null : new CustomGroup(element);
        }

        private XmlElement FindStorageType_(BuiltinStorageDeviceGroups group)
        {
            return FindNamed_(Xml.PATH_STORAGE_APPROVAL + "/" + Xml.TAG_STORAGE_TYPES, Xml.TAG_STORAGE_TYPE, group.ToString());
        }

        private XmlElement FindFileType_(RawBuiltinFileTypeGroups fileType, bool isWrite)
        {
            XmlElement section = Section_(Xml.TAG_FILE_TYPES, false);
            return section == null ? null : XmlUtils.GetFirstMatchingChildXmlElement(section, Xml.TAG_FILE_TYPE,
                Xml.ATTR_NAME, fileType.ToString(), Xml.ATTR_ACCESS, isWrite ? FileTypeControlActions.Write.ToString() : FileTypeControlActions.Read.ToString());
        }

        private List<XmlElement> CustomGroupElements_(string approvalPath)
        {
            List<XmlElement> groups = new List<XmlElement>();
            XmlElement section = Section_(approvalPath + "/" + Xml.TAG_CUSTOM_GROUPS, false);
            if (section != null)
            {
                foreach (XmlNode node in section.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element && node.Name == Xml.TAG_CUSTOM_GROUP)
                    {
                        groups.Add((XmlElement)node);
                    }
                }
            }
            return groups;
        }

        private XmlElement FindCustomGroup_(string approvalPath, string groupName)
        {
            XmlElement section = Section_(approvalPath + "/" + Xml.TAG_CUSTOM_GROUPS, false);
            return section == null ? null
                : XmlUtils.GetFirstMatchingChildXmlElement(section, Xml.TAG_CUSTOM_GROUP, Xml.ATTR_NAME, groupName, false);
        }

        private CustomGroup[] GetCustomGroups_(string approvalPath)
        {
            List<CustomGroup> groups = new List<CustomGroup>();
            foreach (XmlElement element in CustomGroupElements_(approvalPath))
            {
                groups.Add(new CustomGroup(element));
            }
            return groups.ToArray();
        }

        private static SecurityActions GetSecurity_(XmlElement element)
        {
            return GetSecurityAction_(element, Xml.ATTR_SECURITY);
        }

        private static SecurityActions GetSecurityAction_(XmlElement element, string attribute)
        {
            string value = element == null ? null : XmlUtils.GetAttributeValue(element, attribute, false);
            return string.IsNullOrEmpty(value) ? SecurityActions.NotDefined
                : (SecurityActions)Enum.Parse(typeof(SecurityActions), value);
        }

        private static EventActions GetLogging_(XmlElement element)
        {
            return GetEventAction_(element, Xml.ATTR_LOGGING);
        }

        private static EventActions GetEventAction_(XmlElement element, string attribute)
        {
            string value = element == null ? null : XmlUtils.GetAttributeValue(element, attribute, false);
            return string.IsNullOrEmpty(value) ? EventActions.NotDefined
                : (EventActions)Enum.Parse(typeof(EventActions), value);
        }

        private static FileTypeControlActions GetFileTypeControl_(XmlElement element, string attribute)
        {
            string value = element == null ? null : XmlUtils.GetAttributeValue(element, attribute, false);
            return string.IsNullOrEmpty(value) ? FileTypeControlActions.None
                : (FileTypeControlActions)Enum.Parse(typeof(FileTypeControlActions), value);
        }

        #endregion
    }
}
