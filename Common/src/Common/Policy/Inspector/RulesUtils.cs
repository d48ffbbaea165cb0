using System;

namespace Caltavex.Common.Policy.Inspector
{
    /// <summary>Questions asked of security rules.</summary>
    public static class RulesUtils
    {
        /// <summary>
        /// The channel a rule applies to: the first value of the first Channel context predicate among
        /// its predicate's children; Unrecognized when it has none.
        /// </summary>
        public static Channels GetRelatedChannel(DataSecurityRule rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }
            if (rule.Predicate != null)
            {
                foreach (BasePredicate predicate in rule.Predicate.Children)
                {
                    ContextPredicate context = predicate as ContextPredicate;
                    if (context != null && context.ContextParameter == ContextParameters.ClassificationParams.Channel &&
                        context.Values != null && context.Values.Count > 0)
                    {
                        return (Channels)Enum.Parse(typeof(Channels), context.Values[0].Value);
                    }
                }
            }
            return Channels.Unrecognized;
        }

        /// <summary>
        /// The complex child of the rule's predicate (looked for inside a multi-condition child too)
        /// that is tagged as the whitelist condition and selects the listed values, that is whose
        /// operator is not NOT; null when the rule has none.
        /// </summary>
        public static ComplexPredicate GetBlacklistComplexPredicate(DataSecurityRule rule)
        {
            return rule == null ? null : GetBlacklistComplexPredicate_(rule.Predicate);
        }

        private static ComplexPredicate GetBlacklistComplexPredicate_(ComplexPredicate header)
        {
            if (header == null)
            {
                return null;
            }
            foreach (BasePredicate child in header.Children)
            {
                ComplexPredicate complex = child as ComplexPredicate;
                if (complex == null)
                {
                    continue;
                }
                if (complex.Tag == PredicateTagValues.MultiCondition.ToString())
                {
                    return GetBlacklistComplexPredicate_(complex);
                }
                if (complex.Tag == PredicateTagValues.WhitelistCondition.ToString())
                {
                    return complex.Operator == PredicateOps.NOT ? null : complex;
                }
            }
            return null;
        }
    }
}
