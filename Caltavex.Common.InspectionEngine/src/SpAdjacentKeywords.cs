/*
 * Finds keywords from two token dictionaries that occur within a set number of tokens of each
 * other in the text of raw info items. Search picks the smaller dictionary for the centre keyword
 * and the larger for neighbours, and sizes a sliding FIFO window from the "Distance" argument.
 * Each item is scanned from its text files or, failing that, from its in-memory text.
 * ScanInnerFile_ pushes tokens through the window and then pads it with nulls, so the last tokens
 * also reach the middle slot. CheckMiddleToken_ records one MatchedItem for the middle keyword and
 * one for each neighbour found.
 */
using System;
using System.Collections.Generic;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Collections;
using Caltavex.Utils.TextExtraction;


namespace Caltavex
{
    public class SpAdjacentKeywords
    {
        /// <summary>
        /// Holds one token from the tokenizer: its text, position and length. A length of 0 makes
        /// the token ignored in match checks.
        /// </summary>
        private class Token_
        {
            private int location_;
            private int length_;
            private string word_ = string.Empty;

            public Token_(string word, int location, int length)
            {
                word_ = word;
                location_ = location;
                length_ = length;
            }

            public string Word
            {
                get { return word_; }
            }

            public int Location
            {
                get { return location_; }
            }

            public int Length
            {
                get { return length_; }
            }
        }

        /// <summary>
        /// All matches from every item are collected into one list. One window buffer is shared
        /// across items and is cleared before each file or text.
        /// </summary>
        public IList<Caltavex.Common.Events.Inspector.MatchedItem> Search(RawInfo[] arrRi, SearchInstruction si, TokenDictionary firstDict, TokenDictionary secondDict)
        {
            ArgumentGuard.NotNull(firstDict, "firstDict");
            ArgumentGuard.NotNull(secondDict, "secondDict");

            List<Caltavex.Common.Events.Inspector.MatchedItem> matchedItems = new List<Caltavex.Common.Events.Inspector.MatchedItem>(); //Out
            int distance = ExtractDistance_(si);
            TokenDictionary smallerDictionary = firstDict;
            TokenDictionary largerDictionary = secondDict;
            // Only words in the smaller dictionary can be the centre keyword, and only words in
            // the larger can be neighbours. When both counts are equal, firstDict stays the centre
            // dictionary.
            if (smallerDictionary.Count > largerDictionary.Count)
            {
                ListUtils.Swap(ref smallerDictionary, ref largerDictionary);
            }
            // A window of 2*distance+3 slots has a centre slot with distance+1 slots on each side.
            // For example, distance 1 gives 5 slots with the centre at index 2, so tokens up to
            // two positions away on either side count as neighbours.
            FifoBuffer<Token_> buffer = new FifoBuffer<Token_>((2 * distance) + 3);
            foreach (var ri in arrRi)
            {
                SearchMatches_(ri, matchedItems, smallerDictionary, largerDictionary, buffer);
            }
            return matchedItems;
        }

        private void SearchMatches_(RawInfo ri, List<Caltavex.Common.Events.Inspector.MatchedItem> matchedItems, TokenDictionary smallerDictionary, TokenDictionary largerDictionary, FifoBuffer<Token_> buffer)
        {
            // A new tokenizer is created for each item and reused for each of its files.
            CBCTokenizer tokenizer = new CBCTokenizer(CBCTokenizer.TokenTypes.General, 1048576);
            int bufferMiddle = buffer.Size / 2;
            // Files take precedence: when an item has any text files, its in-memory text is not
            // scanned.
            if (ri.TextBytesList != null && ri.TextBytesList.Count > 0)
            {
                ScanFiles_(ri, matchedItems, smallerDictionary, largerDictionary, buffer, tokenizer, bufferMiddle);
            }
            else if (ri.HasText)
            {
                ScanText_(ri, matchedItems, smallerDictionary, largerDictionary, buffer, tokenizer, bufferMiddle);
            }
        }

        private void ScanText_(RawInfo ri, List<Caltavex.Common.Events.Inspector.MatchedItem> matchedItems, TokenDictionary smallerDictionary, TokenDictionary largerDictionary, FifoBuffer<Token_> buffer, CBCTokenizer tokenizer, int bufferMiddle)
        {
            var text = ri.GetText();
            if (String.IsNullOrEmpty(text)) return;
            tokenizer.SetTextToTokenize(text);
            ScanInnerFile_(smallerDictionary, largerDictionary, buffer, bufferMiddle, matchedItems, tokenizer, ri.Context.Id);
        }

        private void ScanFiles_(RawInfo ri, List<Caltavex.Common.Events.Inspector.MatchedItem> matchedItems, TokenDictionary smallerDictionary, TokenDictionary largerDictionary, FifoBuffer<Token_> buffer, CBCTokenizer tokenizer, int bufferMiddle)
        {
            foreach (var file in ri.TextBytesList)
            {
                // A file with an empty path is skipped; the remaining files of this item are still scanned.
                if (String.IsNullOrEmpty(file.FilePath)) continue;
                tokenizer.SetFileToTokenize(file.FilePath, file.Encoding);
                ScanInnerFile_(smallerDictionary, largerDictionary, buffer, bufferMiddle, matchedItems, tokenizer, ri.Context.Id);
            }
        }

