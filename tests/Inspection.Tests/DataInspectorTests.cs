using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Events;
using Caltavex.Common.InspectionEngine.InspectionJobs;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.Config;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Scheduler;
using Caltavex.Utils.Trace;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>
    /// Jobs through DataInspector as the agent's services run it, against a policy that blocks web
    /// uploads holding a card number (checked by Luhn) and logs those holding the word "confidential".
    /// </summary>
    public class DataInspectorTests : IDisposable
    {
        private readonly string folder_ = Path.Combine(Path.GetTempPath(), "inspection-" + Guid.NewGuid().ToString("N"));
        private readonly EventsSink events_ = new EventsSink();
        private readonly TasksScheduler scheduler_ = new TasksScheduler();
        private readonly IDataInspector inspector_;

        public DataInspectorTests()
        {
            Directory.CreateDirectory(folder_);
            ReadWriteMemoryConfiguration config = new ReadWriteMemoryConfiguration(new Dictionary<string, object>
            {
                { "TextExtractionTempDirPath", Path.Combine(folder_, "extrtemp") },
                { "UserName", "alice" },
                { SettingsPolicyProperties.ContentInspection.MaxTextSizeToInspectInKB.ToString(), "1024" },
                { SettingsPolicyProperties.NetworkPrinters.NonSpoolingSecurityDecision.ToString(), "Block" },
                { SettingsPolicyProperties.ScheduledTasks.FoldersCleanUpTaskSchedule.ToString(), "<schedule period=\"1.00:00:00\" />" }
            });

            DIUtils.InitializeContainer();
            DIUtils.AddDependencyInstance<IConfiguration>("ServiceConfig", config);
            DIUtils.AddDependencyInstance<IReadOnlyPolicyRepository>(typeof(IReadOnlyPolicyRepository).Name, CardAndKeywordPolicy_());
            DIUtils.AddDependencyInstance<IDataRepository>(typeof(IDataRepository).Name, new DataStore());
            DIUtils.AddDependencyInstance<ITasksScheduler>(typeof(ITasksScheduler).Name, scheduler_);
            DIUtils.AddDependencyInstance<IApplicationManager>(typeof(IApplicationManager).Name, new NoApplications());
            DIUtils.AddComponent<CachedInspectionDataSource>(typeof(IInspectionDataSource).Name, ComponentLifestyle.Singleton);
            DIUtils.AddComponent<DataInspector>(typeof(IDataInspector).Name, ComponentLifestyle.Singleton);
            inspector_ = DIUtils.GetComponent<IDataInspector>();
        }

        public void Dispose()
        {
            inspector_.TerminateAllInspections();
            DIUtils.CloseContainer();
            scheduler_.Dispose();
            try
            {
                Directory.Delete(folder_, true);
            }
            catch (IOException)
            {
            }
        }

        private static PolicyStore CardAndKeywordPolicy_()
        {
            PolicyBuilder policy = new PolicyBuilder();
            PolicyStore store = new PolicyStore();

            PolicyDefinition cardPatterns = PolicyDefinition.CreateDefinition("<definition name=\"Cards\" revision=\"0\" />", 5001, false);
            store.Dictionaries[5001] = new List<DefItem> { DefItem.CreateDefItem(61, @"\d{4}[- ]?\d{4}[- ]?\d{4}[- ]?\d{4}", "10", "", cardPatterns, false) };
            PolicyDefinition keywords = PolicyDefinition.CreateDefinition("<definition name=\"Words\" revision=\"0\" />", 5002, false);
            store.Dictionaries[5002] = new List<DefItem> { DefItem.CreateDefItem(62, "confidential", "5", "", keywords, false) };

            ClassificationRule cards = policy.Classification("Card numbers",
                policy.Tokens(TokenizationRule.SearchTypes.NumericPattern, cardPatterns, 10,
                              VerifierTests.VerifierData(typeof(LuhnVerifier).FullName, VerifierTests.CardLuhnArgs)));
            ClassificationRule confidential = policy.Classification("Confidential",
                policy.Tokens(TokenizationRule.SearchTypes.Keywords, keywords, 5));

            AgentDataSecurityRule block = policy.Rule("P1", cards, SecurityActions.Block, EventActions.Alert, MonitoringLevels.IncidentOnly, null, Channels.Web);
            AgentDataSecurityRule log = policy.Rule("P1", confidential, SecurityActions.Allow, EventActions.Log, MonitoringLevels.IncidentOnly, null, Channels.Web);

            StringBuilder added = new StringBuilder();
            foreach (AgentDataSecurityRule rule in new[] { block, log })
            {
                store.Rules[Convert.ToString(rule.Id)] = rule.ToDefItem();
                added.Append("<item id=\"" + rule.Id + "\" builtin=\"False\" name=\"r\" desc=\"\" compare=\"Equals\"><value /><public /><private /></item>");
            }
            string xml = "<dlpPolicy version=\"4\"><metadata name=\"P1\" revision=\"1\" isPublished=\"True\" source=\"Unknown\" description=\"\"><customAttributes /></metadata><bodies>" +
                         "<body feature=\"$$$inspector\" version=\"10\"><inlinedefs><definition id=\"" + (ulong)ReservedDefinitions.DataSecurityRules +
                         "\" builtin=\"True\" name=\"DataSecurityRules\" revision=\"1\"><modifications revision=\"2\"><added>" + added +
                         "</added><edited /><removed /></modifications></definition></inlinedefs></body></bodies></dlpPolicy>";
            store.Policies.Add(DlpPolicy.CreatePolicy(xml, 1, false));
            return store;
        }

        private IInspectionStatus Inspect_(string uploadBody)
        {
            InspectionJob job = new InspectionJob("alice", "S-1-5-21-1", new WebPreProcessor(), new WebEventDispatcher(events_), null, null,
                                                  new DummyMessageHandler(), "$$$inspector", TracerFactory.GetTracer(typeof(DataInspectorTests)));
            job.Priority = Caltavex.Utils.SchedulerPriority.Normal;
            job.YMData = "<inspectorMessage version=\"1\" channel=\"Web\"><context><url name=\"URL\" value=\"https://upload.example/form\" /></context>" +
                         "<dataItem><dataEncoding>base64</dataEncoding><data>" + Convert.ToBase64String(Encoding.ASCII.GetBytes(uploadBody)) +
                         "</data></dataItem></inspectorMessage>";
            return inspector_.Inspect(job);
        }

        private static void WaitForCompletion_(IInspectionStatus status)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (status.Status == JobStatus.SecurityActionReady && DateTime.Now < end)
            {
                Thread.Sleep(50);
            }
            Assert.Equal(JobStatus.InspectionCompleted, status.Status);
        }

        [Fact]
        public void UploadWithValidCardNumberIsBlockedAndReported()
        {
            IInspectionStatus status = Inspect_("name=Bob&card=4111+1111+1111+1111&note=hello");

            Assert.Null(status.GetException);
            Assert.True(status.IsSecurityActionReady);
            Assert.Equal(SecurityActions.Block, status.Decision.Action);
            WaitForCompletion_(status);
            KeyValuePair<Event, EventActions> sent = Assert.Single(events_.Events);
            Assert.Equal(Event.Ids.ClientBlocked, sent.Key.Id);
            Assert.Equal(EventActions.Alert, sent.Value);
        }

        [Fact]
        public void UploadWithInvalidCardNumberIsAllowedAndTheKeywordRuleLogsIt()
        {
            IInspectionStatus plain = Inspect_("card=4111+1111+1111+1112");
            Assert.Equal(SecurityActions.Allow, plain.Decision.Action);
            WaitForCompletion_(plain);
            Assert.Empty(events_.Events);

            IInspectionStatus keyword = Inspect_("card=4111+1111+1111+1112&note=Confidential+plans");
            Assert.Equal(SecurityActions.Allow, keyword.Decision.Action);
            WaitForCompletion_(keyword);
            KeyValuePair<Event, EventActions> sent = Assert.Single(events_.Events);
            Assert.Equal(Event.Ids.ClientAllowed, sent.Key.Id);
            Assert.Equal(EventActions.Log, sent.Value);
        }
    }
}
