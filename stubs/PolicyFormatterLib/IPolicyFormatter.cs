// Stand-in for PolicyFormatterLib.IPolicyFormatter, the COM interface of the native protector-policy
// codec: the members 006's TranslationSink, PolicyFormatterInfo and FilePortsManager call. Indexes
// are 0-based: a security configuration per target driver, the ports defined in it, the device
// categories and security rules of a port's policy, the device ids of a category.
namespace PolicyFormatterLib
{
    public interface IPolicyFormatter
    {
        /// <summary>Loads an agent policy; errorMessage is null on success, else the reason it failed.</summary>
        void Decode(string policy, out string errorMessage);
        /// <summary>The agent policy with every change made since Decode.</summary>
        string Encode();
        /// <summary>The agent policy version this codec reads and writes.</summary>
        int GetPolicyVersion();
        void SetPolicyMetadata(string id, string name, string revision, string publishRevision, string source, int policyType);

        // Security configurations and their ports
        void GetSecurityConfigurationIndex(int targetDriverId, out int configIndex);
        int GetSecurityPortDefinitionsCount(int configIndex);
        void GetSecurityPortName(int configIndex, int portIndex, out string portName);
        void GetSecurityOfPort(int configIndex, int portIndex, out int securityAction);
        void SetSecurityOfPort(int configIndex, int portIndex, int securityAction);
        void GetSecurityPortFlags(int configIndex, int portIndex, out int portFlags);
        void SetSecurityPortFlags(int configIndex, int portIndex, int portFlags);
        void SetLoggingOfPort(int configIndex, int portIndex, int loggingAction, int disconnectLoggingAction);

        // Device categories of a port's policy
        int GetSecurityCategoriesCount(int configIndex, int portIndex);
        void GetSecurityCategoryName(int configIndex, int portIndex, int categoryIndex, out string categoryName);
        void AddSecurityCategory(int configIndex, int portIndex, string categoryName, int applyOperator, int inherentUse, out int categoryIndex);
        void SetLoggingOfCategory(int configIndex, int portIndex, int categoryIndex, int loggingAction, int disconnectLoggingAction);
        int GetSecurityCategoryDeviceIdsCount(int configIndex, int portIndex, int categoryIndex);
        void GetSecurityCategoryDeviceId(int configIndex, int portIndex, int categoryIndex, int deviceIdIndex,
            out int idClass, out int idOperator, out int idType, out string value);
        void AddSecurityCategoryDeviceId(int configIndex, int portIndex, int categoryIndex,
            int idClass, int idOperator, int idType, string value);
        void RemoveSecurityCategoryDeviceId(int configIndex, int portIndex, int categoryIndex, int deviceIdIndex);

        // Security rules of a port's policy
        int GetSecurityRulesCount(int configIndex, int portIndex);
        void GetSecurityRule(int configIndex, int portIndex, int ruleIndex, out int ruleType, out int securityAction);
        void AddSecurityRule(int configIndex, int portIndex, int ruleType, int securityAction, out int ruleIndex);
        void SetSecurityRuleAction(int configIndex, int portIndex, int ruleIndex, int securityAction);
        int GetSecurityRuleParamsCount(int configIndex, int portIndex, int ruleIndex);
        /// <summary>The parameter's type, the number of the rule's parameters, and its value.</summary>
        void GetSecurityRuleParam(int configIndex, int portIndex, int ruleIndex, int paramIndex,
            out int paramType, out int paramsCount, out string value);
        void AddSecurityRuleParam(int configIndex, int portIndex, int ruleIndex, int paramIndex, int paramType, string value);

        // File type control ports: a read and a write port per group (built-in or custom) and name
        int IsFileControlPort(int configIndex, int portIndex);
        int GetBuiltInFileControlPortId(int configIndex, int accessType);
        int GetFileControlPortId(int configIndex, int groupId, int isRead, string name);
        void AddFileControlPorts(int configIndex, int groupId, string name, out int readPortIndex, out int writePortIndex);
        void RemoveFileControlPorts(int configIndex, int groupId, string name);
        void SetFileControlPortDisabled(int configIndex, int portIndex);
        void AddDeviceToPort(int configIndex, int portIndex, int devicePortIndex, int isRead);
        void AddCustomDeviceToPort(int configIndex, int portIndex, string device, int isRead);
        void RemoveDeviceFromPort(int configIndex, int portIndex, string device);

