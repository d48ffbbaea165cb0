using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Utils.Config;
using Caltavex.Utils.DB;
using Caltavex.Utils.DB.SQLite;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>
    /// The policy server's side: policy-to-entity associations in the database, publishing a policy
    /// for an agent through its chain, and reading a legacy policy for its upgrade.
    /// </summary>
    public class PolicyServerTests : IDisposable
    {
        private readonly string dbPath_ = Path.Combine(Path.GetTempPath(), "policyserver-" + Guid.NewGuid() + ".db");
        private readonly Tracer tracer_ = TracerFactory.GetTracer(typeof(PolicyServerTests));
        private readonly IDBManagerFactory factory_;

        public PolicyServerTests()
        {
            factory_ = PooledDBManagerFactory.Instance(new SQLiteDBProvider(tracer_, new DBInfo(null, dbPath_, DBProviders.SQLite)));
            factory_.ExecuteDBMethod((db, builder) =>
            {
                db.ExecuteNonQuery("CREATE TABLE policyassociations (PolicyId INTEGER, EntityId INTEGER, EntityType INTEGER, EntityName TEXT)");
                db.ExecuteNonQuery("CREATE TABLE policies (Id INTEGER, Revision INTEGER, Archived INTEGER, Feature TEXT)");
                // policy 11 was an inspector policy in an archived revision and is a protector policy now
                db.ExecuteNonQuery("INSERT INTO policies VALUES (10, 1, 0, '$$$inspector,$$$settings'), (11, 1, 1, '$$$inspector'), (11, 2, 0, '$$$protector')");
            });
        }

        public void Dispose()
        {
            factory_.Dispose();
            File.Delete(dbPath_);
        }

        private const string SettingsPolicyXml =
            "<dlpPolicy version=\"4\"><metadata name=\"P1\" revision=\"2\" isPublished=\"False\" source=\"Unknown\" description=\"\">" +
            "<customAttributes /></metadata><bodies><body feature=\"$$$settings\" version=\"7\">" +
            "<configuration><add key=\"RefreshInterval\" value=\"30\" type=\"System.Int32\" /></configuration></body></bodies></dlpPolicy>";

        private static IDictionary Find(DBPolicyServerDataSource associations, string feature)
        {
            // user 5, member of group 7, in OU 9
            return associations.FindEntityAssociations(5, DirectoryObjectTypeValues.User,
                new uint[] { 7 }, new uint[] { 9 }, new uint[] { DirectoryObjectTypeValues.OU }, feature);
        }

        [Fact]
        public void AUsersPoliciesAreFoundThroughItsGroupsAndPathForTheRequestedFeature()
        {
            DBPolicyServerDataSource associations = new DBPolicyServerDataSource(tracer_, factory_);
            Assert.True(associations.AddPolicyAssociations(10, new uint[] { 5, 9 },
                new uint[] { DirectoryObjectTypeValues.User, DirectoryObjectTypeValues.OU }, new string[] { "alice", "Sales" }));
            Assert.True(associations.AssociatePolicyToEntity(7, DirectoryObjectTypeValues.Group, "Staff", 11));
            Assert.False(associations.AssociatePolicyToEntity(5, DirectoryObjectTypeValues.User, "alice", 10));
            Assert.Equal(3, associations.GetAllAssociations().Rows.Count);

            IDictionary all = Find(associations, null);
            Assert.Equal(2, all.Count);
            // policy 10 reaches the user directly and through its OU
            Assert.Equal(2, ((Association)all[10L]).HitCount);
            Assert.Equal(new object[] { 10L }, new ArrayList(Find(associations, SecurityFeatures.INSPECTOR).Keys).ToArray());
            Assert.Equal(new object[] { 11L }, new ArrayList(Find(associations, SecurityFeatures.PROTECTOR).Keys).ToArray());

            Assert.True(associations.RemoveEntityPolicyAssociation(9, DirectoryObjectTypeValues.OU, 10));
            Assert.False(associations.RemoveEntityPolicyAssociation(9, DirectoryObjectTypeValues.OU, 10));
            Assert.Equal(new object[] { 11L }, associations.GetAssociationsOfEntity(7, DirectoryObjectTypeValues.Group));
            Assert.True(associations.RemoveAllPolicyAssociations(10));
            Assert.Equal(1, associations.GetAllAssociations().Rows.Count);
        }

        private sealed class TranslatingSink : IPublishSink
        {
            public readonly List<PolicyTypes> Keys = new List<PolicyTypes>();
            public string Name { get { return "translate"; } }
            public bool IsMandatory { get { return true; } }
            public void Dispose() { }

            public void Publish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies, CultureInfo culture, IConfiguration persist)
            {
                foreach (KeyValuePair<PolicyTypes, PublishedPolicy> policy in policies)
                {
                    Keys.Add(policy.Key);
                    policy.Value.PlainText = "agent policy of " + policy.Value.Policy.Name;
                }
            }

            public void Unpublish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies, IConfiguration persist) { }
        }

        private sealed class FailingSink : IPublishSink
        {
            private readonly bool mandatory_;
            public FailingSink(bool mandatory) { mandatory_ = mandatory; }
            public string Name { get { return "failing"; } }
            public bool IsMandatory { get { return mandatory_; } }
            public void Dispose() { }

            public void Publish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies, CultureInfo culture, IConfiguration persist)
            {
                throw new InvalidOperationException("sink failed");
            }

            public void Unpublish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies, IConfiguration persist) { }
        }

        private PolicyServerPublishChain Chain(params IPublishSink[] sinks)
        {
            PublishChainProvider provider = new PublishChainProvider();
            provider.AddChain(PolicyPublishTypes.DLP, SecurityFeatures.SETTINGS, new List<IPublishSink>(sinks));
            return new PolicyServerPublishChain(tracer_, provider, new DBPolicyDataSource(tracer_, factory_, "<exportImportPlugIns/>"));
        }

        [Fact]
        public void APolicyIsPublishedForTheAgentsVersionAndPrincipalThroughItsChain()
        {
            TranslatingSink translation = new TranslatingSink();
            PolicyServerPublishChain chain = Chain(new FailingSink(false), translation, new EncodingSink(true));

            PublishedPolicy published = chain.Publish(AgentVersion.Ver3_3, DlpPolicy.CreatePolicy(SettingsPolicyXml, 1, false),
                PolicyPublishTypes.DLP, true, new ReadWriteMemoryConfiguration());

            // an old agent's machine policy is keyed so that the translation downgrades it
            Assert.Equal(PolicyTypes.Machine | PolicyTypes.V3_3, Assert.Single(translation.Keys));
            int length;
            byte[] inflated = PolicyUtils.InflatePolicy(published.Encoding, out length);
            Assert.Equal("agent policy of P1", Encoding.Unicode.GetString(inflated, 0, length));

            chain.Publish(AgentVersion.Current, published.Policy, PolicyPublishTypes.DLP, false, new ReadWriteMemoryConfiguration());
            Assert.Equal(PolicyTypes.User | PolicyTypes.V3_4_9_SP2HF5, translation.Keys[1]);
        }

        [Fact]
        public void AFailingMandatorySinkOrAPolicyWithNoChainFailsThePublish()
        {
            DlpPolicy policy = DlpPolicy.CreatePolicy(SettingsPolicyXml, 1, false);
            SOperationAbortedException e = Assert.Throws<SOperationAbortedException>(() =>
                Chain(new FailingSink(true)).Publish(AgentVersion.Current, policy, PolicyPublishTypes.DLP, true, new ReadWriteMemoryConfiguration()));
            Assert.Equal(Errors.PolicyPublishFailure, e.Error);

            DlpPolicy noBodies = DlpPolicy.CreatePolicy(SettingsPolicyXml.Substring(0, SettingsPolicyXml.IndexOf("<body ")) + "</bodies></dlpPolicy>", 1, false);
            Assert.Throws<SOperationAbortedException>(() =>
                Chain().Publish(AgentVersion.Current, noBodies, PolicyPublishTypes.DLP, true, new ReadWriteMemoryConfiguration()));
        }

        private const string LegacyPolicy =
            "<uiPolicy version=\"10\"><security><properties>" +
            "<property name=\"UseGlobalPasswords\" type=\"Boolean\">False</property><property name=\"AdminPassword\" type=\"String\">secret</property></properties>" +
            "<restrictedPorts><deviceApproval granularity=\"Simple\"><simplePolicy security=\"Block\" activityLogging=\"Log\" /></deviceApproval>" +
            "<storageApproval><detailedPolicy><storageTypes><storageType name=\"Internal\" security=\"Inspect\" /></storageTypes>" +
            "<customGroups><customGroup name=\"USB keys\" security=\"Inspect\" /></customGroups></detailedPolicy></storageApproval></restrictedPorts>" +
            "<fileTypes><fileType name=\"AutoCAD\" access=\"Write\" security=\"Block\" /></fileTypes></security>" +
            "<logging><properties><property name=\"UseGlobalLogInterval\" type=\"Boolean\">True</property></properties>" +
            "<restrict enabled=\"True\" from=\"08:00\" to=\"17:00\" maxDelay=\"60\" actions=\"Log\" /></logging>" +
            "<contentInspection><properties><property name=\"MaxFileCacheSizeInMB\" useGlobal=\"False\" type=\"String\">100</property>" +
            "<property name=\"Archives\" xpath=\"/ci/archives\" type=\"String\">deep</property></properties></contentInspection>" +
            "<trayIcon><notifications><notification source=\"Storage\" trigger=\"Block\">Device blocked</notification></notifications></trayIcon>" +
            "<clientEvents><clientEvent name=\"SentEvents\" action=\"Log\" /></clientEvents></uiPolicy>";

        [Fact]
        public void ALegacyPolicyIsReadByTheSettingsNamesAndWrittenOutAsAProtectorPolicy()
        {
            LegacyUIPolicyFormatter legacy = new LegacyUIPolicyFormatter(LegacyPolicy);
            SettingsPolicyFormatter settings = new SettingsPolicyFormatter(legacy);

            Assert.Equal("secret", ((StringPropertyValue)settings.GetPasswordPropertyValue(SettingsPolicyProperties.Password.AdminPassword)).Value);
            Assert.Null(settings.GetPasswordPropertyValue(SettingsPolicyProperties.Password.UninstallPassword));
            Assert.False(legacy.GetContentInspectionPropertyUseGlobalFlag("MaxFileCacheSizeInMB"));
            Assert.True(legacy.GetContentInspectionPropertyUseGlobalFlag("MaxSizeForContentInspectionInKB"));
            Assert.Equal(new object[] { "MaxFileCacheSizeInMB", "Archives" }, new ArrayList(settings.GetContentInspectionPropertiesNames()).ToArray());
            Assert.Equal("/ci/archives", settings.GetContentInspectionPropertyXPath("Archives"));
            Assert.True(settings.LoggingRestrictions.ApplyToLogs);
            Assert.Equal("Device blocked", settings.GetTrayIconNotificationBubbleText(TrayIconSources.Storage, TrayIconTriggers.Block));
            Assert.Null(settings.GetTrayIconNotificationBubbleText(TrayIconSources.Wifi, TrayIconTriggers.Block));
            Assert.True(settings.IsClientEventActionConfigured(ClientEvents.SentEvents));
            Assert.Equal(EventActions.Log, settings.GetClientEventAction(ClientEvents.SentEvents));
            Assert.False(settings.IsClientEventActionConfigured(ClientEvents.PolicyUpdated));

            Assert.Equal(LegacyUIPolicyFormatter.SecurityGranularity.Simple, legacy.GetDeviceApprovalSecurityGranularity());
            Assert.Equal(ProtectorSecurityActions.Block, legacy.GetOverallSecurityOfPnpDevices());
            Assert.Equal(LegacyUIPolicyFormatter.SecurityGranularity.Detailed, legacy.GetStorageApprovalSecurityGranularity());
            Assert.Equal(ProtectorSecurityActions.Inspect, legacy.GetSecurityOfBuiltinStorageDeviceGroup(BuiltinStorageDeviceGroups.Internal));
            Assert.False(legacy.IsSecurityOfBuiltinStorageDeviceGroupConfigured(BuiltinStorageDeviceGroups.Removable));
            legacy.SetSecurityOfCustomStorageDeviceGroup("USB keys", ProtectorSecurityActions.Allow);
            Assert.Equal(ProtectorSecurityActions.Allow, legacy.GetSecurityOfCustomStorageDeviceGroup("USB keys"));
            Assert.Throws<ArgumentException>(() => legacy.SetSecurityOfCustomStorageDeviceGroup("none", ProtectorSecurityActions.Allow));

            // the legacy AutoCAD group moves to CAD
            Assert.False(legacy.IsBuiltInFileGroupConfigured(RawBuiltinFileTypeGroups.CAD, true));
            legacy.SetSecurityOfBuiltInFileTypeGroup(RawBuiltinFileTypeGroups.CAD, true, legacy.GetSecurityOfBuiltInFileTypeGroup("AutoCAD", true));
            legacy.RemoveBuiltInFileTypeGroup("AutoCAD", true);
            Assert.False(legacy.IsBuiltInFileGroupConfigured("AutoCAD", true));
            Assert.Equal(ProtectorSecurityActions.Block, legacy.GetSecurityOfBuiltInFileTypeGroup(RawBuiltinFileTypeGroups.CAD.ToString(), true));
            Assert.False(legacy.IsBuiltInFileGroupConfigured(RawBuiltinFileTypeGroups.CAD, false));

            // written out, it is a protector policy of the first non-legacy version, without the settings
            SecurityPolicyFormatter protector = new SecurityPolicyFormatter(legacy.ToString());
            Assert.Contains("version=\"11\"", protector.ToString());
            Assert.DoesNotContain("<logging>", protector.ToString());
            Assert.DoesNotContain("<trayIcon>", protector.ToString());
            Assert.Equal(new[] { "USB keys" }, protector.GetCustomStorageDeviceGroupNames());
            // the upgrade takes a policy that is not legacy as it is
            Assert.Throws<ArgumentException>(() => new LegacyUIPolicyFormatter(protector.ToString()));
            Assert.Throws<ArgumentException>(() => new LegacyUIPolicyFormatter("<uiPolicy version=\"16\" />"));
        }
    }
}
