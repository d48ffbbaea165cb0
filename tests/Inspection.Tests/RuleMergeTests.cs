using System.Collections.Generic;
using System.Linq;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Events.Inspector;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Xunit;

namespace Caltavex.Tests
{
    public class RuleMergeTests
    {
        [Fact]
        public void RulesOfAClassificationMergeInOrderAndActionsAreOrderedByRestrictiveness()
        {
            PolicyBuilder policy = new PolicyBuilder();
            ClassificationRule secret = policy.Classification("Secret");
            ClassificationRule internalData = policy.Classification("Internal");

            AgentDataSecurityRule logOnly = policy.Rule("P1", secret, SecurityActions.NotDefined, EventActions.Log, MonitoringLevels.NotDefined);
            AgentDataSecurityRule samePolicy = policy.Rule("P1", secret, SecurityActions.Allow, EventActions.Alert, MonitoringLevels.Shadow);
            AgentDataSecurityRule block = policy.Rule("P2", secret, SecurityActions.Block, EventActions.Alert, MonitoringLevels.IncidentOnly);
            AgentDataSecurityRule notReached = policy.Rule("P3", secret, SecurityActions.Encrypt, EventActions.Alert, MonitoringLevels.Shadow);
            AgentDataSecurityRule partnersOnly = policy.Rule("P0", internalData, SecurityActions.Block, EventActions.Alert, MonitoringLevels.Shadow,
                                                             policy.ContextIs("Destination", "partner.example"));
            AgentDataSecurityRule allow = policy.Rule("P1", internalData, SecurityActions.Allow, EventActions.Ignore, MonitoringLevels.NotDefined);

            var rules = new Dictionary<ClassificationRule, IList<AgentDataSecurityRule>>
            {
                { internalData, new List<AgentDataSecurityRule> { partnersOnly, allow } },
                { secret, new List<AgentDataSecurityRule> { logOnly, samePolicy, block, notReached } }
            };
            AgentIncidentInfo incident = new AgentIncidentInfo(new InspectionStatus(), new List<ItemData>(), new Context.IDGenerator(), true);
            Context context = new Context();
            context.AddInfo("Destination", "other.example", true);

            SecurityRuleMerger.ProcessRules(rules, incident, context, null);

            // the first rule's event action stays; the action and level come from the next policy's rule
            AgentDataSecurityRule merged = incident.ClassificationToMergedRule[secret];
            Assert.Equal(SecurityActions.Block, merged.Action);
            Assert.Equal(EventActions.Log, merged.EventAction);
            Assert.Equal(MonitoringLevels.IncidentOnly, merged.MonitoringLevel);
            // the policy's own rule keeps its event action for the next incident
            Assert.Equal(EventActions.Alert, block.EventAction);
            // the whitelisted rule does not hold for this destination
            Assert.Same(allow, incident.ClassificationToMergedRule[internalData]);
            Assert.Equal(new[] { SecurityActions.Block, SecurityActions.Allow }, incident.SecurityActionToClassification.Keys.ToArray());
            // every rule looked at is traced; a rule of the policy just merged and the rules after a complete merge are not
            Assert.Equal(4, incident.ListTriggeredRules.Count);

            // for a partner the whitelisted rule holds and blocks
            context.AddInfo("Destination", "partner.example", true);
            SecurityRuleMerger.ProcessRules(rules, incident, context, null);
            Assert.Same(partnersOnly, incident.ClassificationToMergedRule[internalData]);
        }

        [Fact]
        public void APredicateUsedTwiceInAClassificationIsEvaluatedOnce()
        {
            PolicyBuilder policy = new PolicyBuilder();
            PolicyDefinition words = PolicyDefinition.CreateDefinition("<definition name=\"Words\" revision=\"0\" />", 5002, false);
            TokenPredicate secret = policy.Tokens(TokenizationRule.SearchTypes.Keywords, words, 1);
            ClassificationRule twice = policy.Classification("Twice", secret, secret);
            int calls = 0;

            ClassificationTreeWalker walker = new ClassificationTreeWalker(twice, new Dictionary<string, bool?>(), new List<BasePredicateTrace>(),
                                                                           predicate => ++calls > 0);

            Assert.True(walker.RunEvaluation());
            Assert.Equal(1, calls);
        }
    }
}
