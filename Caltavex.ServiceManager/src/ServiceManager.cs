/*
 * Sets up the agent service by registering configuration, data stores and components in the
 * dependency container, then starting and later stopping them. RegisterCommonServices must run
 * first. It builds the service configuration from an XML section, creates the local data
 * repository, fills identity and OS values, and branches on work mode. Gateway mode reads policy,
 * licensing and settings directly from the server database through ServerConfigurationHelper,
 * while other modes register a local policy repository. InitOnlineMode then starts the event
 * dispatcher and scheduler; outside Gateway mode it also starts policy updates and sends install
 * and rename events. StopCommonServices shuts each component down independently.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.IO;


using Caltavex.Utils;
using System.Security.Cryptography.X509Certificates;


using static ClientConstants;
using AgentWorkMode = Caltavex.Common.Agent.AgentWorkMode;

using Caltavex.Common.Agent;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.Domain;
using Caltavex.Common.Events;
using Caltavex.Common.Policy;

using Caltavex.Policy;

using Caltavex.Utils.Config;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.DB;
using Caltavex.Utils.Licensing;
using Caltavex.Utils.Remoting;
using Caltavex.Utils.Scheduler;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Broadcast;



namespace Caltavex
{
    public class ServiceManager
    {
        /// <summary>
        /// Compared with the version stored in the data repository to decide whether an
        /// installation event is still due. Changing it makes the next start outside Gateway mode
        /// send one again.
        /// </summary>
        private const string CurrentClientVersion = "3.4.10111.0";

        public static Caltavex.Utils.Config.IConfiguration RegisterCommonServices(ILogonMonitor logonMonitor, AgentWorkMode workMode, string configPath, string xmlSection)
        {
            // The XML section is wrapped by a writable in-memory configuration, which receives
            // every runtime write made below and is what callers get back.
            Caltavex.Utils.Config.IConfiguration resourceConfig = new Caltavex.Utils.Config.ReadOnlyXmlFileBasedConfiguration(configPath, xmlSection);
            Caltavex.Utils.Config.IConfiguration serviceConfig = new Caltavex.Utils.Config.ReadWriteMemoryConfiguration(resourceConfig);
            DIUtils.AddDependencyInstance<Caltavex.Utils.Config.IConfiguration>("ServiceConfig", serviceConfig);

            Caltavex.Utils.Trace.Tracer tracer = Caltavex.Utils.Trace.TracerFactory.GetTracer(typeof(ServiceManager));

            tracer.Info("Agent work mode = {0}", workMode.ToString());
            // Stored as the enum value itself; InitOnlineMode unboxes it back to AgentWorkMode.
            serviceConfig.AcquireModificationLock();
            serviceConfig["AgentWorkMode"] = workMode;
            serviceConfig.ReleaseModificationLock();

            UserManagementHelper userMgmtHelper = new UserManagementHelper(logonMonitor, tracer);
            userMgmtHelper.Start();
            DIUtils.AddDependencyInstance<UserManagementHelper>(typeof(IUserManagementHelper).Name, userMgmtHelper);

            ErrorReportingService<String> reportingService = new ErrorReportingService<string>(tracer);
            DIUtils.AddDependencyInstance<ErrorReportingService<String>>(typeof(IErrorReportingService<String>).Name, reportingService);

            DIUtils.AddDependencyInstance<UserSessionFileEncryptorFactory>(typeof(IFileEncryptorFactory).Name, new UserSessionFileEncryptorFactory());
            
            // InitDB_ must come before FillServiceConfig_, which resolves the IDataRepository and
            // the connection pool factory that InitDB_ registers.
            InitDB_(workMode, tracer);
            FillServiceConfig_(serviceConfig, tracer, workMode);
            DIUtils.AddComponent<EventDispatcher>(typeof(IEventsDispatcher).Name, ComponentLifestyle.Singleton);
            DIUtils.AddComponentInterface(typeof(IEventsDispatcher), typeof(IEventsDispatcherControl));

            DIUtils.AddComponent<ApplicationResolver>(typeof(IApplicationResolver).Name, ComponentLifestyle.Singleton);

            DIUtils.AddComponent<SecurityAgent>(typeof(IEndUserMessageHandler).Name, ComponentLifestyle.Singleton);
            DIUtils.AddComponentInterface(typeof(IEndUserMessageHandler), typeof(ILegacyAgentInitializer));
            DIUtils.AddComponentInterface(typeof(IEndUserMessageHandler), typeof(ISecurityAgent));

            DIUtils.AddComponent<StateManager>(typeof(IStateManager).Name, ComponentLifestyle.Singleton);

            DIUtils.AddComponent<CustomCommands>(typeof(ICustomCommands).Name, ComponentLifestyle.Singleton);
            // Must be registered before the Gateway branch below resolves IBroadcastService.
            DIUtils.AddComponent<BroadcastService>(typeof(IBroadcastService).Name, ComponentLifestyle.Singleton);
            DIUtils.AddComponentInterface(typeof(ICustomCommands), typeof(ICustomCommandsControl));

            DIUtils.AddComponent<TasksScheduler>(typeof(ITasksScheduler).Name, ComponentLifestyle.Singleton);

            DIUtils.AddComponent<SecurityAgentFactory>(typeof(ISecurityAgentFactory).Name, ComponentLifestyle.Singleton);

            DIUtils.AddComponent<UserProfileListener>(typeof(IUserProfileListener).Name, ComponentLifestyle.Singleton);

            DecalarePerformanceCountersFactory_(tracer);
            
            if(workMode == AgentWorkMode.Gateway)
            {
                // Gateway setup must run before ValidateDBVersion, which reads the server settings
                // that ServerConfigurationHelper.Initialize loads. A version mismatch throws out
                // of this method.
                RegisterDirectServerDBDataSources_(serviceConfig, tracer);
                ServerConfigurationHelper.ValidateDBVersion();                
            }
            else
            {
                // Resolves IErrorReportingService, so it relies on the ErrorReportingService
                // registration made earlier in this method.
                RegisterLocalRepository_();
            }

            return serviceConfig;
        }

        public static void InitOnlineMode(Caltavex.Utils.Config.IConfiguration config, Caltavex.Utils.Trace.Tracer tracer, HandleDefinitionsDispatcherUrls handler, string[] features)
        {
            // Unboxing relies on RegisterCommonServices having stored the work mode in this
            // configuration.
            AgentWorkMode workMode = (AgentWorkMode)config["AgentWorkMode"];
            IEventsDispatcherControl eventsDispatcher = DIUtils.GetComponent<IEventsDispatcherControl>();
            
            // The header is built from the ComputerName and version keys that FillServiceConfig_
            // wrote.
            eventsDispatcher.Init(CreateEventDispatcherSlgHeader_(config, workMode));

            ITasksScheduler scheduler = DIUtils.GetComponent<ITasksScheduler>();
            scheduler.Start();

            // The instance is discarded; this call matters only for what resolving the registered
            // singleton does.
            DIUtils.GetComponent<ISecurityAgentFactory>();

            if (workMode == AgentWorkMode.Gateway)
            {
                // Resolved and discarded in the same way, here for the Gateway message handler.
                DIUtils.GetComponent<IEndUserMessageHandler>();
                tracer.Info("External mode is enabled.");
            }
            else
            {
                // Initialized policy manager for embedded workmode
                IPublishedPolicyManager policyManager = DIUtils.GetComponent<IPublishedPolicyManager>();
                // handler and features are used only in this branch; Gateway mode ignores them.
                policyManager.Init(handler, features);

                IUserManagementHelper userMgmtHelper = DIUtils.GetComponent<IUserManagementHelper>();
                policyManager.SetCurrentUser(userMgmtHelper.Credentials.UserName, userMgmtHelper.Credentials.UserNameSID);

                tracer.Info("Initialized user info to: user:{0} sid:{1}", userMgmtHelper.Credentials.UserName,userMgmtHelper.Credentials.UserNameSID);
                policyManager.BeginUpdatePolicy(false);

                //  Has installation event already been sent for current version
                IDataRepository dataRepository = DIUtils.GetComponent<IDataRepository>();
                // Any stored value other than CurrentClientVersion, including none at all,
                // triggers the installation event.
                string previousVersion = dataRepository.GetData("InstallationEventClientVersion", false);
                if (previousVersion != CurrentClientVersion)
                {
                    tracer.Info("Previously installed version='{0}', Current='{1}' - sending install event.",previousVersion, CurrentClientVersion);
                    Event installationEvent = new Event(Event.Ids.InstallationNewUpgrade, Event.Scopes.SingleClientMachine);
                    installationEvent[Event.Attributes.Details] = CurrentClientVersion;
                    DIUtils.GetComponent<IEventsDispatcher>().Dispatch(installationEvent);
                    // Recorded only after dispatch. If Dispatch throws, the version is not stored
                    // and the event is tried again on the next start.
                    dataRepository.StoreData("InstallationEventClientVersion", CurrentClientVersion, true);
                }

                //  Rename event

                string prevEncryptionStatus = dataRepository.GetData("prevEncryptionStatus", false);
                
                // Machine was encrypted in pre boot mode
                bool IsMachineEncFromBoot = prevEncryptionStatus != null && prevEncryptionStatus == ((int)BootEncryptionStatus.InitialPreBootEncryption).ToString();

                // When the recorded status is the initial pre-boot encryption value, the name
                // check is skipped entirely and the stored name is left as it was.
                if (IsMachineEncFromBoot == false)
                {
                    String storedComputerName = dataRepository.GetData("ComputerName", false);
                    // Both names are normalized to strings so the comparison and the empty-name
                    // check below work without null handling.
                    storedComputerName = (storedComputerName == null) ? "" : storedComputerName;
                    String currentComputerName = Convert.ToString(config["ComputerName"]);
                    currentComputerName = (currentComputerName == null) ? "" : currentComputerName;
                    
                    if (storedComputerName != currentComputerName)
                    {
                        // An empty stored name means none was recorded before, so the current name
                        // is stored without sending an event.
                        if (storedComputerName != "")
	                    {
                            // Stored may be just without domain 
		                    if (!(!storedComputerName.Contains(".") && currentComputerName.StartsWith(storedComputerName + ".", StringComparison.Ordinal))
		                        && !(!currentComputerName.Contains(".") && storedComputerName.StartsWith(currentComputerName + ".", StringComparison.Ordinal)))
		                    {
		                        // Reached only when the names differ by more than an added or
		                        // dropped domain suffix. For example, stored "PC1" and current
		                        // "PC1.dom" hit the first exclusion and send nothing, and the
		                        // reverse hits the second. "PC1" to "PC2" sends the event, and so
		                        // does "PC1.a" to "PC1.b", because both names contain dots.
		                        tracer.Info("Previous machine name ='{0}', Current='{1}' - sending rename event.", storedComputerName, currentComputerName);
                                Event machineChangedComputerNameEvent = new Event(Event.Ids.MachineChangedComputerName, Event.Scopes.SingleClientMachine);
                                // Details carry the old name; the new name reaches the event
                                // header through the ComputerName setting.
                                machineChangedComputerNameEvent[Event.Attributes.Details] = storedComputerName;
                        
                                IEventsDispatcher eventDispatcher = DIUtils.GetComponent<IEventsDispatcher>();
                        
                                eventDispatcher.Dispatch(machineChangedComputerNameEvent, null, EventActions.Log);
		                    }
	                    }
                        // Stored whenever the names differ, even when no event was sent, so a
                        // domain-suffix change only updates the record.
                        dataRepository.StoreData("ComputerName", currentComputerName, true);
                    }

                }
            }
        }

        /// <summary>
        /// Each component is stopped in its own try/catch, so a failure is logged as a warning and
        /// the remaining components are still stopped.
        /// </summary>
        public static void StopCommonServices(Tracer tracer)
        {
            try
            {
                DIUtils.GetComponent<IUserManagementHelper>().Stop();
            }
            catch (Exception e)
            {
                tracer.Warning(e, "Failed to stop IUserManagementHelper.");
            }

            try
            {
                DIUtils.GetComponent<IEventsDispatcherControl>().Stop();
            }
            catch (Exception e)
            {
                tracer.Warning(e, "Failed to stop IEventsDispatcher.");
            }

            try
            {
                DIUtils.GetComponent<IReadOnlyPolicyRepository>().Dispose();
            }
            catch (Exception e)
            {
                tracer.Warning(e, "Failed to stop IReadOnlyPolicyRepository.");
            }

            try
            {
                DIUtils.GetComponent<IPublishedPolicyManager>().Stop();
            }
            catch (Exception e)
            {
                tracer.Warning(e, "Failed to stop IPolicyManager.");
            }

            try
            {
                DIUtils.GetComponent<ITasksScheduler>().Stop();
            }
            catch (Exception e)
            {
                tracer.Warning(e, "Failed to stop ITasksScheduler.");
            }
            try
            {
                PerformanceCountersFactory perfFactory = (PerformanceCountersFactory)DIUtils.GetComponent("PerformanceCountersFactory");
                 perfFactory.Dispose() ;
            }
            catch (Exception e)
            {
                tracer.Warning(e, "Failed to dispose PerformanceMonitorsFactory");
            }
        }


        #region Implementation

        /// <summary>
        /// Registers the connection pool factory first so later steps, such as
        /// CreateDbConfiguration_, can resolve it through IConnectionPoolFactory.
        /// </summary>
        private static void InitDB_(AgentWorkMode workMode, Tracer tracer)
        {
            SQLiteConnectionPoolFactory mgr = new SQLiteConnectionPoolFactory();
            DIUtils.AddDependencyInstance<SQLiteConnectionPoolFactory>(typeof(IConnectionPoolFactory).Name, mgr);

            // FirstTimeInit may return a repository. When it returns null, one is built below over
            // the SecureStorage data source.
            IDataRepository dataRepository = mgr.FirstTimeInit(workMode);

            if (dataRepository == null)
            {
                dataRepository = new DBDataRepository(mgr.GetDBManagerFactory(AgentDataSources.SecureStorage), tracer.Clone(typeof(DBDataRepository).Name));
            }

            // Only DLP mode puts the keys into secure storage. FillServiceConfig_ later reads
            // policyEncryptionKey from this same repository.
            if (workMode == AgentWorkMode.DLP)
            {
                mgr.SetKeysInSecureStorage(dataRepository);
            }
            DIUtils.AddDependencyInstance<IDataRepository>(typeof(IDataRepository).Name, dataRepository);
        }

        private static void FillServiceConfig_(Caltavex.Utils.Config.IConfiguration config, Tracer tracer, AgentWorkMode workMode)
        {
            OSNames osName;
            Int32 osSp;
            OSFamilies osFamily;
            try
            {
                // If this fails, osName and osSp fall back to None and 0 so the configuration
                // still gets OS values; osFamily is not used afterwards.
                EnvironmentUtils.GetOSInfo(out osFamily, out osName, out osSp);
            }
            catch (Exception e)
            {
                tracer.Warning(e, "Failed to obtain OS information");
                osName = OSNames.None;
                osSp = 0;
            }

            // Also creates the agent configuration table. A failure there surfaces as an
            // SOperationAbortedException and stops this method.
            Caltavex.Utils.Config.IConfiguration dbConfig = CreateDbConfiguration_(tracer);

            // The DB configuration decides, through IsNovell, how the full computer name is
            // formed, so it must be loaded first.
            string computerName = EnvironmentUtils.GetFullComputerName(AgentUtils.IsNovell(dbConfig));

            string agentBuildVersion;
            string buildNumber;
            AgentUtils.GetAgentBuildInfo(out agentBuildVersion, out buildNumber);

            IDataRepository dataRepository = DIUtils.GetComponent<IDataRepository>();

            // All writes below happen under one modification lock, which is released at the end of
            // the method.
            config.AcquireModificationLock();

            config["AgentType"] = AgentUtils.GetAgentType();

            if(workMode == AgentWorkMode.DLP)
            {
                config["DlpPolicyAuthKey"] = dataRepository.GetData("policyEncryptionKey", true);
                // Stored as the number 120000.
                config["PolicyUpdaterTimeOut"] = 2 * 60000;               
            }

            // These placeholders are set before the DB items are copied. UserToken is cleared
            // again further down, while MachineToken is not reassigned afterwards in this method.
            config["UserToken"] = "USER_TOKEN_PLACEHOLDER";
            config["MachineToken"] = "MACHINE_TOKEN_PLACEHOLDER";


            // An empty agentconfig table copies nothing. Otherwise its items are copied while its
            // read lock is held.
            if (dbConfig.ItemCount > 0)
            {
                dbConfig.AcquireReadLock();
                config.AddAllItems(dbConfig);
                dbConfig.ReleaseReadLock();
            }
            

            // Assigned after the copy, so these identity and OS values overwrite any DB item with
            // the same key. AgentId and ComputerName both get the full computer name.
            config["AgentId"] = computerName;
            config["AgentVersion"] = AgentVersion.Current;
            config["AgentVersionMajorMinor"] = agentBuildVersion;
            config["AgentVersionBuild"] = buildNumber;
            config["ComputerName"] = computerName;
            config["OSName"] = (int)osName;
            config["OSServicePack"] = osSp;
            config["UserName"] = string.Empty;
            config["UserToken"] = string.Empty;
            config["UserId"] = string.Empty;

            config.ReleaseModificationLock();
        }

        private static Dictionary<string, object> CreateEventDispatcherSlgHeader_(Caltavex.Utils.Config.IConfiguration serviceConfig, AgentWorkMode workMode)
        {
            // Reads the ComputerName that FillServiceConfig_ stored. The (int) casts below match
            // the int values it stored for OSName and OSServicePack.
            string computerName = (string)serviceConfig["ComputerName"];

            Dictionary<String, object> eventHeaderParams = new Dictionary<String, object>();
            eventHeaderParams[Event.Attributes.HeaderClientHost] = computerName;
            eventHeaderParams[Event.Attributes.HeaderClientId] = computerName;
            eventHeaderParams[Event.Attributes.HeaderClientVersion] = serviceConfig["AgentVersionMajorMinor"];
            eventHeaderParams[Event.Attributes.HeaderClientBuildNumber] = serviceConfig["AgentVersionBuild"];

            // DLP mode reports the configured agent type, the OS numbers and hardware type 0.
            // Every other mode reports the DataTunnel type, empty OS fields and hardware type 1.
            if (workMode == AgentWorkMode.DLP)
            {                
                eventHeaderParams[Event.Attributes.HeaderAgentType] = ((int)(AgentTypes)(serviceConfig["AgentType"])).ToString();
                eventHeaderParams[Event.Attributes.HeaderOSName] = (int)serviceConfig["OSName"];
                eventHeaderParams[Event.Attributes.HeaderOSServicePack] = (int)serviceConfig["OSServicePack"];
                eventHeaderParams[Event.Attributes.HeaderHardwareType] = 0;
            }
            else
            {
                eventHeaderParams[Event.Attributes.HeaderAgentType] = ((int)AgentTypes.DataTunnel).ToString();
                eventHeaderParams[Event.Attributes.HeaderOSName] = string.Empty;
                eventHeaderParams[Event.Attributes.HeaderOSServicePack] = string.Empty;
                eventHeaderParams[Event.Attributes.HeaderHardwareType] = 1;
            }

            return eventHeaderParams;
        }

        private static void RegisterLocalRepository_()
        {
            // The policy data source is registered for IReadOnlyPolicyRepository and again for
            // IReadWritePolicyRepository, with an interface mapping between the two names.
            DIUtils.AddComponent<PolicyManager>(typeof(IPublishedPolicyManager).Name, ComponentLifestyle.Singleton);
            DIUtils.AddComponent<DLPPolicyDataSourceDB>(typeof(IReadOnlyPolicyRepository).Name, ComponentLifestyle.Singleton);
            DIUtils.AddComponentInterface(typeof(IReadOnlyPolicyRepository), typeof(IReadWritePolicyRepository));
            DIUtils.AddComponent<DLPPolicyDataSourceDB>(typeof(IReadWritePolicyRepository).Name, ComponentLifestyle.Singleton);

            //Register Custom Error Handler
            PublishedPolicyFormatErrorHandler<String> errorHandler = new PublishedPolicyFormatErrorHandler<String>();
            // Resolves the ErrorReportingService registered in RegisterCommonServices and binds
            // the handler to the POLICY_FORMAT_ERROR_ID key.
            DIUtils.GetComponent<IErrorReportingService<String>>().RegisterErrorHandler("POLICY_FORMAT_ERROR_ID", errorHandler);
        }


        private static void RegisterDirectServerDBDataSources_(Caltavex.Utils.Config.IConfiguration config, Tracer tracer)
        {
            tracer.Info("Initializing server configuration modules");
            
            DIUtils.AddComponent<UserNameTranslator>(typeof(IUserNameTranslator).Name, ComponentLifestyle.Singleton);

            IBroadcastService broadcastService = DIUtils.GetComponent<IBroadcastService>();
            // Initialize copies server settings into config, so eventDispatcherRsaConfig and the
            // licensing keys read below exist only after this call.
            ServerConfigurationHelper.Initialize(config, broadcastService, tracer);
                        
            string eventRsaConfig = (string)(config["eventDispatcherRsaConfig"]);
            ISecurityLayer securityLayer = SecurityLayerFactory.GetInstance();
            // The server's events key is installed in the shared security layer as an X.509 key
            // under the events public key index.
            securityLayer.SetKey(eventRsaConfig, SSLKeyTypes.X509Original, EncryptionKeyIndexes.EventsPublicKey);
            
            // The server factory is registered under its own name, separate from the local
            // connection pool factory.
            DIUtils.AddDependencyInstance<IDBManagerFactory>("ServerDBManagerFactory", ServerConfigurationHelper.DBManagerFactory);

            // External broadcasting is enabled only after the server configuration and the events
            // key are in place.
            broadcastService.EnableExternal();
            
            String agentName = Convert.ToString(config["ComputerName"]);
            // The computer name identifies this gateway to the policy reader, with DataTunnel as
            // the agent type.
            IReadOnlyPolicyRepository dlpPolicySource = new DirectDBPolicyReader(ServerConfigurationHelper.DBManagerFactory, broadcastService, AgentVersion.Current, 
                                                                                   AgentTypes.DataTunnel, agentName, tracer);
            DIUtils.AddDependencyInstance<IReadOnlyPolicyRepository>(typeof(IReadOnlyPolicyRepository).Name, dlpPolicySource);

            // Reads licence data from the config keys that ServerConfigurationHelper fills,
            // together with the togglable feature names.
            ILicensingDataSource licensingDataSource = new DBLicensingDataSource(config, "licensingInstallation", "licensingLicenseKey", "licensingSignatureAlgorithm",
                                                                                "toggledFeatures", Caltavex.Common.ApplicationFeaturesFactory.GetTogglableFeatureNames());
            DIUtils.AddDependencyInstance<ILicensingDataSource>(typeof(ILicensingDataSource).Name, licensingDataSource);

            ILicenseUsageTracker licenseUsageTracker = new LicenseUsageDBTracker(DBDomainManagerDataSource.FeatureNamesToBitMask, ServerConfigurationHelper.DBManagerFactory);
            DIUtils.AddDependencyInstance<ILicenseUsageTracker>(typeof(ILicenseUsageTracker).Name, licenseUsageTracker);
        }



        /// <summary>
        /// Runs every embedded resource whose name contains CreateAgentConfigTable and ends in
        /// .sql, in manifest order; if none matches, nothing runs. The acquired DB manager is then
        /// handed to the returned configuration over the agentconfig table.
        /// </summary>
        private static Caltavex.Utils.Config.ReadWriteDBConfiguration CreateDbConfiguration_(Tracer tracer)
        {
            tracer.Debug("CreateDbConfiguration started");
            DBManager endUserDBManager = null;
            try
            {
                IConnectionPoolFactory connectionPollFactory = DIUtils.GetComponent<IConnectionPoolFactory>();
                IDBManagerFactory dbManagerFactory = connectionPollFactory.GetDBManagerFactory(AgentDataSources.AgentConfiguration);
                endUserDBManager = dbManagerFactory.AcquireConnectedDBManager();

                Assembly curAssm = Assembly.GetExecutingAssembly();
                foreach (String resource in curAssm.GetManifestResourceNames())
                {
                    if (resource.Contains("CreateAgentConfigTable") && resource.EndsWith(".sql"))
                    {
                        using (Stream stream = curAssm.GetManifestResourceStream(resource))
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            endUserDBManager.ExecuteNonQuery(reader.ReadToEnd());
                        }
                    }
                }
                tracer.Debug("CreateDbConfiguration completed");
            }
            catch (Caltavex.Utils.Exceptions.SOperationAbortedException)
            {
                // Already the abort type, so it is rethrown without being logged or wrapped again.
                throw;
            }
            catch (Exception e)
            {
                tracer.Error(e, "CreateDbConfiguration failed");
                // Any other failure is logged and converted into an abort with
                // DLP_DB_GeneralFailure, so callers see a single exception type.
                throw Caltavex.Utils.Exceptions.SOperationAbortedException.FromException(e, Caltavex.Utils.Exceptions.Errors.DLP_DB_GeneralFailure);
            }
            return new Caltavex.Utils.Config.ReadWriteDBConfiguration(tracer.Clone("AgentDbConfig"), endUserDBManager, "agentconfig");
        }


        private static void DecalarePerformanceCountersFactory_(Tracer tracer)
        {
            string xmlPerformceCounterContent;
            // GetManifestResourceStream returns null for a missing resource, and StreamReader then
            // throws ArgumentNullException, which stops RegisterCommonServices.
            using (StreamReader reader = new StreamReader(Assembly.Load("CommonServices").GetManifestResourceStream("Caltavex.PerformanceCounters.PerformanceCounters.xml")))
            {
                xmlPerformceCounterContent = reader.ReadToEnd();
            }

            // Initializes the shared singleton from the XML before it is registered, so anything
            // that resolves it gets a ready instance.
            PerformanceCountersFactory.Instance.Init(xmlPerformceCounterContent, new PerformanceCounterParser(), tracer);
            DIUtils.AddDependencyInstance<PerformanceCountersFactory>(DIConsts.PerformanceCountersFactory, PerformanceCountersFactory.Instance);
        }
        #endregion
    }
}
