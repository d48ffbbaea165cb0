/*
 * Loads gateway settings from the server database and mirrors selected values into the agent
 * configuration that Initialize receives. Initialize reads the database connection details from a
 * file, builds a pooled database manager factory, and wraps the server "serverconfig" settings in
 * an encrypting configuration. It then runs the change handler once. That handler also runs on
 * each later configuration change; it rebuilds the directory provider settings and copies server
 * values into the agent configuration under that configuration's modification lock. All state
 * lives in static fields shared by these steps, so calling Initialize again replaces what the
 * previous call set.
 */
using System;
using System.Reflection;
using System.Text;
using System.Xml;
using System.IO;

using static ClientConstants;

using Caltavex.Common.Domain;
using Caltavex.Common.Policy;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.Broadcast;
using Caltavex.Utils.DB;
using Caltavex.Utils.Remoting;
using Caltavex.Utils.Trace;


namespace Caltavex
{
    public static class ServerConfigurationHelper
    {
        /// <summary>
        /// Resolved against the application's base directory in Initialize.
        /// SetDirectoryProviderConfig_ rereads this file on every configuration change.
        /// </summary>
        private const string ConfigFileName = "GatewayConfig.xml";

        /// <summary>
        /// Section name used together with ConfigFileName when that XML file is read.
        /// </summary>
        private const string ConfigurationName = "Gateway";

        /// <summary>
        /// Server settings with the listed secret keys handled by EncryptingConfiguration. This is
        /// null until InitServerDBConfig_ runs, so ValidateDBVersion and the change handler need
        /// Initialize to have completed first.
        /// </summary>
        private static IConfiguration dbConfigServer_;

        private static IDBManagerFactory dbFactory_;

        private static Tracer tracer_;

        /// <summary>
        /// Left unchanged when the DB info file is missing, because InitDBInfo_ then only logs and
        /// returns.
        /// </summary>
        private static DBInfo dbInfo_;
        
        /// <summary>
        /// The configuration passed to Initialize. Server values are written into it at startup and
        /// on every change.
        /// </summary>
        private static IConfiguration agentConfig_;
        
        private static string ConfigFilePath_;

        public static void Initialize(IConfiguration agentConfig, IBroadcastService broadcastService, Tracer tracer)
        {
            tracer_ = tracer;
            agentConfig_ = agentConfig;
            ConfigFilePath_ = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, ConfigFileName);

            // The order matters. The factory and dbInfo_ must exist before InitServerDBConfig_
            // acquires a DB manager and derives the key from the password. dbConfigServer_ must
            // exist before the handler reads it.
            InitDBManagerFactory_();
            InitServerDBConfig_(broadcastService);
            // Called directly so the directory provider and agent configuration are set up at
            // startup, not only after a later change.
            OnServerDBConfigurationChange_();
        }

        public static IDBManagerFactory DBManagerFactory
        {
            get
            {
                // Null until Initialize has run.
                return dbFactory_;
            }
        }

        public static void ValidateDBVersion()
        {
            // Constructing the Version throws if serverVersion is absent or is not a version
            // string, so a missing value also stops startup.
            Version dbVersion = new Version((string)(dbConfigServer_["serverVersion"]));
            Version gatewayVersion = Assembly.GetExecutingAssembly().GetName().Version;

            // Major and minor must match exactly, but build numbers only need to fall in the same
            // thousand, by integer division. For example, database build 3041 and gateway build
            // 3999 both give 3 and pass, while 4001 gives 4 and throws. The revision is ignored.
            if(dbVersion.Major != gatewayVersion.Major || dbVersion.Minor != gatewayVersion.Minor || dbVersion.Build/1000 != gatewayVersion.Build/1000 )
            {
                throw new Exception(String.Format("Version mismatch gateway version {0} is different then db {1}", gatewayVersion, dbVersion));
            }
        }

        #region Implementation

        private static void UpdateAgentConfiguration_()
        {
            try
            {
                tracer_.Info("Updating configuration from server config");
                // Every write below happens under this lock, which finally releases. If a lookup
                // or conversion throws part way, the keys written before it stay updated.
                agentConfig_.AcquireModificationLock();
                agentConfig_["MaxInlineBufferSize"] = dbConfigServer_["dataTunnelServerLargeDataThresholdBytes"];
                agentConfig_["SessionCleanupTimeoutInMinutes"] = dbConfigServer_["DataTunnelSessionTimeoutMinutes"];
                agentConfig_["UseBITS"] = dbConfigServer_["UseBITS"];
                agentConfig_[SettingsPolicyProperties.ContentInspection.MaxTextSizeToInspectInKB.ToString()] = dbConfigServer_["ContentInspectionMaxTextSizeToInspectInKB"];
                agentConfig_[SettingsPolicyProperties.NetworkPrinters.NonSpoolingSecurityDecision.ToString()] = dbConfigServer_["NonSpoolingNetworkPrinterSecurityAction"];
                // Stores the provider type's name, parsed from the directoryProviderConfig text,
                // rather than the raw text itself.
                agentConfig_[SettingsPolicyProperties.DirectoryProvider.DirectoryProvider.ToString()] = DirectoryProviderConfig.GetDirectoryProviderType((string)(dbConfigServer_["directoryProviderConfig"])).ToString();
                agentConfig_["eventDispatcherRsaConfig"] = dbConfigServer_["eventsRsaConfig"];
                agentConfig_["licensingInstallation"] = dbConfigServer_["licensingInstallation"];
                agentConfig_["licensingLicenseKey"] = dbConfigServer_["licensingLicenseKey"];
                // The signature algorithm is copied only when the agent configuration already
                // defines that key; otherwise it stays absent there.
                if (agentConfig_.HasItem("licensingSignatureAlgorithm"))
                {
                    agentConfig_["licensingSignatureAlgorithm"] = dbConfigServer_["licensingSignatureAlgorithm"];
                }
            }
            finally
            {
                agentConfig_.ReleaseModificationLock();
            }
        }

