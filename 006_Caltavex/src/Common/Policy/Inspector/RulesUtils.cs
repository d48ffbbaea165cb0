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
    }
}
