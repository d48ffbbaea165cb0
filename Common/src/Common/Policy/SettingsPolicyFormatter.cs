using System;
using System.Collections;

namespace Caltavex.Common.Policy
{
    /// <summary>
    /// Reads the global settings of a legacy global policy by the names the settings policy gives
    /// them (SettingsPolicyProperties). The logging, tray icon, file shadowing and content
    /// inspection settings come from the legacy sections of those names; all other settings were
    /// security properties of the legacy policy. A setting the legacy policy lacks reads as null.
    /// </summary>
    public class SettingsPolicyFormatter
    {
        private const string SECURITY = "security";
        private const string LOGGING = "logging";
        private const string FILE_SHADOWING = "fileShadowing";
        private const string CONTENT_INSPECTION = "contentInspection";
        private const string TRAY_ICON = "trayIcon";

        private readonly LegacyUIPolicyFormatter legacyPolicy_;

        public SettingsPolicyFormatter(LegacyUIPolicyFormatter legacyPolicy)
        {
            if (legacyPolicy == null)
            {
                throw new ArgumentNullException("legacyPolicy");
            }
            legacyPolicy_ = legacyPolicy;
        }

        public PropertyValue GetPasswordPropertyValue(SettingsPolicyProperties.Password property)
        {
            return legacyPolicy_.GetPropertyValue(SECURITY, property.ToString());
        }

        public PropertyValue GetPolicyPropertyValue(SettingsPolicyProperties.Policy property)
        {
            return legacyPolicy_.GetPropertyValue(SECURITY, property.ToString());
        }

        public PropertyValue GetStorageEncryptionPropertyValue(SettingsPolicyProperties.StorageEncryption property)
        {
            return legacyPolicy_.GetPropertyValue(SECURITY, property.ToString());
        }

        public PropertyValue GetMediaEncryptionPropertyValue(SettingsPolicyProperties.MediaEncryption property)
        {
            return legacyPolicy_.GetPropertyValue(SECURITY, property.ToString());
        }

        public PropertyValue GetPortsAndDevicesPropertyValue(SettingsPolicyProperties.PortsAndDevices property)
        {
            return legacyPolicy_.GetPropertyValue(SECURITY, property.ToString());
        }

        public PropertyValue GetDirectoryProviderPropertyValue(SettingsPolicyProperties.DirectoryProvider property)
        {
            return legacyPolicy_.GetPropertyValue(SECURITY, property.ToString());
        }

        public PropertyValue GetAuthenticationPropertyValue(SettingsPolicyProperties.Authentication property)
        {
            return legacyPolicy_.GetPropertyValue(SECURITY, property.ToString());
        }

        public PropertyValue GetSecretExchangePropertyValue(SettingsPolicyProperties.SecretExchange property)
        {
            return legacyPolicy_.GetPropertyValue(SECURITY, property.ToString());
        }

        public PropertyValue GetHardDiskEncrypitonPropertyValue(SettingsPolicyProperties.HDEncryption property)
        {
            return legacyPolicy_.GetPropertyValue(SECURITY, property.ToString());
        }

        public PropertyValue GetDataTunnelPropertyValue(SettingsPolicyProperties.DataTunnel property)
        {
            return legacyPolicy_.GetPropertyValue(SECURITY, property.ToString());
        }

        public PropertyValue GetLoggingPropertyValue(SettingsPolicyProperties.Logging property)
        {
            return legacyPolicy_.GetPropertyValue(LOGGING, property.ToString());
        }

        public PropertyValue GetTrayIconPropertyValue(SettingsPolicyProperties.TrayIcon property)
        {
            return legacyPolicy_.GetPropertyValue(TRAY_ICON, property.ToString());
        }

        public PropertyValue GetFileShadowingPropertyValue(string name)
        {
            return legacyPolicy_.GetPropertyValue(FILE_SHADOWING, name);
        }

        public PropertyValue GetContentInspectionPropertyValue(string name)
        {
            return legacyPolicy_.GetPropertyValue(CONTENT_INSPECTION, name);
        }

        /// <summary>The names of the content inspection settings, built-in and custom.</summary>
        public IList GetContentInspectionPropertiesNames()
        {
            return new ArrayList((ICollection)legacyPolicy_.GetPropertyNames(CONTENT_INSPECTION));
        }

        /// <summary>The XPath a custom content inspection setting applies to.</summary>
        public string GetContentInspectionPropertyXPath(string name)
        {
            return legacyPolicy_.GetContentInspectionPropertyXPath(name);
        }

        public string GetApplicationControlConfiguration()
        {
            return legacyPolicy_.GetApplicationControlConfiguration();
        }

        public bool IsClientEventActionConfigured(ClientEvents clientEvent)
        {
            return legacyPolicy_.GetClientEventAction(clientEvent).HasValue;
        }

        /// <summary>The action of a configured client event (see IsClientEventActionConfigured).</summary>
        public EventActions GetClientEventAction(ClientEvents clientEvent)
        {
            return legacyPolicy_.GetClientEventAction(clientEvent).Value;
        }

        public LoggingRestrictions LoggingRestrictions
        {
            get { return legacyPolicy_.GetLoggingRestrictions(); }
        }

        public string GetTrayIconNotificationBubbleText(TrayIconSources source, TrayIconTriggers trigger)
        {
            return legacyPolicy_.GetTrayIconNotificationBubbleText(source, trigger);
        }
    }
}
