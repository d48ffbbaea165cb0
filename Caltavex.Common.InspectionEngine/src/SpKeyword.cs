/*
 * Finds keyword pattern matches across raw items. One tokenizer and one trie matcher loaded with
 * all the patterns are shared by every item. Each item is scanned either through its text-bytes
 * files or through its in-memory text. Each scan groups the matches into one MatchedItem per
 * pattern and matched string, with every location where that string was found.
 */
using System.Collections.Generic;
using Caltavex.Common.Events.Inspector;
using Caltavex.Common.InspectorEntities;
using Caltavex.Utils;
using Caltavex.Utils.TextExtraction;

namespace Caltavex
{
	public class SpKeyword: IUnifiedSearchProvider
	{
		#region IUnifiedSearchProvider Members

		public IList<MatchedItem> Search(RawInfo[] arrRi, ICollection<IPattern> words)
		{
			List<MatchedItem> matchedItems = new List<MatchedItem>();
			const bool allowRecursivePatterns = true;
			// The tokenizer is disposed when the using block ends, after all items have been
			// scanned and the result list is complete.
			using (CBCTokenizer tokenizer = new CBCTokenizer(CBCTokenizer.TokenTypes.General, 4096))
			{
				IMatcher matcher = new TrieMatcher(tokenizer, allowRecursivePatterns);
				matcher.SetPatterns(words);

				foreach (RawInfo ri in arrRi)
				{
					SearchMatches_(ri, matchedItems, matcher, tokenizer);
				}
				return matchedItems;
			}
		}

		private void SearchMatches_(RawInfo ri, List<MatchedItem> matchedItems, IMatcher matcher, CBCTokenizer tokenizer)
		{
			// Items with file-backed text bytes are scanned only through those files. In-memory
			// text is used only when there are none.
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
				return;

			matcher.SetTextToScan(text);
			ScanInnerFile_(matcher, matchedItems, tokenizer, ri.Context.Id);
		}

		private void SearchInFiles_(RawInfo ri, List<MatchedItem> matchedItems, IMatcher matcher, CBCTokenizer tokenizer)
		{
			foreach (RawBytes rawBytes in ri.TextBytesList)
			{
				// Entries without a file path are skipped. Their text is not scanned.
				if (!string.IsNullOrEmpty(rawBytes.FilePath))
				{
					matcher.SetFileToScan(rawBytes.FilePath, rawBytes.Encoding);
					ScanInnerFile_(matcher, matchedItems, tokenizer, ri.Context.Id);
				}
			}
		}

		private void ScanInnerFile_(IMatcher matcher, List<MatchedItem> matchedItems, CBCTokenizer tokenizer, int dataItemId)
		{
			// Grouping is local to one scan, so the same string found in two files of one item
			// yields two separate MatchedItems.
			Dictionary<IPattern, Dictionary<string, MatchedItem>> pattern_dic = new Dictionary<IPattern, Dictionary<string, MatchedItem>>();

			IMatch match;
			while ((match = matcher.GetNextMatch()) != null)
			{
				string currString = match.ToString();
				TokenPatternData tokenPatternData;
				Dictionary<string, MatchedItem> subDic;
				MatchedItem mItem;
				// One match can satisfy several patterns, and each pattern gets its own entry. For
				// example, "abc" matched by pattern P at offsets 10 and 50 produces one
				// MatchedItem for P with locations 10 and 50.
				foreach (IPattern pattern in match.Patterns)
				{
					tokenPatternData = pattern as TokenPatternData;
					if (!pattern_dic.TryGetValue(pattern, out subDic))
					{
						subDic = new Dictionary<string, MatchedItem>();
						pattern_dic.Add(pattern, subDic);
					}
					if (!subDic.TryGetValue(currString, out mItem))
					{
						// Patterns are read as TokenPatternData. PublicInfo must be null, which
						// converts to 0, or decimal integer text, or Convert.ToInt32 throws.
						// Locations start empty and are filled by AddLocation.
						mItem = new MatchedItem(tokenPatternData.ItemId,
						                        System.Convert.ToInt32(tokenPatternData.PublicInfo), pattern, dataItemId, currString,
						                        match.Length, new int[0]);
						subDic.Add(currString, mItem);
					}
					mItem.AddLocation(match.GlobalIndex);
				}
			}
			foreach (Dictionary<string, MatchedItem> itemDic in pattern_dic.Values)
			{
				matchedItems.AddRange(itemDic.Values);
			}
		}

		#endregion
	}
}
