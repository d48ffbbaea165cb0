using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using Caltavex.Common.Agent;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Events;
using Caltavex.Common.InspectionEngine.InspectionJobs;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.DB;
using Caltavex.Utils.DB.SQLite;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Scheduler;
using Caltavex.Utils.Trace;

namespace Caltavex.Examples
{
    /// <summary>
    /// The inspection engine as the agent runs it. The agent keeps its databases, keys and events
    /// beside its executable and its database key in the machine's registry, so the example first
    /// lays out an agent folder of its own (links to the programs of bin/, its own registry) and
    /// runs there: the management server's package (ClientConfig.scc) with a policy that blocks
    /// card numbers (checked by Luhn) copied to a network share and logs files that say
    /// "confidential"; the agent's first start and its services in ServiceManager's order; the
    /// engine registered by InspectionEngineRegistrer, which starts SDPExtractor through
    /// RemoteParsersManager; three files inspected; the incident events sent to a shared folder.
    /// </summary>
    public static class Program
    {
        private const string AgentSwitch = "--agent";
        private const string Feature = "$$$inspector";
        private const long CardsDictionaryId = 5001;
        private const long WordsDictionaryId = 5002;

        public static int Main(string[] args)
        {
            return args.Length == 1 && args[0] == AgentSwitch ? RunAgent_() : StartAgent_();
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string linkPath);

        private static int StartAgent_()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string agent = Path.Combine(Path.GetTempPath(), "InspectionDemo");
            if (Directory.Exists(agent))
            {
                Directory.Delete(agent, true);
            }
            Directory.CreateDirectory(agent);
            string[] programFiles = { ".exe", ".dll", ".config", ".so", ".pdb", ".xml" };
            foreach (string entry in Directory.GetFiles(bin).Where(f => programFiles.Contains(Path.GetExtension(f))).Concat(new[] { Path.Combine(bin, "kv_lib") }))
            {
                symlink(entry, Path.Combine(agent, Path.GetFileName(entry)));
            }
            Console.WriteLine("Agent folder: {0}", agent);
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(agent, "InspectionDemo.exe"), AgentSwitch);
            ExecUtils.AdjustStartInfoForAssembly(start);
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(agent, "registry");
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static int RunAgent_()
        {
            TracerFactory.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
            string agent = AppDomain.CurrentDomain.BaseDirectory;
            string share = Path.Combine(agent, "events-share");
            MakeServerPackage_(Path.Combine(agent, "policy"));
            JoinAgentServices_(share);

            InspectionEngineRegistrer.RegisterServices();
            IDataInspector inspector = DIUtils.GetComponent<IDataInspector>();
            Console.WriteLine("Inspection engine registered (InspectionEngineRegistrer)");

            string data = Path.Combine(agent, "data");
            Directory.CreateDirectory(data);
            string card = Path.Combine(data, "order-1001.txt");
            File.WriteAllText(card, "Order 1001 for Bob Smith\r\nPaid by card 4111 1111 1111 1111, expires 12/27\r\n");
            string wrongCard = Path.Combine(data, "order-1002.txt");
            File.WriteAllText(wrongCard, "Order 1002 (confidential)\r\nCard on file: 4111 1111 1111 1112\r\n");
            string zip = Path.Combine(data, "orders.zip");
            using (ZipArchive archive = new ZipArchive(File.Create(zip), ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(card, "2024/order-1001.txt");
            }

            ShareEventDispatcher dispatcher = new ShareEventDispatcher(DIUtils.GetComponent<IEventsDispatcher>());
            foreach (string file in new[] { card, wrongCard, zip })
            {
                Inspect_(inspector, dispatcher, file);
            }
            Console.WriteLine("Text extracted by: {0}", ExtractorCommandLine_());

            int expected = dispatcher.Alerts + (dispatcher.Logs > 0 ? 1 : 0);
            DateTime end = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < end && (!Directory.Exists(share) || Directory.GetFiles(share).Length < expected))
            {
                Thread.Sleep(200);
            }
            Console.WriteLine("Events in the dispatcher's shared folder {0}:", share);
            foreach (string file in Directory.Exists(share) ? Directory.GetFiles(share) : new string[0])
            {
                Console.WriteLine("  {0} ({1} bytes)", Path.GetFileName(file), new FileInfo(file).Length);
            }
            Console.WriteLine("Trace: {0}", Path.Combine(agent, "InspectionDemo.log"));

            inspector.TerminateAllInspections();
            DIUtils.GetComponent<IEventsDispatcherControl>().Stop();
            DIUtils.GetComponent<ITasksScheduler>().Stop();
            TracerFactory.Shutdown();
            return 0;
        }

