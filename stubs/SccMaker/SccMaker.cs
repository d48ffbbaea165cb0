// Stand-in for the management server's client configuration package (ClientConfig.scc). The server
// is not in this tree; an agent's first start takes exactly one *.scc from its policy/ folder
// (002 SQLiteConnectionPoolFactory.PrepareInitialPolicyDB_), moves it to policydb.db, copies its
// datastorage rows into datastorage.db and its keys into the security layer. This command writes
// that package with the agent's own classes: the datastorage rows (version, policyEncryptionKey,
// policySymmetricKey, eventDispatcherRsaConfig, the protector defaults) through DBDataRepository, and the policy tables with
// the global $$$settings policy through DLPPolicyDataSourceDB.
//   mono SccMaker.exe <policy folder> [policy server URL] [server folder] [admin password]
// With a server folder it also writes there what the management server stand-in
// (stubs/ManagementServer) reads: ServerKeys.config, the private halves of the package's keys and
// its symmetric key, and policies/GlobalSettings.xml, the package's settings policy, which the server
// serves on each policy update.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Caltavex.Common.Agent;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.Crypto;
using Caltavex.Utils.DB;
using Caltavex.Utils.DB.SQLite;
using Caltavex.Utils.Trace;

namespace Caltavex.Stubs
{
    public static class SccMaker
    {
        /// <summary>The id by which SettingsController recognises the global settings policy.</summary>
        public const ulong GlobalSettingsPolicyId = 2147482647;

        public const string SccFileName = "ClientConfig.scc";

