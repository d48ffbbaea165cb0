/*
 * Reduces the security rules matched for each classification to one merged rule, and groups
 * classifications by that rule's action. ProcessRules first gives every action in ORDERED_ACTIONS
 * an empty bucket. Then, for each classification, MergeRules_ walks its rules, drops those that
 * fail IsRulePassingWhiteLists_, and folds the rest together with the two-rule MergeRules_ until
 * IsRuleFullyConfigured_ holds. Every rule evaluated leaves a RuleTrace in ListTriggeredRules,
 * whether it passed or not. Finally, SortByRestrictiveness_ removes empty buckets and orders each
 * remaining bucket by descending merged-rule priority.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Events;
using Caltavex.Common.Events.Inspector;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    public static class SecurityRuleMerger
    {
        private static readonly Tracer TRACER = TracerFactory.GetTracer(typeof(SecurityRuleMerger));

        /// <summary>
        /// Only these actions get a bucket in SecurityActionToClassification, so a merged rule with
        /// any other action would fail when ProcessRules indexes its bucket. Initialization and
        /// sorting both walk the actions in this order.
        /// </summary>
        private static readonly SecurityActions[] ORDERED_ACTIONS =
            new SecurityActions[]
            {
                SecurityActions.Classify,
                SecurityActions.ClassifyProceed,
                SecurityActions.ClassifyAbort,
                SecurityActions.Block,
                SecurityActions.Restrict,
                SecurityActions.EncryptFile,
                SecurityActions.EncryptFileProceed,
                SecurityActions.EncryptFileAbort,
                SecurityActions.Encrypt,
                SecurityActions.AskUser,
                SecurityActions.AskUserProceed,
                SecurityActions.AskUserAbort,
                SecurityActions.ReadOnly,
                SecurityActions.AllowAndShadow,
                SecurityActions.Inspect,
                SecurityActions.Allow,
                SecurityActions.NotDefined
            };

        public static void ProcessRules(IDictionary<ClassificationRule, IList<AgentDataSecurityRule>> classificationToRules, AgentIncidentInfo incidentInfo, Context context, IReadOnlyPolicyRepository dataSource)
        {
            // The capacity is one entry per classification, and the given comparer decides which
            // classification objects count as the same key.
            incidentInfo.ClassificationToMergedRule = new Dictionary<ClassificationRule, AgentDataSecurityRule>(classificationToRules.Count, new ProcessedInspectionData.ClassificationComparer());
            // This must run before the loop, because the loop adds to each merged action's bucket
            // without creating it.
            InitActionsToClassifications_(incidentInfo);

            foreach (ClassificationRule classification in classificationToRules.Keys)
            {
                TRACER.Info("ProcessRules:Merging {0} security rules for classification {1}", classificationToRules[classification].Count, classification.Name);
                AgentDataSecurityRule mergedRuled = MergeRules_(classificationToRules[classification], incidentInfo, context, dataSource);

                // Null means no rule for this classification passed the lists, so the
                // classification appears in neither map.
                if (mergedRuled != null)
                {
                    incidentInfo.ClassificationToMergedRule.Add(classification, mergedRuled);

                    // adding the classification to the list of classifications for the rule's action
                    incidentInfo.SecurityActionToClassification[mergedRuled.Action].Add(classification);
                }
            }

            // The buckets are replaced after all classifications are in, so callers only see
            // actions that hold at least one classification, each in sorted order.
            incidentInfo.SecurityActionToClassification = SortByRestrictiveness_(incidentInfo.SecurityActionToClassification, incidentInfo.ClassificationToMergedRule);
        }

        private static Dictionary<SecurityActions, List<ClassificationRule>> SortByRestrictiveness_(Dictionary<SecurityActions, List<ClassificationRule>> securityActionToClassification, Dictionary<ClassificationRule, AgentDataSecurityRule> classificationToMergedRule)
        {
            // The loop walks the array rather than the dictionary, so keys can be removed inside
            // it. Every action in the array must still be a key, which
            // InitActionsToClassifications_ ensures.
            foreach (SecurityActions action in ORDERED_ACTIONS)
            {
                IList<ClassificationRule> classificationsForAction = securityActionToClassification[action];

                if (classificationsForAction.Count == 0)
                {
                    securityActionToClassification.Remove(action);
                    continue;
                }
                securityActionToClassification[action] = SortByRestrictiveness_(classificationsForAction, classificationToMergedRule);
            }
            return securityActionToClassification;
        }

        /// <summary>
        /// Insertion sort into a new list, giving descending merged-rule priority. Each lookup
        /// needs the classification to be in classificationToMergedRule, which holds for every
        /// classification ProcessRules put in a bucket.
        /// </summary>
        private static List<ClassificationRule> SortByRestrictiveness_(IList<ClassificationRule> clrs, Dictionary<ClassificationRule, AgentDataSecurityRule> classificationToMergedRule)
        {
            List<ClassificationRule> retValue = new List<ClassificationRule>(clrs.Count);

            int i;

            foreach (ClassificationRule clr in clrs)
            {
                for (i = 0; i < retValue.Count; i++)
                {
                    // The comparison is strict, so equal priorities keep their input order. With
                    // priorities 2, 5a, 5b: 2 gives [2]; 5a beats 2 and gives [5a, 2]; 5b does not
                    // beat 5a, then beats 2, giving [5a, 5b, 2].
                    if (classificationToMergedRule[clr].Priority > classificationToMergedRule[retValue[i]].Priority)                 
                        break;                    
                }
                
                retValue.Insert(i, clr);
            }
            
            return retValue;
        }

        private static void InitActionsToClassifications_(AgentIncidentInfo incidentInfo)
        {
            incidentInfo.SecurityActionToClassification = new Dictionary<SecurityActions, List<ClassificationRule>>();

            foreach (SecurityActions action in ORDERED_ACTIONS)
            {
                incidentInfo.SecurityActionToClassification.Add(action, new List<ClassificationRule>());
            }
        }

        /// <summary>
        /// Rules are taken in the order given. The first passing rule sets the base, and later
        /// rules only fill properties that are still NotDefined.
        /// </summary>
        private static AgentDataSecurityRule MergeRules_(IEnumerable<AgentDataSecurityRule> rules, AgentIncidentInfo incidentInfo, Context context, IReadOnlyPolicyRepository dataSource)
        {
            AgentDataSecurityRule mergedRule = null;
            string policyName = string.Empty;
            RuleTrace ruleTrace;
            bool pass;
            foreach (AgentDataSecurityRule rule in rules)
            {
                // policyName holds the policy of the last merged rule. Later rules from that same
                // policy are skipped without a trace until a rule from another policy is merged.
                if (policyName == rule.PolicyName)
                    continue;

                pass = IsRulePassingWhiteLists_(rule, context, dataSource, out ruleTrace);

                // The trace is added before the pass check, so rules excluded by the lists are
                // still listed.
                incidentInfo.ListTriggeredRules.Add(ruleTrace);                

                if (!pass)
                {
                    TRACER.Info("Excluding rule {0} because of whitelist/blacklist", rule.Id.ToString());
                    continue;
                }

                mergedRule = MergeRules_(mergedRule, rule);
                policyName = rule.PolicyName;

                // Once the merge is complete, the remaining rules are neither evaluated nor
                // traced. If no rule passes, null is returned.
                if (IsRuleFullyConfigured_(mergedRule))
                    break;
            }
            return mergedRule;
        }

        /// <summary>
        /// Traces the rule's predicate and each direct child. For a complex child, each of its
        /// children is traced with result true. If any of them is a context predicate whose value
        /// definition is the application-groups repository, the rule passes at once without
        /// evaluation. Otherwise the last complex child is evaluated. Its result is written to the
        /// top-level trace and to the trace of the last direct child.
        /// </summary>
        private static bool IsRulePassingWhiteLists_(AgentDataSecurityRule rule, Context context, IReadOnlyPolicyRepository dataSource, out RuleTrace trace)
        {
            trace = new RuleTrace();
            trace.PopulateFromRule(rule);

            BasePredicateTrace currentParentTrace = PredicateTraceFactory.GetPredicateTrace(rule.Predicate);
            trace.EffectivePredicates.Add(currentParentTrace);

            // trace and evaluate whitelist and blacklist
            ComplexPredicate currentComplexPred = null;
            BasePredicateTrace currentTrace = null;

            bool appPredicateFound;
            BasePredicateTrace appTrace;

            foreach (BasePredicate child in rule.Predicate.Children)
            {
                currentTrace = PredicateTraceFactory.GetPredicateTrace(child);
                trace.EffectivePredicates.Add(currentTrace);

                if (child.Type == PredicateTypes.Complex)
                {
                    appPredicateFound = false;
                    foreach (BasePredicate app in ((ComplexPredicate)child).Children)
                    {
                        appTrace = PredicateTraceFactory.GetPredicateTrace(app);
                        appTrace.EvaluationResult = true;
                        trace.EffectivePredicates.Add(appTrace);
                        if (app.Type == PredicateTypes.Context && ((ContextPredicate)app).ParameterValuesDefinition != null &&
                            DlpPolicyUtils.CompareIds(((ContextPredicate)app).ParameterValuesDefinition.Id, ReservedDefinitions.ApplicationGroupsRepository))
                        {
                            appPredicateFound = true;
                        }
                    }

                    if (appPredicateFound)
                        return true;

                    // Each later complex child overwrites this one, so when there are several,
                    // only the last is evaluated.
                    currentComplexPred = child as ComplexPredicate;
                }
            }
            // no whitelist predicates
            bool evaluationResult = EvaluateComplexPredicate_(currentComplexPred, trace, context, dataSource);
            currentParentTrace.EvaluationResult = evaluationResult;
            currentTrace.EvaluationResult = evaluationResult;

            return evaluationResult;
        }

        /// <summary>
        /// Evaluates the children in order, recursing into nested complex predicates, and stops as
        /// soon as the operator decides the result.
        /// </summary>
        private static bool EvaluateComplexPredicate_(ComplexPredicate complexPred, RuleTrace trace, Context context, IReadOnlyPolicyRepository dataSource)
        {
            if (complexPred == null) return true;

            // An empty complex predicate counts as false, whatever its operator.
            if (complexPred.Children.Count == 0)
                return false;

            bool res = false;            

            // tracing the rest of the children - no whitelist handling
            BasePredicateTrace currentTrace;

            foreach (BasePredicate child in complexPred.Children)
            {
                currentTrace = PredicateTraceFactory.GetPredicateTrace(child);
                trace.EffectivePredicates.Add(currentTrace);

                if (child.Type == PredicateTypes.Context)
                {
                    res = EvaluateBasicContextPredicate_(child as ContextPredicate, currentTrace, context, dataSource);
                        
                    currentTrace.EvaluationResult = res;
                    

                }
                else if (child.Type == PredicateTypes.Complex)
                {
                    res = EvaluateComplexPredicate_(child as ComplexPredicate, trace, context, dataSource);
                }
                else
                {
                    // Debug builds stop at the assertion. Nothing in this class catches the
                    // exception, so it leaves ProcessRules.
                    Debug.Assert(false);
                    throw new ArgumentException("The evaluated rule contains invalid types of predicates");
                }

                // Example: OR over [false, true, false] returns true at the second child, and the
                // third child is neither evaluated nor traced. NOT looks only at the first child.
                if (complexPred.Operator == PredicateOps.AND && res == false)
                    return false;
                if (complexPred.Operator == PredicateOps.OR && res)
                    return true;
                if (complexPred.Operator == PredicateOps.NOT)
                    return !res;
            }
            // This is reached only without a short cut: AND with all true gives true, OR with all
            // false gives false, and any other operator gives the last child's result.
            return res;
        }

        private static bool EvaluateBasicContextPredicate_(ContextPredicate contextPredicate, BasePredicateTrace trace, Context context, IReadOnlyPolicyRepository dataSource)
        {
            return ContextPredicateEvaluator.Evaluate(contextPredicate, context, trace, dataSource);
        }

        // merging provides following values for properties: action, monitoring level, data label, event action 
        // 2 rules are merged for each file with the same classification
        // data label and event action should not be taken from each rule, but choose from the most restrictive
        private static AgentDataSecurityRule MergeRules_(AgentDataSecurityRule merged, AgentDataSecurityRule rule)
        {
            // currently, predicate is ignored in that aspect

            if (merged == null)
                return rule;

            // Changes a copy of the earlier rule, or of the new rule when the earlier one had no
            // action, so the repository's rule objects keep their own values.
            AgentDataSecurityRule mergedRule = merged;

            // This is reached only from the second merged rule on, because the first is returned
            // as it is, not copied. The action comes only from the chosen base: the earlier rule's
            // action, unless that is NotDefined and the new rule's is defined.
            if (merged.Action == SecurityActions.NotDefined && rule.Action != SecurityActions.NotDefined)
                mergedRule = rule;
            mergedRule = CopyRule_(mergedRule);

            // Each property keeps the first value that is not the default (NotDefined).
            mergedRule.EventAction = merged.EventAction != EventActions.NotDefined ? merged.EventAction : rule.EventAction;            
            // Example: merged {Action NotDefined, EventAction X, MonitoringLevel NotDefined} with
            // rule {Action Block, EventAction Y, MonitoringLevel Shadow} gives a copy of the rule
            // with Block, X and Shadow.
            mergedRule.MonitoringLevel = merged.MonitoringLevel != MonitoringLevels.NotDefined ? merged.MonitoringLevel : rule.MonitoringLevel;
            mergedRule.DataLabel = merged.DataLabel != DataLabeling.NotDefined ? merged.DataLabel : rule.DataLabel;

            return mergedRule;
        }

        /// <summary>
        /// A copy with its own def item, keeping the rule's id, priority and whitelist flag.
        /// </summary>
        private static AgentDataSecurityRule CopyRule_(AgentDataSecurityRule rule)
        {
            AgentDataSecurityRule copy = new AgentDataSecurityRule((DefItem)rule.ToDefItem().Clone(true));
            copy.Priority = rule.Priority;
            copy.IsWhitelistRule = rule.IsWhitelistRule;
            return copy;
        }

        /// <summary>
        /// A merged rule is complete once it has an action, an event action and a monitoring level
        /// that are defined. The data label is not checked.
        /// </summary>
        private static bool IsRuleFullyConfigured_(AgentDataSecurityRule rule)
        {
            if (rule.Action == SecurityActions.NotDefined)
                return false;

            return ((rule.EventAction != EventActions.NotDefined) &&
                    (rule.MonitoringLevel != MonitoringLevels.NotDefined));
        }
    }
}
