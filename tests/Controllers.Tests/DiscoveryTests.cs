using System.IO;
using System.Linq;
using Caltavex.Common.Events;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>
    /// The discovery controller as the agent loads it: a discovery policy starts a scan of the
    /// folder that the discovery configuration names, and the file holding a card number is
    /// reported.
    /// </summary>
    public class DiscoveryTests
    {
        [Fact]
        public void ADiscoveryPolicyScansTheConfiguredFolderAndReportsTheSensitiveFile()
        {
            // The configuration beside the controllers' dll takes the place of the built-in one.
            string configPath = Path.Combine(AgentServices.Bin, "DiscoveryConfig.xml");
            using (AgentServices services = new AgentServices())
            {
                string scanned = Path.Combine(services.Folder, "documents");
                Directory.CreateDirectory(scanned);
                File.WriteAllText(Path.Combine(scanned, "notes.txt"), "Nothing to see here.");
                File.WriteAllText(Path.Combine(scanned, "card.txt"), "Card: 4111 1111 1111 1111");
                File.WriteAllText(configPath,
                    "<discoveryConfiguration><fileDiscoveryConfiguration type=\"Caltavex.FileDiscoveryConfiguration\" defaultAction=\"None\" " +
                    "recursiveScan=\"true\" sleepBetweenIncidentsInMs=\"0\"><categories><crawlerInspectionCategory action=\"Inspect\" index=\"1\">" +
                    "<rules><matchRule matchType=\"PathExpandEnvVars\" value=\"" + scanned + "\" /></rules></crawlerInspectionCategory>" +
                    "</categories></fileDiscoveryConfiguration></discoveryConfiguration>");
                try
                {
                    PolicyBuilder policy = new PolicyBuilder();
                    ClassificationRule cards = policy.Classification("Card numbers",
                        policy.Tokens(TokenizationRule.SearchTypes.NumericPattern, services.Dictionary(5001, @"\d{4}[- ]?\d{4}[- ]?\d{4}[- ]?\d{4}"), 10));
                    services.AddPolicy("$$$discovery", 5, "<Settings RescanRevision=\"1\" IsToLimitLogs=\"False\" LogLimit=\"0\" />",
                        policy.Rule("Scan", cards, SecurityActions.Allow, EventActions.Log, MonitoringLevels.IncidentOnly, null, Channels.Discovery));
                    IAgentController controller = services.Load("Caltavex.DiscoveryController");
                    Assert.Equal("$$$discovery", controller.SecurityFeature);

                    services.Repository.RaisePolicyUpdated();

                    services.WaitForEvent(e => e.Id == Event.Ids.ClientDiscoveryScanEnd);
                    Event incident = services.Events.Events.Select(sent => sent.Key).Single(e => e.Id == Event.Ids.ClientAllowed);
                    Assert.Equal(Path.Combine(scanned, "card.txt"), incident[Event.Attributes.DiscoveryFilePath]);
                    Assert.Contains(services.Events.Events, sent => sent.Key.Id == Event.Ids.ClientDiscoveryScanStart);
                    controller.Stop();
                }
                finally
                {
                    File.Delete(configPath);
                }
            }
        }

        [Fact]
        public void AFileWhosePathHoldsAnAmpersandIsInspected()
        {
            string configPath = Path.Combine(AgentServices.Bin, "DiscoveryConfig.xml");
            using (AgentServices services = new AgentServices())
            {
                string scanned = Path.Combine(services.Folder, "documents");
                Directory.CreateDirectory(scanned);
                File.WriteAllText(Path.Combine(scanned, "R&D card.txt"), "Card: 4111 1111 1111 1111");
                File.WriteAllText(configPath,
                    "<discoveryConfiguration><fileDiscoveryConfiguration type=\"Caltavex.FileDiscoveryConfiguration\" defaultAction=\"None\" " +
                    "recursiveScan=\"true\" sleepBetweenIncidentsInMs=\"0\"><categories><crawlerInspectionCategory action=\"Inspect\" index=\"1\">" +
                    "<rules><matchRule matchType=\"PathExpandEnvVars\" value=\"" + scanned + "\" /></rules></crawlerInspectionCategory>" +
                    "</categories></fileDiscoveryConfiguration></discoveryConfiguration>");
                try
                {
                    PolicyBuilder policy = new PolicyBuilder();
                    ClassificationRule cards = policy.Classification("Card numbers",
                        policy.Tokens(TokenizationRule.SearchTypes.NumericPattern, services.Dictionary(5001, @"\d{4}[- ]?\d{4}[- ]?\d{4}[- ]?\d{4}"), 10));
                    services.AddPolicy("$$$discovery", 5, "<Settings RescanRevision=\"1\" IsToLimitLogs=\"False\" LogLimit=\"0\" />",
                        policy.Rule("Scan", cards, SecurityActions.Allow, EventActions.Log, MonitoringLevels.IncidentOnly, null, Channels.Discovery));
                    IAgentController controller = services.Load("Caltavex.DiscoveryController");
                    services.Repository.RaisePolicyUpdated();

                    services.WaitForEvent(e => e.Id == Event.Ids.ClientDiscoveryScanEnd);
                    Event incident = services.Events.Events.Select(sent => sent.Key).Single(e => e.Id == Event.Ids.ClientAllowed);
                    Assert.Equal(Path.Combine(scanned, "R&D card.txt"), incident[Event.Attributes.DiscoveryFilePath]);
                    controller.Stop();
                }
                finally
                {
                    File.Delete(configPath);
                }
            }
        }
    }
}
