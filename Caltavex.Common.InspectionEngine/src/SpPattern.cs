/*
 * Runs every pattern's regular expression over the text of each RawInfo and records one
 * MatchedItem per regex match. Results come in input order: by RawInfo, then by pattern, then by
 * match position.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Caltavex.Utils.TextExtraction;

namespace Caltavex
{
    using Common.Events.Inspector;
    using Common.InspectorEntities;
    using Utils.Trace;

    public class SpPattern : IUnifiedSearchProvider
    {
        #region Implementation of IUnifiedSearchProvider

        /// <summary>
        /// Search a list of patterns in RawInfo entities
        /// </summary>
        /// <param name="arrRi">list of RawInfo items</param>
        /// <param name="patterns">List of patterns to match</param>
        /// <returns>List of matched items</returns>
        public IList<MatchedItem> Search(RawInfo[] arrRi, ICollection<IPattern> patterns)
        {
            var matchedItems = new List<MatchedItem>();
            string txt;
            foreach (var ri in arrRi)
            {
                txt = ri.GetText();
                // Null or empty text is skipped, so that item yields no matches.
                if (!string.IsNullOrEmpty(txt))
                {
                    foreach (var pattern in patterns)
                        Search_(txt, matchedItems, pattern, ri.Context.Id);
                }
            }
            return matchedItems;
        }

        private static void Search_(string text, List<MatchedItem> matchedItems, IPattern pattern, int dataItemId)
        {
            // Throws ArgumentException if the pattern string is not a valid regular expression.
            var matches = Regex.Matches(text, pattern.Pattern);
            if (matches.Count == 0)
                return;

            // The cast happens only after at least one match, and throws InvalidCastException if
            // the pattern is not TokenPatternData.
            var tokenRule = (TokenPatternData)pattern;
            MatchedItem matchedItem;

            foreach (Match match in matches)
            {
                // Each match gives a single offset, its start index, along with its value and
                // length; PublicInfo is converted to an int for the item.
                matchedItem = new MatchedItem(tokenRule.ItemId, Convert.ToInt32(tokenRule.PublicInfo),
                                              (IPattern)tokenRule, dataItemId, match.Value, match.Length, new[] { match.Index });
                matchedItems.Add(matchedItem);
            }
        }

        #endregion
    }
}
