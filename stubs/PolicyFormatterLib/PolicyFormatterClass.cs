// Stand-in for PolicyFormatterLib.PolicyFormatterClass, the native protector-policy codec (a COM
// server on Windows). It keeps the agent policy in memory as an XML document, changes it through
// the IPolicyFormatter members and encodes it back as XML text:
//   <agentPolicy version="4">
//     <metadata id name revision publishRevision source policyType/>
//     <securityConfiguration targetDriverId="5">
//       <portDefinitions><portDefinition name portFlags portType groupId groupName isRead disabled>
//         <device name isRead custom/></portDefinition>...</portDefinitions>
//       <portPolicies><portPolicy name action loggingAction disconnectLoggingAction>
//         <deviceCategories><deviceCategory name applyOperator inherentUse loggingAction ...>
//           <deviceId class operator type value/></deviceCategory></deviceCategories>
//         <securityRules><securityRule type action><ruleParam type value/></securityRule></securityRules>
//       </portPolicy>...</portPolicies>
//     </securityConfiguration>...
//     <securitySettings|policyServerSettings|authenticationWSSettings|secretWSSettings>
//       <property propertyId="n">value</property>...</...>
//     <loggingConfiguration publicKey enableUserLogging><logSettings><property .../></logSettings>
//       <loggingEvents><loggingEvent id action minimum maximum/></loggingEvents></loggingConfiguration>
//     <storageConfiguration .../> <hdEncryptionConfiguration .../> <uatpConfiguration .../>
//     <generalSettings .../> <contentInspectionConfiguration .../>
//     <trayIconConfiguration visibility><notificationEvent type trigger><string language>text</string>
//       </notificationEvent></trayIconConfiguration>
//   </agentPolicy>
// A port's policy is the portPolicy of the same name as its definition. Ports, categories and
// rules are addressed by their 0-based position; an index out of range throws.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace PolicyFormatterLib
{
    public class PolicyFormatterClass : IPolicyFormatter
    {
        /// <summary>The agent policy version this codec reads and writes.</summary>
        public const int PolicyVersion = 4;

        /// <summary>The portType of a file type control port (any other port is 0).</summary>
        public const int FileControlPortType = 1;

        /// <summary>The group of the built-in file type control ports.</summary>
        public const int BuiltinGroupId = 0;

        private const string ROOT = "agentPolicy";

        private XmlDocument policy_;

        #region Policy

        public void Decode(string policy, out string errorMessage)
        {
            errorMessage = null;
            try
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(policy);
                if (document.DocumentElement.Name != ROOT)
                {
                    errorMessage = string.Format("Not an agent policy: <{0}>", document.DocumentElement.Name);
                    return;
                }
                policy_ = document;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
            }
        }

        public string Encode()
        {
            return Policy_.DocumentElement.OuterXml;
        }

        public int GetPolicyVersion()
        {
            return PolicyVersion;
        }

        public void SetPolicyMetadata(string id, string name, string revision, string publishRevision, string source, int policyType)
        {
            XmlElement metadata = Section_("metadata");
            metadata.SetAttribute("id", id);
            metadata.SetAttribute("name", name);
            metadata.SetAttribute("revision", revision);
            metadata.SetAttribute("publishRevision", publishRevision);
            metadata.SetAttribute("source", source ?? string.Empty);
            metadata.SetAttribute("policyType", Int_(policyType));
        }

        #endregion

        #region Security configurations and ports

        public void GetSecurityConfigurationIndex(int targetDriverId, out int configIndex)
        {
            List<XmlElement> configurations = Children_(Policy_.DocumentElement, "securityConfiguration");
            configIndex = configurations.FindIndex(c => c.GetAttribute("targetDriverId") == Int_(targetDriverId));
        }

        public int GetSecurityPortDefinitionsCount(int configIndex)
        {
            return PortDefinitions_(configIndex).Count;
        }

        public void GetSecurityPortName(int configIndex, int portIndex, out string portName)
        {
            portName = PortDefinition_(configIndex, portIndex).GetAttribute("name");
        }

        public void GetSecurityOfPort(int configIndex, int portIndex, out int securityAction)
        {
            securityAction = IntAttribute_(PortPolicy_(configIndex, portIndex), "action");
        }

        public void SetSecurityOfPort(int configIndex, int portIndex, int securityAction)
        {
            PortPolicy_(configIndex, portIndex).SetAttribute("action", Int_(securityAction));
        }

        public void GetSecurityPortFlags(int configIndex, int portIndex, out int portFlags)
        {
            portFlags = IntAttribute_(PortDefinition_(configIndex, portIndex), "portFlags");
        }

        public void SetSecurityPortFlags(int configIndex, int portIndex, int portFlags)
        {
            PortDefinition_(configIndex, portIndex).SetAttribute("portFlags", Int_(portFlags));
        }

        public void SetLoggingOfPort(int configIndex, int portIndex, int loggingAction, int disconnectLoggingAction)
        {
            SetLogging_(PortPolicy_(configIndex, portIndex), loggingAction, disconnectLoggingAction);
        }

        #endregion

        #region Device categories

        public int GetSecurityCategoriesCount(int configIndex, int portIndex)
        {
            return Categories_(configIndex, portIndex).Count;
        }

        public void GetSecurityCategoryName(int configIndex, int portIndex, int categoryIndex, out string categoryName)
        {
            categoryName = Category_(configIndex, portIndex, categoryIndex).GetAttribute("name");
        }

        public void AddSecurityCategory(int configIndex, int portIndex, string categoryName, int applyOperator, int inherentUse, out int categoryIndex)
        {
            XmlElement categories = Child_(PortPolicy_(configIndex, portIndex), "deviceCategories");
            XmlElement category = Append_(categories, "deviceCategory");
            category.SetAttribute("name", categoryName);
            category.SetAttribute("applyOperator", Int_(applyOperator));
            category.SetAttribute("inherentUse", Int_(inherentUse));
            categoryIndex = Children_(categories, "deviceCategory").Count - 1;
        }

        public void SetLoggingOfCategory(int configIndex, int portIndex, int categoryIndex, int loggingAction, int disconnectLoggingAction)
        {
            SetLogging_(Category_(configIndex, portIndex, categoryIndex), loggingAction, disconnectLoggingAction);
        }

        public int GetSecurityCategoryDeviceIdsCount(int configIndex, int portIndex, int categoryIndex)
        {
            return Children_(Category_(configIndex, portIndex, categoryIndex), "deviceId").Count;
        }

        public void GetSecurityCategoryDeviceId(int configIndex, int portIndex, int categoryIndex, int deviceIdIndex,
            out int idClass, out int idOperator, out int idType, out string value)
        {
            XmlElement deviceId = At_(Children_(Category_(configIndex, portIndex, categoryIndex), "deviceId"), deviceIdIndex);
            idClass = IntAttribute_(deviceId, "class");
            idOperator = IntAttribute_(deviceId, "operator");
            idType = IntAttribute_(deviceId, "type");
            value = deviceId.GetAttribute("value");
        }

        public void AddSecurityCategoryDeviceId(int configIndex, int portIndex, int categoryIndex,
            int idClass, int idOperator, int idType, string value)
        {
            XmlElement deviceId = Append_(Category_(configIndex, portIndex, categoryIndex), "deviceId");
            deviceId.SetAttribute("class", Int_(idClass));
            deviceId.SetAttribute("operator", Int_(idOperator));
            deviceId.SetAttribute("type", Int_(idType));
            deviceId.SetAttribute("value", value);
        }

        public void RemoveSecurityCategoryDeviceId(int configIndex, int portIndex, int categoryIndex, int deviceIdIndex)
        {
            XmlElement deviceId = At_(Children_(Category_(configIndex, portIndex, categoryIndex), "deviceId"), deviceIdIndex);
            deviceId.ParentNode.RemoveChild(deviceId);
        }

        #endregion

        #region Security rules

        public int GetSecurityRulesCount(int configIndex, int portIndex)
        {
            return Rules_(configIndex, portIndex).Count;
        }

        public void GetSecurityRule(int configIndex, int portIndex, int ruleIndex, out int ruleType, out int securityAction)
        {
            XmlElement rule = Rule_(configIndex, portIndex, ruleIndex);
            ruleType = IntAttribute_(rule, "type");
            securityAction = IntAttribute_(rule, "action");
        }

        public void AddSecurityRule(int configIndex, int portIndex, int ruleType, int securityAction, out int ruleIndex)
        {
            XmlElement rules = Child_(PortPolicy_(configIndex, portIndex), "securityRules");
            XmlElement rule = Append_(rules, "securityRule");
            rule.SetAttribute("type", Int_(ruleType));
            rule.SetAttribute("action", Int_(securityAction));
            ruleIndex = Children_(rules, "securityRule").Count - 1;
        }

        public void SetSecurityRuleAction(int configIndex, int portIndex, int ruleIndex, int securityAction)
        {
            Rule_(configIndex, portIndex, ruleIndex).SetAttribute("action", Int_(securityAction));
        }

        public int GetSecurityRuleParamsCount(int configIndex, int portIndex, int ruleIndex)
        {
            return Children_(Rule_(configIndex, portIndex, ruleIndex), "ruleParam").Count;
        }

        public void GetSecurityRuleParam(int configIndex, int portIndex, int ruleIndex, int paramIndex,
            out int paramType, out int paramsCount, out string value)
        {
            List<XmlElement> parameters = Children_(Rule_(configIndex, portIndex, ruleIndex), "ruleParam");
            XmlElement parameter = At_(parameters, paramIndex);
            paramType = IntAttribute_(parameter, "type");
            paramsCount = parameters.Count;
            value = parameter.GetAttribute("value");
        }

        public void AddSecurityRuleParam(int configIndex, int portIndex, int ruleIndex, int paramIndex, int paramType, string value)
        {
            XmlElement rule = Rule_(configIndex, portIndex, ruleIndex);
            List<XmlElement> parameters = Children_(rule, "ruleParam");
            if (paramIndex < 0 || paramIndex > parameters.Count)
            {
                throw new ArgumentOutOfRangeException("paramIndex", paramIndex, "No such rule parameter position");
            }
            XmlElement parameter = policy_.CreateElement("ruleParam");
            parameter.SetAttribute("type", Int_(paramType));
            parameter.SetAttribute("value", value);
            rule.InsertBefore(parameter, paramIndex < parameters.Count ? parameters[paramIndex] : null);
        }

        #endregion

        #region File type control ports

        public int IsFileControlPort(int configIndex, int portIndex)
        {
            return IntAttribute_(PortDefinition_(configIndex, portIndex), "portType");
        }

        /// <summary>The built-in group's port with no group name: accessType 1 reads, 0 writes.</summary>
        public int GetBuiltInFileControlPortId(int configIndex, int accessType)
        {
            return GetFileControlPortId(configIndex, BuiltinGroupId, accessType, string.Empty);
        }

        public int GetFileControlPortId(int configIndex, int groupId, int isRead, string name)
        {
            return PortDefinitions_(configIndex).FindIndex(p =>
                p.GetAttribute("portType") == Int_(FileControlPortType) &&
                p.GetAttribute("groupId") == Int_(groupId) &&
                p.GetAttribute("groupName") == name &&
                p.GetAttribute("isRead") == Int_(isRead));
        }

        public void AddFileControlPorts(int configIndex, int groupId, string name, out int readPortIndex, out int writePortIndex)
        {
            readPortIndex = AddFileControlPort_(configIndex, groupId, name, 1, " - File Read");
            writePortIndex = AddFileControlPort_(configIndex, groupId, name, 0, " - File Write");
        }

        public void RemoveFileControlPorts(int configIndex, int groupId, string name)
        {
            for (int isRead = 0; isRead <= 1; ++isRead)
            {
                int portIndex = GetFileControlPortId(configIndex, groupId, isRead, name);
                if (portIndex >= 0)
                {
                    XmlElement policy = PortPolicy_(configIndex, portIndex);
                    policy.ParentNode.RemoveChild(policy);
                    XmlElement definition = PortDefinition_(configIndex, portIndex);
                    definition.ParentNode.RemoveChild(definition);
                }
            }
        }

        public void SetFileControlPortDisabled(int configIndex, int portIndex)
        {
            PortDefinition_(configIndex, portIndex).SetAttribute("disabled", "1");
        }

        public void AddDeviceToPort(int configIndex, int portIndex, int devicePortIndex, int isRead)
        {
            string deviceName;
            GetSecurityPortName(configIndex, devicePortIndex, out deviceName);
            AddDevice_(configIndex, portIndex, deviceName, isRead, false);
        }

        public void AddCustomDeviceToPort(int configIndex, int portIndex, string device, int isRead)
        {
            AddDevice_(configIndex, portIndex, device, isRead, true);
        }

        public void RemoveDeviceFromPort(int configIndex, int portIndex, string device)
        {
            foreach (XmlElement element in Children_(PortDefinition_(configIndex, portIndex), "device"))
            {
                if (element.GetAttribute("name") == device)
                {
                    element.ParentNode.RemoveChild(element);
                }
            }
        }

        #endregion

        #region Property lists

        public void SetSecurityProperty(int propertyId, string value)
        {
            SetProperty_(Section_("securitySettings"), propertyId, value);
        }

        public void SetPolicyServerProperty(int propertyId, string value)
        {
            SetProperty_(Section_("policyServerSettings"), propertyId, value);
        }

        public void SetLoggingProperty(int propertyId, string value)
        {
            SetProperty_(Child_(Section_("loggingConfiguration"), "logSettings"), propertyId, value);
        }

        public void SetAuthenticationWebServiceProperty(int propertyId, string value)
        {
            SetProperty_(Section_("authenticationWSSettings"), propertyId, value);
        }

        public void SetSecretWebServiceProperty(int propertyId, string value)
        {
            SetProperty_(Section_("secretWSSettings"), propertyId, value);
        }

        #endregion

        #region Logging

        public void SetLoggingPublicKey(string publicKey)
        {
            Section_("loggingConfiguration").SetAttribute("publicKey", publicKey);
        }

        /// <summary>Sets the action of a client event, adding the event when the policy lacks it.</summary>
        public void SetLoggingEvent(int eventId, int eventAction, int minimum, int maximum)
        {
            XmlElement events = Child_(Section_("loggingConfiguration"), "loggingEvents");
            XmlElement loggingEvent = Children_(events, "loggingEvent").Find(e => e.GetAttribute("id") == Int_(eventId))
                ?? Append_(events, "loggingEvent");
            loggingEvent.SetAttribute("id", Int_(eventId));
            loggingEvent.SetAttribute("action", Int_(eventAction));
            loggingEvent.SetAttribute("minimum", Int_(minimum));
            loggingEvent.SetAttribute("maximum", Int_(maximum));
        }

        public void SetEnableUserLogging(int enabled)
        {
            Section_("loggingConfiguration").SetAttribute("enableUserLogging", Int_(enabled));
        }

        #endregion

        #region Storage and media encryption

        public void SetStorageEncryptionAlgorithmId(int algorithmId) { Storage_("encryptionAlgorithmId", algorithmId); }
        public void SetStorageDiskEncryptionKey(string key) { Section_("storageConfiguration").SetAttribute("diskEncryptionKey", key); }
        public void SetStorageDiskEncryptionIV(string iv) { Section_("storageConfiguration").SetAttribute("diskEncryptionIV", iv); }
        public void AddStorageDecryptionKey(string key) { Append_(Section_("storageConfiguration"), "decryptionKey").InnerText = key; }
        public void SetStorageReadOnlyOutsideOrganization(int flag) { Storage_("readOnlyOutsideOrganization", flag); }
        public void SetStorageForcePasswordInOrganization(int flag) { Storage_("forcePasswordInOrganization", flag); }
        public void SetStorageBlockUnencryptedDevices(int value) { Storage_("blockUnencryptedDevices", value); }
        public void SetStorageHideEncryptionFeasibility(int flag) { Storage_("hideEncryptionFeasibility", flag); }
        public void SetStorageAVReintroductionFlag(int flag) { Storage_("avReintroduction", flag); }
        public void SetStorageHDEncryptionMode(int mode) { Storage_("hdEncryptionMode", mode); }
        public void AddStorageHDEncryptionKey(string keys) { Child_(Section_("storageConfiguration"), "HDEncryptionKeys").InnerText = keys ?? string.Empty; }
        public void SetStorageBlockCdAutorun(int flag) { Storage_("blockCdAutorun", flag); }
        public void SetStorageGranularityFlags(int flags) { Storage_("granularityFlags", flags); }
        public void SetStorageReportCollectedLogs(int flag) { Storage_("reportCollectedLogs", flag); }

        #endregion

        #region Hard disk encryption

        public void SetBlockHibernationFlag(int flag) { HdEncryption_("blockHibernation", flag); }
        public void AddNotEncryptedLocalUser(string userName) { Append_(Section_("hdEncryptionConfiguration"), "notEncryptedLocalUser").InnerText = userName; }
        public void AddNotEncryptedDomainUser(string userSid) { Append_(Section_("hdEncryptionConfiguration"), "notEncryptedDomainUser").InnerText = userSid; }
        public void SetSupportSCCheckIn(int flag) { HdEncryption_("supportSCCheckIn", flag); }
        public void SetEncryptPageFileFlag(int flag) { HdEncryption_("encryptPageFile", flag); }
        public void SetEncryptWindowsPasswordStoreFlag(int flag) { HdEncryption_("encryptPasswordStore", flag); }
        public void SetForceEncryptorCrawler(int flag) { HdEncryption_("forceEncryptorCrawler", flag); }
        public void SetClearSecretsOnLogoffFlag(int flag) { HdEncryption_("clearSecretsOnLogoff", flag); }
        public void SetSupportLocalUserCheckIn(int flag) { HdEncryption_("supportLocalUserCheckIn", flag); }
        public void SetAutoLogonSSOAllowed(int flag) { HdEncryption_("ssoAllowed", flag); }

        #endregion

        #region General

        public void SetPnpSurpriseRemovalAllowed(int flag) { General_("pnpSurpriseRemovalAllowed", Int_(flag)); }
        public void SetUninstallPassword(string password) { General_("uninstallPassword", password); }
        public void SetAllowUninstallWithoutPassword(int flag) { General_("allowUninstallWithoutPassword", Int_(flag)); }
        public void SetAdminPassword(string password) { General_("adminPassword", password); }
        public void SetPS2AntiKeyLoggerAllowed(int flag) { General_("ps2AntiKeyLoggerAllowed", Int_(flag)); }

        public void SetUatpAllowed(int flag)
        {
            Section_("uatpConfiguration").SetAttribute("allowed", Int_(flag));
        }

        public void GetUatpAllowed(out int flag)
        {
            flag = IntAttribute_(Section_("uatpConfiguration"), "allowed");
        }

        public void SetUatpLogging(int loggingAction)
        {
            Section_("uatpConfiguration").SetAttribute("loggingAction", Int_(loggingAction));
        }

        #endregion

        #region Content inspection and file shadowing

        public void SetFileContentFlags(int flags) { Inspection_("fileContentFlags", Int_(flags)); }
        public void SetContentInspectionVendorName(string name) { Inspection_("vendorName", name); }
        public void SetContentInspectionBlockEnabledFlag(int flag) { Inspection_("blockEnabled", Int_(flag)); }
        public void SetContentInspectionBlockWhenOfflineFlag(int flag) { Inspection_("blockWhenOffline", Int_(flag)); }
        public void SetFileCacheFallbackAction(int action) { Inspection_("fileCacheFallbackAction", Int_(action)); }
        public void SetFileCacheDirectoryName(string directory) { Inspection_("fileCacheDirectory", directory); }
        public void SetMaxFileCacheSize(int size) { Inspection_("maxFileCacheSize", Int_(size)); }
        public void SetMaxSizeForContentInspection(int size) { Inspection_("maxSizeForContentInspection", Int_(size)); }
        public void SetSendAlertForSensitiveFilesFlag(int flag) { Inspection_("sendAlertForSensitiveFiles", Int_(flag)); }
        public void SetContentInspectionVendorConfiguration(string configuration) { Child_(Section_("contentInspectionConfiguration"), "vendorConfiguration").InnerText = configuration; }

        #endregion

        #region Tray icon

        public void SetTrayIconVisibility(int visibility)
        {
            Section_("trayIconConfiguration").SetAttribute("visibility", Int_(visibility));
        }

        public int GetTrayIconNotificationEventsCount()
        {
            return Children_(Section_("trayIconConfiguration"), "notificationEvent").Count;
        }

        public void GetTrayIconNotificationEvent(int eventIndex, out int source, out int trigger)
        {
            XmlElement notificationEvent = NotificationEvent_(eventIndex);
            source = IntAttribute_(notificationEvent, "type");
            trigger = IntAttribute_(notificationEvent, "trigger");
        }

        public void SetTrayIconNotificationEvent(int source, int trigger)
        {
            XmlElement notificationEvent = Append_(Section_("trayIconConfiguration"), "notificationEvent");
            notificationEvent.SetAttribute("type", Int_(source));
            notificationEvent.SetAttribute("trigger", Int_(trigger));
        }

        public int GetTrayIconNotificationEventStringsCount(int eventIndex)
        {
            return Children_(NotificationEvent_(eventIndex), "string").Count;
        }

        public void GetTrayIconNotificationEventString(int eventIndex, int stringIndex, out int language, out string text)
        {
            XmlElement element = At_(Children_(NotificationEvent_(eventIndex), "string"), stringIndex);
            language = IntAttribute_(element, "language");
            text = element.InnerText;
        }

        public void SetTrayIconNotificationEventString(int eventIndex, int stringIndex, string text)
        {
            XmlElement notificationEvent = NotificationEvent_(eventIndex);
            List<XmlElement> strings = Children_(notificationEvent, "string");
            XmlElement element;
            if (stringIndex == strings.Count)
            {
                element = Append_(notificationEvent, "string");
                element.SetAttribute("language", "1");
            }
            else
            {
                element = At_(strings, stringIndex);
            }
            element.InnerText = text;
        }

        #endregion

        #region Private

        private XmlDocument Policy_
        {
            get
            {
                if (policy_ == null)
                {
                    throw new InvalidOperationException("No policy was decoded");
                }
                return policy_;
            }
        }

        private static string Int_(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static int IntAttribute_(XmlElement element, string name)
        {
            string value = element.GetAttribute(name);
            return value.Length == 0 ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
        }

        private static List<XmlElement> Children_(XmlElement parent, string name)
        {
            List<XmlElement> children = new List<XmlElement>();
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.Name == name)
                {
                    children.Add((XmlElement)node);
                }
            }
            return children;
        }

        private static XmlElement At_(List<XmlElement> elements, int index)
        {
            if (index < 0 || index >= elements.Count)
            {
                throw new ArgumentOutOfRangeException("index", index, "No such element in the policy");
            }
            return elements[index];
        }

        private XmlElement Append_(XmlElement parent, string name)
        {
            return (XmlElement)parent.AppendChild(Policy_.CreateElement(name));
        }

        /// <summary>The first child of the name, added when missing.</summary>
        private XmlElement Child_(XmlElement parent, string name)
        {
            List<XmlElement> children = Children_(parent, name);
            return children.Count > 0 ? children[0] : Append_(parent, name);
        }

        private XmlElement Section_(string name)
        {
            return Child_(Policy_.DocumentElement, name);
        }

        private XmlElement Configuration_(int configIndex)
        {
            return At_(Children_(Policy_.DocumentElement, "securityConfiguration"), configIndex);
        }

        private List<XmlElement> PortDefinitions_(int configIndex)
        {
            return Children_(Child_(Configuration_(configIndex), "portDefinitions"), "portDefinition");
        }

        private XmlElement PortDefinition_(int configIndex, int portIndex)
        {
            return At_(PortDefinitions_(configIndex), portIndex);
        }

        private XmlElement PortPolicy_(int configIndex, int portIndex)
        {
            string name = PortDefinition_(configIndex, portIndex).GetAttribute("name");
            XmlElement policies = Child_(Configuration_(configIndex), "portPolicies");
            XmlElement policy = Children_(policies, "portPolicy").Find(p => p.GetAttribute("name") == name);
            if (policy == null)
            {
                policy = Append_(policies, "portPolicy");
                policy.SetAttribute("name", name);
            }
            return policy;
        }

        private List<XmlElement> Categories_(int configIndex, int portIndex)
        {
            return Children_(Child_(PortPolicy_(configIndex, portIndex), "deviceCategories"), "deviceCategory");
        }

        private XmlElement Category_(int configIndex, int portIndex, int categoryIndex)
        {
            return At_(Categories_(configIndex, portIndex), categoryIndex);
        }

        private List<XmlElement> Rules_(int configIndex, int portIndex)
        {
            return Children_(Child_(PortPolicy_(configIndex, portIndex), "securityRules"), "securityRule");
        }

        private XmlElement Rule_(int configIndex, int portIndex, int ruleIndex)
        {
            return At_(Rules_(configIndex, portIndex), ruleIndex);
        }

        private XmlElement NotificationEvent_(int eventIndex)
        {
            return At_(Children_(Section_("trayIconConfiguration"), "notificationEvent"), eventIndex);
        }

        private static void SetLogging_(XmlElement element, int loggingAction, int disconnectLoggingAction)
        {
            element.SetAttribute("loggingAction", Int_(loggingAction));
            element.SetAttribute("disconnectLoggingAction", Int_(disconnectLoggingAction));
        }

        private int AddFileControlPort_(int configIndex, int groupId, string name, int isRead, string suffix)
        {
            XmlElement definitions = Child_(Configuration_(configIndex), "portDefinitions");
            XmlElement definition = Append_(definitions, "portDefinition");
            definition.SetAttribute("name", name + suffix);
            definition.SetAttribute("portFlags", "0");
            definition.SetAttribute("portType", Int_(FileControlPortType));
            definition.SetAttribute("groupId", Int_(groupId));
            definition.SetAttribute("groupName", name);
            definition.SetAttribute("isRead", Int_(isRead));
            int portIndex = Children_(definitions, "portDefinition").Count - 1;
            PortPolicy_(configIndex, portIndex);
            return portIndex;
        }

        private void AddDevice_(int configIndex, int portIndex, string name, int isRead, bool custom)
        {
            XmlElement device = Append_(PortDefinition_(configIndex, portIndex), "device");
            device.SetAttribute("name", name);
            device.SetAttribute("isRead", Int_(isRead));
            device.SetAttribute("custom", custom ? "1" : "0");
        }

        private static void SetProperty_(XmlElement section, int propertyId, string value)
        {
            XmlElement property = Children_(section, "property").Find(p => p.GetAttribute("propertyId") == Int_(propertyId));
            if (property == null)
            {
                property = (XmlElement)section.AppendChild(section.OwnerDocument.CreateElement("property"));
                property.SetAttribute("propertyId", Int_(propertyId));
            }
            property.InnerText = value ?? string.Empty;
        }

        private void Storage_(string attribute, int value)
        {
            Section_("storageConfiguration").SetAttribute(attribute, Int_(value));
        }

        private void HdEncryption_(string attribute, int value)
        {
            Section_("hdEncryptionConfiguration").SetAttribute(attribute, Int_(value));
        }

        private void General_(string attribute, string value)
        {
            Section_("generalSettings").SetAttribute(attribute, value ?? string.Empty);
        }

        private void Inspection_(string attribute, string value)
        {
            Section_("contentInspectionConfiguration").SetAttribute(attribute, value ?? string.Empty);
        }

        #endregion
    }
}
