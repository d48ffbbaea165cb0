using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Caltavex.Common.Agent;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.DependencyInjection;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>
    /// 010: ControllerLoader creates the controllers named in the service config's Controllers item,
    /// and SettingsController merges the $$$settings policies into the service config. The tests share
    /// the static DI container, as the agent does; the runner runs them one at a time.
    /// </summary>
    public class ControllerTests : IDisposable
    {
        private const string SettingsControllerEntry = "<Controller name=\"Caltavex.SettingsController\" dll=\"Caltavex.Controllers.dll\" />";

        private readonly ReadWriteMemoryConfiguration serviceConfig_ = new ReadWriteMemoryConfiguration();
        private readonly PolicyRepository repository_ = new PolicyRepository();

        public ControllerTests()
        {
            DIUtils.InitializeContainer();
            DIUtils.AddDependencyInstance<IConfiguration>("ServiceConfig", serviceConfig_);
            DIUtils.AddDependencyInstance<IReadOnlyPolicyRepository>(typeof(IReadOnlyPolicyRepository).Name, repository_);
            Set_("UserName", "alice");
        }

        public void Dispose()
        {
            DIUtils.CloseContainer();
        }

        // the folder the controllers' dlls are loaded from, as the agent's is its own
        private static string BinPath
        {
            get { return Path.GetDirectoryName(typeof(ControllerLoader).Assembly.Location); }
        }

        private void Set_(string name, object value)
        {
            serviceConfig_.AcquireModificationLock();
            serviceConfig_[name] = value;
            serviceConfig_.ReleaseModificationLock();
        }

        private static DlpPolicy SettingsPolicy(uint id, int distance, string items)
        {
            return DlpPolicy.CreatePolicy(
                "<dlpPolicy version=\"4\"><metadata name=\"S" + id + "\" revision=\"1\" isPublished=\"True\" source=\"Unknown\" description=\"\" " +
                "policyVisibility=\"true\" distance=\"" + distance + "\"><customAttributes /></metadata><bodies>" +
                "<body feature=\"$$$settings\" version=\"7\"><configuration>" + items + "</configuration></body></bodies></dlpPolicy>",
                id, false);
        }

        private static DlpPolicy GlobalPolicy()
        {
            return SettingsPolicy(2147482647u, 2,
                "<add key=\"RefreshInterval\" value=\"30\" type=\"System.Int32\" /><add key=\"ServerHostNames\" value=\"global-host\" />");
        }

        [Fact]
        public void LoadCreatesTheNamedControllerWhichMergesTheSettingsIntoTheServiceConfig()
        {
            repository_.Shared.Add(GlobalPolicy());
            repository_.Shared.Add(SettingsPolicy(7, 1, "<add key=\"ServerHostNames\" value=\"group-host\" />"));
            Set_("Controllers", "<Controllers>" + SettingsControllerEntry + "</Controllers>");

            IAgentController controller = Assert.Single(ControllerLoader.Load(BinPath, serviceConfig_));

            Assert.IsType<SettingsController>(controller);
            Assert.Equal("$$$settings", controller.SecurityFeature);
            // the group policy overrides the global one, whose other items stay; the merged body is kept too
            Assert.Equal("group-host", serviceConfig_["ServerHostNames"]);
            Assert.Equal(30, serviceConfig_["RefreshInterval"]);
            Assert.Contains("group-host", (string)serviceConfig_["globalPolicyBody"], StringComparison.Ordinal);
            Assert.Equal(PolicyTypes.Machine, Assert.Single(controller.GetState().EffectivePolicies).Type);

            // after an update that brings the user a policy, the user's settings take the group's place
            repository_.Specific.Add(SettingsPolicy(9, 0, "<add key=\"ServerHostNames\" value=\"user-host\" />"));
            repository_.RaisePolicyUpdated();

            Assert.Equal("user-host", serviceConfig_["ServerHostNames"]);
            Assert.Equal(30, serviceConfig_["RefreshInterval"]);
            Assert.Equal(PolicyTypes.User, Assert.Single(controller.GetState().EffectivePolicies).Type);
        }

        [Fact]
        public void AControllerNameTheDllDoesNotHoldFailsTheWholeLoad()
        {
            repository_.Shared.Add(GlobalPolicy());
            Set_("Controllers", "<Controllers>" + SettingsControllerEntry +
                "<Controller name=\"Caltavex.NoSuchController\" dll=\"Caltavex.Controllers.dll\" /></Controllers>");

            Assert.Throws<ArgumentNullException>(() => ControllerLoader.Load(BinPath, serviceConfig_));
        }

        [Fact]
        public void SettingsControllerRefusesToStartWithoutTheGlobalSettingsPolicy()
        {
            Set_("Controllers", "<Controllers>" + SettingsControllerEntry + "</Controllers>");

            TargetInvocationException none = Assert.Throws<TargetInvocationException>(() => ControllerLoader.Load(BinPath, serviceConfig_));
            Assert.Equal("no machine settings policy available", none.InnerException.Message);

            repository_.Shared.Add(SettingsPolicy(7, 1, "<add key=\"ServerHostNames\" value=\"group-host\" />"));
            TargetInvocationException noGlobal = Assert.Throws<TargetInvocationException>(() => ControllerLoader.Load(BinPath, serviceConfig_));
            Assert.Equal("couldn't find the global settings policy", noGlobal.InnerException.Message);
        }

        [Fact]
        public void DefinitionsDispatcherUrlsComeFromTheMergedSettingsOrNull()
        {
            Caltavex.Utils.Trace.Tracer tracer = Caltavex.Utils.Trace.TracerFactory.GetTracer(typeof(ControllerTests));
            DlpPolicy group = SettingsPolicy(7, 1, "<add key=\"ServerHostNames\" value=\"group-host\" />");

            Assert.Equal("group-host", SettingsController.HandleDefinitionsDispatcherUrls(new List<DlpPolicy> { group, GlobalPolicy() }, tracer));
            Assert.Null(SettingsController.HandleDefinitionsDispatcherUrls(new List<DlpPolicy> { group }, tracer));
        }

        [Fact]
        public void WorkModeIsReadFromTheCommonSectionByItsExactName()
        {
            string dir = Path.Combine(Path.GetTempPath(), "AgentTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string path = Path.Combine(dir, "AgentConfig.xml");
                File.WriteAllText(path, "<configuration><Common><add key=\"WorkMode\" value=\"Gateway\" /></Common></configuration>");
                Assert.Equal(AgentWorkMode.Gateway, ControllerLoader.GetAgentWorkMode(dir, "AgentConfig.xml"));

                File.WriteAllText(path, "<configuration><Common><add key=\"WorkMode\" value=\"gateway\" /></Common></configuration>");
                Assert.Throws<ArgumentException>(() => ControllerLoader.GetAgentWorkMode(dir, "AgentConfig.xml"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>The policy store the agent reads: shared (machine) and specific (user) $$$settings policies.</summary>
        private sealed class PolicyRepository : IReadOnlyPolicyRepository
        {
            public readonly List<DlpPolicy> Shared = new List<DlpPolicy>();
            public readonly List<DlpPolicy> Specific = new List<DlpPolicy>();

            public event EventHandler<PolicyRequestHandler.PolicyUpdatedEventArgs> PolicyUpdated;
            public event ActionHandler PostPolicyUpdated;

            public void RaisePolicyUpdated()
            {
                PolicyUpdated(this, new PolicyRequestHandler.PolicyUpdatedEventArgs());
            }

            public IList<DlpPolicy> GetPolicies(StorageType fromStorage, string principal, string securityFeature)
            {
                return GetPolicies(fromStorage, principal, securityFeature, true);
            }

            public IList<DlpPolicy> GetPolicies(StorageType fromStorage, string principal, string securityFeature, bool loadBody)
            {
                List<DlpPolicy> stored = fromStorage == StorageType.Shared ? Shared : (principal == "alice" ? Specific : new List<DlpPolicy>());
                return stored.FindAll(policy => policy.HasBody(securityFeature));
            }

            public IList<PolicyDefinition> GetDefsMetadata(StorageType fromStorage, string principal, params object[] defIds)
            {
                throw new NotSupportedException();
            }

            public IList<DefItem> GetDefItems(StorageType fromStorage, string principal, object defId, IList<object> itemIds)
            {
                throw new NotSupportedException();
            }

            public IList<DefItem> GetAllDictionaryItems(object defId, uint chunkNumber, ulong chunkSize, out bool moreItems)
            {
                throw new NotSupportedException();
            }

            public IList<object> CheckValueExistsInDictionary(object defId, string value, CompareModes compareMod)
            {
                throw new NotSupportedException();
            }

            public void Dispose()
            {
            }
        }
    }
}
