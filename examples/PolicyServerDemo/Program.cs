using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Caltavex.Common;
using Caltavex.Common.Domain;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Stubs;
using Caltavex.Utils.Config;
using Caltavex.Utils.DB;
using Caltavex.Utils.Trace;

namespace Caltavex.Examples
{
    /// <summary>
    /// The management server's policy path on its database (dbinfo.xml beside this program): a
    /// definition and a policy that uses it are created, the policy is checked out, changed,
    /// committed and published, a computer registers and takes a licence seat, the policy is
    /// associated with it, and PolicyRequestHandler serves the policy encoded for that computer. It
    /// also writes what the server keeps for the gateway (SDPAgent in External mode): its
    /// configuration items and, when missing, the built-in global settings policy; the policy is also
    /// associated with Not In Domain, where the gateway's host is.
    /// </summary>
    public static class Program
    {
        private const string ComputerName = "pc-01";

        public static int Main(string[] args)
        {
            Tracer tracer = TracerFactory.GetTracer(typeof(Program));
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            XmlDocument dbInfoXml = new XmlDocument();
            dbInfoXml.Load(Path.Combine(dir, "dbinfo.xml"));
            DBInfo dbInfo = new DBInfo(dbInfoXml.DocumentElement);
            IDBManagerFactory factory = PooledDBManagerFactory.Instance(tracer, DBProviderFactory.GetDBProvider(tracer, dbInfo));
            Console.WriteLine("Database: {0} {1} on {2}:{3}", dbInfo.DBProvider, dbInfo.DBName, dbInfo.Host, dbInfo.Port);
            WriteServerConfiguration_(tracer, factory, dbInfo);

            DBPolicyDataSource policies = new DBPolicyDataSource(tracer, factory, "<exportImportPlugIns/>");
            string suffix = DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture);
            // 0. the built-in global settings policy, which every machine gets (the server makes it when
            //    installed), with the settings of the agents' package
            if (!policies.IsPolicyNameUsed(SccMaker.GlobalSettingsPolicy(PolicyServer).Name))
            {
                Publish_(policies, policies.CreatePolicy(SccMaker.GlobalSettingsPolicy(PolicyServer), false, (uint)ReservedPolicyIds.ReservedIds.GlobalSettingsPolicy));
            }

            // 1. a policy whose settings body has a definition, which gets one item
            string xml = "<dlpPolicy version=\"4\"><metadata name=\"Demo policy " + suffix + "\" revision=\"0\" isPublished=\"False\" source=\"Unknown\" description=\"demo\" policyOptions=\"ApplyToMachineAndUser\"" +
                         " unclassifiedDevicesSecurity=\"Block\" policyVisibility=\"true\" useGlobalPolicyVisibility=\"false\">" +
                         "<customAttributes /></metadata><bodies><body feature=\"$$$settings\" version=\"7\">" +
                         "<configuration><add key=\"RefreshInterval\" value=\"30\" type=\"System.Int32\" /></configuration>" +
                         "<definition builtin=\"False\" name=\"Blocked devices " + suffix + "\" revision=\"0\" />" +
                         "</body></bodies></dlpPolicy>";
            DlpPolicy policy = policies.CreatePolicy(DlpPolicy.CreatePolicy(xml, null, false), false);
            Console.WriteLine("Policy {0} '{1}' created, revision {2}", policy.Id, policy.Name, policy.Revision);

            // 2. an item in the policy's definition
            foreach (PolicyDefinition created in policy.GetBody(SecurityFeatures.SETTINGS).Definitions.Values)
            {
                PolicyDefinition def = policies.GetDefsMetadata(new object[] { created.Id })[0];
                def.GenerateDefItem("USB\\VID_0781&PID_5567", "SanDisk Cruzer", "");
                def = policies.CommitDef(def, true, true);
                bool more;
                uint revision;
                IList<DefItem> items = policies.GetAllDefItems(def.Id, 100, 0, null, false, false, false, null, out more, out revision);
                Console.WriteLine("Definition {0} '{1}' revision {2}, items: {3}", def.Id, def.Name, revision,
                                  string.Join(", ", new List<DefItem>(items).ConvertAll(i => i.Value)));
            }

