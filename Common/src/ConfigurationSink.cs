/*
 * Copies deployment configuration into policy data when policies are published. For each published
 * policy, ConfigurePolicy_ loads the settings body cached as text in the configuration and copies
 * many configuration items into it. Unless publishSettings is true, it also adjusts the policy's
 * protector body from the licence flags. It then writes the settings body back under the
 * configuration's modification lock. Because every pass starts from the text stored by the
 * previous one, all policies in one Publish call build on a single shared settings body. For the
 * global settings policy, that body also receives classification-rule metadata, fetched in a
 * paging loop from the definition data source given to the constructor, and is stored on the
 * policy itself.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Caltavex.Common;
using Caltavex.Common.Domain;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.Crypto;
using Caltavex.Utils.Config;

namespace Caltavex
{
    public class ConfigurationSink : IPublishSink, IDisposable
    {
        /// <summary>
        /// Key names for items in the configuration passed to Publish. ConfigurePolicy_ reads most
        /// keys through identical string literals rather than these constants. Changing a value
        /// here therefore affects only the reads that use the constant: the global body,
        /// non-spooling printers, the directory provider, publishSettings, hard disk encryption and
        /// the licensing format.
        /// </summary>
        public static class ConfigItems
        {
            /// <summary>
            /// The key whose text ConfigurePolicy_ parses at its start and overwrites at its end.
            /// </summary>
            public const string GlobalPolicyBodyString = "globalPolicyBody";
            public const string EventsRsaConfigString = "eventsRsaConfig";
            public const string StorageSymKeyString64 = "storageSymKey";
            public const string StorageSymKey256String64 = "storageSymKey256";
            public const string StorageInitVectorString64 = "storageInitVector";
            public const string StorageInitVector256String64 = "storageInitVector256";
            public const string DirectoryProviderConfig = "directoryProviderConfig";
            public const string FileShadowingEncryptFilesBoolean = "fileShadowingEncryptFiles";
            public const string PasswordRestrictionsXml = "clientPasswordRestrictions";
            public const string IgnorePS2KeyLoggersBoolean = "ignorePS2KeyLoggers";
            public const string ClientProxyConfiguration = "ClientProxyConfiguration";
            /// <summary>
            /// Optional bool. When it is true, ConfigurePolicy_ skips the licence-based changes to
            /// the protector body.
            /// </summary>
            public const string PublishSettingsBoolean = "publishSettings";

            // OTP
            public const string OtpWebServiceURLString = "otpWebServiceURL";
            public const string OtpWebServiceInitOTPURLString = "otpWebServiceInitOTPURL";
            public const string OtpWebServiceInitOTPAuthenticatedURLString = "otpWebServiceInitOTPAuthenticatedURL";
            public const string OtpWebServiceCertString = "otpWebServiceCert";

            // Events
            public const string EventsWebServiceUrlString = "eventsWebServiceUrl";
            public const string EventsWebServiceSubmitLogsUrlString = "eventsWebServiceSubmitLogsUrl";
            public const string EventsWebServiceSubmitAlertsUrlString = "eventsWebServiceSubmitAlertsUrl";
            public const string EventsWebServiceSubmitAlertsAuthenticatedUrlString = "eventsWebServiceSubmitAlertsAuthenticatedUrl";
            public const string EventsWebServiceSubmitLogsAuthenticatedUrlString = "eventsWebServiceSubmitLogsAuthenticatedUrl";
            public const string EventsWebServiceCertString = "eventsWebServiceCert";

            // Policy
            public const string PolicyWebServiceUrlString = "policyWebServiceUrl";
            public const string PolicyWebServiceGetMachinePolicyUrlString = "policyWebServiceGetMachinePolicyUrl";
            public const string PolicyWebServiceGetUserPolicyUrlString = "policyWebServiceGetUserPolicyUrl";
            public const string PolicyWebServiceGetMachinePolicyAuthenticatedUrlString = "policyWebServiceGetMachinePolicyAuthenticatedUrl";
            public const string PolicyWebServiceGetUserPolicyAuthenticatedUrlString = "policyWebServiceGetUserPolicyAuthenticatedUrl";
            public const string PolicyWebServiceCertString = "policyWebServiceCert";

            // Authentication
            public const string AuthenticationWebServiceUrlString = "authenticationWebServiceUrl";
            public const string AuthenticationWebServiceRegisterMachineUrlString = "authenticationWebServiceRegisterMachineUrl";
            public const string AuthenticationWebServiceRegisterUserUrlString = "authenticationWebServiceRegisterUserUrl";
            public const string AuthenticationWebServiceUpdateMachineIDUrlString = "authenticationWebServiceUpdateMachineIDUrl";
            public const string AuthenticationWebServiceCertString = "authenticationWebServiceCert";

            // Secret Exchange
            public const string SecretWebServiceUrlString = "secretWebServiceUrl";
            public const string SecretWebServiceInsertUserSecretUrlString = "secretWebServiceInsertUserSecretUrl";
            public const string SecretWebServiceGetUserSecretsUrlString = "secretWebServiceGetUserSecretsUrl";
            public const string SecretWebServiceRemoveUserSecretsUrlString = "secretWebServiceRemoveUserSecretsUrl";
            public const string SecretWebServiceRemoveAllUserSecretsUrlString = "secretWebServiceRemoveAllUserSecretsUrl";
            public const string SecretWebServiceInsertMachineSecretUrlString = "secretWebServiceInsertMachineSecretUrl";
            public const string SecretWebServiceGetMachineSecretsUrlString = "secretWebServiceGetMachineSecretsUrl";
            public const string SecretWebServiceRemoveMachineSecretsUrlString = "secretWebServiceRemoveMachineSecretsUrl";
            public const string SecretWebServiceRemoveAllMachineSecretsUrlString = "secretWebServiceRemoveAllMachineSecretsUrl";
            public const string SecretWebServiceCertString = "secretWebServiceCert";

            // Content Inspection
            public const string ContentInspectionEnabledBoolean = "contentInspectionEnabled";
            public const string ContentInspectionVendorConfigurationXmlString =
                "contentInspectionVendorConfigurationXml";
            public const string ContentInspectionVendorNameString = "contentInspectionVendorName";
            public const string PortAuthority_VendorName = "Websense";
            public const string PortAuthority_SendOnSlowConnection_PropertyName =
                "PortAuthority_SendOnSlowConnection";
            public const string PortAuthority_SlowConnectionDefinition_PropertyName =
                "PortAuthority_SlowConnectionDefinitionInKbps";
            public const string PortAuthority_MaximumBandwidth_PropertyName =
                "PortAuthority_MaximumBandwidthPercent";

            /// <summary>
            /// Optional item, read only when present and cast to Int32 before it is stored as text.
            /// </summary>
            public const string ContentInspectionMaxTextSizeToInspectInKB =
                "ContentInspectionMaxTextSizeToInspectInKB";

            // Black List
            public const string BlackListSecurityAction = "BlackListSecurityAction";

            // Hard disk encryption
            public const string HardDiskEncryptionEnabledBoolean = "hardDiskEncryptionEnabled";

            // Licensing
            public const string ConfigurationLicensingFormat = "{0}_Status";

            // Data Tunneling
            public const string DataTunnelLargeFilesThresholdBytesInt32 = "dataTunnelServerLargeDataThresholdBytes";
            public const string DataTunnelEventSinkWebServiceUrlString = "DataTunnelEventSinkWebServiceUrl";
            public const string DataTunnelEventSinkWebServiceCertString = "DataTunnelEventSinkWebServiceCert";
            public const string DataTunnelEventSinkWebServiceCertThumbPrintString =
                "DataTunnelEventSinkWebServiceCertThumbPrint";
            public const string DataTunnelDefinitionsDispatcherWebServiceUrlString =
                "DataTunnelDefinitionsDispatcherWebServiceUrl";
            public const string DataTunnelDefinitionsDispatcherWebServiceCertString =
                "DataTunnelDefinitionsDispatcherWebServiceCert";
            public const string DataTunnelDefinitionsDispatcherWebServiceCertThumbPrintString =
                "DataTunnelDefinitionsDispatcherWebServiceCertThumbPrint";
            /// <summary>
            /// Converted with Convert.ToInt32, so either a number or numeric text is accepted.
            /// </summary>
            public const string DataTunnelSessionTimeoutMinutesInt32 = "DataTunnelSessionTimeoutMinutes";
            public const string DataTunnelUseBits = "UseBITS";

            //Non Spooling Printers
            public const string NonSpoolingNetworkPrinterSecurityActionString =
		"NonSpoolingNetworkPrinterSecurityAction";

            // Server Host Names
            public const string ServerHostNames = "ServerHostNames";

            // File Shadowing
            public const string FileShadowingEnabledBoolean = "fileShadowingEnabled";

            //Block-mode
            public const string BlockEnabledBoolean = "blockEnabled";

            // Folder-based events submission
            public const string ShouldPublishEventsToFolderBoolean = "shouldPublishEventsToFolder";
            public const string EventsSubmissionFolder = "eventsSubmissionFolder";
            public const string EventsFolderUserName = "eventsFolderUserName";
            public const string EventsFolderUserPassword = "eventsFolderUserPassword";
            public const string EventsFolderUserDomain = "eventsFolderUserDomain";
        }

        /// <summary>
        /// Source of classification rule definitions. It is queried only when the global settings
        /// policy is configured, through GetUserVisibleClassificationRulesMetadata_.
        /// </summary>
        private IDefinitionDataSource defDataSource_;

        /// <summary>
        /// Stores the reference without a null check. A null source makes a call on it throw only
        /// when the global settings policy is configured.
        /// </summary>
        public ConfigurationSink(IDefinitionDataSource defDataSource)
        {
            defDataSource_ = defDataSource;
        }

        /// <summary>
        /// Empty; the only field is the data source reference received from the caller.
        /// </summary>
        public void Dispose()
        {
        }

        #region IPublishSink Members

        public string Name
        {
            // The runtime type name, for example "ConfigurationSink" for this class or the derived
            // class's name for a subclass.
            get { return GetType().Name; }
        }

        public bool IsMandatory
        {
            get { return true; }
        }

        /// <summary>
        /// Calls ConfigurePolicy_ once per entry in the dictionary's enumeration order, and does
        /// nothing for an empty dictionary. An exception from one policy ends the loop, while
        /// earlier policies have already written the settings body back to config.
        /// </summary>
        public void Publish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies,
                            System.Globalization.CultureInfo targetCulture, IConfiguration persist)
        {
            foreach (KeyValuePair<PolicyTypes, PublishedPolicy> kvp in policies)
            {
                ConfigurePolicy_(config, kvp.Value.Policy);
            }
        }

        /// <summary>
        /// Does nothing, so settings that Publish wrote into the configuration stay in place.
        /// </summary>
        public void Unpublish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies,
                              IConfiguration persist)
        {
        }

        #endregion

        /// <summary>
        /// Builds the configuration key for a feature's licence flag from the enum member name; for
        /// example, ApplicationFeatures.AntiVirus gives "AntiVirus_Status". ConfigurePolicy_ casts
        /// the item stored under that key to bool.
        /// </summary>
        public static string GetConfigLicensingEntry(ApplicationFeatures feature)
        {
            return String.Format(ConfigItems.ConfigurationLicensingFormat, feature);
        }

        // Set body in cached global settings policy
        private void ConfigurePolicy_(IConfiguration config, DlpPolicy policy)
        {
            // Starts from the body cached under globalPolicyBody, so any value not overwritten
            // below survives. For later policies in the same Publish call, this body already holds
            // what earlier passes wrote. The cast throws if the item is not a string.
            SettingsPolicyBody body = new SettingsPolicyBody((string)config[ConfigItems.GlobalPolicyBodyString]);

            // Optional item, copied only when present; otherwise the body keeps whatever
            // application control value it already held.
            if (config.HasItem("AppControlConfig"))
            {
                body[SettingsPolicyBody.ApplicationControlConfiguration] = config["AppControlConfig"];
            }

            // Set MaxBytesToEvaluate for Content Inspection - if exists in configuration.
            if (config.HasItem("ContentInspectionMaxTextSizeToInspectInKB"))
            {
                // The item must be a boxed Int32 and is stored as decimal text; for example, 512
                // becomes "512". An absent item leaves the cached value.
                body[SettingsPolicyProperties.ContentInspection.MaxTextSizeToInspectInKB.ToString()] =
                    ((Int32)config["ContentInspectionMaxTextSizeToInspectInKB"]).ToString();
            }

            // Unlike the two guarded items above, these reads assume the items exist. A value that
            // is not a boxed bool makes the cast throw, which ends this call before the body is
            // written back to config.
            body[SettingsPolicyProperties.PortsAndDevices.IgnorePS2KeyLoggers.ToString()] = (bool)config["ignorePS2KeyLoggers"];
            body[SettingsPolicyProperties.Connection.ClientProxyConfiguration.ToString()] = config["ClientProxyConfiguration"];
            body[SettingsPolicyProperties.Password.PasswordRestrictions.ToString()] = config["clientPasswordRestrictions"];

            // The body receives the result of GetPublicRsaKey applied to the eventsRsaConfig
            // string, not that string itself.
            body[SettingsPolicyProperties.Logging.PublicRsaConfig.ToString()] =
                BasicCryptoUtils.GetPublicRsaKey((string)config["eventsRsaConfig"]);

            // Data Tunnel
            body["MaxInlineBufferSize"] = (System.Convert.ToInt32(config["dataTunnelServerLargeDataThresholdBytes"]).ToString());
            // URL, certificate and thumbprint items are copied as the objects stored in config,
            // without casts or conversion.
            body[SettingsPolicyProperties.DataTunnel.EventsSinkWebServiceURL.ToString()] =
                config["DataTunnelEventSinkWebServiceUrl"];
            body["ServerCertificate"] = config["DataTunnelEventSinkWebServiceCert"];
            body["ServerCertificateThumbPrint"] = config["DataTunnelEventSinkWebServiceCertThumbPrint"];
            body[SettingsPolicyProperties.DataTunnel.DefinitionsDispatcherWebServiceURL.ToString()] =
                config["DataTunnelDefinitionsDispatcherWebServiceUrl"];
            body["ServerCertificate"] = config["DataTunnelDefinitionsDispatcherWebServiceCert"];
            body["ServerCertificateThumbPrint"] = config["DataTunnelDefinitionsDispatcherWebServiceCertThumbPrint"];
            body[SettingsPolicyProperties.DataTunnel.ServerHostNames.ToString()] = config["ServerHostNames"];
	    // Convert.ToInt32 takes a boxed number or numeric text and returns 0 for null, so 30 and
	    // "30" both store "30".
	    body["SessionCleanupTimeoutInMinutes"] = System.Convert.ToInt32(config["DataTunnelSessionTimeoutMinutes"]).ToString();
	    // Calls ToString on the raw item, so a boxed true stores "True", and a null item throws
	    // here.
	    body["UseBITS"] = (config["UseBITS"]).ToString();

            // Storage Encryption
            body[SettingsPolicyProperties.StorageEncryption.StorageEncryptionSymKey.ToString()] = config["storageSymKey"];
            body[SettingsPolicyProperties.StorageEncryption.StorageEncryptionIV.ToString()] = config["storageInitVector"];
            body[SettingsPolicyProperties.StorageEncryption.StorageEncryptionSymKey256.ToString()] = config["storageSymKey256"];
            body[SettingsPolicyProperties.StorageEncryption.StorageEncryptionIV256.ToString()] = config["storageInitVector256"];
            // The algorithm is fixed to StorageEncryptionTypes.Encryption256 regardless of
            // configuration, while both key/IV pairs above are still copied.
            body[SettingsPolicyProperties.StorageEncryption.StorageEncryptionAlgorithm.ToString()] = StorageEncryptionTypes.Encryption256.ToString();

            // Content Inspection
            body[SettingsPolicyProperties.ContentInspection.ContentInspectionEnabled.ToString()] = (bool)config["contentInspectionEnabled"];
            
            // When inspection is enabled, the vendor name and configuration are copied and
            // BlockEnabled is forced to true. When it is disabled, both vendor fields are blanked
            // and BlockEnabled keeps whatever value the cached body had.
            if ((bool)(config["contentInspectionEnabled"]))
            {

                body[SettingsPolicyProperties.ContentInspection.VendorName.ToString()] =
                    config["contentInspectionVendorName"];
                body[SettingsPolicyProperties.ContentInspection.VendorConfiguration.ToString()] =
                    config["contentInspectionVendorConfigurationXml"];

                body[SettingsPolicyProperties.ContentInspection.BlockEnabled.ToString()] = true;
            }
            else
            {
                body[SettingsPolicyProperties.ContentInspection.VendorName.ToString()] = String.Empty;
                body[SettingsPolicyProperties.ContentInspection.VendorConfiguration.ToString()] = String.Empty;

            }
            // File Shadowing
            SettingsPolicyProperties.FileShadowingFileEncoding fileShadowingEncoding =
                SettingsPolicyProperties.FileShadowingFileEncoding.Compressed;
            // Compressed is always set, and Encrypted is added with a bitwise OR. With
            // fileShadowingEncryptFiles true the value carries both flags; with false it carries
            // only Compressed.
            if ((bool)(config["fileShadowingEncryptFiles"]))
            {
                fileShadowingEncoding |= SettingsPolicyProperties.FileShadowingFileEncoding.Encrypted;
            }
            // The enum value itself, not its text, is stored in the body.
            body[SettingsPolicyProperties.FileShadowing.FileShadowingFileEncoding.ToString()] = fileShadowingEncoding;

            // OTP
            body[SettingsPolicyProperties.Password.OTPWebServiceURL.ToString()] = config["otpWebServiceURL"];
            // Every OTP, event, policy, authentication and secret exchange URL and certificate
            // below is copied uncast, so whatever object config holds passes through unchanged.
            body[SettingsPolicyProperties.Password.OTPWebServiceInitOTPURL.ToString()] = config["otpWebServiceInitOTPURL"];
            body[SettingsPolicyProperties.Password.OTPWebServiceInitOTPAuthenticatedURL.ToString()] = config["otpWebServiceInitOTPAuthenticatedURL"];
            body[SettingsPolicyProperties.Password.OTPWebServiceCert.ToString()] = config["otpWebServiceCert"];

            // Events
            body[SettingsPolicyProperties.Logging.WebServiceURL.ToString()] = config["eventsWebServiceUrl"];
            body[SettingsPolicyProperties.Logging.WebServiceSubmitLogsURL.ToString()] = config["eventsWebServiceSubmitLogsUrl"];
			body[SettingsPolicyProperties.Logging.WebServiceSubmitAlertsURL.ToString()] = config["eventsWebServiceSubmitAlertsUrl"];
            body[SettingsPolicyProperties.Logging.WebServiceCert.ToString()] = config["eventsWebServiceCert"];
			body[SettingsPolicyProperties.Logging.WebServiceSubmitLogsAuthenticatedURL.ToString()] = config["eventsWebServiceSubmitLogsAuthenticatedUrl"];
			body[SettingsPolicyProperties.Logging.WebServiceSubmitAlertsAuthenticatedURL.ToString()] = config["eventsWebServiceSubmitAlertsAuthenticatedUrl"];

            // Policy
            body[SettingsPolicyProperties.Policy.PolicyWebServiceURL.ToString()] = config["policyWebServiceUrl"];
            body[SettingsPolicyProperties.Policy.PolicyWebServiceGetMachinePolicyURL.ToString()] = config["policyWebServiceGetMachinePolicyUrl"];
            body[SettingsPolicyProperties.Policy.PolicyWebServiceGetUserPolicyURL.ToString()] = config["policyWebServiceGetUserPolicyUrl"];
            body[SettingsPolicyProperties.Policy.PolicyWebServiceGetMachinePolicyAuthenticatedURL.ToString()] = config["policyWebServiceGetMachinePolicyAuthenticatedUrl"];
            body[SettingsPolicyProperties.Policy.PolicyWebServiceGetUserPolicyAuthenticatedURL.ToString()] = config["policyWebServiceGetUserPolicyAuthenticatedUrl"];
            body[SettingsPolicyProperties.Policy.PolicyWebServiceCert.ToString()] = config["policyWebServiceCert"];

            // Authentication
            body[SettingsPolicyProperties.Authentication.AuthenticationWebServiceURL.ToString()] = config["authenticationWebServiceUrl"];
            body[SettingsPolicyProperties.Authentication.AuthenticationWebServiceRegisterMachineURL.ToString()] = config["authenticationWebServiceRegisterMachineUrl"];
            body[SettingsPolicyProperties.Authentication.AuthenticationWebServiceRegisterUserURL.ToString()] = config["authenticationWebServiceRegisterUserUrl"];
            body[SettingsPolicyProperties.Authentication.AuthenticationWebServiceUpdateMachineIDURL.ToString()] = config["authenticationWebServiceUpdateMachineIDUrl"];
            body[SettingsPolicyProperties.Authentication.AuthenticationWebServiceCert.ToString()] = config["authenticationWebServiceCert"];

            // Secret Exchange
            body[SettingsPolicyProperties.SecretExchange.SecretWebServiceURL.ToString()] = config["secretWebServiceUrl"];
            body[SettingsPolicyProperties.SecretExchange.SecretWebServiceGetMachineSecretsURL.ToString()] = config["secretWebServiceGetMachineSecretsUrl"];
            body[SettingsPolicyProperties.SecretExchange.SecretWebServiceGetUserSecretsURL.ToString()] = config["secretWebServiceGetUserSecretsUrl"];
            body[SettingsPolicyProperties.SecretExchange.SecretWebServiceInsertMachineSecretURL.ToString()] = config["secretWebServiceInsertMachineSecretUrl"];
            body[SettingsPolicyProperties.SecretExchange.SecretWebServiceInsertUserSecretURL.ToString()] = config["secretWebServiceInsertUserSecretUrl"];
            body[SettingsPolicyProperties.SecretExchange.SecretWebServiceRemoveAllMachineSecretsURL.ToString()] = config["secretWebServiceRemoveAllMachineSecretsUrl"];
            body[SettingsPolicyProperties.SecretExchange.SecretWebServiceRemoveAllUserSecretsURL.ToString()] = config["secretWebServiceRemoveAllUserSecretsUrl"];
            body[SettingsPolicyProperties.SecretExchange.SecretWebServiceRemoveMachineSecretsURL.ToString()] = config["secretWebServiceRemoveMachineSecretsUrl"];
            body[SettingsPolicyProperties.SecretExchange.SecretWebServiceRemoveUserSecretsURL.ToString()] = config["secretWebServiceRemoveUserSecretsUrl"];
            body[SettingsPolicyProperties.SecretExchange.SecretWebServiceCert.ToString()] = config["secretWebServiceCert"];

            // Read through the ConfigItems constant and copied without a cast.
            body[SettingsPolicyProperties.NetworkPrinters.NonSpoolingSecurityDecision.ToString()] = config[ConfigItems.NonSpoolingNetworkPrinterSecurityActionString];
           
		// DirectoryProvider -- convert DirectoryProviderType to DirectoryProviders for policy settings publish file
            DirectoryProviderType DirProviderType = DirectoryProviderConfig.GetDirectoryProviderType((string)
                config[ConfigItems.DirectoryProviderConfig]);

            // Maps the configuration's provider type to the enum used in the settings body. Only
            // ActiveDirectory and eDirectory are accepted. Any other type throws ArgumentException
            // naming the type, before the body reaches config and before the protector body
            // changes, so nothing is stored for this policy.
            DirectoryProviders TempDirProvider;
            if (DirProviderType == DirectoryProviderType.ActiveDirectory)
            {
                TempDirProvider = DirectoryProviders.ActiveDirectory;
            }
            else if (DirProviderType == DirectoryProviderType.eDirectory)
            {
                TempDirProvider = DirectoryProviders.eDirectory;
            }
            else
            {
                throw new ArgumentException(String.Format(
                                                "Unsupported directory provider: {0}",
                                                DirProviderType.ToString()));
            }
            // Stored as the enum name text, for example "ActiveDirectory".
            body[SettingsPolicyProperties.DirectoryProvider.DirectoryProvider.ToString()] = TempDirProvider.ToString();

            // Defaults to false when the item is absent, so the protector changes below run unless
            // publishSettings is explicitly true.
            bool publishSettings = false;

            if (config.HasItem(ConfigItems.PublishSettingsBoolean))
            {
                publishSettings = (bool) config[ConfigItems.PublishSettingsBoolean];
            }

            if (false == publishSettings)
            {
                // When this returns null, the licence changes and the protector rebuild are
                // skipped, but the settings body is still stored below.
                SecurityPolicyFormatter policyBody = PublishSinkUtils.GetPolicyBody(policy);
                if (policyBody != null)
                {
                    // Read through the ConfigItems constant, so the item must exist as a boxed
                    // bool.
                    policyBody.SetSecurityPropertyValue(SecurityPolicyFormatter.SecurityProperties.InternalHardDiskEncryptionEnabled,
                                            new BooleanPropertyValue(
                                                (bool)
                                                config[
                                                    ConfigItems.
                                                        HardDiskEncryptionEnabledBoolean]));

                    // Licence flags are read under keys from GetConfigLicensingEntry, for example
                    // "MediaEncryption_Status", and each must exist as a boxed bool.
                    bool mediaEncryptionLicensed = (bool)
                                               (config[GetConfigLicensingEntry(ApplicationFeatures.MediaEncryption)]);
                    // Without a media encryption licence, every Encrypt setting is turned into
                    // Allow. With the licence, the device encryption type is set to
                    // VirtualVolumeEncryption instead.
                    if (false == mediaEncryptionLicensed)
                    {
                        RemoveEncryptionSettingsFromPolicy_(policyBody);
                    }
                    else
                    {
                        policyBody.SetSecurityPropertyValue(SecurityPolicyFormatter.SecurityProperties.DOKEncryptionType,
                                                new EnumPropertyValue(
                                                    SecurityPolicyFormatter.EncryptionTypes.
                                                        VirtualVolumeEncryption));
                    }
                    bool antiVirusLicensed = (bool)
                                             (config[GetConfigLicensingEntry(ApplicationFeatures.AntiVirus)]);
                    // Without an antivirus licence, the scan mode becomes Block and the settings
                    // body gets AllowDeviceReintroduction as "True", the text of true.ToString().
                    if (false == antiVirusLicensed)
                    {
                        policyBody.SetAntiVirusScanMode(SecurityActions.Block);
                        body[SettingsPolicyProperties.MediaEncryption.AllowDeviceReintroduction.ToString()] = true.ToString();
                    }

                    bool redirectedStorageLicensed = (bool)
                                                     (config[GetConfigLicensingEntry(ApplicationFeatures.RedirectedStorage)]);
                    // Without a redirected storage licence, the Redirected group is allowed and
                    // its activity logging is set to Ignore.
                    if (false == redirectedStorageLicensed)
                    {
                        policyBody.SetSecurityOfBuiltinStorageDeviceGroup(BuiltinStorageDeviceGroups.Redirected,
                                                              SecurityActions.Allow);
                        policyBody.SetLoggingOfStorageDevicesActivity(BuiltinStorageDeviceGroups.Redirected, EventActions.Ignore);
                    }
                    // Definitions already in the "$$$protector" body, appended again after the
                    // adjusted policy body.
                    IDictionary<string, PolicyDefinition> protectors =
                        policy.GetBody("$$$protector").Definitions;


                    // Rebuilds the protector body as text: policyBody's text first, then each
                    // definition's text in the dictionary's enumeration order, with no separator
                    // added. SetBody then replaces the body with this text under
                    // ProtectorPolicyBody.Version.
                    StringBuilder protectorPolicyBodyStringBuilder = new StringBuilder();
                    protectorPolicyBodyStringBuilder.Append(policyBody.ToString());
                    foreach (PolicyDefinition protector in protectors.Values)
                    {
                        protectorPolicyBodyStringBuilder.Append(protector.ToString());
                    }
                    policy.SetBody("$$$protector",
                            new ProtectorPolicyBody(
                                protectorPolicyBodyStringBuilder.ToString()),
                            ProtectorPolicyBody.Version);
                }
            }

            //if we're a global settings policy publish the metadata for the classification rules
            if (null != policy.GetBody("$$$settings") &&
                DlpPolicyUtils.CompareIds(policy.Id, Caltavex.Common.Policy.ReservedPolicyIds.ReservedIds.GlobalSettingsPolicy))
            {
                // Reached only when the policy carries a "$$$settings" body and its Id matches the
                // reserved global settings id. Only then is the metadata fetched, possibly over
                // several data source calls, and the body stored on the policy. For every other
                // policy, the body goes only to config.
                body[SettingsPolicyProperties.ContentInspection.
                    UserVisibleClassificationRulesMetadata.ToString()] =
                    GetUserVisibleClassificationRulesMetadata_();
                policy.SetBody("$$$settings", body,
                               SettingsPolicyBody.Version);
            }

            // The write of the serialized body is bracketed by the configuration's modification
            // lock. An exception anywhere earlier in this method leaves the cached body as it was.
            config.AcquireModificationLock();

            // Stored as text so that the next ConfigurePolicy_ call, for example for the next
            // policy in Publish, parses it back at the top of this method.
            config[ConfigItems.GlobalPolicyBodyString] = body.ToString();

            config.ReleaseModificationLock();
        }

        /// <summary>
        /// Replaces Encrypt with Allow on the Removable, CdDvd and External groups and on every
        /// custom group. Groups with any other action are left as they are; for example, Block
        /// stays Block.
        /// </summary>
        private static void RemoveEncryptionSettingsFromPolicy_(SecurityPolicyFormatter policyBody)
        {
            SecurityActions value =
                policyBody.GetSecurityOfBuiltinStorageDeviceGroup(BuiltinStorageDeviceGroups.Removable);
            if (SecurityActions.Encrypt == value)
            {
                policyBody.SetSecurityOfBuiltinStorageDeviceGroup(BuiltinStorageDeviceGroups.Removable,
                                                    SecurityActions.Allow);
            }
            value = policyBody.GetSecurityOfBuiltinStorageDeviceGroup(BuiltinStorageDeviceGroups.CdDvd);
            if (SecurityActions.Encrypt == value)
            {
                policyBody.SetSecurityOfBuiltinStorageDeviceGroup(BuiltinStorageDeviceGroups.CdDvd, SecurityActions.Allow);
            }
            value = policyBody.GetSecurityOfBuiltinStorageDeviceGroup(BuiltinStorageDeviceGroups.External);
            if (SecurityActions.Encrypt == value)
            {
                policyBody.SetSecurityOfBuiltinStorageDeviceGroup(BuiltinStorageDeviceGroups.External,
                                                    SecurityActions.Allow);
            }
            // Custom groups are read and updated through their Name, one at a time.
            CustomGroup[] cgroups = policyBody.GetAllCustomStorageDeviceGroups();
            foreach (CustomGroup cgroup in cgroups)
            {
                if (SecurityActions.Encrypt == policyBody.GetSecurityOfCustomStorageDeviceGroup(cgroup.Name))
                {
                    policyBody.SetSecurityOfCustomStorageDeviceGroup(cgroup.Name, SecurityActions.Allow);
                }
            }
            // Both encryption features are switched off even when no group had Encrypt.
            policyBody.SetSecurityPropertyValue(SecurityPolicyFormatter.SecurityProperties.EnableEncryptDevices,
                                    new BooleanPropertyValue(false));
            policyBody.SetSecurityPropertyValue(SecurityPolicyFormatter.SecurityProperties.EnableCreateEncryptedVolumes,
                                    new BooleanPropertyValue(false));
        }

        //we construct a list of all user visible rules (ignoring rules that don't have def items attached to them)
        //and encode their metadata to an XML to be added to the policy
        private string GetUserVisibleClassificationRulesMetadata_()
        {
            // Set by each GetAllDefItems call; the loop requests again while this reports more
            // items.
            bool moreDefItems = false;
            uint allDefItemsLastId = 0;
            // Passed with every request alongside the fixed 10000; it starts at 0 and rises by one
            // per call.
            uint currentChunkIterator = 0;
            List<ClassificationRule> visibleRules = new List<ClassificationRule>();
            // The do-while makes at least one request even when the source holds no rules. For
            // example, if two calls report more items and the third does not, three requests are
            // made with counters 0, 1 and 2.
            do
            {
                IList<DefItem> defItems =
                    defDataSource_.GetAllDefItems(ReservedDefinitions.ClassificationRules, 10000,
                                                  currentChunkIterator, null, false, true, true, null,
                                                  out moreDefItems, out allDefItemsLastId);
                currentChunkIterator++;
                foreach (DefItem defItem in defItems)
                {
                    // Each item is wrapped as a ClassificationRule, and only rules whose
                    // UserVisible is true are kept, in retrieval order.
                    ClassificationRule rule = new ClassificationRule(defItem);
                    if (rule.UserVisible)
                    {
                        visibleRules.Add(rule);
                    }
                }

            } while (moreDefItems == true);
            
            // All kept rules are encoded together once the loop ends; with no visible rules, an
            // empty list is passed.
            return ClassificationRule.GenerateMetadata(visibleRules);
        }
    }
}
