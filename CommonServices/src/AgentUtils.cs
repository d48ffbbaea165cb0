/*
 * Static helpers for the agent's file locations, machine-wide registry settings, tracer and
 * repository creation, and policy summaries. Registry key paths and the data folder are built
 * once, on first use of the class, from branding text passed through
 * AgentEnvironmentUtils.AdaptPath. Every registry read or write goes through the private helpers
 * under HKEY_LOCAL_MACHINE, which return a default when a key or value is absent. Folder getters
 * combine the cached data folder with fixed subfolder names. The policy region turns a repository
 * into an XML listing of the policies that apply to each security feature.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Collections.Generic;
using Caltavex.Common.Domain;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.Events;
using Caltavex.Utils;

using Caltavex.Utils.Config;
using Caltavex.Utils.Crypto;
using Caltavex.Utils.Trace;
using Caltavex.Common.Agent;
using Caltavex.Utils.Resources;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Utils.WinOS;
using packetVersion_ = System.UInt32;
using macVersion_ = System.UInt64;
using Caltavex.Utils.Xml;

namespace Caltavex
{
    /// <summary>
    /// Static class
    /// </summary>
    public static class AgentUtils
    {
        #region Constants

        public const string ALL_DATA_CLASSIFICATION_NAME = "All Data";
        public const long ALL_DATA_CLASSIFICATION_ID = 0;

        private const string CLIENT_FOLDER_NAME = "info";
        private const string QUARANTINE_FOLDER_NAME = "Quarantine";
        private const string POLICIES_FOLDER_NAME = "Policies";
        private const string SDPAGENT_REG_NAME = "DebugSDPAgent";
        private const string RESOLVE_APPS_REG_NAME = "ResolveNewApplications";
        private const string CURRENT_FILE_SCANNED_NAME = "DiscoveryCurrentFileScanned";
        private const string DISCOVERER_ACTIVE_NAME = "DA";
        private const string DUPLICATE_MESSAGE_LIFE_DURATION_REG_NAME = "DuplicateMessageLifeDuration";
        private const string DB_PASSWORD_REG_NAME = "dbKey";
        private const string PROTECTOR_REG_KEY_NAME = "Protector";
        private const string INPUT_REG_KEY_NAME = "Input";
        private const string DUMP_POLICY_REG_NAME = "DumpPolicy";
        private const string INSTALL_DIR_REG_NAME = "InstallDir";
        private const string INSTALL_DIR32_REG_NAME = "InstallDir32";
        private const string DEBUG_USER_NAME_REG_NAME = "DebugUsername";
        private const string POLICY_SERVER_OVERRIDE_REG_NAME = "PSUrl";

        private const int DEFAULT_DUPLICATE_MESSAGE_LIFE_DURATION = 30;

        /// <summary>
        /// Static readonly paths are evaluated once, at type initialization, so branding or
        /// environment changes after first use are not seen; an exception here surfaces as
        /// TypeInitializationException on any member access.
        /// </summary>
        private static readonly string DATA_PROTECTION_AGENT_REG_KEY =
            AgentEnvironmentUtils.AdaptPath(
            Path.Combine(@"SOFTWARE\" + BrandingUtils.GetText("COMPANY_NAME"), ClientConstants.DataProtectionAgentKey));

        private static readonly string APP_DATA_PATH =
            AgentEnvironmentUtils.AdaptPath(BrandingUtils.GetApplicationDataFolder());

        private static readonly string PROTECTOR_INPUT_REG_KEY =
            AgentEnvironmentUtils.AdaptPath(
            Path.Combine(@"SOFTWARE\" + BrandingUtils.GetText("COMPANY_NAME"), Path.Combine(PROTECTOR_REG_KEY_NAME, INPUT_REG_KEY_NAME)));

        private static readonly string PROTECTOR_REG_KEY =
            AgentEnvironmentUtils.AdaptPath(
            Path.Combine(@"SOFTWARE\" + BrandingUtils.GetText("COMPANY_NAME"), PROTECTOR_REG_KEY_NAME));

        #endregion

        public static void GetAgentBuildInfo(out string majorMinor, out string build)
        {
            AssemblyVersions.ParseVersion(AssemblyVersions.APPLICATION_VERSION, out majorMinor, out build);
        }

        public static AgentTypes GetAgentType()
        {
            // Any failure while detecting the OS family yields Unknown instead of propagating, so
            // callers always get a value.
            try
            {
                OSFamilies osFamily = EnvironmentUtils.GetOSFamily();
                switch (osFamily)
                {
                    case OSFamilies.Windows:
                        {
                            return AgentTypes.Windows;
                        }
                    case OSFamilies.Mac:
                        {
                            return AgentTypes.Mac;
                        }
                    default:
                        {
                            return AgentTypes.Unknown;
                        }
                }
            }
            catch
            {
                return AgentTypes.Unknown;
            }
        }

        /// <summary>
        /// Machine view: no user is consulted, so each feature reports only its shared policies.
        /// </summary>
        public static string GetMachinePoliciesString(IReadOnlyPolicyRepository repository)
        {
            return GetPoliciesString_(repository, null, true);
        }

        /// <summary>
        /// User view: for each feature the user's own policies are listed, and shared ones only
        /// where the user has none.
        /// </summary>
        public static string GetEffectivePoliciesString(IReadOnlyPolicyRepository repository, string userName)
        {
            return GetPoliciesString_(repository, userName, false);
        }

        public static string GetFileBasedClientPath()
        {
            return Path.Combine(GetApplicationDataFolder(), CLIENT_FOLDER_NAME);
        }

        public static string GetQuarantinePath()
        {
            return Path.Combine(GetApplicationDataFolder(), QUARANTINE_FOLDER_NAME);
        }

        public static string GetDataProtectionAgentFolder()
        {
            return Path.Combine(GetApplicationDataFolder(), BrandingUtils.GetText("PRODUCT_NAME"));
        }

        public static string GetPoliciesFolder()
        {
            return Path.Combine(GetApplicationDataFolder(), POLICIES_FOLDER_NAME);
        }

        /// <summary>
        /// A missing key or value gives an empty string, because Convert.ToString of a null object
        /// returns String.Empty.
        /// </summary>
        public static string GetInstallationFolder()
        {
            return Convert.ToString(GetRegValue_(PROTECTOR_REG_KEY, INSTALL_DIR_REG_NAME));
        }

        public static string GetInstallationFolder32Bit()
        {
            return Convert.ToString(GetRegValue_(PROTECTOR_REG_KEY, INSTALL_DIR32_REG_NAME));
        }

        /// <summary>
        /// A missing value converts to 0, so the flag is on only when the stored number is exactly
        /// 1; a non-numeric string value throws FormatException.
        /// </summary>
        public static bool IsDebugSDPAgentSet()
        {
            return Convert.ToInt32(GetRegValue_(DATA_PROTECTION_AGENT_REG_KEY, SDPAGENT_REG_NAME)) == 1;
        }

        public static bool IsDebugSDPAgentSetOnUser(string username)
        {
            // Matches case-insensitively by substring: with DebugUsername set to ADMIN, a username
            // of DOMAIN\admin2 matches. An unset or empty value, a null username, or any exception
            // while reading all yield false.
            try
            {
                string debugUser = GetRegValue_(DATA_PROTECTION_AGENT_REG_KEY, DEBUG_USER_NAME_REG_NAME, String.Empty).ToString();

                if (String.Empty != debugUser)
                {
                    return (username.ToUpper().Contains(debugUser.ToUpper()));
                }
                else
                {
                    return false;
                }


            }
            catch (Exception e)
            {
                return false;
            }
        }

        public static bool IsResolveNewApplicationsSet()
        {
            return Convert.ToInt32(GetRegValue_(DATA_PROTECTION_AGENT_REG_KEY, RESOLVE_APPS_REG_NAME)) == 1;
        }

        /// <summary>
        /// Any nonzero DumpPolicy value turns this on, unlike the flags above that need exactly 1;
        /// an absent value reads as 0, so false.
        /// </summary>
        public static bool IsOutputPolicies()
        {
            return !(Convert.ToInt32(GetRegValue_(PROTECTOR_INPUT_REG_KEY, DUMP_POLICY_REG_NAME)) == 0);
        }

        public static string GetPolicyServerOverrideURL()
        {
            return Convert.ToString(GetRegValue_(PROTECTOR_INPUT_REG_KEY, POLICY_SERVER_OVERRIDE_REG_NAME));
        }

        /// <summary>
        /// Goes through CreateSubKey, so the Protector\Input key is created if missing. The delete
        /// below removes only the value and is silent when the key or value is absent.
        /// </summary>
        public static void SetPolicyServerOverrideURL(string url)
        {
            SetRegValue_(PROTECTOR_INPUT_REG_KEY, POLICY_SERVER_OVERRIDE_REG_NAME, RegistryValueKind.String, url);
        }

        public static void DeletePolicyServerOverrideURL()
        {
            DeleteRegValue_(PROTECTOR_INPUT_REG_KEY, POLICY_SERVER_OVERRIDE_REG_NAME);
        }

        /// <summary>
        /// Returns 30 when the key or value is missing; a stored value that is negative or not
        /// numeric makes Convert.ToUInt32 throw.
        /// </summary>
        public static uint GetDuplicateMessageLifeDuration()
        {
            return Convert.ToUInt32(GetRegValue_(DATA_PROTECTION_AGENT_REG_KEY,
                DUPLICATE_MESSAGE_LIFE_DURATION_REG_NAME, DEFAULT_DUPLICATE_MESSAGE_LIFE_DURATION));
        }

        public static string GetCurrentDiscoveryFileScanned()
        {

            return Convert.ToString(GetRegValue_(
                DATA_PROTECTION_AGENT_REG_KEY, CURRENT_FILE_SCANNED_NAME));

        }

        public static void SetCurrentDiscoveryFileScanned(string path)
        {
            SetRegValue_(DATA_PROTECTION_AGENT_REG_KEY, CURRENT_FILE_SCANNED_NAME,
                RegistryValueKind.String, path);
        }

        public static void SetDiscovererActive(bool active)
        {
            SetRegValue_(DATA_PROTECTION_AGENT_REG_KEY, DISCOVERER_ACTIVE_NAME,
                RegistryValueKind.DWord, Convert.ToInt32(active));
        }

        /// <summary>
        /// Returns null when the key or value is missing; a value stored with a non-binary kind
        /// makes the cast throw InvalidCastException. The setter passes flush, so the key is
        /// written to disk before it returns.
        /// </summary>
        public static byte[] GetDbPasswordFromRegistry()
        {
            return (byte[])GetRegValue_(DATA_PROTECTION_AGENT_REG_KEY, DB_PASSWORD_REG_NAME);
        }

        public static void SetDbPasswordToRegistry(byte[] password)
        {
            SetRegValue_(DATA_PROTECTION_AGENT_REG_KEY, DB_PASSWORD_REG_NAME, RegistryValueKind.Binary, password, true);
        }

        public static string GetApplicationDataFolder()
        {
            return APP_DATA_PATH;
        }

                /// <summary>
                /// Unlike the other keys here, this path comes from PublishConstants and is adapted
                /// on every call rather than cached.
                /// </summary>
                public static string GetPortAndDevicePoliciesRegKey()
        {
            string path = PublishConstants.RegistryKeys.AgentWritePoliciesSubKeyPath;
            return AgentEnvironmentUtils.AdaptPath(path);
        }


        public static string GetPluginManagerRegKey()
        {
            return Path.Combine(DATA_PROTECTION_AGENT_REG_KEY, "PluginManager");
        }

        /// <summary>
        /// A missing DirectoryProvider entry means false; otherwise the configured text must equal
        /// the enum member name eDirectory exactly, case included.
        /// </summary>
        public static bool IsNovell(IConfiguration config)
        {
            if (!config.HasItem(AgentConfigurationKeys.DirectoryProvider))
            {
                return false;
            }

            var directoryProvider = Convert.ToString(config[AgentConfigurationKeys.DirectoryProvider]);
            return DirectoryProviders.eDirectory.ToString() == directoryProvider;
        }

        /// <summary>
        /// Builds one entry per visible policy, each tagged with the given feature and type.
        /// Policies whose PolicyVisibility is false are skipped, and a null list throws.
        /// </summary>
        public static List<EffectivePolicyInfo> GetEffectivePolicyList(
            IList<Caltavex.Common.Policy.DlpPolicy> effectivePolicies, string feature, PolicyTypes type)
        {
            var rv = new List<EffectivePolicyInfo>();

            foreach (Caltavex.Common.Policy.DlpPolicy policy in effectivePolicies)
            {
                if ( !policy.PolicyVisibility )
                    continue;

                rv.Add(new EffectivePolicyInfo(feature,
                    policy.Name, policy.Revision, type));
            }

            return rv;
        }

        public static Tracer CreateTracer(string name)
        {
            // The session id is placed in the factory's global context before configuration; on
            // non-Windows systems it is the string 0.
            TracerFactory.GlobalContext["SessionID"] = (EnvironmentUtils.IsWindows()) 
                ? WinEnvUtils.GetCurrentWindowsSessionId().ToString() : "0";
            string bootstrapConfigPath = Path.Combine(
                AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "AgentConfig.xml");

            // Runs on every CreateTracer call, so each call reloads AgentConfig.xml from the
            // application base folder.
            TracerFactory.Configure(bootstrapConfigPath, true);

            return TracerFactory.GetTracer(name);
        }



        public static IRawBytesRepository CreateRawBytesRepository()
        {
            return new RawBytesFSRepository(
                Path.Combine(
                    AppDomain.CurrentDomain.SetupInformation.ApplicationBase, RepositoriesConsts.RawBytesTempDir));
        }

        #region Registry Utils

        /// <summary>
        /// The null default means callers that convert the result get 0 or an empty string for a
        /// missing value.
        /// </summary>
        private static object GetRegValue_(string key, string name)
        {
            return GetRegValue_(key, name, null);
        }

        private static object GetRegValue_(string key, string name, object defaultValue)
        {
            // Opens the key read-only; a missing key returns the default without throwing, and the
            // using block disposes the key even if GetValue throws.
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(key))
            {
                if (regKey == null)
                {
                    return defaultValue;
                }

                object regValue = regKey.GetValue(name, defaultValue);

                regKey.Close();

                return regValue;
            }
        }

        private static void SetRegValue_(string key, string name, RegistryValueKind type, object value)
        {
            SetRegValue_(key, name, type, value, false);
        }

        private static void SetRegValue_(string key, string name, RegistryValueKind type, object value, bool flush)
        {
            // CreateSubKey opens the key writable and creates any missing part of the path; a null
            // result becomes a plain Exception naming the key. Writing under HKEY_LOCAL_MACHINE
            // needs sufficient rights, or the registry call throws.
            using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(key))
            {
                if (regKey == null)
                {
                    throw new Exception("Failed to create subkey: " + key);
                }
                regKey.SetValue(name, value, type);
                // Flush blocks until the key's data is on disk; only the database password write
                // asks for it.
                if (flush)
                {
                    // Forcing flushing the registry key
                    regKey.Flush();
                }

                regKey.Close();
            }
        }

        private static void DeleteRegValue_(string key, string name)
        {
            // A null or empty name would address the key's default value, so the method returns
            // without touching the registry.
            if (String.IsNullOrEmpty(name))
            {
                return;
            }

            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(key, true))
            {
                if (regKey != null)
                {
                    // Passing false for throwOnMissingValue makes deleting an absent value a
                    // no-op.
                    regKey.DeleteValue(name, false);
                    regKey.Close();
                }
            }
        }

        #endregion

        #region Policy Utils

        private static string GetPoliciesString_(IReadOnlyPolicyRepository repository, string userName, bool onlyMachinePolicies)
        {
            // PoliciesManager collects entries per feature name and is serialized at the end; a
            // feature with no policies in either store adds nothing.
            var pm = new PoliciesManager();
            var names = SecurityFeatures.GetAllNamesToDisplay();

            foreach (var name in names)
            {
                // Starts as MachineSharedPolicy, but in machine mode relevantPolicies stays null,
                // so the shared lookup below always runs and the type becomes Shared.
                PolicyTypes policyType = PolicyTypes.MachineSharedPolicy;
                IList<DlpPolicy> relevantPolicies = null;
                if (!onlyMachinePolicies)
                {
                    policyType = PolicyTypes.UserSpecificPolicy;

                    //lets see if the user gets this policy
                    relevantPolicies = repository.GetPolicies(
                        StorageType.Specific, userName, name, false);
                }

                if (relevantPolicies == null ||
                    relevantPolicies.Count == 0)
                {
                    //if this is the case, look for that policy in the
                    //shared policies. If it's still not there, it stays null
                    relevantPolicies = repository.GetPolicies(StorageType.Shared, null, name, false);
                    policyType = PolicyTypes.Shared;
                }

                if (relevantPolicies != null)
                {
                    foreach (var policy in relevantPolicies)
                    {
                        //Deleted policies may still arrive as an empty virtual policy;
                        //they are filtered out here
                        if (DlpPolicyUtils.CompareIds(
                            policy.Id,
                            ReservedPolicyIds.ReservedIds.DLP_VIRTUAL_POLICY_ID))
                        {
                            continue;
                        }
                        pm.AddPolicy(name, policy.Name, policy.Revision, policyType);
                    }
                }
            }
            return pm.ToXml();
        }

        #endregion

        /// <summary>
        /// Reposiotries constats
        /// </summary>
        public static class RepositoriesConsts
        {
            /// <summary>
            /// temporary dir
            /// </summary>
            public const string RawBytesTempDir = "temp";
        }
    }
}
