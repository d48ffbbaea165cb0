using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Caltavex.Common.Domain;
using Caltavex.Common.Events;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Stubs;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.DataTunnel;
using Caltavex.Utils.DB;
using Caltavex.Utils.DB.SQLite;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Files;
using Caltavex.Utils.Trace;
using Microsoft.Win32;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>
    /// The agent and the management server: 002's PolicyUpdater and its providers fetch the policies
    /// the server stand-in serves (signed, encrypted and deflated by 006's publish chain) and a
    /// definition over the DataTunnel, the transmitter uploads an event session that the server
    /// reads with its key, and the update fails as the code says when the server is down or has
    /// no licence. The agent's side runs in an application domain whose base is a fresh folder,
    /// as the agent keeps its security layer's keys beside its executable.
    /// </summary>
    public class ManagementServerTests : IDisposable
    {
        private const uint InspectorPolicyId = 5;
        private const ulong DefinitionId = 12;

        private readonly string serverFolder_ = Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N"));
        private readonly string agentFolder_ = Path.Combine(Path.GetTempPath(), "agent-" + Guid.NewGuid().ToString("N"));
        private readonly ManagementServer server_;
        private readonly AppDomain domain_;
        private readonly ManagementServerAgent agent_;

        public ManagementServerTests()
        {
            // The package's keys: the agent gets the public halves, the server keeps the private ones.
            ReadWriteMemoryConfiguration keys = new ReadWriteMemoryConfiguration();
            string policyKey, eventsKey, symmetricKey;
            using (RSACryptoServiceProvider policy = new RSACryptoServiceProvider(1024))
            using (RSACryptoServiceProvider events = new RSACryptoServiceProvider(1024))
            using (TripleDES des = TripleDES.Create())
            {
                keys.AcquireModificationLock();
                keys["policyEncryptionKey"] = policy.ToXmlString(true);
                keys["eventDispatcherRsaConfig"] = events.ToXmlString(true);
                keys["policySymmetricKey"] = symmetricKey = Convert.ToBase64String(des.Key);
                keys.ReleaseModificationLock();
                policyKey = policy.ToXmlString(false);
                eventsKey = events.ToXmlString(false);
            }
            Directory.CreateDirectory(Path.Combine(serverFolder_, "policies"));
            Directory.CreateDirectory(Path.Combine(serverFolder_, "definitions"));
            File.WriteAllText(Path.Combine(serverFolder_, ServerCrypto.KeysFileName), ConfigurationUtils.WriteToString(keys));
            server_ = new ManagementServer(serverFolder_, FreePort_());
            WritePolicies_(30, 3);
            server_.Start();

            Directory.CreateDirectory(agentFolder_);
            string bin = Path.GetDirectoryName(typeof(ManagementServerTests).Assembly.Location);
            foreach (string assembly in Directory.GetFiles(bin, "*.dll"))
            {
                File.Copy(assembly, Path.Combine(agentFolder_, Path.GetFileName(assembly)));
            }
            domain_ = AppDomain.CreateDomain(agentFolder_, null, new AppDomainSetup { ApplicationBase = agentFolder_ });
            agent_ = (ManagementServerAgent)domain_.CreateInstanceAndUnwrap(typeof(ManagementServerAgent).Assembly.FullName, typeof(ManagementServerAgent).FullName);
            agent_.Install(policyKey, symmetricKey, eventsKey, server_.PolicyServiceUrl, server_.DataTunnelUrl);
        }

        public void Dispose()
        {
            agent_.Stop();
            AppDomain.Unload(domain_);
            server_.Dispose();
            Directory.Delete(agentFolder_, true);
            Directory.Delete(serverFolder_, true);
        }

        /// <summary>
        /// The server's policies: the global settings (pointing at the server, with a definition)
        /// and an inspector policy; the settings policy and the definition at the revisions given.
        /// </summary>
        private void WritePolicies_(int revision, uint definitionRevision)
        {
            File.WriteAllText(Path.Combine(serverFolder_, "policies", "settings.xml"),
                "<dlpPolicy version=\"4\"><metadata id=\"2147482647\" name=\"Global settings\" revision=\"" + revision + "\" isPublished=\"True\" source=\"Unknown\" description=\"\" policyOptions=\"ApplyToMachineAndUser\">" +
                "<customAttributes /></metadata><bodies><body feature=\"$$$settings\" version=\"7\"><configuration>" +
                "<add key=\"PolicyWebServiceURL\" value=\"" + server_.PolicyServiceUrl + "\" /><add key=\"ServerHostNames\" value=\"" + server_.DataTunnelUrl + "\" /></configuration>" +
                "<definition id=\"" + DefinitionId + "\" builtin=\"False\" name=\"Blocked devices\" revision=\"" + definitionRevision + "\" /></body></bodies></dlpPolicy>");
            File.WriteAllText(Path.Combine(serverFolder_, "policies", "inspector.xml"),
                "<dlpPolicy version=\"4\"><metadata id=\"" + InspectorPolicyId + "\" name=\"Inspection\" revision=\"1\" isPublished=\"True\" source=\"Unknown\" description=\"\" policyOptions=\"ApplyToMachine\">" +
                "<customAttributes /></metadata><bodies><body feature=\"$$$inspector\" version=\"10\" /></bodies></dlpPolicy>");
            File.WriteAllText(Path.Combine(serverFolder_, "definitions", "devices.xml"),
                "<definition id=\"" + DefinitionId + "\" builtin=\"False\" name=\"Blocked devices\" revision=\"" + definitionRevision + "\">" +
                "<modifications revision=\"" + definitionRevision + "\"><added><item id=\"40\" builtin=\"False\" name=\"drive\" desc=\"\" compare=\"Equals\">" +
                "<value>USB\\VID_0781</value><public /><private /></item></added><edited /><removed /></modifications></definition>");
        }

        private static int FreePort_()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void AnUpdateBringsTheServersPoliciesAndDefinitionAndAChangeArrivesAtTheNextOne()
        {
            Assert.Equal("completed", agent_.UpdatePolicies());
            // The settings and their definition arrived and parsed back; the stand-in holds no
            // licence, so the agent's licence check drops the inspector policy.
            Assert.Equal(new[] { "2147482647:30" }, agent_.StoredPolicies());
            Assert.Equal("USB\\VID_0781", agent_.DefinitionItems(DefinitionId));

            WritePolicies_(45, 4);
            Assert.Equal("completed", agent_.UpdatePolicies());
            Assert.Equal(new[] { "2147482647:45" }, agent_.StoredPolicies());
        }

        [Fact]
        public void EveryDefinitionOfADeltaIsStored()
        {
            string first = File.ReadAllText(Path.Combine(serverFolder_, "definitions", "devices.xml"));
            string second = first.Replace("<definition id=\"" + DefinitionId + "\"", "<definition id=\"" + (DefinitionId + 1) + "\"");
            using (MemoryStream gzip = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(gzip, CompressionMode.Compress))
                {
                    byte[] xml = Encoding.UTF8.GetBytes("<definitions>" + first + second + "</definitions>");
                    zip.Write(xml, 0, xml.Length);
                }
                agent_.CommitDefinitionDelta(server_.Crypto.EncryptPayload(gzip.ToArray()));
            }
            Assert.Equal("USB\\VID_0781", agent_.DefinitionItems(DefinitionId));
            Assert.Equal("USB\\VID_0781", agent_.DefinitionItems(DefinitionId + 1));
        }

        [Fact]
        public void TheServerDownOrWithoutALicenceFailsTheUpdateAsTheCodeSays()
        {
            // No earlier result counts as a denial, so the first failure is a denial at source.
            string down = "http://127.0.0.1:" + FreePort_() + "/PolicyWebService.asmx";
            Assert.Equal(ProviderReturnValues.DenialAtSource, agent_.GetPoliciesFrom(down));
            Assert.Equal(ProviderReturnValues.Success, agent_.GetPoliciesFrom(server_.PolicyServiceUrl));
            Assert.Equal(ProviderReturnValues.Fail, agent_.GetPoliciesFrom(down));

            server_.Policies.CompanyLicenseUnavailable = true;
            Assert.Equal(ProviderReturnValues.DenialAtSource, agent_.GetPoliciesFrom(server_.PolicyServiceUrl));
            // A denial is remembered: the server down afterwards is still a denial.
            Assert.Equal(ProviderReturnValues.DenialAtSource, agent_.GetPoliciesFrom(down));
        }

        [Fact]
        public void AnEventSessionSentByTheTransmitterLandsOnTheServerAndDecryptsWithItsKey()
        {
            Assert.Equal("Succeeded", agent_.SendInstallEvent());
            string session = Assert.Single(Directory.GetFiles(server_.DataTunnel.ReceivedFolder, "log_*.slg", SearchOption.AllDirectories));
            Assert.Equal("agent-test", Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(session))));
            IList<string> records = server_.Crypto.ReadEventSession(File.ReadAllBytes(session));
            Assert.Equal("version: 6", records[0]);
            Assert.StartsWith("header: <H ", records[1]);
            Assert.Contains("3.4.10111.0", Assert.Single(records.Where(r => r.StartsWith("event: "))));
        }

        [Fact]
        public void ASessionTheTunnelKeptAtAStopGoesToTheServerAtTheNextStart()
        {
            agent_.KeepUnsentSession("kept-session");
            Assert.False(Directory.Exists(server_.DataTunnel.ReceivedFolder));
            Assert.Equal("Completed", agent_.ResumeKeptSession("kept-session"));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(server_.DataTunnel.ReceivedFolder, "agent-test", "kept-session", "log_kept.slg")));
        }

        [Fact]
        public void PoliciesPutInTheRegistryComeBackThroughTheRegistryProvider()
        {
            File.WriteAllText(Path.Combine(serverFolder_, "policies", "agentprotector.xml"),
                "<dlpPolicy version=\"4\"><metadata id=\"7\" name=\"Agent protection\" revision=\"1\" isPublished=\"True\" source=\"Unknown\" description=\"\" policyOptions=\"ApplyToMachine\">" +
                "<customAttributes /></metadata><bodies><body feature=\"$$$agentprotector\" version=\"1\" /></bodies></dlpPolicy>");
            try
            {
                Assert.Equal(2, server_.Policies.PublishToRegistry(server_.Definitions).Count);
                Assert.Equal("Success|2147482647:30,7:1", agent_.GetPoliciesFromRegistry());
            }
            finally
            {
                foreach (string key in new[] { PublishConstants.DPSRegistryKeys.SettingsKey, PublishConstants.DPSRegistryKeys.ProtectorAgentKey })
                {
                    Registry.LocalMachine.DeleteSubKeyTree(key, false);
                }
            }
        }
    }

    /// <summary>The agent's side, run in the application domain of an agent folder.</summary>
    public class ManagementServerAgent : MarshalByRefObject
    {
        private readonly Tracer tracer_ = TracerFactory.GetTracer(typeof(ManagementServerAgent));
        private readonly ReadWriteMemoryConfiguration config_ = new ReadWriteMemoryConfiguration();
        private IDBManagerFactory db_;
        private DBDataRepository data_;
        private DLPPolicyDataSourceDB policies_;
        private DataTunnelClientManager policyTunnel_;

        /// <summary>The agent after its first run: the package's keys in its security layer and the global settings in its store.</summary>
        public void Install(string policyAuthKey, string policySymmetricKey, string eventsKey, string policyUrl, string dataTunnelUrl)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            db_ = PooledDBManagerFactory.Instance(new SQLiteDBProvider(tracer_, new DBInfo(string.Empty, Path.Combine(folder, "policydb.db"), DBProviders.SQLLite)));
            data_ = new DBDataRepository(db_, tracer_);
            DIUtils.InitializeContainer();
            DIUtils.AddDependencyInstance<IDataRepository>(typeof(IDataRepository).Name, data_);
            data_.StoreData("policySymmetricKey", policySymmetricKey, true);
            data_.StoreData("eventDispatcherRsaConfig", eventsKey, true);
            new SQLiteConnectionPoolFactory().SetKeysInSecureStorage(data_);

            config_.AcquireModificationLock();
            config_["ComputerName"] = config_["AgentId"] = "agent-test";
            config_["AgentVersion"] = AgentVersion.Current;
            config_["AgentType"] = AgentTypes.Windows;
            config_["MachineToken"] = "MACHINE_TOKEN_PLACEHOLDER";
            config_["UserName"] = string.Empty;
            config_["PolicyUpdaterTimeOut"] = 20000;
            config_["DlpPolicyAuthKey"] = policyAuthKey;
            config_[SettingsPolicyProperties.Policy.PolicyWebServiceURL.ToString()] = policyUrl;
            config_[SettingsPolicyProperties.DataTunnel.ServerHostNames.ToString()] = dataTunnelUrl;
            config_[SettingsPolicyProperties.Logging.TransmittedDictionarySize.ToString()] = 0L;
            config_.ReleaseModificationLock();

            policies_ = new DLPPolicyDataSourceDB(db_, data_, tracer_);
            DlpPolicy settings = DlpPolicy.CreatePolicy(true, 2147482647u, 1, true);
            settings.Name = "Global settings";
            settings.SetBody(new SettingsPolicyBody(), SettingsPolicyBody.Version);
            policies_.CommitPoliciesAndDefinitions(new PackagePolicies(settings), null);

            policyTunnel_ = PolicyManager.CreatePolicyDataTunnelClientManager(tracer_, null, config_);
            policyTunnel_.Init();
        }

        public void Stop()
        {
            policyTunnel_.Stop();
            policies_.Dispose();
            db_.Dispose();
        }

        /// <summary>A policy update as PolicyManager starts it for the machine; gives how it ended.</summary>
        public string UpdatePolicies()
        {
            string result = null;
            ManualResetEvent ended = new ManualResetEvent(false);
            using (PolicyUpdater updater = new PolicyUpdater(tracer_, config_, data_, policyTunnel_, policies_,
                                                             SettingsController.HandleDefinitionsDispatcherUrls, new[] { SecurityFeatures.SETTINGS, SecurityFeatures.INSPECTOR }))
            {
                updater.UpdateCompleted += (context, bodies) => { result = "completed"; ended.Set(); };
                updater.UpdateFailed += hard => { result = hard ? "failed" : "retry later"; ended.Set(); };
                updater.BeginUpdatePolicy(string.Empty, string.Empty, string.Empty, false);
                ended.WaitOne(TimeSpan.FromMinutes(1));
            }
            return result;
        }

        /// <summary>The stored machine policies as id:revision.</summary>
        public string[] StoredPolicies()
        {
            return policies_.GetPolicies(StorageType.Shared, null, string.Empty).Select(p => p.Id + ":" + p.Revision).OrderBy(p => p).ToArray();
        }

        public string DefinitionItems(ulong defId)
        {
            bool more;
            return string.Join(",", policies_.GetAllDictionaryItems(defId, 0, 100, out more).Select(i => i.Value));
        }

        /// <summary>A definitions delta as the definitions tunnel brings it, in an update that keeps the machine's policies.</summary>
        public void CommitDefinitionDelta(byte[] delta)
        {
            PackagePolicies update = new PackagePolicies();
            update.DefinitionDeltas.Add(new RawBytes(delta, null));
            policies_.CommitPoliciesAndDefinitions(update, null);
        }

        /// <summary>The web service provider alone, against that URL.</summary>
        public ProviderReturnValues GetPoliciesFrom(string url)
        {
            config_.AcquireModificationLock();
            config_[SettingsPolicyProperties.Policy.PolicyWebServiceURL.ToString()] = url;
            config_.ReleaseModificationLock();
            using (com.almezo.wp.veltabex.PolicyWebServiceClient client = new com.almezo.wp.veltabex.PolicyWebServiceClient())
            {
                WSPolicyUpdateProvider provider = new WSPolicyUpdateProvider(tracer_, config_, client, Session_(),
                    data_, policyTunnel_, policies_, SettingsController.HandleDefinitionsDispatcherUrls, PolicyKey_(), new[] { SecurityFeatures.SETTINGS });
                return provider.GetPoliciesAndDefinitions();
            }
        }

        public string GetPoliciesFromRegistry()
        {
            RegistryPolicyUpdateProvider provider = new RegistryPolicyUpdateProvider(tracer_, config_, data_, Session_(), policies_, PolicyKey_());
            ProviderReturnValues result = provider.GetPoliciesAndDefinitions();
            return result + "|" + string.Join(",", provider.MachineDlpPolicies.Select(p => p.Id + ":" + p.Revision).OrderBy(p => p));
        }

        /// <summary>
        /// An event session as the dispatcher writes it (the install event, in the events
        /// repository), sent by the DataTunnel transmitter; gives the transmitter's result.
        /// </summary>
        public string SendInstallEvent()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            IDBManagerFactory eventsDb = PooledDBManagerFactory.Instance(new SQLiteDBProvider(tracer_, new DBInfo(string.Empty, Path.Combine(folder, "events.db"), DBProviders.SQLLite)));
            DBFSFileRepository.CreateSQLiteMetadataDB(eventsDb, tracer_);
            DBFSFileRepository files = new DBFSFileRepository(tracer_, Path.Combine(folder, "events"), "temp", eventsDb, null, new ReadWriteMemoryConfiguration());
            int eventsKey = SecurityLayerFactory.GetInstance().OpenKey(EncryptionKeyIndexes.EventsPublicKey, ClientConstants.SSLEncryptionAlgorithms.AESRandom);
            FSEventSessionRepository sessions = new FSEventSessionRepository(files, new EventSessionEncryptor(eventsKey, tracer_), 1 << 20, tracer_);
            EventSession session = sessions.CreateNewEventSession(EventSessionStores.Repository, Event.Types.Log);
            session.Open();
            session.Initialize();
            session.WriteHeader("<H ComputerName=\"agent-test\" />");
            Event install = new Event(Event.Ids.InstallationNewUpgrade, Event.Scopes.SingleClientMachine);
            install[Event.Attributes.Details] = "3.4.10111.0";
            session.Write(install);
            session.Close();

            string result = null;
            ManualResetEvent sent = new ManualResetEvent(false);
            DataTunnelClientManager tunnel = EventsTunnel_();
            tunnel.Init();
            using (DataTunnelTransmitter transmitter = new DataTunnelTransmitter(tunnel, config_, "[$$$DemoToken$$$]", tracer_))
            {
                transmitter.Init(null, (file, transmitted) => { result = transmitted.ToString(); sent.Set(); }, null);
                transmitter.SendEvents(new[] { session }, null);
                sent.WaitOne(TimeSpan.FromSeconds(30));
            }
            return result;
        }

        /// <summary>A machine update session, in the pool as PolicyUpdater puts it.</summary>
        private static PolicyUpdaterSessionContext Session_()
        {
            PolicyUpdaterSessionContext session = new PolicyUpdaterSessionContext(string.Empty, string.Empty, string.Empty, false);
            PolicyUpdaterSessionPool.Instance.AddSession(session.SessionId, session);
            return session;
        }

        /// <summary>An upload handed to the events tunnel of an agent that stops before sending it.</summary>
        public void KeepUnsentSession(string sessionId)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log_kept.slg");
            File.WriteAllText(file, "kept");
            EventsTunnel_().TransferData(new Dictionary<string, object>
                {
                    { DataTunnelTransmitterKeys.TransmissionType, TransimittedDataTypes.Events },
                    { DataTunnelTransmitterKeys.ClientIdParam, "agent-test" },
                    { "log_kept.slg", new FileInfo(file) }
                }, sessionId, (string)config_[SettingsPolicyProperties.DataTunnel.ServerHostNames.ToString()], ClientSessionPriority.NORMAL, TimeSpan.Zero);
        }

        /// <summary>The events tunnel of the next start, as the transmitter resumes a session in transfer.</summary>
        public string ResumeKeptSession(string sessionId)
        {
            DataTunnelClientManager tunnel = EventsTunnel_();
            tunnel.Init();
            IDataTunnelClientSession session = tunnel.TransferData(sessionId, TimeSpan.Zero);
            string state = session.WaitForCompletion(TimeSpan.FromSeconds(30)).ToString();
            tunnel.Stop();
            return state;
        }

        private DataTunnelClientManager EventsTunnel_()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            return new DataTunnelClientManager(new RawBytesFSRepository(Path.Combine(folder, "ev_temp")),
                new RawBytesFSRepository(Path.Combine(folder, "ev_large")), new HttpProvider(20000), config_, tracer_);
        }

        private static int PolicyKey_()
        {
            return SecurityLayerFactory.GetInstance().OpenKey(EncryptionKeyIndexes.PolicyServerSymmetricKey, ClientConstants.SSLEncryptionAlgorithms.AES128);
        }

        private sealed class PackagePolicies : IPolicyUpdateProvider
        {
            public PackagePolicies(params DlpPolicy[] machine)
            {
                MachineDlpPolicies = machine;
            }

            private readonly List<RawBytes> deltas_ = new List<RawBytes>();

            public ProviderReturnValues GetPoliciesAndDefinitions() { return ProviderReturnValues.Success; }
            public ProviderReturnValues PostProcess() { return ProviderReturnValues.Success; }
            public IList<DlpPolicy> UserDlpPolicies { get { return new List<DlpPolicy>(); } }
            public IList<DlpPolicy> MachineDlpPolicies { get; private set; }
            public List<object> DefinitionsToFlush { get { return new List<object>(); } }
            public List<RawBytes> DefinitionDeltas { get { return deltas_; } }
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
