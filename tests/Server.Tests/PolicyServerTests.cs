using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Caltavex.Common;
using Caltavex.Common.Domain;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Utils.Config;
using Caltavex.Utils.DB;
using Caltavex.Utils.Exceptions;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>
    /// The policy server's jobs on its database: the policy repository with definitions, revisions
    /// and publishing; client registration with licence seats; associations and the policies served
    /// to a computer.
    /// </summary>
    public class PolicyServerTests
    {
        private readonly DBPolicyDataSource policies_ = new DBPolicyDataSource(ServerDb.Tracer, ServerDb.Factory, "<exportImportPlugIns/>");

        private static DlpPolicy Template(string name, string definitionName)
        {
            return DlpPolicy.CreatePolicy("<dlpPolicy version=\"4\"><metadata name=\"" + name + "\" revision=\"0\" isPublished=\"False\" source=\"Unknown\" " +
                "description=\"\" policyOptions=\"ApplyToMachineAndUser\" unclassifiedDevicesSecurity=\"Block\" policyVisibility=\"true\" useGlobalPolicyVisibility=\"false\">" +
                "<customAttributes /></metadata><bodies><body feature=\"$$$settings\" version=\"7\">" +
                "<configuration><add key=\"RefreshInterval\" value=\"30\" type=\"System.Int32\" /></configuration>" +
                "<definition builtin=\"False\" name=\"" + definitionName + "\" revision=\"0\" /></body></bodies></dlpPolicy>", null, false);
        }

        private static int RefreshInterval(DlpPolicy policy)
        {
            int version;
            return (int)((SettingsPolicyBody)policy.GetBody(SecurityFeatures.SETTINGS, out version))["RefreshInterval"];
        }

        [Fact]
        public void APolicyWithADefinitionIsCheckedOutCommittedAndPublishedUnderTheLock()
        {
            string name = ServerDb.Unique("policy");
            DlpPolicy created = policies_.CreatePolicy(Template(name, ServerDb.Unique("devices")), false);
            object defId = created.GetBody(SecurityFeatures.SETTINGS).Definitions.Values.First().Id;
            PolicyDefinition def = policies_.GetDefsMetadata(new object[] { defId })[0];
            def.GenerateDefItem("USB\\VID_0781", "drive", "");
            def = policies_.CommitDef(def, true, true);

            DlpPolicy policy = policies_.GetPolicy(created.Id, true, false);
            Assert.True(policies_.IsCheckedOut(policy));
            ((SettingsPolicyBody)policy.GetBody(SecurityFeatures.SETTINGS))["RefreshInterval"] = 60;
            DlpPolicy committed = policies_.CommitPolicy(policy, true, false);
            Assert.False(policies_.IsCheckedOut(committed));
            Assert.Equal(created.Revision + 1, committed.Revision);
            Assert.Equal(60, RefreshInterval(policies_.GetPolicy(name, false, false)));
            Assert.Equal(30, RefreshInterval(policies_.GetPolicy(created.Id, created.Revision)));
            bool more;
            uint revision;
            DefItem item = Assert.Single(policies_.GetAllDefItems(def.Id, 10, 0, null, false, false, false, null, out more, out revision));
            Assert.Equal("USB\\VID_0781", item.Value);

            object context = policies_.AcquirePublishLock();
            DBPolicyDataSource otherServer = new DBPolicyDataSource(ServerDb.Tracer, ServerDb.Factory, "<exportImportPlugIns/>");
            Assert.Null(otherServer.AcquirePublishLock());
            policies_.AddPublishedPolicy(context, committed);
            ReadWriteMemoryConfiguration config = new ReadWriteMemoryConfiguration();
            config.AcquireModificationLock();
            config["publishedBy"] = "test";
            config.ReleaseModificationLock();
            policies_.SetPublishConfig(context, committed.Id, config);
            policies_.ReleasePublishLock(context, true);
            Assert.Equal(60, RefreshInterval(policies_.GetPublishedPolicy(context = otherServer.AcquirePublishLock(), committed.Id, committed.Revision)));
            Assert.Equal("test", policies_.GetPublishConfig(committed.Id)["publishedBy"]);
            otherServer.ReleasePublishLock(context, false);
        }

        [Fact]
        public void ANewPolicyTakesTheNextFreeIdAndALiveNameIsNotTakenTwice()
        {
            string name = ServerDb.Unique("policy");
            DlpPolicy first = policies_.CreatePolicy(Template(name, ServerDb.Unique("def")), false);
            DlpPolicy second = policies_.CreatePolicy(Template(ServerDb.Unique("policy"), ServerDb.Unique("def")), false);

            Assert.Equal(Convert.ToUInt64(first.Id) + 1, Convert.ToUInt64(second.Id));
            Assert.Equal(name, policies_.GetPolicy(first.Id, false, false).Name);
            SOperationAbortedException e = Assert.Throws<SOperationAbortedException>(() => policies_.CreatePolicy(Template(name, ServerDb.Unique("def")), false));
            Assert.Equal(Errors.PolicyNameAlreadyExists, e.Error);
        }

        private static string Register(DBDomainManagerDataSource domain, ApplicationFeatures feature, int limit, out bool served)
        {
            string host = ServerDb.Unique("pc");
            string guid = null;
            Assert.True(domain.InsertClient("id-" + host, AgentTypes.Windows, host, ref guid));
            served = domain.ServeClient(feature, "id-" + host, AgentTypes.Windows, HardwareTypes.Computer, host, limit, null);
            return host;
        }

        [Fact]
        public void AClientBeyondTheLicensedSeatsIsRefused()
        {
            DBDomainManagerDataSource domain = new DBDomainManagerDataSource(ServerDb.Factory, (Caltavex.Common.Events.SubmitServerEventDelegate)null, null);
            int limit = domain.GetServedClientsCount(ApplicationFeatures.InspectorNetwork) + 1;
            bool served;

            string accepted = Register(domain, ApplicationFeatures.InspectorNetwork, limit, out served);
            Assert.True(served);
            string refused = Register(domain, ApplicationFeatures.InspectorNetwork, limit, out served);
            Assert.False(served);
            Assert.Equal(limit, domain.GetServedClientsCount(ApplicationFeatures.InspectorNetwork));
            // an unserved client keeps the prefix of the clients that hold no seat
            Assert.Equal("id-" + accepted, domain.GetClientId(accepted));
            Assert.Equal("CLIENT_ID_id-" + refused, domain.GetClientId(refused));
        }

        [Fact]
        public void AUsersIdIsResetToTheUnservedPrefix()
        {
            string name = ServerDb.Unique("user");
            ServerDb.Factory.ExecuteDBMethod((db, b) => db.Insert(b.InsertFromValues("Users",
                new[] { b.ColumnName("Name"), b.ColumnName("UserId") }, new[] { b.Value(name), b.Value("id-" + name) })));
            new DBDomainManagerDataSource(ServerDb.Factory, (Caltavex.Common.Events.SubmitServerEventDelegate)null, null).ResetUserIDs(new[] { "id-" + name });
            Assert.Equal("USER_ID_" + name, ServerDb.Factory.ExecuteDBMethod((db, b) => db.ExecuteScalar(b.Select(new IExpression[] { b.ColumnName("UserId") },
                new[] { b.FromClause("Users") }, PredicateUtils.CreateEqualsPredicate(b, "Name", name), null, null))));
        }

        [Fact]
        public void AComputersPoliciesAreServedEncodedWithTheirDistance()
        {
            DBDomainManagerDataSource domain = new DBDomainManagerDataSource(ServerDb.Factory, (Caltavex.Common.Events.SubmitServerEventDelegate)null, null);
            bool served;
            string host = Register(domain, ApplicationFeatures.Protector, int.MaxValue, out served);
            CachingDomainObjectResolver resolver = new CachingDomainObjectResolver(domain);
            DlpPolicy own = policies_.CreatePolicy(Template(ServerDb.Unique("own"), ServerDb.Unique("def")), false);
            DlpPolicy inherited = policies_.CreatePolicy(Template(ServerDb.Unique("container"), ServerDb.Unique("def")), false);
            DBPolicyServerDataSource associations = new DBPolicyServerDataSource(ServerDb.Tracer, ServerDb.Factory);
            associations.AssociatePolicyToEntity(resolver.GetComputerId(host), DirectoryObjectTypeValues.Computer, host, Convert.ToUInt32(own.Id));
            // the computer is in Not In Domain (container 2, a Domain under the root)
            associations.AssociatePolicyToEntity(2, DirectoryObjectTypeValues.Domain, "Not In Domain", Convert.ToUInt32(inherited.Id));

            PublishChainProvider chains = new PublishChainProvider();
            chains.AddChain(PolicyPublishTypes.DLP, SecurityFeatures.SETTINGS, new List<IPublishSink> { new XmlTextSink(), new EncodingSink(true) });
            ReadWriteMemoryConfiguration config = new ReadWriteMemoryConfiguration();
            config.AcquireModificationLock();
            config[PolicyRequestHandler.ConfigItems.PolicyDataSource] = policies_;
            config[PolicyRequestHandler.ConfigItems.PolicyAssocDataSource] = associations;
            config[PolicyRequestHandler.ConfigItems.DomainObjectResolver] = resolver;
            config[PolicyRequestHandler.ConfigItems.PolicyPublishChainProvider] = chains;
            config[PolicyRequestHandler.ConfigItems.CacheInvalidator] = new ExplicitCacheInvalidator();
            config.ReleaseModificationLock();
            PolicyRequestHandler.UpdateConfiguration(config, ServerDb.Tracer);

            byte[] hash;
            ApplicationFeatures features;
            IList<byte[]> payloads, signatures;
            IList<PublishedPolicy> published;
            IDictionary<uint, int> distances;
            PolicyRequestHandler.GetPolicyData(host, true, AgentTypes.Windows, AgentVersion.Current, new[] { SecurityFeatures.SETTINGS },
                                               out hash, out features, out payloads, out signatures, out published, out distances);

            Assert.Equal(0, distances[Convert.ToUInt32(own.Id)]);
            Assert.Equal(2, distances[Convert.ToUInt32(inherited.Id)]);
            int length;
            byte[] text = PolicyUtils.InflatePolicy(published.Single(p => Convert.ToUInt32(p.Policy.Id) == Convert.ToUInt32(own.Id)).Encoding, out length);
            Assert.Contains(own.Name, Encoding.Unicode.GetString(text, 0, length));
        }

        /// <summary>The policy's XML as its agent text (the translation sink is not built).</summary>
        private sealed class XmlTextSink : IPublishSink
        {
            public string Name { get { return "xml"; } }
            public bool IsMandatory { get { return true; } }
            public void Dispose() { }

            public void Publish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies, System.Globalization.CultureInfo culture, IConfiguration persist)
            {
                foreach (PublishedPolicy policy in policies.Values)
                    policy.PlainText = policy.Policy.ToString(true);
            }

            public void Unpublish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies, IConfiguration persist) { }
        }
    }
}
