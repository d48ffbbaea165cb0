using System;
using System.Collections.Generic;
using System.Xml;

using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy
{
    /// <summary>
    /// Reads and edits a legacy protector policy: a uiPolicy element of version 10 or below, from
    /// before the policy was split into protector, encryptor and settings bodies. Its protector part
    /// has the form SecurityPolicyFormatter reads, with actions written as ProtectorSecurityActions
    /// and each approval either simple (one action for all groups) or detailed; it also holds the
    /// global settings that later moved to the settings policy. Properties are PropertyValue
    /// elements with a name:
    /// <code>
    /// &lt;uiPolicy version="10"&gt;
    ///   &lt;security&gt;&lt;properties&gt;&lt;property name="AdminPassword" type="String"&gt;..&lt;/property&gt;...&lt;/properties&gt;
    ///     &lt;portControl&gt;..&lt;/portControl&gt;
    ///     &lt;restrictedPorts&gt;
    ///       &lt;deviceApproval granularity="Simple"&gt;&lt;simplePolicy security="Block" activityLogging="Log"/&gt;&lt;detailedPolicy&gt;&lt;deviceTypes&gt;..
    ///       &lt;storageApproval granularity="Detailed"&gt;&lt;simplePolicy .../&gt;&lt;detailedPolicy&gt;&lt;storageTypes&gt;..&lt;customGroups&gt;..
    ///     &lt;/restrictedPorts&gt;
    ///     &lt;fileTypes&gt;&lt;fileType name="AutoCAD" access="Write" security=".." activityLogging=".."/&gt;..&lt;/fileTypes&gt;
    ///   &lt;/security&gt;
    ///   &lt;logging&gt;&lt;properties&gt;..&lt;/properties&gt;&lt;restrict enabled=".." from=".." to=".." maxDelay=".." actions=".."/&gt;&lt;/logging&gt;
    ///   &lt;fileShadowing&gt;&lt;properties&gt;..&lt;/properties&gt;&lt;/fileShadowing&gt;
    ///   &lt;contentInspection&gt;&lt;properties&gt;&lt;property name=".." useGlobal="False" xpath=".." type=".."&gt;..&lt;/property&gt;..
    ///   &lt;trayIcon&gt;&lt;properties&gt;..&lt;/properties&gt;&lt;notifications&gt;&lt;notification source="Storage" trigger="Block"&gt;text&lt;/notification&gt;..
    ///   &lt;applicationControl&gt;..&lt;/applicationControl&gt;
    ///   &lt;clientEvents&gt;&lt;clientEvent name="SentEvents" action="Log"/&gt;..&lt;/clientEvents&gt;
    /// &lt;/uiPolicy&gt;
    /// </code>
    /// </summary>
    public class LegacyUIPolicyFormatter
    {
        /// <summary>The last version of the legacy form; later ones are SecurityPolicyFormatter's.</summary>
        public static readonly int Version = 10;

        #region Property names

        public enum SecurityProperties
        {
            UseGlobalPasswords,
            UseOnlyAdminPassword,
            AdminPassword,
            UninstallPassword,
            UseGlobalPolicyRefreshInterval,
            PolicyRefreshInterval,
            UseGlobalTrackHomeUsage,
            TrackHomeUsage,
            UseGlobalAllowSurpriseRemoval,
            AllowSurpriseRemoval,
            UseGlobalTechnicianGroup,
            TechnicianGroup,
            UseGlobalAdvancedSettings,
            EncryptWindowsPasswordStore,
            EncryptWindowsPageFile,
            BlockHibernation,
            SupportLocalUsersCheckIn,
            EnablePKI,
            UseGlobalAllowEncryptionPassword,
            AllowEncryptionPassword,
            StorageReadonlyAccessOutsideOrganization,
            RequireAccessPasswordForMedia,
            UseGlobalAllowNonEncryptedReadOnly,
            AllowNonEncryptedReadOnly,
            UseGlobalAllowDeviceEncryption,
            AllowDeviceEncryption,
            DOKEncryptionType
        }

        public enum LoggingProperties
        {
            UseGlobalLogInterval,
            LogInterval,
            SendLogsImmediately,
            UseGlobalLogContent,
            LogDisconnectEvents,
            UseGlobalLogSubmission,
            SubmitEventsToWebService,
            SubmitEventsToSharedFolder,
            SharedFolderPath,
            SharedFolderUserName,
            SharedFolderUserPw,
            SharedFolderUserDomain,
            UseGlobalLogRestriction
        }

        public enum FileShadowingProperties
        {
            UseGlobalFileShadowingMaxCacheSizeInMB,
            FileShadowingMaxCacheSizeInMB,
            UseGlobalFileShadowingFileCacheFallbackAction,
            FileShadowingFileCacheFallbackAction,
            UseGlobalFileShadowingMaxFileSize,
            FileShadowingMaxFileSize,
            FileShadowingMaxFileSizeUnits
        }

        /// <summary>The built-in content inspection settings; the others are custom ones.</summary>
        public enum ContentInspectionBuiltInProperties
        {
            MaxFileCacheSizeInMB,
            FileCacheFallbackAction,
            MaxSizeForContentInspectionInKB
        }

        public enum TrayIconProperties
        {
            UseGlobalTrayIconVisibility,
            TrayIconVisibility,
            UseGlobalTrayIconNotifications
        }

        /// <summary>One action for a whole approval (Simple) or one per group (Detailed).</summary>
        public enum SecurityGranularity
        {
            Simple,
            Detailed
        }

        public enum EncryptionTypes
        {
            VirtualVolumeEncryption
        }

        #endregion

        private static class Xml
        {
            public const string TAG_ROOT = "uiPolicy";
            public const string ATTR_VERSION = "version";
            public const string SECURITY = "security";
            public const string LOGGING = "logging";
            public const string FILE_SHADOWING = "fileShadowing";
            public const string CONTENT_INSPECTION = "contentInspection";
            public const string TRAY_ICON = "trayIcon";
            public const string APPLICATION_CONTROL = "applicationControl";
            public const string CLIENT_EVENTS = "clientEvents";
            public const string TAG_PROPERTIES = "properties";
            public const string TAG_PROPERTY = "property";
            public const string TAG_RESTRICT = "restrict";
            public const string TAG_NOTIFICATIONS = "notifications";
            public const string TAG_NOTIFICATION = "notification";
            public const string TAG_CLIENT_EVENT = "clientEvent";
            public const string DEVICE_APPROVAL = "security/restrictedPorts/deviceApproval";
            public const string STORAGE_APPROVAL = "security/restrictedPorts/storageApproval";
            public const string TAG_SIMPLE_POLICY = "simplePolicy";
            public const string DEVICE_TYPES = "detailedPolicy/deviceTypes";
            public const string STORAGE_TYPES = "detailedPolicy/storageTypes";
            public const string CUSTOM_GROUPS = "detailedPolicy/customGroups";
            public const string TAG_DEVICE_TYPE = "deviceType";
            public const string TAG_STORAGE_TYPE = "storageType";
            public const string TAG_CUSTOM_GROUP = "customGroup";
            public const string FILE_TYPES = "security/fileTypes";
            public const string TAG_FILE_TYPE = "fileType";
            public const string ATTR_NAME = "name";
            public const string ATTR_ACCESS = "access";
            public const string ATTR_SECURITY = "security";
            public const string ATTR_LOGGING = "activityLogging";
            public const string ATTR_GRANULARITY = "granularity";
            public const string ATTR_USE_GLOBAL = "useGlobal";
            public const string ATTR_XPATH = "xpath";
            public const string ATTR_SOURCE = "source";
            public const string ATTR_TRIGGER = "trigger";
            public const string ATTR_ACTION = "action";

            /// <summary>The sections that moved to the settings policy.</summary>
            public static readonly string[] SettingsSections =
                { LOGGING, FILE_SHADOWING, CONTENT_INSPECTION, TRAY_ICON, APPLICATION_CONTROL, CLIENT_EVENTS };
        }

        private readonly XmlDocument policy_;

        /// <summary>
        /// Takes a legacy uiPolicy; a policy of a later version is refused with an ArgumentException.
        /// </summary>
        public LegacyUIPolicyFormatter(string policyXml)
        {
            if (policyXml == null)
            {
                throw new ArgumentNullException("policyXml");
            }
            policy_ = XmlUtils.LoadXml(policyXml, false);
            if (policy_.DocumentElement.Name != Xml.TAG_ROOT)
            {
                throw new ArgumentException(string.Format("Not a {0} policy: <{1}>", Xml.TAG_ROOT, policy_.DocumentElement.Name));
            }
            int version = int.Parse(XmlUtils.GetAttributeValue(policy_.DocumentElement, Xml.ATTR_VERSION, true));
            if (version > Version)
            {
                throw new ArgumentException(string.Format("Policy version {0} is not a legacy version", version));
            }
        }

        /// <summary>
        /// The protector part as a uiPolicy of version 11, the first version SecurityPolicyFormatter's
        /// upgrade steps take: the settings sections are left out.
        /// </summary>
        public override string ToString()
        {
            XmlDocument protector = (XmlDocument)policy_.Clone();
            foreach (string section in Xml.SettingsSections)
            {
                XmlElement element = XmlUtils.GetChildElement(protector.DocumentElement, section, false);
                if (element != null)
                {
                    protector.DocumentElement.RemoveChild(element);
                }
            }
            XmlUtils.SetAttributeValue(protector.DocumentElement, Xml.ATTR_VERSION, (Version + 1).ToString());
            return XmlUtils.ToString(protector.DocumentElement, false);
        }

        #region Properties

        public PropertyValue GetSecurityPropertyValue(SecurityProperties property)
        {
            return GetPropertyValue(Xml.SECURITY, property.ToString());
        }

        public void SetSecurityPropertyValue(SecurityProperties property, PropertyValue value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            XmlElement properties = Element_(Xml.SECURITY + "/" + Xml.TAG_PROPERTIES, true);
            XmlElement old = Property_(Xml.SECURITY, property.ToString());
            if (old != null)
            {
                properties.RemoveChild(old);
            }
            XmlElement element = value.ToXml(policy_);
            XmlUtils.SetAttributeValue(element, Xml.ATTR_NAME, property.ToString());
            properties.AppendChild(element);
        }

        public PropertyValue GetLoggingPropertyValue(LoggingProperties property)
        {
            return GetPropertyValue(Xml.LOGGING, property.ToString());
        }

        public PropertyValue GetFileShadowingPropertyValue(FileShadowingProperties property)
        {
            return GetPropertyValue(Xml.FILE_SHADOWING, property.ToString());
        }

        public PropertyValue GetTrayIconPropertyValue(TrayIconProperties property)
        {
            return GetPropertyValue(Xml.TRAY_ICON, property.ToString());
        }

        public PropertyValue GetContentInspectionPropertyValue(string name)
        {
            return GetPropertyValue(Xml.CONTENT_INSPECTION, name);
        }

        /// <summary>Whether the content inspection setting follows the global policy (a setting the policy lacks does).</summary>
        public bool GetContentInspectionPropertyUseGlobalFlag(string name)
        {
            XmlElement property = Property_(Xml.CONTENT_INSPECTION, name);
            string useGlobal = property == null ? null : XmlUtils.GetAttributeValue(property, Xml.ATTR_USE_GLOBAL, false);
            return useGlobal == null || bool.Parse(useGlobal);
        }

        /// <summary>The restriction on when logs are sent; the policy must have one.</summary>
        public LoggingRestrictions GetLoggingRestrictions()
        {
            XmlNode restrict = XmlUtils.GetNode(policy_.DocumentElement, Xml.LOGGING + "/" + Xml.TAG_RESTRICT, true);
            return new LoggingRestrictions(restrict.OuterXml);
        }

        /// <summary>The tray icon bubble text shown for the source and trigger; null when the policy has none.</summary>
        public string GetTrayIconNotificationBubbleText(TrayIconSources source, TrayIconTriggers trigger)
        {
            XmlElement notifications = Element_(Xml.TRAY_ICON + "/" + Xml.TAG_NOTIFICATIONS, false);
            XmlElement notification = notifications == null ? null : XmlUtils.GetFirstMatchingChildXmlElement(notifications,
                Xml.TAG_NOTIFICATION, Xml.ATTR_SOURCE, source.ToString(), Xml.ATTR_TRIGGER, trigger.ToString());
            return notification == null ? null : notification.InnerText;
        }

        /// <summary>The property of that name in the section (a child element of the root); null when there is none.</summary>
        internal PropertyValue GetPropertyValue(string section, string name)
        {
            return PropertyValue.CreatePropertyValue(Property_(section, name));
        }

        /// <summary>The names of the properties of the section, in policy order.</summary>
        internal IList<string> GetPropertyNames(string section)
        {
            List<string> names = new List<string>();
            foreach (XmlElement property in Children_(Element_(section + "/" + Xml.TAG_PROPERTIES, false), Xml.TAG_PROPERTY))
            {
                names.Add(XmlUtils.GetAttributeValue(property, Xml.ATTR_NAME, true));
            }
            return names;
        }

        /// <summary>The XPath a custom content inspection setting applies to; null when it has none.</summary>
        internal string GetContentInspectionPropertyXPath(string name)
        {
            XmlElement property = Property_(Xml.CONTENT_INSPECTION, name);
            return property == null ? null : XmlUtils.GetAttributeValue(property, Xml.ATTR_XPATH, false);
        }

        /// <summary>The application control configuration; null when the policy has none.</summary>
        internal string GetApplicationControlConfiguration()
        {
            XmlElement element = Element_(Xml.APPLICATION_CONTROL, false);
            return element == null ? null : element.InnerXml;
        }

        /// <summary>The action of the client event; null when the policy does not set one.</summary>
        internal EventActions? GetClientEventAction(ClientEvents clientEvent)
        {
            XmlElement events = Element_(Xml.CLIENT_EVENTS, false);
            XmlElement element = events == null ? null
                : XmlUtils.GetFirstMatchingChildXmlElement(events, Xml.TAG_CLIENT_EVENT, Xml.ATTR_NAME, clientEvent.ToString(), false);
            return element == null ? (EventActions?)null
                : (EventActions)Enum.Parse(typeof(EventActions), XmlUtils.GetAttributeValue(element, Xml.ATTR_ACTION, true));
        }

        #endregion

        #region Device and storage approval

        public SecurityGranularity GetDeviceApprovalSecurityGranularity()
        {
            return GetGranularity_(Xml.DEVICE_APPROVAL);
        }

        public void SetDeviceApprovalSecurityGranularity(SecurityGranularity granularity)
        {
            XmlUtils.SetAttributeValue(Element_(Xml.DEVICE_APPROVAL, true), Xml.ATTR_GRANULARITY, granularity.ToString());
        }

        public SecurityGranularity GetStorageApprovalSecurityGranularity()
        {
            return GetGranularity_(Xml.STORAGE_APPROVAL);
        }

        public void SetStorageApprovalSecurityGranularity(SecurityGranularity granularity)
        {
            XmlUtils.SetAttributeValue(Element_(Xml.STORAGE_APPROVAL, true), Xml.ATTR_GRANULARITY, granularity.ToString());
        }

        public ProtectorSecurityActions GetOverallSecurityOfPnpDevices()
        {
            return GetSecurity_(Element_(Xml.DEVICE_APPROVAL + "/" + Xml.TAG_SIMPLE_POLICY, false));
        }

        public EventActions GetOverallLoggingOfPnpDevicesActivity()
        {
            return GetLogging_(Element_(Xml.DEVICE_APPROVAL + "/" + Xml.TAG_SIMPLE_POLICY, false));
        }

        public ProtectorSecurityActions GetOverallSecurityOfStorageDevices()
        {
            return GetSecurity_(Element_(Xml.STORAGE_APPROVAL + "/" + Xml.TAG_SIMPLE_POLICY, false));
        }

        public EventActions GetOverallLoggingOfStorageDevicesActivity()
        {
            return GetLogging_(Element_(Xml.STORAGE_APPROVAL + "/" + Xml.TAG_SIMPLE_POLICY, false));
        }

        public void SetSecurityOfUnknownPnpDevices(ProtectorSecurityActions securityAction)
        {
            SetSecurityOfBuiltinPnpDeviceGroup(BuiltinPnpDeviceGroups.Unknown, securityAction);
        }

        public void SetSecurityOfBuiltinPnpDeviceGroup(BuiltinPnpDeviceGroups group, ProtectorSecurityActions securityAction)
        {
            XmlUtils.SetAttributeValue(DeviceType_(group), Xml.ATTR_SECURITY, securityAction.ToString());
        }

        public void SetLoggingOfPnpDevicesActivity(BuiltinPnpDeviceGroups group, EventActions logging)
        {
            XmlUtils.SetAttributeValue(DeviceType_(group), Xml.ATTR_LOGGING, logging.ToString());
        }

        public bool IsSecurityOfBuiltinStorageDeviceGroupConfigured(BuiltinStorageDeviceGroups group)
        {
            return GetSecurityOfBuiltinStorageDeviceGroup(group) != ProtectorSecurityActions.NotConfigured;
        }

        public ProtectorSecurityActions GetSecurityOfBuiltinStorageDeviceGroup(BuiltinStorageDeviceGroups group)
        {
            return GetSecurity_(Named_(Xml.STORAGE_APPROVAL + "/" + Xml.STORAGE_TYPES, Xml.TAG_STORAGE_TYPE, group.ToString(), false));
        }

        public void SetSecurityOfBuiltinStorageDeviceGroup(BuiltinStorageDeviceGroups group, ProtectorSecurityActions securityAction)
        {
            XmlUtils.SetAttributeValue(StorageType_(group), Xml.ATTR_SECURITY, securityAction.ToString());
        }

        public void SetLoggingOfStorageDevicesActivity(BuiltinStorageDeviceGroups group, EventActions logging)
        {
            XmlUtils.SetAttributeValue(StorageType_(group), Xml.ATTR_LOGGING, logging.ToString());
        }

        public string[] GetCustomStorageDeviceGroupNames()
        {
            List<string> names = new List<string>();
            foreach (XmlElement group in Children_(Element_(Xml.STORAGE_APPROVAL + "/" + Xml.CUSTOM_GROUPS, false), Xml.TAG_CUSTOM_GROUP))
            {
                names.Add(XmlUtils.GetAttributeValue(group, Xml.ATTR_NAME, true));
            }
            return names.ToArray();
        }

        public ProtectorSecurityActions GetSecurityOfCustomStorageDeviceGroup(string groupName)
        {
            return GetSecurity_(Named_(Xml.STORAGE_APPROVAL + "/" + Xml.CUSTOM_GROUPS, Xml.TAG_CUSTOM_GROUP, groupName, false));
        }

        /// <summary>Sets the action of an existing custom group; an unknown group throws.</summary>
        public void SetSecurityOfCustomStorageDeviceGroup(string groupName, ProtectorSecurityActions securityAction)
        {
            XmlElement group = Named_(Xml.STORAGE_APPROVAL + "/" + Xml.CUSTOM_GROUPS, Xml.TAG_CUSTOM_GROUP, groupName, false);
            if (group == null)
            {
                throw new ArgumentException(string.Format("No custom storage device group '{0}'", groupName), "groupName");
            }
            XmlUtils.SetAttributeValue(group, Xml.ATTR_SECURITY, securityAction.ToString());
        }

        #endregion

        #region File types

        public bool IsBuiltInFileGroupConfigured(RawBuiltinFileTypeGroups fileType, bool isWrite)
        {
            return IsBuiltInFileGroupConfigured(fileType.ToString(), isWrite);
        }

        /// <summary>Whether the policy has a setting for reading (or writing) files of the group, by name.</summary>
        public bool IsBuiltInFileGroupConfigured(string fileType, bool isWrite)
        {
            return FileType_(fileType, isWrite) != null;
        }

        public ProtectorSecurityActions GetSecurityOfBuiltInFileTypeGroup(string fileType, bool isWrite)
        {
            return GetSecurity_(FileType_(fileType, isWrite));
        }

        public void SetSecurityOfBuiltInFileTypeGroup(RawBuiltinFileTypeGroups fileType, bool isWrite, ProtectorSecurityActions securityAction)
        {
            XmlUtils.SetAttributeValue(AddOrGetFileType_(fileType.ToString(), isWrite), Xml.ATTR_SECURITY, securityAction.ToString());
        }

        public EventActions GetLoggingOfBuiltInFileTypeGroup(string fileType, bool isWrite)
        {
            return GetLogging_(FileType_(fileType, isWrite));
        }

        public void SetLoggingOfBuiltInFileTypeGroup(RawBuiltinFileTypeGroups fileType, bool isWrite, EventActions logging)
        {
            XmlUtils.SetAttributeValue(AddOrGetFileType_(fileType.ToString(), isWrite), Xml.ATTR_LOGGING, logging.ToString());
        }

        /// <summary>Adds the group's setting for reading (or writing), with no action or logging of its own.</summary>
        public void AddBuiltInFileTypeGroup(RawBuiltinFileTypeGroups fileType, bool isWrite)
        {
            AddOrGetFileType_(fileType.ToString(), isWrite);
        }

        public void RemoveBuiltInFileTypeGroup(string fileType, bool isWrite)
        {
            XmlElement element = FileType_(fileType, isWrite);
            if (element != null)
            {
                element.ParentNode.RemoveChild(element);
            }
        }

        #endregion

        #region Private

        /// <summary>The element at the path below the root; created with its parents when asked for.</summary>
        private XmlElement Element_(string path, bool create)
        {
            XmlElement current = policy_.DocumentElement;
            foreach (string tag in path.Split('/'))
            {
                XmlElement next = XmlUtils.GetChildElement(current, tag, false);
                if (next == null)
                {
                    if (!create)
                    {
                        return null;
                    }
                    next = (XmlElement)current.AppendChild(policy_.CreateElement(tag));
                }
                current = next;
            }
            return current;
        }

        private XmlElement Named_(string path, string tag, string name, bool create)
        {
            XmlElement parent = Element_(path, create);
            if (parent == null)
            {
                return null;
            }
            XmlElement element = XmlUtils.GetFirstMatchingChildXmlElement(parent, tag, Xml.ATTR_NAME, name, false);
            if (element == null && create)
            {
                element = (XmlElement)parent.AppendChild(policy_.CreateElement(tag));
                XmlUtils.SetAttributeValue(element, Xml.ATTR_NAME, name);
            }
            return element;
        }

        private XmlElement Property_(string section, string name)
        {
            return Named_(section + "/" + Xml.TAG_PROPERTIES, Xml.TAG_PROPERTY, name, false);
        }

        private XmlElement DeviceType_(BuiltinPnpDeviceGroups group)
        {
            return Named_(Xml.DEVICE_APPROVAL + "/" + Xml.DEVICE_TYPES, Xml.TAG_DEVICE_TYPE, group.ToString(), true);
        }

        private XmlElement StorageType_(BuiltinStorageDeviceGroups group)
        {
            return Named_(Xml.STORAGE_APPROVAL + "/" + Xml.STORAGE_TYPES, Xml.TAG_STORAGE_TYPE, group.ToString(), true);
        }

        private XmlElement FileType_(string fileType, bool isWrite)
        {
            XmlElement fileTypes = Element_(Xml.FILE_TYPES, false);
            return fileTypes == null ? null : XmlUtils.GetFirstMatchingChildXmlElement(fileTypes, Xml.TAG_FILE_TYPE,
                Xml.ATTR_NAME, fileType, Xml.ATTR_ACCESS, Access_(isWrite));
        }

        private XmlElement AddOrGetFileType_(string fileType, bool isWrite)
        {
            XmlElement element = FileType_(fileType, isWrite);
            if (element == null)
            {
                element = (XmlElement)Element_(Xml.FILE_TYPES, true).AppendChild(policy_.CreateElement(Xml.TAG_FILE_TYPE));
                XmlUtils.SetAttributeValue(element, Xml.ATTR_NAME, fileType);
                XmlUtils.SetAttributeValue(element, Xml.ATTR_ACCESS, Access_(isWrite));
            }
            return element;
        }

        private static string Access_(bool isWrite)
        {
            return (isWrite ? FileTypeControlActions.Write : FileTypeControlActions.Read).ToString();
        }

        private SecurityGranularity GetGranularity_(string approvalPath)
        {
            XmlElement approval = Element_(approvalPath, false);
            string value = approval == null ? null : XmlUtils.GetAttributeValue(approval, Xml.ATTR_GRANULARITY, false);
            return value == null ? SecurityGranularity.Detailed : (SecurityGranularity)Enum.Parse(typeof(SecurityGranularity), value);
        }

        private static IEnumerable<XmlElement> Children_(XmlElement parent, string tag)
        {
            if (parent != null)
            {
                foreach (XmlNode node in parent.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element && node.Name == tag)
                    {
                        yield return (XmlElement)node;
                    }
                }
            }
        }

        private static ProtectorSecurityActions GetSecurity_(XmlElement element)
        {
            string value = element == null ? null : XmlUtils.GetAttributeValue(element, Xml.ATTR_SECURITY, false);
            return string.IsNullOrEmpty(value) ? ProtectorSecurityActions.NotConfigured
                : (ProtectorSecurityActions)Enum.Parse(typeof(ProtectorSecurityActions), value);
        }

        private static EventActions GetLogging_(XmlElement element)
        {
            string value = element == null ? null : XmlUtils.GetAttributeValue(element, Xml.ATTR_LOGGING, false);
            return string.IsNullOrEmpty(value) ? EventActions.NotDefined
                : (EventActions)Enum.Parse(typeof(EventActions), value);
        }

        #endregion
    }
}