        /// <summary>The administrator's password the settings carry (suspend, resume), none when null.</summary>
        public static string AdminPassword;

        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 4)
            {
                Console.WriteLine("Usage: SccMaker.exe <policy folder> [policy server URL, default http://localhost:8080] [server folder] [admin password]");
                return -1;
            }
            string server = args.Length > 1 ? args[1].TrimEnd('/') : "http://localhost:8080";
            string path = Path.Combine(args[0], SccFileName);
            AdminPassword = args.Length > 3 ? args[3] : null;
            Make(path, server, args.Length > 2 ? args[2] : null);
            Console.WriteLine("Wrote {0}", path);
            return 0;
        }

        /// <summary>Writes a new package to the path, replacing a file already there.</summary>
        public static void Make(string path, string server)
        {
            Make(path, server, null);
        }

        /// <summary>The package, and with a server folder the server's keys and settings policy there.</summary>
        public static void Make(string path, string server, string serverFolder)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.Delete(path);
            Tracer tracer = TracerFactory.GetTracer(typeof(SccMaker));
            IDBManagerFactory factory = PooledDBManagerFactory.Instance(
                new SQLiteDBProvider(tracer, new DBInfo(string.Empty, path, DBProviders.SQLLite)));

            DBDataRepository repository = new DBDataRepository(factory, tracer);
            repository.StoreData("version", DataRepositoryConsts.SccVersion.ToString(), false);
            // The server keeps the private halves: it signs policies and reads the events.
            using (RSACryptoServiceProvider policyKey = new RSACryptoServiceProvider(2048))
            using (RSACryptoServiceProvider eventsKey = new RSACryptoServiceProvider(2048))
            using (SymmetricAlgorithm policySymmetricKey = CryptoUtils.GetPolicySymmetricAlgorithmProvider())
            {
                repository.StoreData("policyEncryptionKey", policyKey.ToXmlString(false), false);
                repository.StoreData("eventDispatcherRsaConfig", eventsKey.ToXmlString(false), false);
                policySymmetricKey.GenerateKey();
                repository.StoreData("policySymmetricKey", Convert.ToBase64String(policySymmetricKey.Key), false);
                // The protector's defaults, published when no protector policy has come yet.
                string bin = AppDomain.CurrentDomain.BaseDirectory;
                repository.StoreData(DataRepositoryConsts.Keys.DefaultProtectorPolicy, File.ReadAllText(Path.Combine(bin, "DefaultProtectorPolicy.xml")), false);
                repository.StoreData(DataRepositoryConsts.Keys.DefaultProtectorAgentPolicy, File.ReadAllText(Path.Combine(bin, "DefaultProtectorAgentPolicy.xml")), false);
                if (serverFolder != null)
                {
                    ReadWriteMemoryConfiguration serverKeys = new ReadWriteMemoryConfiguration();
                    serverKeys.AcquireModificationLock();
                    serverKeys["policyEncryptionKey"] = policyKey.ToXmlString(true);
                    serverKeys["eventDispatcherRsaConfig"] = eventsKey.ToXmlString(true);
                    serverKeys["policySymmetricKey"] = Convert.ToBase64String(policySymmetricKey.Key);
                    serverKeys.ReleaseModificationLock();
                    Directory.CreateDirectory(Path.Combine(serverFolder, "policies"));
                    File.WriteAllText(Path.Combine(serverFolder, "ServerKeys.config"), ConfigurationUtils.WriteToString(serverKeys));
                    File.WriteAllText(Path.Combine(serverFolder, "policies", "GlobalSettings.xml"), GlobalSettingsPolicy(server).ToString(false, true));
                }
            }

            DLPPolicyDataSourceDB policies = new DLPPolicyDataSourceDB(factory, repository, tracer);
            if (policies.CommitPoliciesAndDefinitions(new MachinePolicies(GlobalSettingsPolicy(server)), null) == null)
            {
                throw new InvalidOperationException("The settings policy was not written; see the trace log");
            }
            policies.Dispose();
        }

        /// <summary>The global settings the agent reads from its merged $$$settings policies.</summary>
        public static DlpPolicy GlobalSettingsPolicy(string server)
        {
            SettingsPolicyBody settings = new SettingsPolicyBody();
            settings[SettingsPolicyProperties.Policy.PolicyWebServiceURL.ToString()] = server + "/PolicyWebService.asmx";
            settings[SettingsPolicyProperties.Policy.PolicyRefreshInterval.ToString()] = TimeSpan.FromHours(1).Ticks;
            settings[SettingsPolicyProperties.Policy.PolicyRefreshRetryInterval.ToString()] = TimeSpan.FromMinutes(5).Ticks;
            settings[SettingsPolicyProperties.DataTunnel.ServerHostNames.ToString()] = server + "/DataTunnel";
            settings[SettingsPolicyProperties.Logging.SubmitEventsToWebService.ToString()] = true;
            settings[SettingsPolicyProperties.Logging.SubmitEventsToSharedFolder.ToString()] = false;
            settings[SettingsPolicyProperties.Logging.SendLogsImmediately.ToString()] = false;
            settings[SettingsPolicyProperties.Logging.LogInterval.ToString()] = TimeSpan.FromMinutes(5).Ticks;
            settings[SettingsPolicyProperties.Logging.TransmittedDictionarySize.ToString()] = 10L * 1024 * 1024;
            settings[SettingsPolicyProperties.Logging.LoggingRestrictions.ToString()] =
                new LoggingRestrictions(false, true, true, new ScheduleTime(0, 0), new ScheduleTime(0, 0), 0).ToString();
            settings[SettingsPolicyProperties.TrayIcon.TrayIconVisibility.ToString()] = SettingsPolicyProperties.TrayIconVisibility.Full;
            settings[SettingsPolicyProperties.DirectoryProvider.DirectoryProvider.ToString()] = DirectoryProviders.ActiveDirectory.ToString();
            settings[SettingsPolicyProperties.Logging.WebServiceURL.ToString()] = server + "/LoggingWebService.asmx";
            settings[SettingsPolicyProperties.Logging.PublicRsaConfig.ToString()] = string.Empty;
            settings[SettingsPolicyProperties.PortsAndDevices.IgnorePS2KeyLoggers.ToString()] = false;
            // The inspection engine's items (DataInspector, ApplicationManager) and the publish chain's (TranslationSink).
            settings[SettingsPolicyProperties.ContentInspection.ContentInspectionEnabled.ToString()] = true;
            settings[SettingsPolicyProperties.ContentInspection.MaxTextSizeToInspectInKB.ToString()] = "1024";
            settings[SettingsPolicyProperties.NetworkPrinters.NonSpoolingSecurityDecision.ToString()] = SecurityActions.Block.ToString();
            settings[SettingsPolicyProperties.ContentInspection.SensitivityLevelsConfig.ToString()] =
                "<SensitivityLevelsConfig mode=\"Basic\"><ClassificationNameToken>%c</ClassificationNameToken><SensitivityLevelToken>%s</SensitivityLevelToken>" +
                "<OpeningAsciiCharacter>91</OpeningAsciiCharacter><ClosingAsciiCharacter>93</ClosingAsciiCharacter><BasicTemplate><DataLabelTemplate /></BasicTemplate></SensitivityLevelsConfig>";
            settings[SettingsPolicyProperties.ContentInspection.CloudStorageWhitelistRegex.ToString()] = "^$";
            settings[SettingsPolicyProperties.ScheduledTasks.FoldersCleanUpTaskSchedule.ToString()] = "<schedule period=\"1.00:00:00\"/>";
            settings[SettingsPolicyProperties.ScheduledTasks.ApplicationManagerCacheCleanUpTaskSchedule.ToString()] = "<schedule period=\"1.00:00:00\"/>";
            settings[SettingsPolicyProperties.FileShadowing.FileShadowingFileCacheFallbackAction.ToString()] =
                SettingsPolicyProperties.FileCacheFallbackAction.BlockFileTransfer;
            settings[SettingsPolicyProperties.FileShadowing.FileShadowingMaxFileSize.ToString()] = "10";
            settings[SettingsPolicyProperties.FileShadowing.FileShadowingMaxFileSizeUnits.ToString()] = SettingsPolicyProperties.SizeUnit.Mb;
            settings[SettingsPolicyProperties.FileShadowing.FileShadowingFileEncoding.ToString()] = SettingsPolicyProperties.FileShadowingFileEncoding.Plain;
            if (AdminPassword != null)
            {
                settings[SettingsPolicyProperties.Password.AdminPassword.ToString()] = AdminPassword;
            }
            settings["ServerCertificate"] = "Not_Applicable";
            settings["ServerCertificateThumbPrint"] = "Not_Applicable";

            // The Message Center's window templates (019's format) for the agent's admin messages.
            PolicyDefinition layouts = PolicyDefinition.CreateDefinition(PolicyDefinition.CreateOfflineDefinition(true),
                (ulong)ReservedDefinitions.EndUserMessagesLayouts, 1);
            layouts.ModificationsDescriptor = new DefModifications(1);
            ulong id = 1;
            foreach (AdminMessageTypes type in new[] { AdminMessageTypes.SuspendProtection, AdminMessageTypes.ResumeProtection, AdminMessageTypes.UpdatePolicy })
            {
                layouts.ModificationsDescriptor.AddItem(DefItem.CreateDefItem(id++, "<layoutMetadata showMessage=\"true\" isGlobal=\"true\"/>", string.Format(
                    "<windowTemplate templateId=\"ID_ADMIN_{0}\" type=\"Popup\" width=\"300\" timeout=\"20\" submitButtonText=\"OK\" showDismissButton=\"false\" showMoreInfoButton=\"false\">" +
                    "<identifiers><identifier name=\"Scope\" value=\"GUI\" type=\"System.String\" assembly=\"mscorlib\" />" +
                    "<identifier name=\"AdminMessageType\" value=\"{0}\" type=\"System.String\" assembly=\"mscorlib\" /></identifiers>" +
                    "<layout type=\"Normal\"><common><title text=\"Data protection\" /></common><components><subject largeIcon=\"false\" iconType=\"Exclamation\">" +
                    "<label text=\"{1}\" /></subject></components></layout></windowTemplate>", type,
                    type == AdminMessageTypes.UpdatePolicy ? "The policy was updated." : type == AdminMessageTypes.SuspendProtection ? "Protection is suspended." : "Protection is resumed."),
                    null, layouts, true));
            }
            settings.InlineDefinitions.Add(layouts);

            DlpPolicy policy = DlpPolicy.CreatePolicy(true, GlobalSettingsPolicyId, 1, true);
            policy.Name = "Global settings";
            policy.SetBody(settings, SettingsPolicyBody.Version);
            return policy;
        }

        /// <summary>The package's machine policies, handed to the policy store as an update would be.</summary>
        private class MachinePolicies : IPolicyUpdateProvider
        {
            public MachinePolicies(params DlpPolicy[] policies)
            {
                MachineDlpPolicies = policies;
            }

            public ProviderReturnValues GetPoliciesAndDefinitions() { return ProviderReturnValues.Success; }
            public ProviderReturnValues PostProcess() { return ProviderReturnValues.Success; }
            public IList<DlpPolicy> UserDlpPolicies { get { return null; } }
            public IList<DlpPolicy> MachineDlpPolicies { get; private set; }
            public List<object> DefinitionsToFlush { get { return null; } }
            public List<RawBytes> DefinitionDeltas { get { return null; } }
            public List<PolicyDefinition> FullDefinitions { get { return null; } }
            public bool MachinePoliciesUpdated { get { return true; } }
            public bool UserPoliciesUpdated { get { return false; } }
            public bool UserPoliciesRecieved { get { return false; } }
            public bool MachinePoliciesProviderChanged { get { return true; } }
            public bool UserPoliciesProviderChanged { get { return false; } }
            public IConfiguration PublishConfig { get { return null; } }
        }
    }
}