        private static void InitServerDBConfig_(IBroadcastService broadcastService)
        {
            MessageBroadcasterClient messageBroadcaster = new MessageBroadcasterClient(tracer_.Clone(typeof(MessageBroadcasterClient)), (IMessageBroadcasterServer)broadcastService, typeof(ServerConfigurationHelper).Name, new ImmortalitySponsor(tracer_));
            // This message name is also passed to ReadWriteDBConfiguration below, along with this
            // broadcaster.
            messageBroadcaster.Register("dbConfigUpdated");

            DBManager dbManager = dbFactory_.AcquireConnectedDBManager();
            IConfiguration serverDBConfig = new ReadWriteDBConfiguration(tracer_, dbManager, "serverconfig", messageBroadcaster, "dbConfigUpdated");

            // Pipe-separated names handed to EncryptingConfiguration as the keys it handles
            // encrypted. A new secret setting must be added here to be treated the same way.
            string configKeysToEncrypt = TextUtils.ConcatStrings("|",
                                                                 "directoryProviderConfig", 
                                                                 "domainUserDomain", "domainUserName", "domainUserPassword",
                                                                 "eventsRsaConfig", "policyRsaConfig", "policySymKey", 
                                                                 "storageInitVector256", "storageInitVector", "storageSymKey256", "storageSymKey",
                                                                 "AuthenticationMachineMasterKey", "AuthenticationUserMasterKey", "AuthenticationSymKey",
                                                                 "secretsExchangeSymKey");

            // The key is the DB password's UTF-16 bytes, so it depends on dbInfo_ having been
            // loaded.
            byte[] key = Encoding.Unicode.GetBytes(dbInfo_.Password);
            
            dbConfigServer_ = new EncryptingConfiguration(serverDBConfig, key, configKeysToEncrypt);
            // Subscribed only after dbConfigServer_ is assigned, because the handler reads the
            // values through this field.
            dbConfigServer_.OnConfigurationChange += OnServerDBConfigurationChange_;
            
            tracer_.Info("DB configuration obtained successfully.");
        }

        private static void InitDBInfo_()
        {
            // A missing file is only logged. dbInfo_ keeps its previous value, and
            // InitDBManagerFactory_ builds the provider from that.
            if (!File.Exists(ManagementServerConstants.DBInfoFile))
            {
                tracer_.Error("DBInfo was not found at {0}", ManagementServerConstants.DBInfoFile);
                return;
            }
            
            XmlDocument doc = new XmlDocument();
            doc.Load(ManagementServerConstants.DBInfoFile);
            dbInfo_ = new DBInfo(doc.DocumentElement);
        }

        private static void InitDBManagerFactory_()
        {
            tracer_.Info("Initializing server DBManagerFactory");

            InitDBInfo_();
            
            // The DB provider is chosen from dbInfo_ and wrapped in the pooled factory that the
            // rest of the gateway shares through DBManagerFactory.
            dbFactory_ = PooledDBManagerFactory.Instance(tracer_.Clone(typeof(PooledDBManagerFactory)), DBProviderFactory.GetDBProvider(tracer_.Clone(typeof(DBProviderFactory)), dbInfo_));
        }

        private static void OnServerDBConfigurationChange_()
        {
            // Both steps read dbConfigServer_. The directory provider is configured before the
            // values are copied into the agent configuration.
            SetDirectoryProviderConfig_();
            UpdateAgentConfiguration_();
        }

        private static void SetDirectoryProviderConfig_()
        {
            // The as casts give null for a missing or non-string value, and that null is what
            // DirectoryProviderConfig receives.
            string userName = dbConfigServer_["domainUserName"] as string;
            string domain = dbConfigServer_["domainUserDomain"] as string;
            string password = dbConfigServer_["domainUserPassword"] as string;
            string dpConfig = dbConfigServer_["directoryProviderConfig"] as string;

            DirectoryProviderConfig config = new DirectoryProviderConfig(dpConfig, userName, domain, password, tracer_);

			// The file is read again on each call, so edits to it take effect at the next
			// configuration change.
			IConfiguration configResource = new ReadOnlyXmlFileBasedConfiguration(ConfigFilePath_, ConfigurationName);
			
			// Unboxing to double needs the stored value to be a double; an int or string here
			// throws InvalidCastException.
			config.QueryTimeLimit = TimeSpan.FromSeconds((double)configResource["LdapQueryTimeLimitInSeconds"]);
            // Domain controller host names are optional and are null when the file has no such
            // item.
            config.DomainControllerHostNames = configResource.HasItem("domainControllerHostName") ? configResource["domainControllerHostName"] as string : null;

            DirectoryProviderFactory.SetDirectoryProviderConfig(config);
        }

        #endregion Implementation
    }
}
