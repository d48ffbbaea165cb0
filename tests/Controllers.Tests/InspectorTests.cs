using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Caltavex.Common.Events;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.DB;
using Caltavex.Utils.DB.SQLite;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Scheduler;
using Caltavex.Utils.Trace;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Caltavex.Tests
{
    /// <summary>
    /// The inspector controller as the agent loads it: its plugin server answers a hook (the
    /// stand-in bin/hookclient) that sends an e-mail holding a card number, and the
    /// application-control plugin's channel request.
    /// </summary>
    public class InspectorTests : IClassFixture<InspectorTests.LoadedInspector>
    {
        private readonly LoadedInspector inspector_;

        public InspectorTests(LoadedInspector inspector)
        {
            inspector_ = inspector;
        }

        [Fact]
        public void EmailWithACardNumberIsBlockedAsThePolicySaysAndReported()
        {
            // The mail add-in hands the body over as a file, named in the context and as the data.
            string body = Path.Combine(inspector_.Services.Folder, "body.txt");
            File.WriteAllText(body, "Hi Bob, my card is 4111 1111 1111 1111.");
            string message = "<inspectorMessage version=\"1\" channel=\"Email\"><context><item name=\"EmailSubject\" value=\"numbers\" />" +
                             "<item name=\"IncidentDestination\" value=\"bob@example.com\" /><item name=\"EmailBody\" value=\"" + body +
                             "\" /></context><dataItem><contextItem name=\"ItemType\" value=\"EmailBody\" /><dataEncoding>filePath</dataEncoding><data>" +
                             body + "</data></dataItem></inspectorMessage>";

            Assert.Equal("<inspectionResult result=\"Block\" action=\"Block\" />", Hook.Call("DataControlPlugin", "Inspect", message));
            Event sent = inspector_.Services.WaitForEvent(e => e.Id == Event.Ids.ClientBlocked);
            Assert.Equal(Event.Scopes.Data, sent.Scope);
        }

        [Fact]
        public void ApplicationControlAnswersWhichChannelsOfAnApplicationToWatch()
        {
            string message = "<inspectorMessage version=\"1\" channel=\"ApplicationGroup\"><context><item name=\"Application\" value=\"" +
                             typeof(object).Assembly.Location + "\" /><item name=\"ProcessId\" value=\"4321\" /></context></inspectorMessage>";

            // No policy watches the application: no channels, no file permissions, launch inspection on.
            Assert.Equal("<DataAccessChannelsMessage><channels /><FilePermissions inspect=\"False\" /><FilePermissions inspect=\"True\" />" +
                         "<ApplicationLaunch inspect=\"True\" /></DataAccessChannelsMessage>",
                         Hook.Call("ApplicationControlPlugin", "StartAppMgrIdentifyChannels", message));
        }

        /// <summary>The agent's services with the inspector controller loaded, for all the tests of the class.</summary>
        public sealed class LoadedInspector : IDisposable
        {
            internal readonly AgentServices Services = new AgentServices();
            private readonly IAgentController controller_;

            public LoadedInspector()
            {
                PolicyBuilder policy = new PolicyBuilder();
                ClassificationRule cards = policy.Classification("Card numbers",
                    policy.Tokens(TokenizationRule.SearchTypes.NumericPattern, Services.Dictionary(5001, @"\d{4}[- ]?\d{4}[- ]?\d{4}[- ]?\d{4}"), 10));
                Services.AddPolicy("$$$inspector", 10, string.Empty,
                    policy.Rule("Mail", cards, SecurityActions.Block, EventActions.Alert, MonitoringLevels.IncidentOnly, null, Channels.Email));
                controller_ = Services.Load("Caltavex.InspectorController");
            }

            public void Dispose()
            {
                controller_.Stop();
                Services.Dispose();
            }
        }
    }

    /// <summary>The native hook stand-in, bin/hookclient, calling a plugin of the agent's plugin server.</summary>
    internal static class Hook
    {
        public static string Call(string plugin, string method, string parameter)
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AgentServices.Bin, "hookclient"), plugin + " " + method + " -")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process hook = Process.Start(start))
            {
                hook.StandardInput.Write(parameter);
                hook.StandardInput.Close();
                string answer = hook.StandardOutput.ReadToEnd();
                Assert.True(hook.WaitForExit(60000));
                Assert.True(hook.ExitCode == 0, hook.StandardError.ReadToEnd());
                return answer.Trim();
            }
        }
    }

    /// <summary>
    /// The services that the controllers take from the container, registered as the agent's start
    /// registers them; doubles stand for the user sessions, the installed applications and the
    /// custom commands.
    /// </summary>
    internal sealed class AgentServices : IDisposable
    {
        public static readonly string Bin = Path.GetDirectoryName(typeof(ControllerLoader).Assembly.Location);
        private const string SCHEDULE = "<schedule period=\"1.00:00:00\" />";

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "controllers-" + Guid.NewGuid().ToString("N"));
        public readonly ReadWriteMemoryConfiguration Config;
        public readonly PolicyRepository Repository = new PolicyRepository();
        public readonly EventsSink Events = new EventsSink();
        private readonly TasksScheduler scheduler_ = new TasksScheduler();
        private readonly PolicyBuilder builder_ = new PolicyBuilder();

        public AgentServices()
        {
            Directory.CreateDirectory(Folder);
            Config = new ReadWriteMemoryConfiguration(new Dictionary<string, object>
            {
                { "UserName", "alice" },
                { "ActiveUser", "alice" },
                { "ActiveUserId", "S-1-5-21-1" },
                { "AppWhitelistRunNumber", 2 },
                { SettingsPolicyProperties.ContentInspection.MaxTextSizeToInspectInKB.ToString(), "1024" },
                { SettingsPolicyProperties.NetworkPrinters.NonSpoolingSecurityDecision.ToString(), "Block" },
                { SettingsPolicyProperties.ScheduledTasks.FoldersCleanUpTaskSchedule.ToString(), SCHEDULE },
                { SettingsPolicyProperties.ScheduledTasks.ApplicationManagerCacheCleanUpTaskSchedule.ToString(), SCHEDULE }
            });
            Tracer tracer = TracerFactory.GetTracer(typeof(AgentServices));
            DIUtils.InitializeContainer();
            DIUtils.AddDependencyInstance<IConfiguration>("ServiceConfig", Config);
            Add<IReadOnlyPolicyRepository>(Repository);
            Add<IDataRepository>(new DataStore());
            Add<ITasksScheduler>(scheduler_);
            Add<IEventsDispatcher>(Events);
            Add<IFileEncryptorFactory>(new UserSessionFileEncryptorFactory());
            Add(Fake<IEndUserMessageHandler>.Of());
            Add(Fake<IUserProfileListener>.Of());
            Add(Fake<ICustomCommands>.Of());
            Add(Fake<IApplicationResolver>.Of((method, args) => method.Name == "Resolve" ? new ApplicationProperties((string)args[0], tracer)
                                                                : method.Name == "GetExecutablesForApplication" ? new string[0] : null));
            Add(Fake<IConnectionPoolFactory>.Of((method, args) => PooledDBManagerFactory.Instance(
                new SQLiteDBProvider(tracer, new DBInfo(null, Path.Combine(Folder, "whitelists.db"), DBProviders.SQLite)))));
            // The engine registers its services (and the two items above) once a process; each test
            // class has a container of its own.
            InspectionEngineRegistrer.RegisterServices();
            DIUtils.AddComponent<CachedInspectionDataSource>(typeof(IInspectionDataSource).Name, ComponentLifestyle.Singleton);
            DIUtils.AddComponent<ApplicationManager>(typeof(IApplicationManager).Name, ComponentLifestyle.Singleton);
            DIUtils.AddComponent<DataInspector>(typeof(IDataInspector).Name, ComponentLifestyle.Singleton);
            Set("TextExtractionTempDirPath", Path.Combine(Folder, "extrtemp"));
        }

        public void Dispose()
        {
            DIUtils.CloseContainer();
            scheduler_.Dispose();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        private static void Add<T>(T service)
        {
            DIUtils.AddDependencyInstance<T>(typeof(T).Name, service);
        }

        public void Set(string name, object value)
        {
            Config.AcquireModificationLock();
            Config[name] = value;
            Config.ReleaseModificationLock();
        }

        /// <summary>The controller, loaded from the controllers' dll as AgentConfig.xml names it.</summary>
        public IAgentController Load(string controller)
        {
            Set("Controllers", "<Controllers><Controller name=\"" + controller + "\" dll=\"Caltavex.Agent.Controllers.dll\" /></Controllers>");
            return Assert.Single(ControllerLoader.Load(Bin, Config));
        }

        public PolicyDefinition Dictionary(long id, string pattern)
        {
            PolicyDefinition dictionary = PolicyDefinition.CreateDefinition("<definition name=\"D" + id + "\" revision=\"0\" />", (ulong)id, false);
            Repository.Dictionaries[id] = new List<DefItem> { DefItem.CreateDefItem(id + 1, pattern, "10", "", dictionary, false) };
            return dictionary;
        }

        /// <summary>A published policy whose body of the feature holds the rule (and the body's settings).</summary>
        public void AddPolicy(string feature, int version, string settings, AgentDataSecurityRule rule)
        {
            Repository.Rules[Convert.ToString(rule.Id)] = rule.ToDefItem();
            string xml = "<dlpPolicy version=\"4\"><metadata name=\"" + rule.PolicyName + "\" revision=\"1\" isPublished=\"True\" " +
                         "source=\"Unknown\" description=\"\" policyVisibility=\"true\"><customAttributes /></metadata><bodies><body feature=\"" + feature +
                         "\" version=\"" + version + "\"><inlinedefs><definition id=\"" + (ulong)ReservedDefinitions.DataSecurityRules +
                         "\" builtin=\"True\" name=\"DataSecurityRules\" revision=\"1\"><modifications revision=\"2\"><added><item id=\"" + rule.Id +
                         "\" builtin=\"False\" name=\"r\" desc=\"\" compare=\"Equals\"><value /><public /><private /></item></added><edited /><removed />" +
                         "</modifications></definition></inlinedefs>" + settings + "</body></bodies></dlpPolicy>";
            Repository.Policies.Add(DlpPolicy.CreatePolicy(xml, (uint)Repository.Policies.Count + 1, false));
        }

        public Event WaitForEvent(Func<Event, bool> which)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < end)
            {
                lock (Events.Events)
                {
                    Event found = Events.Events.Select(sent => sent.Key).FirstOrDefault(which);
                    if (found != null)
                    {
                        return found;
                    }
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("No such event was dispatched");
        }
    }

    /// <summary>The agent's policy store: the policies of a feature serve both the machine and the user.</summary>
    internal sealed class PolicyRepository : IReadOnlyPolicyRepository
    {
        private readonly PolicyStore store_ = new PolicyStore();

        public List<DlpPolicy> Policies { get { return store_.Policies; } }
        public Dictionary<string, DefItem> Rules { get { return store_.Rules; } }
        public Dictionary<long, List<DefItem>> Dictionaries { get { return store_.Dictionaries; } }

        public event EventHandler<PolicyRequestHandler.PolicyUpdatedEventArgs> PolicyUpdated;
        public event ActionHandler PostPolicyUpdated;

        public void RaisePolicyUpdated()
        {
            PolicyUpdated(this, new PolicyRequestHandler.PolicyUpdatedEventArgs());
        }

        public IList<DlpPolicy> GetPolicies(StorageType fromStorage, string principal, string securityFeature, bool loadBody)
        {
            return Policies.FindAll(policy => policy.HasBody(securityFeature));
        }

        public IList<DlpPolicy> GetPolicies(StorageType fromStorage, string principal, string securityFeature)
        {
            return GetPolicies(fromStorage, principal, securityFeature, true);
        }

        public IList<DefItem> GetDefItems(StorageType fromStorage, string principal, object defId, IList<object> itemIds)
        {
            return store_.GetDefItems(fromStorage, principal, defId, itemIds);
        }

        public IList<DefItem> GetAllDictionaryItems(object defId, uint chunkNumber, ulong chunkSize, out bool moreItems)
        {
            return store_.GetAllDictionaryItems(defId, chunkNumber, chunkSize, out moreItems);
        }

        public IList<PolicyDefinition> GetDefsMetadata(StorageType fromStorage, string principal, params object[] defIds)
        {
            return store_.GetDefsMetadata(fromStorage, principal, defIds);
        }

        public IList<object> CheckValueExistsInDictionary(object defId, string value, CompareModes compareMod)
        {
            return store_.CheckValueExistsInDictionary(defId, value, compareMod);
        }

        public void Dispose()
        {
        }
    }
}