        private void ScanInnerFile_(TokenDictionary smallerDictionary, TokenDictionary largerDictionary, FifoBuffer<Token_> buffer, int bufferMiddle, List<Caltavex.Common.Events.Inspector.MatchedItem> matchedItems, CBCTokenizer tokenizer, int dataItemId)
        {
            // Clearing keeps tokens from the previous file or text from becoming neighbours here.
            buffer.Clear();
            string word;
            int length, location;
            int tokensAdded = 0;
            bool tokenizerReachedEnd = false;
            // Each token or padding null added shifts the window one step, followed by one middle
            // check. After the last token, bufferMiddle nulls are added; with a centre at index 2,
            // two nulls move the final tokens through the centre before the method returns.
            while (true)
            {
                if (!tokenizerReachedEnd)
                {
                    if (!tokenizer.GetNextToken(out word, out length, out location))
                    { 
                        tokenizerReachedEnd = true;
                        continue; // We don't add more tokens but we want to check for matches with the bufferMiddle token either way
                    }

                    buffer.Add(new Token_(word, location, length));
                }
                else
                {
                    //The tokenizer has reached its end so we're simply attempting to go over the rest of the tokens in the buffer 
                    //We add null tokens so we can search for matches with the bufferMiddle token
                    if (tokensAdded++ >= bufferMiddle) return;
                    buffer.Add(null);
                }

                CheckMiddleToken_(buffer, bufferMiddle, smallerDictionary, largerDictionary, matchedItems, dataItemId);
            }
        }

        private void CheckMiddleToken_(FifoBuffer<Token_> buffer, int bufferMiddle, TokenDictionary smallerDictionary, TokenDictionary largerDictionary, List<Caltavex.Common.Events.Inspector.MatchedItem> matchedItems, int dataItemId)
        {
            // Null padding and zero-length tokens cannot be a centre keyword.
            var middleToken = buffer[bufferMiddle];
            if (middleToken == null || middleToken.Length == 0) return;

            // Extract data regarding the keyword in the middle of the buffer
            var middleTokenPatternData = GetTokenPatternData_(middleToken.Word, smallerDictionary);
            if (middleTokenPatternData == null) return;

            // Go over the adjacent tokens in the buffer and check if they can be neighbors of the middle token keyword
            var adjacentsMatched = new List<KeyValuePair<Token_, TokenPatternData>>();
            // Every other occupied slot is tested against the larger dictionary. The centre
            // keyword is reported once per window position, however many neighbours match.
            for (int tokenIdx = 0; tokenIdx < buffer.Count; ++tokenIdx)
            {
                if (tokenIdx == bufferMiddle) continue;
                var adjacentToken = buffer[tokenIdx];
                if (adjacentToken == null || adjacentToken.Length == 0) continue;
                var adjacentTokenData = GetTokenPatternData_(adjacentToken.Word, largerDictionary);
                if (adjacentTokenData == null) continue;

                // The neighbour's score is half the larger of the two PublicInfo values, rounded
                // up. For example, values 3 and 6 give (6+1)/2 = 3. PublicInfo is converted with
                // Convert.ToInt32, so a non-numeric value throws.
                int newPublicInfo = (Math.Max(Convert.ToInt32(adjacentTokenData.PublicInfo), Convert.ToInt32(middleTokenPatternData.PublicInfo)) + 1) / 2;
                
                // Add data regarding the adjacent token that might be a neighbor of the middle token keyword
                adjacentsMatched.Add(new KeyValuePair<Token_, TokenPatternData>(adjacentToken,
                    new TokenPatternData(adjacentTokenData.Pattern, adjacentTokenData.ItemId, newPublicInfo.ToString(), adjacentTokenData.RuleId, adjacentTokenData.PredId)));
            }
            if (adjacentsMatched.Count == 0)
                return; // No matches with adjacent tokens found

            // add middle token to results
            Caltavex.Common.Events.Inspector.MatchedItem mi
                = new Caltavex.Common.Events.Inspector.MatchedItem(middleTokenPatternData.ItemId, Convert.ToInt32(middleTokenPatternData.PublicInfo)/2,
                                          middleTokenPatternData, dataItemId, middleToken.Word, middleToken.Length, middleToken.Location);
            // The centre keyword is reported with half its own PublicInfo, e.g. 6 gives 3 and 5
            // gives 2. A token can be reported again when it later becomes the centre or falls
            // inside another centre's window.
            matchedItems.Add(mi);

            // add adjacent tokens to results
            foreach (var adjacentMatchData in adjacentsMatched)
            {
                mi = new Caltavex.Common.Events.Inspector.MatchedItem(adjacentMatchData.Value.ItemId, Convert.ToInt32(adjacentMatchData.Value.PublicInfo),
                             adjacentMatchData.Value, dataItemId, adjacentMatchData.Key.Word, adjacentMatchData.Key.Length, adjacentMatchData.Key.Location);
                matchedItems.Add(mi);
            }
        }

        /// <summary>
        /// Returns null when the word is absent or its pattern is not TokenPatternData; every
        /// caller skips null.
        /// </summary>
        private TokenPatternData GetTokenPatternData_(string token, TokenDictionary dictionary)
        {
            IPattern p;
            if (!dictionary.TryGetValue(token, out p)) return null;
            return p as TokenPatternData;
        }

        /// <summary>
        /// Defaults to 1 when no "Distance" argument is given. Otherwise, the value is converted
        /// with Convert.ToInt32; for example, "3" gives a window of 9 slots.
        /// </summary>
        private int ExtractDistance_(SearchInstruction si)
        {
            if (!si.SearchArgument.ContainsKey("Distance"))
                return 1;
            return Convert.ToInt32(si.SearchArgument["Distance"]);
        }     
    }
}
