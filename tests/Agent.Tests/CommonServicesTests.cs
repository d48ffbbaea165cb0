using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using Caltavex.Common.Agent;
using Caltavex.Common.Events;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.DB;
using Caltavex.Utils.DB.SQLite;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Files;
using Caltavex.Utils.Trace;
using Microsoft.Win32;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>
    /// 002 CommonServices as the agent's start runs it: the policy DB's first run from the one
    /// *.scc package in &lt;appbase&gt;/policy, and the event dispatcher the container builds. The
    /// agent keeps its files beside its executable, so each test runs the agent's code in an
    /// application domain of its own whose base is a fresh folder.
    /// </summary>
    public class CommonServicesTests
    {
        [Fact]
        public void FirstRunMovesTheSccToThePolicyDbAndASecondStartReusesIt()
        {
            using (AgentFolder agent = new AgentFolder())
            {
                agent.Runner.MakeScc("init.scc", 1);
                string[] first = agent.Runner.Start();
                Assert.Equal("first run", first[0]);
                Assert.False(File.Exists(agent.PolicyPath("init.scc")));
                Assert.True(File.Exists(agent.PolicyPath("policydb.db")));
                Assert.True(File.Exists(agent.PolicyPath("db.key")));
                // The server keys moved from the data store to the security layer; the policy key stays.
                Assert.Equal(new[] { "policyEncryptionKey", "version" }, agent.Runner.DataKeys());
                Assert.Equal("Global settings|Not_Applicable", first[1]);

                string[] second = agent.Runner.Start();
                Assert.Equal("existing", second[0]);
                Assert.Equal("Global settings|Not_Applicable", second[1]);
            }
        }

        [Theory]
        [InlineData(new[] { "a.scc" }, 2, typeof(NotSupportedException))]
        [InlineData(new string[0], 1, typeof(SOperationAbortedException))]
        [InlineData(new[] { "a.scc", "b.scc" }, 1, typeof(SOperationAbortedException))]
        public void FirstRunRefusesAMissingExtraOrForeignScc(string[] packages, int version, Type error)
        {
            using (AgentFolder agent = new AgentFolder())
            {
                Directory.CreateDirectory(agent.PolicyPath(string.Empty));
                foreach (string package in packages)
                {
                    agent.Runner.MakeScc(package, version);
                }
                Assert.Equal(error.FullName, agent.Runner.StartError());
                Assert.False(File.Exists(agent.PolicyPath("policydb.db")));
            }
        }

        [Fact]
        public void TheDispatcherWritesAnEventToTheSharedFolder()
        {
            using (AgentFolder agent = new AgentFolder())
            {
                agent.Runner.MakeScc("init.scc", 1);
                agent.Runner.Start();
                string share = Path.Combine(agent.Folder, "share");
                agent.Runner.DispatchInstallEvent(share);
                DateTime end = DateTime.Now.AddSeconds(30);
                while (DateTime.Now < end && (!Directory.Exists(share) || Directory.GetFiles(share, "log_*.slg").Length == 0))
                {
                    System.Threading.Thread.Sleep(200);
                }
                Assert.Single(Directory.GetFiles(share, "log_*.slg"));
                agent.Runner.StopDispatcher();
            }
        }

        [Fact]
        public void AnOpenSessionInTheRepositoryGivesAllThatWasWrittenToIt()
        {
            string folder = Path.Combine(Path.GetTempPath(), "events-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Tracer tracer = TracerFactory.GetTracer(typeof(CommonServicesTests));
            IDBManagerFactory db = PooledDBManagerFactory.Instance(new SQLiteDBProvider(tracer, new DBInfo(string.Empty, Path.Combine(folder, "events.db"), DBProviders.SQLLite)));
            try
            {
                DBFSFileRepository.CreateSQLiteMetadataDB(db, tracer);
                IFileRepositoryFile file = new DBFSFileRepository(tracer, Path.Combine(folder, "events"), "temp", db, null, new ReadWriteMemoryConfiguration()).CreateFile("log_a.slg");
                EventSession session = new EventSession(file, Event.Types.Log, EventSessionStores.Repository, 0, null, tracer);
                session.Open();
                session.WriteBuffer(new byte[] { 1, 2, 3 });
                Assert.Equal(new byte[] { 1, 2, 3 }, session.GetContent());
                session.Delete();
            }
            finally
            {
                db.Dispose();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AFailureThatWantsNoRetryPutsTheUpdatesBackOnTheRefreshInterval()
        {
            using (AgentFolder agent = new AgentFolder())
            {
                agent.Runner.MakeScc("init.scc", 1);
                agent.Runner.Start();
                int[] updates = agent.Runner.UpdatesAfterFailures(true, false);
                Assert.True(updates[0] > 0);
                Assert.Equal(0, updates[1]);
            }
        }

        [Fact]
        public void ClosingACopyOfTheEventSessionEncryptorLeavesTheSharedKeyOpen()
        {
            using (AgentFolder agent = new AgentFolder())
            {
                agent.Runner.MakeScc("init.scc", 1);
                agent.Runner.Start();
                Assert.Equal("128", agent.Runner.SessionKeyAfterACopyIsClosed());
            }
        }

        [Fact]
        public void APolicyKeyThatCannotBeOpenedForAnotherReasonThanAbsenceIsNotReplaced()
        {
            BusySecurityLayer busy = new BusySecurityLayer();
            using (SecuredPolicyCryptoService crypto = new SecuredPolicyCryptoService(TracerFactory.GetTracer(typeof(CommonServicesTests)), busy))
            {
                Assert.Throws<SecurityLayerException>(() => crypto.SetSignatureKey(null));
                Assert.Throws<SecurityLayerException>(() => crypto.SetEncryptionKey(null));
            }
            Assert.Empty(busy.KeysSet);
        }

        /// <summary>The agent's security layer while its store is busy: opening a key fails, and the keys set are listed.</summary>
        private sealed class BusySecurityLayer : UnsecureSecurityLayer, ISecurityLayer
        {
            public readonly List<EncryptionKeyIndexes> KeysSet = new List<EncryptionKeyIndexes>();

            public new int OpenKey(EncryptionKeyIndexes keyIndex, ClientConstants.SSLEncryptionAlgorithms encryptionAlgorithm)
            {
                throw new SecurityLayerException("The store is busy.", null, ClientConstants.SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
            }

            public new void SetKey(string keyValue, ClientConstants.SSLKeyTypes keyType, EncryptionKeyIndexes index)
            {
                KeysSet.Add(index);
            }
        }

        /// <summary>A fresh folder that an application domain of the agent's code runs in.</summary>
        private sealed class AgentFolder : IDisposable
        {
            // AgentUtils keeps the DB password under this key of the machine's registry.
            private static readonly string DB_KEY_PATH = (string)typeof(AgentUtils)
                .GetField("DATA_PROTECTION_AGENT_REG_KEY", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            private readonly AppDomain domain_;
            private readonly object savedDbKey_;

            public AgentFolder()
            {
                Folder = Path.Combine(Path.GetTempPath(), "agent-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Folder);
                string bin = Path.GetDirectoryName(typeof(AgentFolder).Assembly.Location);
                foreach (string assembly in Dependencies_(typeof(AgentRunner).Assembly, bin))
                {
                    File.Copy(assembly, Path.Combine(Folder, Path.GetFileName(assembly)));
                }
                // The DB password is kept in the machine's registry too; the test leaves it as it found it.
                savedDbKey_ = AgentUtils.GetDbPasswordFromRegistry();
                domain_ = AppDomain.CreateDomain(Folder, null, new AppDomainSetup { ApplicationBase = Folder });
                Runner = (AgentRunner)domain_.CreateInstanceAndUnwrap(typeof(AgentRunner).Assembly.FullName, typeof(AgentRunner).FullName);
            }

            public string Folder { get; private set; }

            public AgentRunner Runner { get; private set; }

            public string PolicyPath(string name)
            {
                return Path.Combine(Path.Combine(Folder, "policy"), name);
            }

            public void Dispose()
            {
                AppDomain.Unload(domain_);
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DB_KEY_PATH))
                {
                    if (savedDbKey_ == null)
                    {
                        key.DeleteValue("dbKey", false);
                    }
                    else
                    {
                        key.SetValue("dbKey", savedDbKey_, RegistryValueKind.Binary);
                    }
                }
                Directory.Delete(Folder, true);
            }

            private static IEnumerable<string> Dependencies_(Assembly root, string bin)
            {
                HashSet<string> found = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { root.Location };
                Queue<Assembly> pending = new Queue<Assembly>(new[] { root });
                while (pending.Count > 0)
                {
                    foreach (AssemblyName reference in pending.Dequeue().GetReferencedAssemblies())
                    {
                        string file = Path.Combine(bin, reference.Name + ".dll");
                        if (File.Exists(file) && found.Add(file))
                        {
                            pending.Enqueue(Assembly.LoadFrom(file));
                        }
                    }
                }
                return found;
            }
        }
    }

    /// <summary>Runs the agent's start steps in the application domain of an agent folder.</summary>
    public class AgentRunner : MarshalByRefObject
    {
        private readonly Tracer tracer_ = TracerFactory.GetTracer(typeof(AgentRunner));
        private SQLiteConnectionPoolFactory pool_;
        private IDataRepository data_;

        /// <summary>A package as the management server makes it: its keys, and a global settings policy.</summary>
        public void MakeScc(string name, int version)
        {
            string policy = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "policy");
            Directory.CreateDirectory(policy);
            IDBManagerFactory scc = PooledDBManagerFactory.Instance(new SQLiteDBProvider(tracer_, new DBInfo(string.Empty, Path.Combine(policy, name), DBProviders.SQLLite)));
            DBDataRepository data = new DBDataRepository(scc, tracer_);
            data.StoreData("version", version.ToString(), true);
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
            {
                data.StoreData("policyEncryptionKey", rsa.ToXmlString(false), true);
                data.StoreData("eventDispatcherRsaConfig", rsa.ToXmlString(false), true);
            }
            using (TripleDES des = TripleDES.Create())
            {
                data.StoreData("policySymmetricKey", Convert.ToBase64String(des.Key), true);
            }
            DlpPolicy settings = DlpPolicy.CreatePolicy(true, (uint)ReservedPolicyIds.ReservedIds.GlobalSettingsPolicy, 1, true);
            settings.Name = "Global settings";
            SettingsPolicyBody body = new SettingsPolicyBody();
            body[SettingsPolicyProperties.DataTunnel.ServerHostNames.ToString()] = "Not_Applicable";
            settings.SetBody(body, SettingsPolicyBody.Version);
            using (DLPPolicyDataSourceDB policies = new DLPPolicyDataSourceDB(scc, data, tracer_))
            {
                policies.CommitPoliciesAndDefinitions(new Policies(settings), null);
            }
            scc.Dispose();
        }

        /// <summary>ServiceManager's InitDB_: the first run or the existing DBs, then the settings policy as the controllers read it.</summary>
        public string[] Start()
        {
            DIUtils.InitializeContainer();
            pool_ = new SQLiteConnectionPoolFactory();
            DIUtils.AddDependencyInstance<SQLiteConnectionPoolFactory>(typeof(IConnectionPoolFactory).Name, pool_);
            data_ = pool_.FirstTimeInit(AgentWorkMode.Embedded);
            string run = data_ == null ? "existing" : "first run";
            if (data_ == null)
            {
                data_ = new DBDataRepository(pool_.GetDBManagerFactory(AgentDataSources.SecureStorage), tracer_);
            }
            pool_.SetKeysInSecureStorage(data_);
            DIUtils.AddDependencyInstance<IDataRepository>(typeof(IDataRepository).Name, data_);
            DIUtils.AddComponent<DLPPolicyDataSourceDB>(typeof(IReadOnlyPolicyRepository).Name, ComponentLifestyle.Singleton);
            IList<DlpPolicy> policies = DIUtils.GetComponent<IReadOnlyPolicyRepository>().GetPolicies(StorageType.PolicyServer, null, "$$$settings", true);
            SettingsPolicyBody body = (SettingsPolicyBody)policies[0].GetBody("$$$settings");
            return new[] { run, policies[0].Name + "|" + body[SettingsPolicyProperties.DataTunnel.ServerHostNames.ToString()] };
        }

        public string StartError()
        {
            try
            {
                new SQLiteConnectionPoolFactory().FirstTimeInit(AgentWorkMode.Embedded);
                return null;
            }
            catch (Exception e)
            {
                return e.GetType().FullName;
            }
        }

        public string[] DataKeys()
        {
            List<string> keys = new List<string>();
            foreach (string key in new[] { "eventDispatcherRsaConfig", "policyEncryptionKey", "policySymmetricKey", "version" })
            {
                if (data_.GetData(key, false) != null)
                {
                    keys.Add(key);
                }
            }
            return keys.ToArray();
        }

        /// <summary>The dispatcher as the container builds it, sending to a shared folder, and the install event.</summary>
        public void DispatchInstallEvent(string share)
        {
            ReadWriteMemoryConfiguration config = new ReadWriteMemoryConfiguration();
            config.AcquireModificationLock();
            config[ClientConstants.AgentWorkMode] = AgentWorkMode.Embedded;
            config["ComputerName"] = "agent-test";
            config["MachineToken"] = "MACHINE_TOKEN_PLACEHOLDER";
            config[SettingsPolicyProperties.Logging.SubmitEventsToWebService.ToString()] = false;
            config[SettingsPolicyProperties.Logging.SubmitEventsToSharedFolder.ToString()] = true;
            config[SettingsPolicyProperties.Logging.SharedFolderPath.ToString()] = share;
            config[SettingsPolicyProperties.Logging.SendLogsImmediately.ToString()] = true;
            config[SettingsPolicyProperties.Logging.LoggingRestrictions.ToString()] =
                "<LoggingRestrictions enabled=\"false\" from=\"00:00\" to=\"00:00\" maxDelay=\"0\" applyToLogs=\"false\" applyToAlerts=\"false\" />";
            config.ReleaseModificationLock();
            DIUtils.AddDependencyInstance<IConfiguration>("ServiceConfig", config);
            DIUtils.AddComponent<StateManager>(typeof(IStateManager).Name, ComponentLifestyle.Singleton);
            DIUtils.AddComponent<EventDispatcher>(typeof(IEventsDispatcher).Name, ComponentLifestyle.Singleton);
            DIUtils.AddComponentInterface(typeof(IEventsDispatcher), typeof(IEventsDispatcherControl));
            DIUtils.GetComponent<IEventsDispatcherControl>().Init(new Dictionary<string, object> { { Event.Attributes.HeaderClientHost, "agent-test" } });
            Event install = new Event(Event.Ids.InstallationNewUpgrade, Event.Scopes.SingleClientMachine);
            install[Event.Attributes.Details] = "3.4.10111.0";
            DIUtils.GetComponent<IEventsDispatcher>().Dispatch(install);
        }

        public void StopDispatcher()
        {
            DIUtils.GetComponent<IEventsDispatcherControl>().Stop();
        }

        /// <summary>
        /// PolicyManager as the container makes it, with a retry interval of 50 ms, and its updater
        /// reporting one failure after another (retry wanted or not): after each, the updates its
        /// timer starts in half a second.
        /// </summary>
        public int[] UpdatesAfterFailures(params bool[] retries)
        {
            ReadWriteMemoryConfiguration config = new ReadWriteMemoryConfiguration();
            config.AcquireModificationLock();
            config["UserName"] = config["UserId"] = config["UserToken"] = string.Empty;
            config[SettingsPolicyProperties.Policy.PolicyRefreshInterval.ToString()] = TimeSpan.FromHours(1).Ticks;
            config[SettingsPolicyProperties.Policy.PolicyRefreshRetryInterval.ToString()] = TimeSpan.FromMilliseconds(50).Ticks;
            config.ReleaseModificationLock();
            DIUtils.AddComponentInterface(typeof(IReadOnlyPolicyRepository), typeof(IReadWritePolicyRepository));
            DIUtils.AddDependencyInstance<UserManagementHelper>(typeof(IUserManagementHelper).Name, new UserManagementHelper(new LogonMonitor(tracer_), tracer_));
            PolicyManager manager = new PolicyManager(config);
            int updates = 0;
            typeof(PolicyManager).GetField("policyUpdater_", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, Fake<IPolicyUpdater>.Of((method, args) =>
            {
                if (method.Name != "BeginUpdatePolicy")
                {
                    return null;
                }
                Interlocked.Increment(ref updates);
                return new PolicyUpdaterSessionContext(null, null, null, false);
            }));
            MethodInfo failed = typeof(PolicyManager).GetMethod("UpdateFailed_", BindingFlags.NonPublic | BindingFlags.Instance);
            int[] counts = new int[retries.Length];
            for (int i = 0; i < retries.Length; i++)
            {
                failed.Invoke(manager, new object[] { retries[i] });
                Thread.Sleep(300);
                Interlocked.Exchange(ref updates, 0);
                Thread.Sleep(500);
                counts[i] = updates;
            }
            return counts;
        }

        /// <summary>
        /// The events key opened as the dispatcher opens it for its encryptor; a copy of the encryptor,
        /// as each event session gets, encrypts and is closed; then the encryptor makes its session key
        /// (its length, or the error).
        /// </summary>
        public string SessionKeyAfterACopyIsClosed()
        {
            int key = SecurityLayerFactory.GetInstance().OpenKey(EncryptionKeyIndexes.EventsPublicKey, ClientConstants.SSLEncryptionAlgorithms.AESRandom);
            EventSessionEncryptor encryptor = new EventSessionEncryptor(key, tracer_);
            EventSessionEncryptor copy = new EventSessionEncryptor(encryptor, tracer_);
            copy.Encrypt(new byte[] { 1, 2, 3 });
            copy.Close();
            try
            {
                return encryptor.GetEncryptedSymethricKey().Length.ToString();
            }
            catch (SecurityLayerException e)
            {
                return e.Message;
            }
        }

        private sealed class Policies : IPolicyUpdateProvider
        {
            private readonly IList<DlpPolicy> machine_;

            public Policies(params DlpPolicy[] machine)
            {
                machine_ = machine;
            }

            public ProviderReturnValues GetPoliciesAndDefinitions() { return ProviderReturnValues.Success; }
            public ProviderReturnValues PostProcess() { return ProviderReturnValues.Success; }
            public IList<DlpPolicy> UserDlpPolicies { get { return new List<DlpPolicy>(); } }
            public IList<DlpPolicy> MachineDlpPolicies { get { return machine_; } }
            public List<object> DefinitionsToFlush { get { return new List<object>(); } }
            public List<RawBytes> DefinitionDeltas { get { return new List<RawBytes>(); } }
            public List<PolicyDefinition> FullDefinitions { get { return new List<PolicyDefinition>(); } }
            public bool MachinePoliciesUpdated { get { return true; } }
            public bool UserPoliciesUpdated { get { return false; } }
            public bool UserPoliciesRecieved { get { return false; } }
            public bool MachinePoliciesProviderChanged { get { return false; } }
            public bool UserPoliciesProviderChanged { get { return false; } }
            public IConfiguration PublishConfig { get { return new ReadWriteMemoryConfiguration(); } }
        }
    }
}