            // 3. checked out, changed and committed
            policy = policies.GetPolicy(policy.Id, true, false);
            Console.WriteLine("Checked out: {0}", policies.IsCheckedOut(policy));
            int version;
            ((SettingsPolicyBody)policy.GetBody(SecurityFeatures.SETTINGS, out version))["RefreshInterval"] = 60;
            policy = policies.CommitPolicy(policy, true, false);
            Console.WriteLine("Committed revision {0}, checked out: {1}", policy.Revision, policies.IsCheckedOut(policy));

            // 4. published under the publish lock
            Publish_(policies, policy);

            // 5. a computer registers and is served a licence seat; the policy is associated with it
            DBDomainManagerDataSource domain = new DBDomainManagerDataSource(factory, (Caltavex.Common.Events.SubmitServerEventDelegate)null, null);
            string guid = null;
            domain.InsertClient("client-" + suffix, AgentTypes.Windows, ComputerName + "-" + suffix, ref guid);
            bool served = domain.ServeClient(ApplicationFeatures.Protector, "client-" + suffix, AgentTypes.Windows, HardwareTypes.Computer,
                                             ComputerName + "-" + suffix, 100, null);
            CachingDomainObjectResolver resolver = new CachingDomainObjectResolver(domain);
            uint computerId = resolver.GetComputerId(ComputerName + "-" + suffix);
            Console.WriteLine("Computer {0} registered as {1}, served: {2}", ComputerName + "-" + suffix, computerId, served);

            DBPolicyServerDataSource associations = new DBPolicyServerDataSource(tracer, factory);
            associations.AssociatePolicyToEntity(computerId, DirectoryObjectTypeValues.Computer, ComputerName + "-" + suffix, Convert.ToUInt32(policy.Id));
            // and with the container of the machines the directory does not know, such as the gateway's host
            associations.AssociatePolicyToEntity(DBDomainManagerDataSource.NOT_IN_DOMAIN_DNPK, DirectoryObjectTypeValues.Domain, "Not In Domain",
                                                 Convert.ToUInt32(policy.Id));

            // 6. the computer asks for its machine policy
            PublishChainProvider chains = new PublishChainProvider();
            chains.AddChain(PolicyPublishTypes.DLP, SecurityFeatures.SETTINGS, new List<IPublishSink> { new PolicyTextSink(), new EncodingSink(true) });
            ReadWriteMemoryConfiguration config = new ReadWriteMemoryConfiguration();
            config.AcquireModificationLock();
            config[PolicyRequestHandler.ConfigItems.PolicyDataSource] = policies;
            config[PolicyRequestHandler.ConfigItems.PolicyAssocDataSource] = associations;
            config[PolicyRequestHandler.ConfigItems.DomainObjectResolver] = resolver;
            config[PolicyRequestHandler.ConfigItems.PolicyPublishChainProvider] = chains;
            config[PolicyRequestHandler.ConfigItems.CacheInvalidator] = new ExplicitCacheInvalidator();
            config.ReleaseModificationLock();
            PolicyRequestHandler.UpdateConfiguration(config, tracer);

            byte[] hash;
            ApplicationFeatures features;
            IList<byte[]> payloads, signatures;
            IList<PublishedPolicy> served_;
            IDictionary<uint, int> distances;
            PolicyRequestHandler.GetPolicyData(ComputerName + "-" + suffix, true, AgentTypes.Windows, AgentVersion.Current,
                new[] { SecurityFeatures.SETTINGS }, out hash, out features, out payloads, out signatures, out served_, out distances);
            foreach (PublishedPolicy published in served_)
            {
                int length;
                byte[] plain = PolicyUtils.InflatePolicy(published.Encoding, out length);
                Console.WriteLine("Served policy {0} '{1}' revision {2} at distance {3}: {4} encoded bytes, {5} characters of policy text",
                    published.Policy.Id, published.Policy.Name, published.Policy.Revision, distances[Convert.ToUInt32(published.Policy.Id)],
                    published.Encoding.Length, Encoding.Unicode.GetString(plain, 0, length).Length);
            }
            return distances.ContainsKey(Convert.ToUInt32(policy.Id)) ? 0 : 1;
        }

