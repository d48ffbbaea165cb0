using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex.Tests
{
    /// <summary>Builds the policy objects the engine reads: classifications, predicates and security rules.</summary>
    internal class PolicyBuilder
    {
        private long nextId_ = 1000;

        public readonly PolicyDefinition Rules = Definition(ReservedDefinitions.DataSecurityRules);
        public readonly PolicyDefinition Classifications = Definition(ReservedDefinitions.ClassificationRules);
        public readonly PolicyDefinition Complex = Definition(ReservedDefinitions.ComplexPredicates);
        public readonly PolicyDefinition Tags = Definition(ReservedDefinitions.TagPredicates);
        public readonly PolicyDefinition Contexts = Definition(ReservedDefinitions.ContextPredicates);
        public readonly PolicyDefinition Destinations = Definition(ReservedDefinitions.EmailDestinationsRepository);
        public readonly PolicyDefinition ChannelList = Definition(ReservedDefinitions.Channels);
        public readonly PolicyDefinition TokenRules = Definition(ReservedDefinitions.TokenizationRules);
        public readonly PolicyDefinition TokenPredicates = Definition(ReservedDefinitions.TokenPredicates);

        public static PolicyDefinition Definition(ReservedDefinitions id)
        {
            return PolicyDefinition.CreateDefinition("<definition name=\"" + id + "\" revision=\"0\" />", (ulong)id, true);
        }

        public ClassificationRule Classification(string name, params BasePredicate[] predicates)
        {
            ComplexPredicate predicate = new ComplexPredicate(Complex);
            predicate.Operator = PredicateOps.AND;
            foreach (BasePredicate child in predicates)
            {
                predicate.Children.Add(child);
            }
            ClassificationRule template = new ClassificationRule(Classifications);
            template.Name = name;
            template.Tag = name;
            // every predicate of a policy has an id of its own; the engine caches results by id
            template.Predicate = new ComplexPredicate(DefItem.CreateDefItem(nextId_++, predicate.ToDefItem(), Complex, false));
            return new ClassificationRule(DefItem.CreateDefItem(nextId_++, template.ToDefItem(), Classifications, false));
        }

        /// <summary>A rule on the classification; with a whitelist, the rule holds only for contexts whose parameter has one of its values.</summary>
        public AgentDataSecurityRule Rule(string policy, ClassificationRule classification, SecurityActions action,
                                          EventActions events, MonitoringLevels monitoring, ContextPredicate whitelist = null,
                                          Channels? channel = null)
        {
            TagPredicate tag = new TagPredicate(Tags);
            tag.Rule = classification;
            ComplexPredicate predicate = new ComplexPredicate(Complex);
            predicate.Children.Add(tag);
            if (channel.HasValue)
            {
                ContextPredicate onChannel = new ContextPredicate(Contexts);
                onChannel.ContextParameter = "Channel";
                onChannel.ParameterValuesDefinition = ChannelList;
                onChannel.Values.Add(DefItem.CreateDefItem((long)channel.Value, channel.Value.ToString(), "", "", ChannelList, false));
                predicate.Children.Add(onChannel);
            }
            if (whitelist != null)
            {
                ComplexPredicate list = new ComplexPredicate(Complex);
                list.Operator = PredicateOps.AND;
                list.Children.Add(whitelist);
                predicate.Children.Add(list);
            }
            DataSecurityRule template = new DataSecurityRule(Rules);
            template.Predicate = predicate;
            template.Action = action;
            template.EventAction = events;
            template.MonitoringLevel = monitoring;
            template.PolicyName = policy;
            return new AgentDataSecurityRule(DefItem.CreateDefItem(nextId_++, template.ToDefItem(), Rules, false));
        }

        /// <summary>A token predicate over one dictionary, true once the matches weigh minWeight.</summary>
        public TokenPredicate Tokens(TokenizationRule.SearchTypes searchType, PolicyDefinition dictionary, int minWeight,
                                     TokenizationRule.TokenVerifier verifier = null)
        {
            TokenizationRule rule = new TokenizationRule(TokenRules);
            rule.SearchType = searchType;
            rule.AddDictionary(dictionary);
            rule.TokenVerifer = verifier;
            TokenPredicate predicate = new TokenPredicate(TokenPredicates);
            predicate.TokenRule = new TokenizationRule(DefItem.CreateDefItem(nextId_++, rule.ToDefItem(), TokenRules, false));
            predicate.MinWeight = minWeight;
            return new TokenPredicate(DefItem.CreateDefItem(nextId_++, predicate.ToDefItem(), TokenPredicates, false));
        }

        public ContextPredicate ContextIs(string parameter, string value)
        {
            ContextPredicate predicate = new ContextPredicate(Contexts);
            predicate.ContextParameter = parameter;
            predicate.ParameterValuesDefinition = Destinations;
            predicate.ConditionalOperator = ConditionalOperators.AnyOf;
            predicate.CompareMode = CompareModes.Equals;
            predicate.Values.Add(DefItem.CreateDefItem(nextId_++, value, "", "", Destinations, false));
            return predicate;
        }
    }
}
