/*
 * Finds numeric patterns in a batch of raw inputs and returns one flat list of matches. A single
 * tokenizer and matcher are built per Search call and reused for every input. Each RawInfo is read
 * from its files when it has any, otherwise from its text. Each file or text is scanned in turn
 * with SetFileToTokenize or SetTextToTokenize. Within one scan, repeated hits of the same pattern
 * and string become one MatchedItem that collects every location.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Caltavex.Common.Events.Inspector;
using Caltavex.Common.InspectorEntities;
using Caltavex.Utils;
using Caltavex.Utils.TextExtraction;

namespace Caltavex
{
    public class SpNumericPattern : IUnifiedSearchProvider
    {
        public IList<MatchedItem> Search(RawInfo[] arrRi, ICollection<IPattern> words)
        {
            var matchedItems = new List<MatchedItem>();

            // The tokenizer is disposed when this block ends, which is after the list has been
            // filled and returned.
            using (var tokenizer = new CBCTokenizer(CBCTokenizer.TokenTypes.ALL_TYPES, 4096))
            {
                IMatcher matcher = new NumericDFAMatcher(tokenizer);
                // Patterns are set once and apply to every input in arrRi.
                matcher.SetPatterns(words);

                foreach (var ri in arrRi)
                {
                    SearchMatches_(ri, matchedItems, matcher, tokenizer);
                }

                return matchedItems;
            }
        }

        private void SearchMatches_(RawInfo ri, List<MatchedItem> matchedItems, IMatcher matcher, CBCTokenizer tokenizer)
        {
            // File contents take priority: an input with at least one entry in TextBytesList is
            // never searched through its text.
            if (ri.TextBytesList != null && ri.TextBytesList.Count > 0)
            {
                SearchInFiles_(ri, matchedItems, matcher, tokenizer);
            }
            else if (ri.HasText)
            {
                SearchInText_(ri, matchedItems, matcher, tokenizer);
            }
        }

        private void SearchInText_(RawInfo ri, List<MatchedItem> matchedItems, IMatcher matcher, CBCTokenizer tokenizer)
        {
            string text = ri.GetText();
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            tokenizer.SetTextToTokenize(text);

            ScanInnerFile_(matcher, matchedItems, tokenizer, ri.Context.Id);
        }

        private void SearchInFiles_(RawInfo ri, List<MatchedItem> matchedItems, IMatcher matcher, CBCTokenizer tokenizer)
        {
            foreach (RawBytes file in ri.TextBytesList)
            {
                // Entries without a path are skipped, not treated as errors.
                if (string.IsNullOrEmpty(file.FilePath))
                {
                    continue;
                }

                tokenizer.SetFileToTokenize(file.FilePath, file.Encoding);

                ScanInnerFile_(matcher, matchedItems, tokenizer, ri.Context.Id);
            }
        }

        private void ScanInnerFile_(IMatcher matcher, List<MatchedItem> matchedItems, CBCTokenizer tokenizer, int dataItemId)
        {
            // Built fresh for each scan, so merging covers only one file or text. The same number
            // found in two files gives two separate MatchedItems.
            var patternMatchedItems = new Dictionary<IPattern, Dictionary<String, MatchedItem>>();

            IMatch match;

            while((match = matcher.GetNextMatch()) != null)
            {
                var matchStr = match.ToString();

                foreach (IPattern pattern in match.Patterns)
                {
                    // Uses 'as' without a null check, so a pattern that is not a TokenPatternData
                    // fails with NullReferenceException at the constructor below.
                    var tokenPattern = pattern as TokenPatternData;

                    Dictionary<string, MatchedItem> matches;
                    if (!patternMatchedItems.TryGetValue(pattern, out matches))
                    {
                        matches = new Dictionary<String, MatchedItem>();
                        patternMatchedItems.Add(pattern, matches);
                    }

                    MatchedItem item;
                    if (!matches.TryGetValue(matchStr, out item))
                    {
                        // Length and PublicInfo come from the first occurrence. PublicInfo must
                        // convert to int, or Convert.ToInt32 throws.
                        item = new MatchedItem(tokenPattern.ItemId, Convert.ToInt32(tokenPattern.PublicInfo), pattern, dataItemId, matchStr, match.Length, new int[0]);
                        matches.Add(matchStr, item);
                    }         
               
                    // Called for every occurrence. For example, "1234" matched by one pattern at
                    // indices 10 and 50 gives one item with locations 10 and 50.
                    item.AddLocation(match.GlobalIndex);

                }
            }

            foreach (var pattern in patternMatchedItems.Values)
            {
                // Items from all patterns are appended to the shared list that Search returns.
                matchedItems.AddRange(pattern.Values);
            }
            
        }
    }
}
