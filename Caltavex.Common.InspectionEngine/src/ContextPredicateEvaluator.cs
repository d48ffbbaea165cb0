using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Caltavex.Common.Events.Inspector;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
    /// <summary>
    /// Evaluates a context predicate against the values a context holds for the predicate's parameter.
    /// The predicate's values are its listed items or, when it lists none, every item of its values
    /// definition (looked up in the policy repository). Each context value is compared with the items
    /// by the predicate's compare mode (Custom: each item's own mode); the conditional operator then
    /// asks that all, any or none of the context values match, or only that the parameter has a value.
    /// The context values that matched are added to the trace as item references.
    /// </summary>
    public static class ContextPredicateEvaluator
    {
        public static bool Evaluate(ContextPredicate predicate, Context context, BasePredicateTrace trace, IReadOnlyPolicyRepository repository)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }
            string parameter = predicate.ContextParameter;
            string[] contextValues = (context != null && context.Contains(parameter)) ? context[parameter] : null;
            if (contextValues == null)
            {
                contextValues = new string[0];
            }

            if (predicate.ConditionalOperator == ConditionalOperators.Exist)
            {
                return Array.Exists(contextValues, v => !string.IsNullOrEmpty(v));
            }

            int matched = 0;
            for (int i = 0; i < contextValues.Length; i++)
            {
                if (Matches_(predicate, contextValues[i], repository))
                {
                    matched++;
                    if (trace != null && context != null)
                    {
                        trace.AddItemRef(new ItemRef(context.Id, i, parameter));
                    }
                }
            }

            switch (predicate.ConditionalOperator)
            {
                case ConditionalOperators.All:
                    return contextValues.Length > 0 && matched == contextValues.Length;
                case ConditionalOperators.NoneOf:
                    return matched == 0;
                default:
                    return matched > 0;
            }
        }

        private static bool Matches_(ContextPredicate predicate, string contextValue, IReadOnlyPolicyRepository repository)
        {
            if (contextValue == null)
            {
                return false;
            }
            List<DefItem> items = predicate.Values;
            if (items == null || items.Count == 0)
            {
                if (predicate.ParameterValuesDefinition == null || repository == null || contextValue.Length == 0)
                {
                    return false;
                }
                IList<object> ids = repository.CheckValueExistsInDictionary(predicate.ParameterValuesDefinition.Id, contextValue, predicate.CompareMode);
                return ids != null && ids.Count > 0;
            }
            foreach (DefItem item in items)
            {
                CompareModes mode = predicate.CompareMode == CompareModes.Custom ? item.ComparisonMode : predicate.CompareMode;
                if (Compare(contextValue, item.Value, mode))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares a context value with a predicate value by the mode. Text comparisons ignore case;
        /// LargerThan, SmallerThan and Between ("minxmax", bounds included) compare numbers; Wildcard
        /// takes * and ?; IpRange is "from-to" (IPv4), Ip_N_Port "ip:port" and Ip_Range_N_Port "from-to:port".
        /// </summary>
        public static bool Compare(string contextValue, string value, CompareModes mode)
        {
            value = value ?? string.Empty;
            switch (mode)
            {
                case CompareModes.StartsWith:
                    return contextValue.StartsWith(value, StringComparison.OrdinalIgnoreCase);
                case CompareModes.EndsWith:
                    return contextValue.EndsWith(value, StringComparison.OrdinalIgnoreCase);
                case CompareModes.Contains:
                    return contextValue.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
                case CompareModes.LargerThan:
                    return CompareNumbers_(contextValue, value, (a, b) => a > b);
                case CompareModes.SmallerThan:
                    return CompareNumbers_(contextValue, value, (a, b) => a < b);
                case CompareModes.Between:
                    {
                        string[] bounds = value.Split('x');
                        return bounds.Length == 2 &&
                               CompareNumbers_(contextValue, bounds[0], (a, b) => a >= b) &&
                               CompareNumbers_(contextValue, bounds[1], (a, b) => a <= b);
                    }
                case CompareModes.Regex:
                    return Regex.IsMatch(contextValue, value, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                case CompareModes.Wildcard:
                    return Regex.IsMatch(contextValue, "^" + Regex.Escape(value).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
                                         RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                case CompareModes.IpRange:
                    return InIpRange_(contextValue, value);
                case CompareModes.Ip_N_Port:
                case CompareModes.Ip_Range_N_Port:
                    {
                        int valueColon = value.LastIndexOf(':');
                        int contextColon = contextValue.LastIndexOf(':');
                        if (valueColon < 0 || contextColon < 0 ||
                            value.Substring(valueColon + 1).Trim() != contextValue.Substring(contextColon + 1).Trim())
                        {
                            return false;
                        }
                        string contextIp = contextValue.Substring(0, contextColon);
                        string valueIp = value.Substring(0, valueColon);
                        return mode == CompareModes.Ip_N_Port
                            ? string.Equals(contextIp.Trim(), valueIp.Trim(), StringComparison.OrdinalIgnoreCase)
                            : InIpRange_(contextIp, valueIp);
                    }
                case CompareModes.NotEmpty:
                    return contextValue.Length > 0;
                default:
                    return string.Equals(contextValue, value, StringComparison.OrdinalIgnoreCase);
            }
        }

        private static bool CompareNumbers_(string contextValue, string value, Func<double, double, bool> compare)
        {
            double a, b;
            return double.TryParse(contextValue, NumberStyles.Float, CultureInfo.InvariantCulture, out a) &&
                   double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out b) &&
                   compare(a, b);
        }

        private static bool InIpRange_(string contextValue, string range)
        {
            string[] bounds = range.Split('-');
            ulong ip, from, to;
            if (!IpToNumber_(contextValue, out ip) || !IpToNumber_(bounds[0], out from))
            {
                return false;
            }
            if (!IpToNumber_(bounds[bounds.Length - 1], out to))
            {
                return false;
            }
            return from <= ip && ip <= to;
        }

        private static bool IpToNumber_(string text, out ulong number)
        {
            number = 0;
            IPAddress address;
            if (!IPAddress.TryParse(text.Trim(), out address) || address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
            {
                return false;
            }
            foreach (byte b in address.GetAddressBytes())
            {
                number = (number << 8) | b;
            }
            return true;
        }
    }
}
