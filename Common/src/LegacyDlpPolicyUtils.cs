/*
 * Determines which channel a DataSecurityRule applies to by looking for a context predicate on the
 * Channel parameter inside the rule's ComplexPredicate. GetRelatedValue scans only the top-level
 * children and requires an Equals comparison with exactly one value. GetRelatedChannel turns that
 * value into a Channels member or into ApplicationGroup, and FindChannelSecurityRuleFromDefinition
 * uses it to pick a rule out of a definition's added items. GetSecurityRuleChannel instead walks
 * nested complex predicates depth-first, takes the first Channel predicate without checking its
 * mode or value count, and reports absence as null rather than an exception.
 */
using System;

using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.Exceptions;
using ContextParameters = Caltavex.ContextParameters_344;

namespace Caltavex
{
    public class LegacyDlpPolicyUtils
    {
        [ThrowsAttribute(typeof(ArgumentException), "SecurityRule must have ComplexPredicate")]
        [ThrowsAttribute(typeof(ArgumentException), "SecurityRule must have ContextPredicate")]
        [ThrowsAttribute(typeof(ArgumentException), "No Channel has been found at the DataSecurityRule")]
        public static Channels GetRelatedChannel(DataSecurityRule securityRule)
        {
            string id;
            return GetRelatedChannel(securityRule, out id);
        }

        [ThrowsAttribute(typeof(ArgumentException), "No Channel has been found at the DataSecurityRule")]
        [ThrowsAttribute(typeof(ArgumentException), "SecurityRule must have ComplexPredicate")]
        [ThrowsAttribute(typeof(ArgumentException), "SecurityRule must have ContextPredicate")]
        public static Channels GetRelatedChannel(DataSecurityRule securityRule, out string relatedValue)
        {
            ReservedDefinitions reservedDefinistion;

            relatedValue = GetRelatedValue(securityRule, out reservedDefinistion);

            if (reservedDefinistion == ReservedDefinitions.Channels)
            {
                // For the Channels definition the value id is numeric text; for example, "8" is
                // converted to 8 and cast to Channels, while non-numeric text makes
                // Convert.ToUInt64 throw FormatException. For an application group, relatedValue
                // stays the group's id.
                return (Channels)Convert.ToUInt64(relatedValue);
            }
            else if (reservedDefinistion == ReservedDefinitions.ApplicationGroupsRepository)
            {
                return Channels.ApplicationGroup;
            }
		    else
		    {
			    throw new ArgumentException("No Channel has been found at the DataSecurityRule", "DataSecurityRule");
		    }
        }

        public static string GetRelatedValue(DataSecurityRule securityRule, out ReservedDefinitions reservedDefinistion)
        {
            //finding the channel

            if (securityRule.Predicate == null)
            {
                throw new ArgumentException("SecurityRule must have ComplexPredicate", "DataSecurityRule");
            }

            if (securityRule.Predicate.Children.Count == 0)
            {
                throw new ArgumentException("SecurityRule must have ContextPredicate", "DataSecurityRule");
            }

            // Each context predicate met overwrites reservedDefinistion, so on return it belongs
            // to the predicate whose value is returned. A context predicate whose definition id
            // does not parse as a ReservedDefinitions member stops the search with an exception,
            // even if a later child would match. Enum.Parse also accepts numeric text here.
            foreach (BasePredicate basePredicate in securityRule.Predicate.Children)
            {
                if (basePredicate.Type == PredicateTypes.Context)
                {
                    ContextPredicate contextPredicate = (ContextPredicate)basePredicate;

                    try
                    {
                        reservedDefinistion = (ReservedDefinitions)Enum.Parse(typeof(ReservedDefinitions), contextPredicate.ParameterValuesDefinition.Id.ToString());
                    }
                    catch
                    {
                        throw new ArgumentException("No proper Contex Predicate has been found at the DataSecurityRule", "DataSecurityRule");
                    }

                    // Unlike the definition id, ContextParameter text that names no
                    // ContextParameters member is not caught, so Enum.Parse's ArgumentException
                    // propagates as is.
                    ContextParameters parameter = (ContextParameters)Enum.Parse(typeof(ContextParameters), contextPredicate.ContextParameter);
                    if (parameter == ContextParameters.Channel 
                        && contextPredicate.CompareMode == CompareModes.Equals
                        && contextPredicate.Values != null
                        && contextPredicate.Values.Count == 1)
                    {
                        return contextPredicate.Values[0].Id.ToString();
                    }
                }
            }
            throw new ArgumentException("No proper Contex Predicate has been found at the DataSecurityRule", "DataSecurityRule");
        }

        public static Channels? GetSecurityRuleChannel(DataSecurityRule rule, out object appGroupId)
        {
            return GetComplexPredicateChannel_(rule.Predicate, out appGroupId);
        }

        /// <summary>
        /// The search is depth-first. A context predicate on Channel returns at once, other context
        /// predicates are skipped, and a nested ComplexPredicate is searched recursively, with its
        /// result used only when it has a value. appGroupId is reset to null on entry and set only
        /// in the application-group case.
        /// </summary>
        private static Channels? GetComplexPredicateChannel_(ComplexPredicate pred, out object appGroupId)
        {
            appGroupId = null;

            foreach (BasePredicate basePredicate in pred.Children)
            {
                if (basePredicate.Type == PredicateTypes.Context)
                {
                    ContextPredicate contextPredicate = basePredicate as ContextPredicate;

                    ContextParameters parameter =
                            (ContextParameters)Enum.Parse(typeof(ContextParameters), contextPredicate.ContextParameter);

                    if (parameter != ContextParameters.Channel)
                    {
                        continue;
                    }

                    Channels channel;
                    // Here the channel comes from the first value's Value text parsed as a
                    // Channels name, not from its Id as in GetRelatedChannel. Any other definition
                    // is taken as an application group whose id is the first value's Id.
                    if (DlpPolicyUtils.CompareIds(contextPredicate.ParameterValuesDefinition.Id, ReservedDefinitions.Channels))
                    {
                        channel = (Channels)Enum.Parse(
                            typeof(Channels), contextPredicate.Values[0].Value);
                    }
                    else
                    {
                        channel = Channels.ApplicationGroup;
                        appGroupId = contextPredicate.Values[0].Id;
                    }

                    return channel;
                }
                else if (basePredicate.Type == PredicateTypes.Complex)
                {
                    Channels? channel = GetComplexPredicateChannel_(basePredicate as ComplexPredicate, out appGroupId);
                    if (channel.HasValue)
                    {
                        return channel;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first added item whose rule resolves to the given channel, or null. An item
        /// without a proper channel predicate makes GetRelatedChannel throw, which ends the whole
        /// search.
        /// </summary>
        public static DataSecurityRule FindChannelSecurityRuleFromDefinition(
            PolicyDefinition securityRuleDefinition, Channels channel)
        {
            foreach (DefItem item in securityRuleDefinition.ModificationsDescriptor.AddedItems)
            {
                DataSecurityRule securityRule = new DataSecurityRule(item);

                Channels ruleChannel = GetRelatedChannel(securityRule);
                if (ruleChannel == channel)
                {
                    return securityRule;
                }
            }

            return null;
        }
    }
}