        // Property lists, by property id
        void SetSecurityProperty(int propertyId, string value);
        void SetPolicyServerProperty(int propertyId, string value);
        void SetLoggingProperty(int propertyId, string value);
        void SetAuthenticationWebServiceProperty(int propertyId, string value);
        void SetSecretWebServiceProperty(int propertyId, string value);

        // Logging
        void SetLoggingPublicKey(string publicKey);
        void SetLoggingEvent(int eventId, int eventAction, int minimum, int maximum);
        void SetEnableUserLogging(int enabled);

        // Storage and media encryption
        void SetStorageEncryptionAlgorithmId(int algorithmId);
        void SetStorageDiskEncryptionKey(string key);
        void SetStorageDiskEncryptionIV(string iv);
        void AddStorageDecryptionKey(string key);
        void SetStorageReadOnlyOutsideOrganization(int flag);
        void SetStorageForcePasswordInOrganization(int flag);
        void SetStorageBlockUnencryptedDevices(int value);
        void SetStorageHideEncryptionFeasibility(int flag);
        void SetStorageAVReintroductionFlag(int flag);
        void SetStorageHDEncryptionMode(int mode);
        void AddStorageHDEncryptionKey(string keys);
        void SetStorageBlockCdAutorun(int flag);
        void SetStorageGranularityFlags(int flags);
        void SetStorageReportCollectedLogs(int flag);

        // Hard disk encryption
        void SetBlockHibernationFlag(int flag);
        void AddNotEncryptedLocalUser(string userName);
        void AddNotEncryptedDomainUser(string userSid);
        void SetSupportSCCheckIn(int flag);
        void SetEncryptPageFileFlag(int flag);
        void SetEncryptWindowsPasswordStoreFlag(int flag);
        void SetForceEncryptorCrawler(int flag);
        void SetClearSecretsOnLogoffFlag(int flag);
        void SetSupportLocalUserCheckIn(int flag);
        void SetAutoLogonSSOAllowed(int flag);

        // General
        void SetPnpSurpriseRemovalAllowed(int flag);
        void SetUninstallPassword(string password);
        void SetAllowUninstallWithoutPassword(int flag);
        void SetAdminPassword(string password);
        void SetUatpAllowed(int flag);
        void GetUatpAllowed(out int flag);
        void SetUatpLogging(int loggingAction);
        void SetPS2AntiKeyLoggerAllowed(int flag);

        // Content inspection and file shadowing
        void SetFileContentFlags(int flags);
        void SetContentInspectionVendorName(string name);
        void SetContentInspectionBlockEnabledFlag(int flag);
        void SetContentInspectionBlockWhenOfflineFlag(int flag);
        void SetFileCacheFallbackAction(int action);
        void SetFileCacheDirectoryName(string directory);
        void SetMaxFileCacheSize(int size);
        void SetMaxSizeForContentInspection(int size);
        void SetSendAlertForSensitiveFilesFlag(int flag);
        void SetContentInspectionVendorConfiguration(string configuration);

        // Tray icon
        void SetTrayIconVisibility(int visibility);
        int GetTrayIconNotificationEventsCount();
        void GetTrayIconNotificationEvent(int eventIndex, out int source, out int trigger);
        /// <summary>Appends a notification event; its index is the count less one.</summary>
        void SetTrayIconNotificationEvent(int source, int trigger);
        int GetTrayIconNotificationEventStringsCount(int eventIndex);
        void GetTrayIconNotificationEventString(int eventIndex, int stringIndex, out int language, out string text);
        /// <summary>Replaces the text of a string; the index past the last appends one in language 1.</summary>
        void SetTrayIconNotificationEventString(int eventIndex, int stringIndex, string text);
    }
}
