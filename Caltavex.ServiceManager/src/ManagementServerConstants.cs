/*
 * Central catalogue of the fixed names the server relies on: configuration names, database table
 * and view names, dictionary and setting keys, task and processor display names, file names and
 * web-service action URIs. Only the install layout is computed. The static constructor fixes
 * BinDirectory once, taking the ExternalBinPath application setting when present and otherwise the
 * executing assembly's location. Every directory and file property then combines that value with a
 * relative path on each read. Nested classes group keys by the store they address, and const
 * values are copied into callers at compile time, so changing one needs every dependent assembly
 * rebuilt.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using Caltavex.Utils;


namespace Caltavex
{
    /// <summary>
    /// Any access to a non-const static member runs the static constructor first, so BinDirectory
    /// is set before any path property reads it; reading a const never runs it.
    /// </summary>
    public class ManagementServerConstants
    {
        // License file names
        public const string DefaultLicenseFileName = "LicensingDefaultLicense.txt";
        /// <summary>
        /// DefaultLicenseFile and LicensePublicKeyFile further down resolve both license file names
        /// against BinDirectory, so renaming one changes which file those properties point at.
        /// </summary>
        public const string LicensePublicKeyFileName = "LicensingPublicKey.txt";

        // Common Services
        public const string CommonConfigurationName = "common";

        /// <summary>
        /// Each of these strings names one component's configuration; lookups compare the exact
        /// text, so casing and spelling must match wherever the name is used.
        /// </summary>
        public const string EventSinkWebServiceConfigurationName = "eventSinkWebService";
        public const string OTPWebServerConfigurationName = "otpWebService";
        public const string PolicyWebServiceConfigurationName = "policyWebService";
        public const string AuthenticationWebServiceConfigurationName = "authenticationWebService";
        public const string SecretWebServiceConfigurationName = "secretWebService";
        
        public const string LocalServiceConfigurationName = "localService";
        public const string DomainSynchronizerConfigurationName = "domainSynchronizer";
        public const string ManagementServerConfigurationName = "managementServer";
        public const string ConsoleUpdaterSiteConfigurationName = "consoleUpdaterSite";
        public const string ConsoleUpdaterManifestsGeneratorConfigurationName = "consoleUpdaterManifestsGenerator";
        public const string FileShadowingConfigurationName = "fileShadowing";
        public const string EventSinkDataTunnelConfigurationName = "eventSinkDataTunnel";
        public const string DefinitionsDispatcherDataTunnelConfigurationName = "definitionsDispatcherDataTunnel";
        public const string DirectoryProviderConfigurationName = "directoryProvider";

        // database-related
        public const string MySqlServiceSuffix = " DB";

        // management server constants
        public const string ManagementServerObjectUri = "ManagementServer.rem";
        /// <summary>
        /// Only the static constructor assigns this field, and being readonly it cannot change
        /// afterwards; every path property below is built on it, so it decides the whole install
        /// layout.
        /// </summary>
        public static readonly string BinDirectory;
        /// <summary>
        /// Bare folder names with no directory part; unlike the properties below they are not
        /// combined with BinDirectory here, so a caller has to join them to a base path itself.
        /// </summary>
        public static readonly string DatabaseDataFolder = "Data";
        public static readonly string DatabaseBinFolder = "Bin";
        /// <summary>
        /// File names only; ServerConfigurationFile and DatasourceConfigurationFile place them in
        /// the folder above BinDirectory.
        /// </summary>
        public static readonly string ServerConfigurationFileName = "serverconfig.xml";
        public static readonly string DatasourceConfigurationFileName = "datasourceconfig.xml";

        /// <summary>
        /// Runs once per application domain, after the field initializers above and before the
        /// first use of any non-const static member. If it throws, the type stays unusable for the
        /// rest of the domain's life and every later access raises TypeInitializationException.
        /// </summary>
        static ManagementServerConstants()
        {
            // AppSettings.Get returns null when the key is absent from the application's
            // configuration, and only that case falls through to the assembly location.
            string externalBinPath = ConfigurationManager.AppSettings.Get(ConfigItems.ExternalBinPath);
            if (externalBinPath != null)
            {
                // The override is used as given, with no check that the folder exists; a relative
                // value stays relative and resolves against the process's current directory when a
                // path built from it is used.
                BinDirectory = externalBinPath;
                // Returning here skips the fallback below, so the assembly location is not
                // consulted at all when an override exists.
                return;
            }
            // CodeBase gives the assembly's location as a file URI rather than a plain path, which
            // is why it goes through FileUtils.ExtractDirectoryPathFromFileUri to get a directory.
            BinDirectory = FileUtils.ExtractDirectoryPathFromFileUri(Assembly.GetExecutingAssembly().CodeBase);
        }

        public static string ExecDirectory
        {
            // Unlike BinDirectory, this always comes from the executing assembly's CodeBase and
            // ignores ExternalBinPath, so the two differ whenever the override is set; it is
            // recomputed on every read.
            get { return FileUtils.ExtractDirectoryPathFromFileUri(Assembly.GetExecutingAssembly().CodeBase); }
        }

        public static string DatabaseDirectory
        {
            // Path.Combine joins without normalising, so for a BinDirectory of C:\App\bin the
            // result is C:\App\bin\..\database, which the file system resolves to C:\App\database.
            // Every ..\ property below follows the same sibling-of-bin pattern.
            get { return Path.Combine(BinDirectory, @"..\database"); }
        }

        public static string TraceLogsDirectory
        {
            get { return Path.Combine(BinDirectory, @"..\logs"); }
        }

        public static string TempDirectory
        {
            // The built-in content folders that follow all sit under this temp folder, so clearing
            // or relocating temp affects each of them.
            get { return Path.Combine(BinDirectory, @"..\temp"); }
        }

        /// <summary>
        /// For a BinDirectory of C:\App\bin this gives C:\App\bin\..\temp\policies, resolving to
        /// C:\App\temp\policies.
        /// </summary>
        public static string BuiltinPoliciesDirectory
        {
            get { return Path.Combine(BinDirectory, @"..\temp\policies"); }
        }

        public static string BuiltinDlpPoliciesDirectory
        {
            get { return Path.Combine(BinDirectory, @"..\temp\dlppolicies"); }
        }

        public static string BuiltinDefinitionsDirectory
        {
            get { return Path.Combine(BinDirectory, @"..\temp\definitions"); }
        }

        public static string BuiltinDefItemsDirectory
        {
            get { return Path.Combine(BinDirectory, @"..\temp\definitions"); }
        }

        public static string BuiltinQueriesDirectory
        {
            get { return Path.Combine(BinDirectory, @"..\temp\queries"); }
        }

        public static string BuiltinReportsDirectory
        {
            get { return Path.Combine(BinDirectory, @"..\temp\reports"); }
        }

        public static string BuiltinEndUserMessagesDirectory
        {
            get { return Path.Combine(BinDirectory, @"..\temp\endusermessages"); }
        }

        /// <summary>
        /// Each getter rebuilds its path on every call and caches nothing, but since BinDirectory
        /// cannot change the result stays the same for the life of the process.
        /// </summary>
        public static string BackupDirectory
        {
            get { return Path.Combine(BinDirectory, @"..\Backup"); }
        }

        public static string ContentInspectionDirectory
        {
            get { return Path.Combine(BinDirectory, @"..\ContentInspection"); }
        }

        public static string ServerConfigurationFile
        {
            // The inner Combine yields BinDirectory plus ..\ with a trailing separator, so the
            // outer one appends the file name directly: C:\App\bin becomes
            // C:\App\bin\..\serverconfig.xml, resolving to C:\App\serverconfig.xml.
            get { return Path.Combine(Path.Combine(BinDirectory, @"..\"), ServerConfigurationFileName); }
        }

        public static string DatasourceConfigurationFile
        {
            get { return Path.Combine(Path.Combine(BinDirectory, @"..\"), DatasourceConfigurationFileName); }
        }

        /// <summary>
        /// These three files sit inside BinDirectory itself, not in its parent like the
        /// configuration files above.
        /// </summary>
        public static string DefaultPolicyFile
        {
            get { return Path.Combine(BinDirectory, "defaultpolicy.xml"); }
        }

        public static string DBInfoFile
        {
            get { return Path.Combine(BinDirectory, "dbinfo.xml"); }
        }

        public static string DBInfoTestFile
        {
            get { return Path.Combine(BinDirectory, "dbinfo4test.xml"); }
        }

        /// <summary>
        /// Each install folder pairs a public name field with a property that places that name in
        /// the parent of BinDirectory; for C:\App\bin the client folder is C:\App\bin\..\client.
        /// </summary>
        public static readonly string ClientInstallDirectoryName = "client";
        public static string ClientInstallDirectory
        {
            get { return Path.Combine(Path.Combine(BinDirectory, @"..\"), ClientInstallDirectoryName); }
        }

        public static readonly string ConsoleInstallDirectoryName = "console";
        public static string ConsoleInstallDirectory
        {
            get { return Path.Combine(Path.Combine(BinDirectory, @"..\"), ConsoleInstallDirectoryName); }
        }

        public static readonly string GatewayInstallDirectoryName = "Gateway";
        public static string GatewayInstallDirectory
        {
            get { return Path.Combine(Path.Combine(BinDirectory, @"..\"), GatewayInstallDirectoryName); }
        }

        public static readonly string ReverseProxyInstallDirectoryName = "ReverseProxy";
        public static string ReverseProxyInstallDirectory
        {
            get { return Path.Combine(Path.Combine(BinDirectory, @"..\"), ReverseProxyInstallDirectoryName); }
        }


        /// <summary>
        /// Only a folder name; it is not combined with any base path here.
        /// </summary>
        public static readonly string FileShadowDirectoryName = "shadow";

        /// <summary>
        /// Names only, and the two document names contain spaces, so anything building a URL from
        /// them has to encode those spaces.
        /// </summary>
        public static readonly string ConsoleUpdaterManifestsGeneratorPageName = "Manifests.aspx";
        public static readonly string ConsoleUpdaterManifestsFileName = "manifests.xml";
        public static readonly string ConsoleUpdaterUserManualName = "User Manual.pdf";
        public static readonly string ConsoleUpdaterUserHelpName = "User Help.chm";

        //web server constants
        private const string _WebServiceNamespace = "http://caltavex.com/";
        private const string _WebServiceNamespace_3_1 = "http://tempuri.org/";

        // registry+file sinks constants
        public static class RegistryFileSinkConsts
        {
            /// <summary>
            /// Folder names only; nothing here joins them to a root, so callers decide where they
            /// are created.
            /// </summary>
            public const string ProtectorDirectoryName = "protector";
            public const string EncryptorDirectoryName = "encryptor";
            public const string SettingsDirectoryName = "settings";
            public const string ProtectorAgentDirectoryName = "base";
        }

        // DB Tables
        public abstract class DBTables
        {
            // Events Tables
            public const string DataEvents = "dataevents";
            /// <summary>
            /// Table and view names as used in SQL text; each view name is its table name plus a
            /// view suffix, and MobileDevices keeps its capital M, which matters wherever
            /// identifiers are compared case-sensitively.
            /// </summary>
            public const string DeviceEvents = "deviceevents";
            public const string HDEEvents = "hdeevents";
            public const string AdminEvents = "adminevents";
            public const string ServerEvents = "serverevents";
            public const string UserClassificationEvents = "userclassificationevents";
            public const string DataEventsView = "dataeventsview";
            public const string DeviceEventsView = "deviceeventsview";
            public const string MobileDevices = "Mobiledevices";

            public const string HDEEventsView = "hdeeventsview";
            public const string AdminEventsView = "admineventsview";
            public const string ServerEventsView = "servereventsview";
            public const string UserClassificationEventsView = "userclassificationeventsview";

            public const string RepositoryInfo = "repositoryinfo";
            public const string DBMaintenanceTasks = "dbmaintenancetasks";

            // Config Tables
            public const string ServerConfiguration = "serverconfig";
            public const string DBAdministration = "dbadmin";
            public const string PolicyConfiguration = "policyconfig";
            public const string ScheduledTasksStateConfiguration = "scheduledtasksstate";
            public const string ScheduledReportsConfiguration = "scheduledreports";

            // Policy Tables
            public const string Policies = "policies";
            public const string PolicyAssociation = "policyassociations";
            public const string Queries = "queries";
            public const string PublishedPolicies = "publishedpolicies";
            public const string ServedHostsInfo = "servedhostsinfo";
            public const string Containers = "containers";
            public const string Groups = "groups";
            public const string Computers = "computers";
            public const string Users = "users";
            public const string Reports = "reports";
            public const string PolicyDefinitions = "policydefinitions";
            public const string DefinitionItems = "definitionitems";
            public const string ExecutableInfo = "executableinfo";
            public const string ExecutableForApplication = "executableforapplication";
            public const string DefinitionRelations = "definitionrelations";
            public const string ApplicationInfo = "applicationinfo";
            public const string ApplicationGroups = "applicationgroups";

            // version 3.1 repository tables
            public const string Ver_3_1_Adhostsinfo = "adhostsinfo";
            /// <summary>
            /// Ver_3_1_Servedhostsinfo has the same text as ServedHostsInfo, so both constants
            /// address one table.
            /// </summary>
            public const string Ver_3_1_Adusersinfo = "adusersinfo";
            public const string Ver_3_1_Servedhostsinfo = "servedhostsinfo";

            // authentication tables
            public const string Secrets = "secrets";

            // license tables
            public const string LicenseUsage = "licenseusage";
            /// <summary>
            /// Although they follow the license heading, these four are event table and view names
            /// with the same base-plus-view pattern as the event tables above.
            /// </summary>
            public const string FileEvents = "fileevents";
            public const string ClientEvents = "clientevents";
            public const string FileEventsView = "fileeventsview";
            public const string ClientEventsView = "clienteventsview";
        }

        // EventProcessingConfigDictionary keys
        public abstract class EventProcessingConfigDictionaryKeys
        {
            /// <summary>
            /// Keys under which shared objects are stored in and fetched from the event-processing
            /// configuration dictionary. A misspelt literal on either side is not caught at compile
            /// time, so producer and consumer should both use these constants.
            /// </summary>
            public const string Tracer = "Tracer";
            public const string UserNameTranslator = "UserNameTranslator";
            public const string SkipDirProvider = "SkipDirProvider";
            public const string EventWriterDataSource = "EventWriterDataSource";
            public const string EventProcessor = "EventProcessor";
            public const string ClientManager = "ClientManager";
            public const string SecureDeviceDataSource = "SecureDeviceDataSource";
            public const string GlobalEventActions = "GlobalEventActions";
            public const string SpecificEventActions = "SpecificEventActions";
            public const string EventActions = "EventActions";
            public const string EventLocalizer = "EventLocalizer";
            public const string FileRepositoryManager = "FileRepositoryManager";
            public const string CompanyName = "CompanyName";
            public const string ProductName = "ProductName";
            public const string Impersonator = "Impersonator";
            public const string SubmitServerEventDelegate = "SubmitServerEventDelegate";
            public const string GetClientEventActionDelegate = "GetClientEventActionDelegate";
            public const string WriteFileDelegate = "WriteFileDelegate";
            public const string DBConfig = "DBConfig";
            /// <summary>
            /// The text here starts with a capital L, while
            /// ConfigItems.LocalSlgRepositoryPathString uses a lowercase l, so the two keys are
            /// different strings.
            /// </summary>
            public const string LocalSlgRepositoryPath = "LocalSlgRepositoryPath";
            public const string DbManagerFactory = "DbManagerFactory";
            public const string PolicyDataSource = "PolicyDataSource";
            public const string SecretManager = "SecretManager";
            /// <summary>
            /// This dictionary key has the text EventsRsaConfigString, unlike
            /// DBConfigItems.EventsRsaConfigString, whose text is eventsRsaConfig; the two
            /// constants do not share a value.
            /// </summary>
            public const string EventsRsaConfigString = "EventsRsaConfigString";
            public const string DomainManager = "DomainManager";
            /// <summary>
            /// The constant is named DomainManagerDS but its text is DomainManagerDataSource, so
            /// search by value when tracing where the key is used.
            /// </summary>
            public const string DomainManagerDS ="DomainManagerDataSource";
            public const string MobileOSNamesTranslator = "MobileOSNamesTranslator";
        }

        // InternalIdProcessingConfigDictionary keys
        public abstract class InternalIdProcessingConfigDictionaryKeys
        {
            /// <summary>
            /// Keys for the internal-id processing dictionary; Tracer and PolicyDataSource have the
            /// same text as their event-processing counterparts, so either constant produces the
            /// same key for those two.
            /// </summary>
            public const string Tracer = "Tracer";
            public const string UpdateIdProcessor = "UpdateIdProcessor ";
            public const string ReportDataSource = "ReportDataSource";
            public const string PolicyDataSource = "PolicyDataSource";
            public const string DomainDataSource = "DomainDataSource";
            public const string AuthenticationDataSource = "AuthenticationDataSource";
            public const string SecretsDataSource = "SecretsDataSource";
        }

        /// <summary>
        /// readonly fixes only the array reference; elements can still be reassigned, and any such
        /// change is seen by every user of the shared array. The four entries are file names that
        /// already include the .xml extension.
        /// </summary>
        public static readonly string[] BuiltinPoliciesNames =
            {
                "(Built-in policy) Allow All - No Logging.xml",
                "(Built-in policy) Allow All + Log.xml",
                "(Built-in policy) Block All - No Logging.xml",
                "(Built-in policy) Block All + Log.xml"
            };

        /// <summary>
        /// Twelve built-in query file names in alphabetical order; each already includes its .xml
        /// extension.
        /// </summary>
        public static readonly string[] BuiltinQueriesNames =
            {
                "(Built-in query) All Alerts.xml",
                "(Built-in query) All File Alerts.xml",
                "(Built-in query) Blocked Devices.xml",
                "(Built-in query) Blocked Read Files.xml",
                "(Built-in query) Blocked Storage Devices.xml",
                "(Built-in query) Blocked Written Files.xml",
                "(Built-in query) Internal Port Events.xml",
                "(Built-in query) Offline Events.xml",
                "(Built-in query) Sensitive Content Inspection Results.xml",
                "(Built-in query) Suspension Events.xml",
                "(Built-in query) Tampering Events.xml",
                "(Built-in query) WiFi Events.xml"
            };

        // Policy DB config items
        public abstract class PolicyDBConfigItems
        {
            /// <summary>
            /// The key text is policiesSnapshot; the Int32 suffix records the stored type and is
            /// not part of the key.
            /// </summary>
            public const string PoliciesSnapshotInt32 = "policiesSnapshot"; // int     
        }

        // DB config items
        public static class DBConfigItems
        {
            /// <summary>
            /// Setting names whose suffixes such as String, Boolean, Int32 and UInt64 record the
            /// value type, as the trailing comments do; only the quoted text is the key, so after a
            /// change any value saved under the old text is no longer matched.
            /// </summary>
            public const string ClientInstallFilesFolderString = "clientInstallFilesFolder";

            public const string PasswordRestrictions = "clientPasswordRestrictions"; // ClientPasswordRestrictions

            public const string CultureNameString = "cultureName";
            public const string InstallDateTime = "installDateTime";
            public const string ServerVersionString = "serverVersion";
            public const string ClusterIdentifier = "clusterIdentifier";
            public const string ClientProxyConfiguration = "ClientProxyConfiguration"; // string   
            public const string DoNotArchiveDeletedHosts = "doNotArchiveDeletedHosts"; // string   

            // Licensing
            public const string LicensingPublicKeyString = "licensingPublicKey"; // string

            public const string LicensingLicenseKeyString64 = "licensingLicenseKey"; // string
            public const string LicensingInstallationDateTime = "licensingInstallation"; // DateTime
            public const string LicensingSignatureAlgorithm = "licensingSignatureAlgorithm"; // string
            public const string ToggledFeatures = "toggledFeatures";

            // File Shadowing
            public const string FileShadowingConfigXmlString = "fileShadowingConfigXml"; // string
            public const string MaxFileShadowSizeInMB = "maxFileShadowSizeInMB";

            // Domain Credentials
            public const string DomainUserNameString = "domainUserName"; // string
            public const string DomainUserDomainString = "domainUserDomain"; // string
            public const string DomainUserPasswordString = "domainUserPassword"; // SecureString

            public const string DBPasswordHashString = "cryptoPasswordHash"; // string
            public const string DBUserName = "DBUserName"; // string

            // Policy
            public const string PublishPolicyMergeEnabledBoolean = "publishPolicyMergeEnabled"; // bool
            public const string PublishPolicyRegFilesBoolean = "publishPolicyRegFiles"; // bool

            public const string PublishPolicyRegFilesTargetFolderString = "publishPolicyRegFilesTargetFolder";
                // string
            public const string PublishPolicyRegFilesExeEnabledBoolean = "publishPolicyRegFilesExeEnabled";
                // bool
            public const string PublishPolicyRegFilesExePathString = "publishPolicyRegFilesExePath"; // string
            public const string PublishPolicyGPOsBoolean = "publishPolicyGPOs"; // bool
            public const string PublishLegacyPoliciesBoolean = "publishLegacyPolicies"; // bool
            public const string PublishPolicyServerBoolean = "publishPolicyServer"; // bool
            /// <summary>
            /// Stored as UInt64, so reading it into a signed long would turn values above
            /// Int64.MaxValue into negative numbers.
            /// </summary>
            public const string DefaultPolicyIdUInt64 = "defaultPolicyId"; // UInt64
            public const string AgentPolicyChanged = "agentPolicyChanged"; // bool
            public const string EventsRsaConfigString = "eventsRsaConfig"; // string
            public const string PolicyRsaConfigString = "policyRsaConfig"; // string
            /// <summary>
            /// The trailing comment marks this as Base64 text, so it has to be decoded to bytes,
            /// for example with Convert.FromBase64String, before use.
            /// </summary>
            public const string PolicySymKeyString64 = "policySymKey"; // Base64 string
            public const string StorageSymKey256String64 = "storageSymKey256"; // string
            public const string StorageInitVector256String64 = "storageInitVector256"; // string
            public const string StorageSymKeyString64 = "storageSymKey"; // string
            public const string StorageInitVectorString64 = "storageInitVector"; // string
            public const string ForceFIPSCompliance = "forceFIPSCompliance"; // bool               
            public const string AuthenticationUserMasterKey = "AuthenticationUserMasterKey";// string       
            public const string AuthenticationMachineMasterKey = "AuthenticationMachineMasterKey";// string       
            public const string AuthenticationSymKey = "AuthenticationSymKey";// string       
            public const string UseLocalServiceForUserAuthentication = "UseLocalServiceForUserAuthentication"; // bool
            public const string UseLocalServiceForMachineAuthentication = "UseLocalServiceForMachineAuthentication"; // bool
            public const string SecretsExchangeSymKey = "secretsExchangeSymKey"; //string
            public const string GlobalPolicyBodyString = "globalPolicyBody"; // string
            public const string GlobalPolicyMetadataString = "globalPolicyMetadata"; // string
            public const string ExportImportPlugInsString = "exportImportPlugIns"; // string

            // Client and server-side definition evaluation
            public const string SkipDefRevisionValidationString = "skipDefRevisionValidation"; // string
            /// <summary>
            /// Stored as ticks of 100 nanoseconds each, so one minute is 600,000,000 ticks;
            /// TimeSpan.FromTicks turns the value back into a duration.
            /// </summary>
            public const string MinPolicyRefreshIntervalTicks = "minPolicyRefreshIntervalTicks"; // long

            // to cause the automatic post installation policy update to
            // upgrade policies in the database
            public const string PolicyUpgradeRequiredBoolean = "policyUpgradeRequired"; // bool

            // For backward compatibility with MIS 3.0 only
            public const string FeaturesAllowingMultipleConsoles = "FeaturesAllowingMultipleConsoles";

            // Gateway install files
            public const string GatewayInstallFilesFolderString = "gatewayInstallFilesFolder";
            public const string ReverseProxyInstallFilesFolderString = "reverseProxyInstallFilesFolder";

            public const string ServerEventPolicyString = "serverEventPolicy";
            public const string EventActionManagerString = "eventActionManager";
            public const string UserNameTranslatorConfig = "userNameTranslatorConfiguration";
            public const string MachineNameTransformerConfigurationString = "machineNameTransformerConfiguration";
            public const string SkipDirectoryProviderBoolean = "skipDirectoryProvider";

            // Domain Partitions
            public const string UseSingleUserRoleBoolean = "useSingleUserRole";
            public const string SingleUserRoleWindowsGroupSidString = "singleUserRoleWindowsGroupSid";
            public const string UserRoleManagerXmlString = "userRoleManagerXml";
            public const string UseCompartmentalizationBoolean = "useCompartmentalizationBoolean";
            public const string DomainPartitionsManagerXml = "domainPartitionsManagerXml";

            // Directory Provider
            public const string DirectoryProviderXmlString = "directoryProviderXml";
            public const string DirectoryProviderConfig = "directoryProviderConfig";

            // Content Inspection
            public const string ContentInspectionEnabledBoolean = "contentInspectionEnabled";
            public const string ContentInspectionVendorNameString = "contentInspectionVendorName";
            public const string ContentInspectionVendorConfigurationXmlString = "contentInspectionVendorConfigurationXml";
            public const string ContentInspectionCookieToUrlTranslatorString = "contentInspectionCookieToUrlTranslator";
            /// <summary>
            /// Limit given in KB as an Int32: a value of 512 means 524,288 bytes of text. The key
            /// text starts with a capital C, unlike most keys here.
            /// </summary>
            public const string ContentInspectionMaxTextSizeToInspectInKBInt32 = "ContentInspectionMaxTextSizeToInspectInKB";
            public const string ContentInspectionClientSideIntegrationString = "contentInspectionClientSideIntegration";

            public const string DataFingerPrintsConfigString = "dataFingerPrintsConfig";
            public const string UnclassifiedDevicesSecurityActionString = "unclassifiedDevicesSecurityAction";
            /// <summary>
            /// Read as an unsigned 32-bit count of minutes, so it cannot be negative; 1440 covers
            /// one day.
            /// </summary>
            public const string ActivatedNumberOfMinutesAgoUint32 = "activatedNumberOfMinutesAgo";
            public const string ReportGeneratorsString = "reportGenerators";

            public const string MailSendersXmlList = "mailSendersXmlList";

            public const string UseBITSBoolean = "UseBITS";

            /// <summary>
            /// The key text differs from the constant name, and the value is an Int32 byte count,
            /// so the largest threshold it can express is 2,147,483,647 bytes, just under 2 GB.
            /// </summary>
            public const string DataTunnelLargeFilesThresholdBytesInt32 = "dataTunnelServerLargeDataThresholdBytes";
            /// <summary>
            /// The value is in minutes; multiplying by 60,000 gives milliseconds, so 20 becomes
            /// 1,200,000.
            /// </summary>
            public const string DataTunnelSessionTimeoutMinutesInt32 = "DataTunnelSessionTimeoutMinutes";

            public const string ChannelsConfig = "channelsConfig";
            public const string AppControlConfigString = "AppControlConfig";
            public const string AppControlConfigString_3_4_3 = "AppControlConfig_3_4_3";

            public const string IsInstalledForAllUsers = "isInstalledForAllUsers";

            public const string NonSpoolingNetworkPrinterSecurityActionString =
                "NonSpoolingNetworkPrinterSecurityAction";

            public const string SecureDeviceProviderConfigString = "secureDeviceProviderConfigString";

            public const string MobileOSNames = "mobileOSNames";

            public const string ERASIntegration = "erasIntegration";
        }

        // Config items
        public static class ConfigItems
        {
            /// <summary>
            /// Setting names kept apart from DBConfigItems; ExternalBinPath is the one the static
            /// constructor reads from appSettings, and the trailing comments record each expected
            /// value type.
            /// </summary>
            public const string AvailableCulturesString = "availableCultures"; // string
            public const string ResourcesDirectory = "resourcesDirectory"; // string
            public const string DBConnectionPoolMinSize = "dbConnectionPoolMinSize";   // int
            public const string DBConnectionPoolMaxSize = "dbConnectionPoolMaxSize"; // int
            public const string ConfigUpdateIntervalInt32 = "configUpdateInterval";    // int
            public const string NoConfigUpdateIntervalInt32 = "noConfigUpdateInterval";    // int
            public const string SupportedHostNamesPatternString = "supportedHostNamesPattern"; // string
            public const string AlternativeServerIPString = "alternativeServerIP";             // string
            public const string DatabaseInstallationPathString = "databaseInstallationPath";   // string
            public const string LocalSlgRepositoryPathString = "localSlgRepositoryPath"; // string
            public const string DBFreeDiskSpaceLimitMB = "dbFreeDiskSpaceLimitMB"; // int
            public const string EventExeActionTimeoutInt32 = "eventExeActionTimeout"; // int
            public const string ConnectionsLimitInt32 = "connectionsLimit"; // int
            public const string UseShortHostNames = "useShortHostNames"; // bool
            public const string LdapQueryTimeLimit = "LdapQueryTimeLimitInSeconds"; // int
            public const string DomainControllerHostName = "domainControllerHostName"; // string
            public const string IgnorePS2KeyLoggers = "ignorePS2KeyLoggers"; // bool

            public const string ExecutePublishExeOnDelete = "executePublishExeOnDelete"; // bool
            /// <summary>
            /// The key text is just port; the Int32 value is a TCP port number, so meaningful
            /// values run from 0 to 65535.
            /// </summary>
            public const string RemotingPortInt32 = "port"; // int  
            public const string RemotingCallbackPortInt32 = "callbackPort"; // int  
            public const string KeepAliveTimeout = "keepAliveTimeout"; // int
            public const string KeepAliveRenewal = "keepAliveRenewal"; // int
            public const string WebSiteName = "webSiteName";
            public const string ClientWebSiteName = "wsWebSiteName";
            public const string WebAppName = "webAppName";
            public const string WebServicesWebAppName = "wsWebAppName";
            public const string RegistryPublishExeTimeoutInt32 = "RegistryPublishExeTimeout";  // int
            /// <summary>
            /// The value is read as the TimeUnits type named in the comment, not as a plain number.
            /// </summary>
            public const string DepthResolutionTimeUnits = "depthResolution"; // TimeUnits
            public const string LowFreeSpaceUnitRemovalCountInt32 = "lowFreeSpaceUnitRemovalCount"; // int
            public const string MaxPathLengthInt32 = "maxPathLength"; // int
            public const string MaxReadBufferInBytesInt32 = "maxReadBufferInBytes"; // int
            /// <summary>
            /// Read as a double, so fractional minutes are allowed: 1.5 means 90 seconds.
            /// </summary>
            public const string ClusterNodeInactiveMinutes = "ClusterNodeInactiveMinutes"; // double        
            public const string ReportGenerators = "reportGenerators"; // string

            public const string DBConnectSleep = "dbConnectSleep"; // int
            public const string DBConnectAttempts = "dbConnectAttempts"; // int

            /// <summary>
            /// The static constructor looks this key up with ConfigurationManager.AppSettings.Get
            /// to override BinDirectory.
            /// </summary>
            public const string ExternalBinPath = "ExternalBinPath"; // string

            public const string CompanyName = "CompanyName";
            public const string CertRevocationMode = "certRevocationMode"; // string

            public const string BitsConfiguration = "BitsConfiguration"; // string

            /// <summary>
            /// Each entity kind (domains, containers, groups, computers, users) has its own search
            /// filter key, so one can be changed without touching the others.
            /// </summary>
            public const string DomainsSearchFilter = "DomainsSearchFilter"; // string
            public const string ContainersSearchFilter = "ContainersSearchFilter"; // string
            public const string GroupsSearchFilter = "GroupsSearchFilter"; // string
            public const string ComputersSearchFilter = "ComputersSearchFilter"; // string
            public const string UsersSearchFilter = "UsersSearchFilter"; // string
        }

        // ==================== Built-in Policy ====================

        // settings
        public const string BuiltinPolicySettingsName = "Global Policy Settings";

        // agent policy
        public const string BuiltinDefaultProtectorAgentPolicyName = "Default Agent Policy";

        // access policy
        public const string BuiltinDefaultProtectorPolicyName = "Default Policy";

        /// <summary>
        /// Each prefix equals its file name without the extension, so defaultagentpolicy_2_0 plus
        /// .xml gives DefaultAgentPolicy_2_0_FileName.
        /// </summary>
        public const string DefaultAgentPolicy_2_0_Prefix = "defaultagentpolicy_2_0";
        public const string UpgradeAgentPolicyPrefix = "upgradeagentpolicy";
        public const string DefaultAgentPolicy_2_0_FileName = "defaultagentpolicy_2_0.xml";
        public const string UpgradeAgentPolicyFileName = "upgradeagentpolicy.xml";

        //scheduled tasks
        public const string LogsBackuperTaskName = "LogsBackuper";
        public const string ServerConfigurationBackuperTaskName = "ServerConfigurationBackuper";

        // ==================== Local Service  ====================
        public const string LocalServiceName = "Caltavex.LocalService";
        /// <summary>
        /// Uses the same .rem ending as ManagementServerObjectUri, following the .NET Remoting
        /// convention for object URIs; a remoting client reaches the object only through a URL
        /// ending in this exact string.
        /// </summary>
        public const string LocalServicePublisherObjectUri = "LocalServicePublisher.rem";

        /// <summary>
        /// Same text as DBConfigItems.ActivatedNumberOfMinutesAgoUint32, so either constant yields
        /// the key activatedNumberOfMinutesAgo.
        /// </summary>
        public const string ActivatedNumberOfMinutesAgo = "activatedNumberOfMinutesAgo";
        public const string ConsolesActivationInterval = "consolesActivationInterval";
        public const string DefinitionCacheStaleTimeSpan = "definitionCacheStaleTimeSpan";
        public const string RestartOnBroadcastFailure = "restartOnBroadcastFailure";
        /// <summary>
        /// The delay is in seconds, as the key text says; multiply by 1000 for APIs that take
        /// milliseconds.
        /// </summary>
        public const string BroadcastRetryDelayInSeconds = "broadcastRetryDelayInSeconds";
        public const string BroadcastMaxRetries = "broadcastMaxRetries";

        /// <summary>
        /// Processor names are readable labels with spaces; any lookup by name must match them
        /// exactly, including spaces and case.
        /// </summary>
        public const string ClientAlertActionDispatcherEventProcessorName = "Client Alert Action Dispatcher";
        public const string ServerAlertActionDispatcherEventProcessorName = "Server Alert Action Dispatcher";
        public const string EventWriterEventProcessorName = "Event Writer";
        public const string EventDataProcessorEventProcessorName = "Event Data Processor";
        public const string FileShadowWriterEventProcessorName = "File Shadow Writer";
        public const string EventSequenceCheckerProcessorName = "Event Sequence Checker";

        public const string SecretUpdater = "Secret Updater";
        public const string DomainUpdater = "Domain Updater";
        public const string DeviceUpdater = "Device Updater";

        // Event Delegator
        public const string EventDelegationProcessorName = "Event Delegation Processor";
        public const string EventDelegationScheduleTaskName = "Event Delegator";

        // DB Maintenance
        public const string DatabaseMaintenanceScheduleTaskName = "DB Maintenance";

        // Events RawBytes Folder Cleanup
        public const string EventsRawBytesScheduleTaskName = "Events RawBytes Folder Cleanup";

        // Definitions cache maintenance
        public const string DefinitionsCacheMaintenanceTaskName = "Definitions Cache Maintenance";

        // DataTunnel
        public const string DataTunnelVirtualRoot = "dataTunnelVirtualRoot";
        /// <summary>
        /// These are keys that name repository paths, not paths themselves; the folder each refers
        /// to is whatever value is stored under the key.
        /// </summary>
        public const string TempFilesRepositoryPath = "tempFilesRepositoryPath";
        public const string LargeFilesRepositoryPath = "largeFilesRepositoryPath";
        public const string DefinitionCacheRootPath = "definitionCacheRootPath";

        // Domain Synchronizer
        public const string PollingIntervalMinutes = "pollingIntervalMinutes";
        /// <summary>
        /// Composite format with two adjacent placeholders: String.Format with "host" and "1" gives
        /// KeepAliveSponsor(host1), and passing only one argument throws FormatException.
        /// </summary>
        public const string KeepAliveTracerNameFormat = "KeepAliveSponsor({0}{1})";
        /// <summary>
        /// Takes one argument: String.Format with "svc" gives ImmortalitySponsor(svc).
        /// </summary>
        public const string ImmortalitySponsorTracerNameFormat = "ImmortalitySponsor({0})";

        // Cluster tasks
        public const string ClusterNodesMaintenanceTaskName = "Cluster Nodes Maintenance";
        public const string ClusterBroadcasterServiceTaskName = "Cluster Broadcaster Service";
        public const string ClusterBroadcasterCleanerTaskName = "Cluster Broadcaster Cleaner";

        // Client side configuration
        public const string ClientConfigurationFileName = "ClientConfig.scc";

        public const string DLPAgentPolicyDBFileName = "ClientConfig.scc";
        public const string LegacyClientConfigurationFileName = "LegacyClientConfig.scc";

        // Client executable
        public static readonly string ClientExeName = "CaltavexProtectorClient.exe";

        // Msi files
        public static readonly string ConsoleMsiName = "ManagementConsole.msi";
        public static readonly string ClientMsiName = "CaltavexProtectorClient.msi";

        // Console updater directory
        public static readonly string ConsoleUpdaterDirectoryName = "ConsoleUpdater";

        /// <summary>
        /// Places ConsoleUpdater beside the other install folders in the parent of BinDirectory:
        /// C:\App\bin becomes C:\App\bin\..\ConsoleUpdater.
        /// </summary>
        public static string ConsoleUpdaterDirectory
        {
            get { return Path.Combine(Path.Combine(BinDirectory, @"..\"), ConsoleUpdaterDirectoryName); }
        }

        public static readonly string MediaScannerExeName = "MediaScanner.exe";

        // Domain Synchronizer
        public const string DomainSynchronizerTaskName = "Domain Synchronizer";

        // ERAS support
        public const string ERASSynchronizerTaskName = "ERAS Synchronizer";

        // License
        public static string DefaultLicenseFile
        {
            // The license files sit directly in BinDirectory, so an ExternalBinPath override also
            // moves where they are looked for.
            get { return Path.Combine(BinDirectory, DefaultLicenseFileName); }
        }

        public static string LicensePublicKeyFile
        {
            get { return Path.Combine(BinDirectory, LicensePublicKeyFileName); }
        }

        public const string RemotingObservedIpKeyName = "observedIp";

        public const string WS_TRACE_CONTEXT = "WebService";

        // Event Sink Web Service 
        public const string EventSinkWebServiceSubmitLogsUri =
            "http://tempuri.org/SubmitLogs";

        /// <summary>
        /// Each action string is the shared namespace followed by the operation name, and
        /// authenticated variants append Authenticated, as SubmitLogs and SubmitLogsAuthenticated
        /// show; action strings are matched exactly.
        /// </summary>
        public const string EventSinkWebServiceSubmitLogsAuthenticatedUri =
            "http://tempuri.org/SubmitLogsAuthenticated";

        public const string EventSinkWebServiceSubmitAlertsUri =
            "http://tempuri.org/SubmitAlerts";

        public const string EventSinkWebServiceSubmitAlertsAuthenticatedUri =
            "http://tempuri.org/SubmitAlertsAuthenticated";


        // OTP web service
        public const string InitOTPWebServiceInitOTPUri =
            "http://tempuri.org/InitOTP";

        public const string InitOTPWebServiceInitOTPAuthenticatedUri =
           "http://tempuri.org/InitOTPAuthenticated";



        // Policy Web Service 
        public const string PolicyWebServiceGetMachinePolicyUri =
            "http://tempuri.org/GetMachinePolicy";

        public const string PolicyWebServiceGetUserPolicyUri =
            "http://tempuri.org/GetUserPolicy";

        /// <summary>
        /// Named UrlString rather than Uri, but built the same way as the other action strings.
        /// </summary>
        public const string PolicyWebServiceGetMachinePolicyAuthenticatedUrlString =
            "http://tempuri.org/GetMachinePolicyAuthenticated";

        public const string PolicyWebServiceGetUserPolicyAuthenticatedUrlString =
            "http://tempuri.org/GetUserPolicyAuthenticated";

        public const string WebServerGlobalLocalizationAssemblyName = "Admin.App.WebServer.dll";

        /// <summary>
        /// 443 is the standard HTTPS port; consoles default to 4443, so the two defaults do not
        /// collide on one host.
        /// </summary>
        public const int DefaultClientsSslPort = 443;

        public const int DefaultConsolesSslPort = 4443;

        // Authentication Web Service
        public const string AuthenticationWebServiceRegisterMachineUri =
            "http://tempuri.org/RegisterMachine";

        public const string AuthenticationWebServiceRegisterUserUri =
            "http://tempuri.org/RegisterUser";

        // Secret Web Service
        public const string AuthenticationWebServiceUpdateMachineIDUri =
            "http://tempuri.org/UpdateMachineID";


        /// <summary>
        /// The secret operations come as a user set and a machine set of four each: insert, get,
        /// remove and remove all.
        /// </summary>
        public const string SecretWebServiceInsertUserSecretUri =
            "http://tempuri.org/InsertUserSecret";

        public const string SecretWebServiceGetUserSecretsUri =
            "http://tempuri.org/GetUserSecrets";

        public const string SecretWebServiceRemoveUserSecretsUri =
            "http://tempuri.org/RemoveUserSecrets";

        public const string SecretWebServiceRemoveAllUserSecretsUri =
            "http://tempuri.org/RemoveAllUserSecrets";

        public const string SecretWebServiceInsertMachineSecretUri =
            "http://tempuri.org/InsertMachineSecret";

        public const string SecretWebServiceGetMachineSecretsUri =
            "http://tempuri.org/GetMachineSecrets";

        public const string SecretWebServiceRemoveMachineSecretsUri =
            "http://tempuri.org/RemoveMachineSecrets";

        public const string SecretWebServiceRemoveAllMachineSecretsUri =
            "http://tempuri.org/RemoveAllMachineSecrets";

        /// <summary>
        /// Names used in the server configuration XML: AtrName is the name attribute, and the other
        /// entries are element tags.
        /// </summary>
        public abstract class ServerConfigXml
        {
            public const string TagLocalService = "localService";
            public const string TagEventProcessors = "eventProcessors";
            public const string TagInternalIdProcessors = "internalIdProcessors";
            public const string TagScheduledTasks = "scheduledTasks";
            public const string TagConfiguration = "configuration";
            public const string AtrName = "name";
        }
    }
}