        /// <summary>The command line of the SDPExtractor.exe that RemoteParsersManager started for this process.</summary>
        private static string ExtractorCommandLine_()
        {
            string self = Process.GetCurrentProcess().Id.ToString();
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                string[] args;
                try
                {
                    args = File.ReadAllText(Path.Combine(dir, "cmdline")).TrimEnd('\0').Split('\0');
                }
                catch (IOException)
                {
                    continue;
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }
                if (args.Any(arg => arg.EndsWith("SDPExtractor.exe")) && args.Last() == self)
                {
                    return "process " + Path.GetFileName(dir) + ": " + string.Join(" ", args);
                }
            }
            return "no SDPExtractor.exe runs";
        }

        /// <summary>A copy to a network share, as the network-shares plug-in hands it to the engine.</summary>
        private static void Inspect_(IDataInspector inspector, ShareEventDispatcher dispatcher, string file)
        {
            InspectionJob job = new InspectionJob("alice", "S-1-5-21-1001", new SharePreProcessor(), dispatcher, null, null,
                                                  new DummyMessageHandler(), Feature, TracerFactory.GetTracer(typeof(Program)));
            job.Priority = SchedulerPriority.Normal;
            job.YMData = "<inspectorMessage version=\"1\" channel=\"" + Channels.NetworkShare + "\"><context>" +
                         "<destination name=\"IncidentDestination\" value=\"\\\\fileserver\\public\\" + Path.GetFileName(file) + "\" /></context>" +
                         "<dataItem><dataEncoding>filePath</dataEncoding><data>" + file + "</data></dataItem></inspectorMessage>";
            IInspectionStatus status = inspector.Inspect(job);
            Console.WriteLine("{0}: {1}", Path.GetFileName(file), status.Decision == null ? "no decision: " + status.GetException : status.Decision.Action.ToString());
            DateTime end = DateTime.Now.AddSeconds(30);
            while (status.Status == JobStatus.SecurityActionReady && DateTime.Now < end)
            {
                Thread.Sleep(50);
            }
        }

        #region The agent's services

        /// <summary>
        /// ServiceManager.RegisterCommonServices and InitOnlineMode for the services the engine
        /// needs, with the service configuration as the settings policy leaves it.
        /// </summary>
        private static void JoinAgentServices_(string share)
        {
            Tracer tracer = TracerFactory.GetTracer(typeof(Program));
            IConfiguration serviceConfig = new ReadWriteMemoryConfiguration(new Hashtable
            {
                { ClientConstants.AgentWorkMode, AgentWorkMode.DLP },
                { "ComputerName", "demo-pc" },
                { "MachineToken", "MACHINE_TOKEN_PLACEHOLDER" },
                { "UserName", "alice" },
                { "UserId", "S-1-5-21-1001" },
                { "ResolverCacheValidationInterval", 3600 },
                { SettingsPolicyProperties.Logging.SubmitEventsToWebService.ToString(), false },
                { SettingsPolicyProperties.Logging.SubmitEventsToSharedFolder.ToString(), true },
                { SettingsPolicyProperties.Logging.SharedFolderPath.ToString(), share },
                { SettingsPolicyProperties.Logging.SendLogsImmediately.ToString(), true },
                { SettingsPolicyProperties.Logging.LoggingRestrictions.ToString(),
                  "<LoggingRestrictions enabled=\"false\" from=\"00:00\" to=\"00:00\" maxDelay=\"0\" applyToLogs=\"false\" applyToAlerts=\"false\" />" },
                { SettingsPolicyProperties.ContentInspection.MaxTextSizeToInspectInKB.ToString(), "1024" },
                { SettingsPolicyProperties.NetworkPrinters.NonSpoolingSecurityDecision.ToString(), SecurityActions.Block.ToString() },
                { SettingsPolicyProperties.ContentInspection.SensitivityLevelsConfig.ToString(),
                  "<SensitivityLevelsConfig mode=\"Basic\"><ClassificationNameToken>%c</ClassificationNameToken><SensitivityLevelToken>%s</SensitivityLevelToken>" +
                  "<OpeningAsciiCharacter>91</OpeningAsciiCharacter><ClosingAsciiCharacter>93</ClosingAsciiCharacter><BasicTemplate><DataLabelTemplate /></BasicTemplate></SensitivityLevelsConfig>" },
                { SettingsPolicyProperties.ContentInspection.CloudStorageWhitelistRegex.ToString(), "^$" },
                { SettingsPolicyProperties.ScheduledTasks.FoldersCleanUpTaskSchedule.ToString(), "<schedule period=\"1.00:00:00\" />" },
                { SettingsPolicyProperties.ScheduledTasks.ApplicationManagerCacheCleanUpTaskSchedule.ToString(), "<schedule period=\"1.00:00:00\" />" }
            });
            DIUtils.AddDependencyInstance<IConfiguration>("ServiceConfig", serviceConfig);
            DIUtils.AddDependencyInstance<ErrorReportingService<string>>(typeof(IErrorReportingService<string>).Name, new ErrorReportingService<string>(tracer));

            // InitDB_ on the agent's first start (its folder is new): the server's package becomes the
            // policy DB, and its keys go to the security layer.
            SQLiteConnectionPoolFactory pool = new SQLiteConnectionPoolFactory();
            DIUtils.AddDependencyInstance<SQLiteConnectionPoolFactory>(typeof(IConnectionPoolFactory).Name, pool);
            IDataRepository dataRepository = pool.FirstTimeInit(AgentWorkMode.DLP);
            pool.SetKeysInSecureStorage(dataRepository);
            DIUtils.AddDependencyInstance<IDataRepository>(typeof(IDataRepository).Name, dataRepository);

            DIUtils.AddComponent<EventDispatcher>(typeof(IEventsDispatcher).Name, ComponentLifestyle.Singleton);
            DIUtils.AddComponentInterface(typeof(IEventsDispatcher), typeof(IEventsDispatcherControl));
            DIUtils.AddComponent<ApplicationResolver>(typeof(IApplicationResolver).Name, ComponentLifestyle.Singleton);
            DIUtils.AddComponent<StateManager>(typeof(IStateManager).Name, ComponentLifestyle.Singleton);
            DIUtils.AddComponent<TasksScheduler>(typeof(ITasksScheduler).Name, ComponentLifestyle.Singleton);
            DIUtils.AddComponent<DLPPolicyDataSourceDB>(typeof(IReadOnlyPolicyRepository).Name, ComponentLifestyle.Singleton);

            DIUtils.GetComponent<IEventsDispatcherControl>().Init(new Dictionary<string, object>
            {
                { Event.Attributes.HeaderClientHost, "demo-pc" },
                { Event.Attributes.HeaderClientId, "demo-pc" }
            });
            DIUtils.GetComponent<ITasksScheduler>().Start();
            IList<DlpPolicy> policies = DIUtils.GetComponent<IReadOnlyPolicyRepository>().GetPolicies(StorageType.Machine, null, Feature);
            Console.WriteLine("Agent started: policy DB {0}, {1} {2} policy: {3}", Path.Combine("policy", SQLiteConnectionPoolFactory.AgentDBNames.PolicyDB),
                              policies.Count, Feature, string.Join(", ", policies.Select(p => p.Name)));
        }

        #endregion

        #region The management server's package

        /// <summary>
        /// The package the management server hands the agent's installation: its keys, and the
        /// policy with its dictionaries committed by the agent's own policy store.
        /// </summary>
        private static void MakeServerPackage_(string policyFolder)
        {
            Tracer tracer = TracerFactory.GetTracer("ServerPackage");
            Directory.CreateDirectory(policyFolder);
            IDBManagerFactory scc = PooledDBManagerFactory.Instance(new SQLiteDBProvider(tracer,
                new DBInfo(string.Empty, Path.Combine(policyFolder, "ClientConfig.scc"), DBProviders.SQLLite)));
            DBDataRepository data = new DBDataRepository(scc, tracer);
            data.StoreData("version", DataRepositoryConsts.SccVersion.ToString(), true);
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
            {
                data.StoreData("policyEncryptionKey", rsa.ToXmlString(false), true);
                data.StoreData("eventDispatcherRsaConfig", rsa.ToXmlString(false), true);
            }
            using (TripleDES des = TripleDES.Create())
            {
                data.StoreData("policySymmetricKey", Convert.ToBase64String(des.Key), true);
            }
            using (DLPPolicyDataSourceDB store = new DLPPolicyDataSourceDB(scc, data, tracer))
            {
                store.CommitPoliciesAndDefinitions(CardAndKeywordPolicy_(), null);
            }
        }

        private static long nextId_ = 1000;

        private static PolicyDefinition Definition_(ReservedDefinitions id)
        {
            return PolicyDefinition.CreateDefinition("<definition name=\"" + id + "\" revision=\"0\" />", (ulong)id, true);
        }

        private static PolicyDefinition Dictionary_(long id, string name, string value, string weight)
        {
            PolicyDefinition dictionary = PolicyDefinition.CreateDefinition("<definition name=\"" + name + "\" revision=\"1\" />", id, false);
            dictionary.ModificationsDescriptor = new DefModifications(1);
            dictionary.ModificationsDescriptor.AddItem(DefItem.CreateDefItem(nextId_++, value, weight, "", dictionary, false));
            return dictionary;
        }

        /// <summary>A classification true when all its predicates are.</summary>
        private static ClassificationRule Classification_(string name, BasePredicate predicate)
        {
            ComplexPredicate all = new ComplexPredicate(Definition_(ReservedDefinitions.ComplexPredicates));
            all.Operator = PredicateOps.AND;
            all.Children.Add(predicate);
            ClassificationRule template = new ClassificationRule(Definition_(ReservedDefinitions.ClassificationRules));
            template.Name = name;
            template.Tag = name;
            template.Predicate = new ComplexPredicate(DefItem.CreateDefItem(nextId_++, all.ToDefItem(), Definition_(ReservedDefinitions.ComplexPredicates), false));
            return new ClassificationRule(DefItem.CreateDefItem(nextId_++, template.ToDefItem(), Definition_(ReservedDefinitions.ClassificationRules), false));
        }

        /// <summary>A token predicate over one dictionary, true once its matches weigh minWeight.</summary>
        private static TokenPredicate Tokens_(TokenizationRule.SearchTypes searchType, PolicyDefinition dictionary, int minWeight, TokenizationRule.TokenVerifier verifier)
        {
            TokenizationRule rule = new TokenizationRule(Definition_(ReservedDefinitions.TokenizationRules));
            rule.SearchType = searchType;
            rule.AddDictionary(dictionary);
            rule.TokenVerifer = verifier;
            TokenPredicate predicate = new TokenPredicate(Definition_(ReservedDefinitions.TokenPredicates));
            predicate.TokenRule = new TokenizationRule(DefItem.CreateDefItem(nextId_++, rule.ToDefItem(), Definition_(ReservedDefinitions.TokenizationRules), false));
            predicate.MinWeight = minWeight;
            return new TokenPredicate(DefItem.CreateDefItem(nextId_++, predicate.ToDefItem(), Definition_(ReservedDefinitions.TokenPredicates), false));
        }

        /// <summary>A security rule of the policy for the classification on one channel.</summary>
        private static DefItem Rule_(ClassificationRule classification, SecurityActions action, EventActions events, Channels channel)
        {
            TagPredicate tag = new TagPredicate(Definition_(ReservedDefinitions.TagPredicates));
            tag.Rule = classification;
            ContextPredicate onChannel = new ContextPredicate(Definition_(ReservedDefinitions.ContextPredicates));
            onChannel.ContextParameter = "Channel";
            onChannel.ParameterValuesDefinition = Definition_(ReservedDefinitions.Channels);
            onChannel.Values.Add(DefItem.CreateDefItem((long)channel, channel.ToString(), "", "", Definition_(ReservedDefinitions.Channels), false));
            ComplexPredicate predicate = new ComplexPredicate(Definition_(ReservedDefinitions.ComplexPredicates));
            predicate.Children.Add(new TagPredicate(DefItem.CreateDefItem(nextId_++, tag.ToDefItem(), Definition_(ReservedDefinitions.TagPredicates), false)));
            predicate.Children.Add(new ContextPredicate(DefItem.CreateDefItem(nextId_++, onChannel.ToDefItem(), Definition_(ReservedDefinitions.ContextPredicates), false)));
            DataSecurityRule template = new DataSecurityRule(Definition_(ReservedDefinitions.DataSecurityRules));
            template.Predicate = new ComplexPredicate(DefItem.CreateDefItem(nextId_++, predicate.ToDefItem(), Definition_(ReservedDefinitions.ComplexPredicates), false));
            template.Action = action;
            template.EventAction = events;
            template.MonitoringLevel = MonitoringLevels.IncidentOnly;
            template.PolicyName = "Share copies";
            return new AgentDataSecurityRule(DefItem.CreateDefItem(nextId_++, template.ToDefItem(), Definition_(ReservedDefinitions.DataSecurityRules), false)).ToDefItem();
        }

        /// <summary>
        /// As the server stores a policy: every item of the tree under its own definition, naming
        /// its children by their entries; the dictionaries are published whole.
        /// </summary>
        private static void Publish_(DefItem item, IDictionary<string, PolicyDefinition> definitions)
        {
            foreach (DefItem child in item.Children.Values.OfType<DefItem>())
            {
                Publish_(child, definitions);
            }
            item.ChildrenString = DefinitionRelationParsers.GetChildrenString(item.Children);
            string defId = Convert.ToString(item.Definition.Id);
            if (!definitions.ContainsKey(defId))
            {
                definitions[defId] = Definition_((ReservedDefinitions)Convert.ToUInt64(item.Definition.Id));
                definitions[defId].ModificationsDescriptor = new DefModifications(1);
            }
            definitions[defId].ModificationsDescriptor.AddItem(item);
        }

        private static ServerUpdate CardAndKeywordPolicy_()
        {
            PolicyDefinition cards = Dictionary_(CardsDictionaryId, "Card numbers", @"\d{4}[- ]?\d{4}[- ]?\d{4}[- ]?\d{4}", "10");
            PolicyDefinition words = Dictionary_(WordsDictionaryId, "Confidential words", "confidential", "5");
            TokenizationRule.TokenVerifier luhn = new TokenizationRule.TokenVerifier(DefItem.CreateDefItem(nextId_++,
                "<verifierConfig><displayNameKey>Luhn</displayNameKey><type>" + typeof(LuhnVerifier).FullName + "</type><assembly>" +
                typeof(LuhnVerifier).Assembly.GetName().Name + "</assembly><verifierArgs>" +
                "<arg name=\"multiplicationVector\" value=\"2,1,2,1,2,1,2,1,2,1,2,1,2,1,2,1\" /><arg name=\"devisionNumber\" value=\"10\" />" +
                "<arg name=\"sumTwoDigitMultiplicationResult\" value=\"true\" /></verifierArgs></verifierConfig>", "", "",
                Definition_(ReservedDefinitions.PatternRulesVerifiers), false));

            ClassificationRule cardNumbers = Classification_("Card numbers", Tokens_(TokenizationRule.SearchTypes.NumericPattern, cards, 10, luhn));
            ClassificationRule confidential = Classification_("Confidential", Tokens_(TokenizationRule.SearchTypes.Keywords, words, 5, null));
            DefItem[] rules =
            {
                Rule_(cardNumbers, SecurityActions.Block, EventActions.Alert, Channels.NetworkShare),
                Rule_(confidential, SecurityActions.Allow, EventActions.Log, Channels.NetworkShare)
            };
            Dictionary<string, PolicyDefinition> definitions = new Dictionary<string, PolicyDefinition>();
            foreach (DefItem rule in rules)
            {
                Publish_(rule, definitions);
            }
            // the rules themselves travel in the policy's body
            PolicyDefinition inlineRules = definitions[Convert.ToString((ulong)ReservedDefinitions.DataSecurityRules)];
            definitions.Remove(Convert.ToString((ulong)ReservedDefinitions.DataSecurityRules));

            string xml = "<dlpPolicy version=\"4\"><metadata name=\"Share copies\" revision=\"1\" isPublished=\"True\" source=\"Unknown\" description=\"\"><customAttributes /></metadata><bodies>" +
                         "<body feature=\"" + Feature + "\" version=\"10\"><inlinedefs><definition id=\"" + (ulong)ReservedDefinitions.DataSecurityRules +
                         "\" builtin=\"True\" name=\"DataSecurityRules\" revision=\"1\"><modifications revision=\"2\"><added>" +
                         string.Concat(inlineRules.ModificationsDescriptor.AddedItems.Select(rule => rule.ExportItem())) +
                         "</added><edited /><removed /></modifications></definition></inlinedefs></body></bodies></dlpPolicy>";
            return new ServerUpdate(DlpPolicy.CreatePolicy(xml, 1, false), definitions.Values.Concat(new[] { cards, words }).ToArray());
        }

        /// <summary>The server's answer to the agent's policy request: one machine policy and the full dictionaries.</summary>
        private sealed class ServerUpdate : IPolicyUpdateProvider
        {
            private readonly DlpPolicy policy_;
            private readonly List<PolicyDefinition> definitions_;

            public ServerUpdate(DlpPolicy policy, params PolicyDefinition[] definitions)
            {
                policy_ = policy;
                definitions_ = definitions.ToList();
            }

            public ProviderReturnValues GetPoliciesAndDefinitions() { return ProviderReturnValues.Success; }
            public ProviderReturnValues PostProcess() { return ProviderReturnValues.Success; }
            public IList<DlpPolicy> UserDlpPolicies { get { return new List<DlpPolicy>(); } }
            public IList<DlpPolicy> MachineDlpPolicies { get { return new List<DlpPolicy> { policy_ }; } }
            public List<object> DefinitionsToFlush { get { return new List<object>(); } }
            public List<RawBytes> DefinitionDeltas { get { return new List<RawBytes>(); } }
            public List<PolicyDefinition> FullDefinitions { get { return definitions_; } }
            public bool MachinePoliciesUpdated { get { return true; } }
            public bool UserPoliciesUpdated { get { return false; } }
            public bool UserPoliciesRecieved { get { return false; } }
            public bool MachinePoliciesProviderChanged { get { return false; } }
            public bool UserPoliciesProviderChanged { get { return false; } }
            public IConfiguration PublishConfig { get { return new ReadWriteMemoryConfiguration(); } }
        }

        #endregion

        #region The network-shares plug-in's parts

        /// <summary>The channel item first (context only), then the copied files.</summary>
        private sealed class SharePreProcessor : BaseChannelPreProcessor
        {
            public SharePreProcessor()
                : base(SchedulerPriority.Highest)
            {
            }

            protected override bool ShouldProcess_(Channels channel, Context initialContext, IList<DataItemBag> initialItemsList)
            {
                return channel == Channels.NetworkShare;
            }

            protected override ItemData InternalProcess_(Context initialContext, Context.IDGenerator idGenerator, IRawBytesRepository rawBytesRepos, IList<DataItemBag> initialItemsList)
            {
                ItemData channelItem = new ItemData(initialContext.Id, initialContext.ParentId, null, initialContext);
                channelItem.ContextOnly = true;
                return channelItem;
            }
        }

        /// <summary>Sends the incidents as Data events naming the destination, with the shadows the rule asks for.</summary>
        private sealed class ShareEventDispatcher : ShadowedInspectionEventDispatcher
        {
            public int Alerts;
            public int Logs;

            public ShareEventDispatcher(IEventsDispatcher eventsDispatcher)
                : base(eventsDispatcher, AgentUtils.CreateRawBytesRepository(), TracerFactory.GetTracer(typeof(ShareEventDispatcher)))
            {
            }

            protected override Event.Scopes GetEventScope_()
            {
                return Event.Scopes.Data;
            }

            protected override void AddToEvent_(AgentIncidentInfo incident, Event eve)
            {
                base.AddToEvent_(incident, eve);
                Context context = incident.Incident[0].Context;
                if (context.Contains("IncidentDestination"))
                {
                    eve[Event.Attributes.DiscoveryFilePath] = context.GetSingleValue("IncidentDestination");
                }
                if (incident.SecurityDecision.Events == EventActions.Alert)
                {
                    Interlocked.Increment(ref Alerts);
                }
                else
                {
                    Interlocked.Increment(ref Logs);
                }
                Console.WriteLine("  {0} sent as {1} (classifications: {2}; items: {3})", eve.Id, incident.SecurityDecision.Events,
                                  string.Join(", ", incident.Classifications.GetClassifications().Select(c => c.Name)),
                                  string.Join(", ", incident.Incident.Where(i => !i.ContextOnly).Select(i => Path.GetFileName(i.Context.GetSingleValue("FileName")))));
            }
        }

        #endregion
    }
}
