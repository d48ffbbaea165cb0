/*
 * Keeps named ImportSettings and is always seeded with one entry under the reserved key "general",
 * built from the given default action. GetSettings returns null for an unknown key. SetSettings
 * adds or replaces any other key but refuses the reserved one, so GeneralSettings keeps the
 * instance made at construction. After deserialization the whole map, including the general entry,
 * comes from the stream.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Caltavex.Common.Policy
{
    [Serializable]
    public class ImportSettingsMap : ISerializable
    {
        private const string GeneralSettingsName = "general";

        private Dictionary<string, ImportSettings> settingsMap_;

        private ImportSettingsMap(ImportUIResults generalSettingsDefaultAction)
        {
            // A capacity of 1 fits the single general entry added here; the dictionary grows as
            // other keys are added.
            settingsMap_ = new Dictionary<string, ImportSettings>(1);
            settingsMap_.Add(GeneralSettingsName, ImportSettings.CreateImportSettings(generalSettingsDefaultAction));
        }

        public static ImportSettingsMap CreateImportSettingsMap(ImportUIResults generalSettingsDefaultAction)
        {
            return new ImportSettingsMap(generalSettingsDefaultAction);
        }

        public ImportSettings GeneralSettings
        {
            get { return settingsMap_[GeneralSettingsName]; }
        }

        public ImportSettings GetSettings(string settingsKey)
        {
            // ContainsKey throws on a null key, so a null settingsKey raises an exception rather
            // than returning null.
            if (settingsMap_.ContainsKey(settingsKey))
                return settingsMap_[settingsKey];

            return null;
        }

        public void SetSettings(string settingsKey, ImportSettings settings)
        {
            if (settingsKey == GeneralSettingsName)
                throw new ArgumentException("The settings key cannot be the same as the general settings key", "settingsKey");

            this.settingsMap_[settingsKey] = settings;
        }

        #region ISerializable Members

        public ImportSettingsMap(SerializationInfo info, StreamingContext context)
        {
            this.settingsMap_ = (Dictionary<string, ImportSettings>)info.GetValue("_settingsMap",
                                                                                typeof(Dictionary<string, ImportSettings>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_settingsMap", this.settingsMap_);
        }

        #endregion
    }
}