        /// <summary>The policy server the agents' settings name (SccMaker's default).</summary>
        private const string PolicyServer = "http://localhost:8080";

        private static void Publish_(DBPolicyDataSource policies, DlpPolicy policy)
        {
            object publishContext = policies.AcquirePublishLock();
            ReadWriteMemoryConfiguration publishConfig = new ReadWriteMemoryConfiguration();
            publishConfig.AcquireModificationLock();
            publishConfig["publishedBy"] = "demo";
            publishConfig.ReleaseModificationLock();
            policies.AddPublishedPolicy(publishContext, policy);
            policies.SetPublishConfig(publishContext, policy.Id, publishConfig);
            Console.WriteLine("Published policy {0} revision {1}", policy.Id, policies.GetPublishedPolicy(publishContext, policy.Id, policy.Revision).Revision);
            policies.ReleasePublishLock(publishContext, true);
        }

        /// <summary>
        /// The server's configuration items that the gateway (SDPAgent in External mode) reads from the
        /// serverconfig table, the secret ones encrypted with the database password as it decrypts them.
        /// </summary>
        private static void WriteServerConfiguration_(Tracer tracer, IDBManagerFactory factory, DBInfo dbInfo)
        {
            DBManager dbManager = factory.AcquireConnectedDBManager();
            try
            {
                IConfiguration config = new EncryptingConfiguration(new ReadWriteDBConfiguration(tracer, dbManager, "serverconfig"),
                    Encoding.Unicode.GetBytes(dbInfo.Password), "directoryProviderConfig|domainUserDomain|domainUserName|domainUserPassword|eventsRsaConfig");
                config.AcquireModificationLock();
                config["serverVersion"] = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                config["directoryProviderConfig"] = "<provider provider=\"eDirectory\" server=\"127.0.0.1:3890\" baseDn=\"o=caltavex\" " +
                                                    "eDirUser=\"cn=admin,o=caltavex\" eDirPassword=\"caltavex\" />";
                config["domainUserDomain"] = config["domainUserName"] = config["domainUserPassword"] = string.Empty;
                using (RSA eventsKey = RSA.Create())
                {
                    config["eventsRsaConfig"] = eventsKey.ToXmlString(true);
                }
                config["dataTunnelServerLargeDataThresholdBytes"] = 1048576;
                config["DataTunnelSessionTimeoutMinutes"] = 60;
                config["UseBITS"] = false;
                config["ContentInspectionMaxTextSizeToInspectInKB"] = 1024;
                config["NonSpoolingNetworkPrinterSecurityAction"] = "Block";
                // no licence is installed: the gateway's licensing data source reads these empty
                config["licensingInstallation"] = config["licensingLicenseKey"] = string.Empty;
                config.ReleaseModificationLock();
                Console.WriteLine("Server configuration: {0} items in serverconfig", config.ItemCount);
            }
            finally
            {
                factory.ReleaseDBManager(dbManager);
            }
        }

        /// <summary>
        /// Stands in for the publish chain's translation to the agent's policy text (TranslationSink,
        /// which needs the native policy formatter and is not built): the text is the policy's XML.
        /// </summary>
        private sealed class PolicyTextSink : IPublishSink
        {
            public string Name { get { return "PolicyText"; } }
            public bool IsMandatory { get { return true; } }
            public void Dispose() { }

            public void Publish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies, CultureInfo culture, IConfiguration persist)
            {
                foreach (PublishedPolicy published in policies.Values)
                    published.PlainText = published.Policy.ToString(true);
            }

            public void Unpublish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies, IConfiguration persist) { }
        }
    }
}
