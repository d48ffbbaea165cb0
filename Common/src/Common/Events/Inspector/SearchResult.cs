/*
 * Collects the matches found for one tokenization rule in one data item and keeps a running total
 * of their weights. AddMatch updates the total and the list together under a private lock, which
 * ToXml and Weight also take. ToXml and ToString write a tokenizationRule element with one child
 * per match, and the two Parse methods read that form back, taking the stored total weight as
 * given.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Events.Inspector
{
	public class SearchResult
	{
		#region Constructors

		/// <summary>
		/// Leaves the rule reference unset and the data item id at 0; Parse fills them in from the
		/// XML.
		/// </summary>
		public SearchResult()
		{
			_matchedItemsList = new List<MatchedItem>();
			_resultTotalWeight = 0;
			_lock = new Object();
		}
		public SearchResult(int dataItemId, string tokenizationRuleRef)
		{
			_matchedItemsList = new List<MatchedItem>();
			_resultTotalWeight = 0;
			_tokenizationRuleRef = tokenizationRuleRef;
			_dataItemId = dataItemId;
			_lock = new Object();
		}
		#endregion

		#region API Functions

		//Add a match that was found in the data item scan
		public void AddMatch(MatchedItem match)
		{
			if (null == match)
			{
				throw new ArgumentNullException("match");
			}
			// The weight and the list change under one lock, so a ToXml on another thread never
			// writes a total that disagrees with the list it writes.
			lock (_lock)
			{
				_resultTotalWeight += match.Weight;
				_matchedItemsList.Add(match);
			}
		}

		//Xml serialization method
		public XmlElement ToXml(XmlDocument xDoc, MonitoringLevels monitoringLevel)
		{
			XmlElement xRule;

			lock (_lock)
			{
				xRule = xDoc.CreateElement(Xml.ROOT_TAG);

				// The total weight is written as held, not summed again from the child elements.
				XmlUtils.SetAttributeValue(xRule, Xml.DEFENTRY_ATTR, _tokenizationRuleRef, false);
				XmlUtils.SetAttributeValue(xRule, Xml.DATAITEMID_ATTR, _dataItemId.ToString(),false);
				XmlUtils.SetAttributeValue(xRule, Xml.SEARCH_TYPE_ATTR, _searchType.ToString(),false);
				XmlUtils.SetAttributeValue(xRule, Xml.TOTALWEIGHT_ATTR, _resultTotalWeight.ToString(), false);

				// Computed once and applied to every child match element.
				bool shouldWriteData = _ShouldLexemBeWritten(monitoringLevel);

				foreach (MatchedItem item in _matchedItemsList)
				{
					XmlElement xMatchItem = item.ToXml(xDoc, shouldWriteData);
					xRule.AppendChild(xMatchItem);
				}
			}

			return xRule;
		}

		//Serialization method
		public string ToString(MonitoringLevels monitoringLevel)
		{
			XmlDocument xDoc = new XmlDocument();
			XmlElement xRule = this.ToXml(xDoc, monitoringLevel);

			// The markup is escaped so the result can travel as text; Parse(string) decodes it
			// before loading.
			return XmlUtils.XmlEscape(xRule.OuterXml);
		}

		//Deserialization method
		[Throws(Errors.InvalidServerDataFormat, "Thrown if the string is not in the expected format")]
		public static SearchResult Parse(String data, String rootXpath)
		{
			String tokenizationInfoString = XmlUtils.XmlDecodeValue(data);

			XmlDocument xDoc = new XmlDocument();
			// With no resolver, loading does not fetch external resources such as DTDs.
			xDoc.XmlResolver = null;
			try
			{
				xDoc.LoadXml(tokenizationInfoString);
			}
			catch (Exception e)
			{
				throw new SOperationAbortedException(Errors.InvalidServerDataFormat, "The format of the data is invalid: " + e.Message);
			}

			string xpath = null;
			// A null root path looks for tokenizationRule at the top of the document; a root path
			// of "events" gives "events/tokenizationRule". Only the first node found is parsed.
			if (rootXpath == null)
			{
				xpath = Xml.ROOT_TAG;
			}
			else
			{
				xpath = rootXpath + "/" + Xml.ROOT_TAG;
			}
			XmlNodeList xList = xDoc.SelectNodes(xpath);
			if ((xList == null) || (xList.Count == 0))
			{
				throw new SOperationAbortedException(Errors.InvalidServerDataFormat, "The format of the data is invalid!");
			}
			return SearchResult.Parse((XmlElement)xList[0]);
		}

		//Deserialization method
		[Throws(typeof(System.FormatException), "Thrown if the xml is not in the expected format")]
		public static SearchResult Parse(XmlElement headElement)
		{
			try
			{
				SearchResult searchResult = new SearchResult();

				searchResult._tokenizationRuleRef = XmlUtils.GetAttributeValue(headElement, Xml.DEFENTRY_ATTR, true);
				// The search type is matched ignoring case; a bad enum name, a bad number or a
				// child that is not an element all end in the FormatException below.
				searchResult._searchType = (TokenizationRule.SearchTypes)Enum.Parse(typeof(TokenizationRule.SearchTypes), XmlUtils.GetAttributeValue(headElement, Xml.SEARCH_TYPE_ATTR, true), true);

				string dataItemIdStr = XmlUtils.GetAttributeValue(headElement, Xml.DATAITEMID_ATTR, true);
				searchResult._dataItemId = int.Parse(dataItemIdStr);

				string totalWeight = XmlUtils.GetAttributeValue(headElement, Xml.TOTALWEIGHT_ATTR, true);
				searchResult._resultTotalWeight = int.Parse(totalWeight);

				// Children go straight into the list rather than through AddMatch, so the total
				// read above is not increased a second time.
				foreach (XmlElement xMatchItem in headElement.ChildNodes)
				{
					MatchedItem item = MatchedItem.Parse(xMatchItem);
					searchResult.MatchedItems.Add(item);
				}
				return searchResult;
			}
			catch (Exception e)
			{
				throw new FormatException("The format of the data is invalid: " + e.Message);
			}
		}
		#endregion

		#region public Properties
		public int DataItemId
		{
			get { return _dataItemId; }
			set { _dataItemId = value; }
		}

		public TokenizationRule.SearchTypes SearchType
		{
			get { return _searchType; }
			set { _searchType = value; }
		}

		public Object MatchedResultsCount
		{
			 get { return _matchedItemsList.Count; }
		}

		public List<MatchedItem> MatchedItems
		{
			get { return _matchedItemsList; }
		}

		/// <summary>
		/// Built on the first read from the matches present at that time and returned from the
		/// cache afterwards; a match with locations 3 and 9 yields two entries.
		/// </summary>
		public List<MatchedItemLocation> MatchedItemLocations
		{
			get
			{
				if (_matchedItemLocationsList == null)
				{
					_matchedItemLocationsList = new List<MatchedItemLocation>();

					foreach (MatchedItem mItem in _matchedItemsList)
					{
						foreach (int location in mItem.Locations)
						{
							_matchedItemLocationsList.Add(new MatchedItemLocation(mItem, location));
						}
					}
				}

				return _matchedItemLocationsList;
			}
		}

		public int Weight
		{
			get 
			{
				int weight;
				lock (_lock)
				{
					weight = _resultTotalWeight;
				}

				return weight;
			}
			set
			{
				lock (_lock)
				{
					_resultTotalWeight = value;
				}
			}
		}

		public string TokenizationRuleRef
		{
			get
			{
				return _tokenizationRuleRef;
			}
			set
			{
				_tokenizationRuleRef = value;
			}
		}
		#endregion # region #
		
		#region Helpers
		/// <summary>
		/// Returns false only for IncidentOnly monitoring together with a Pattern or NumericPattern
		/// search; every other pairing writes the match data.
		/// </summary>
		private bool _ShouldLexemBeWritten(MonitoringLevels monitoringLevel)
		{
			if (monitoringLevel == MonitoringLevels.IncidentOnly)
			{
				if ((_searchType == TokenizationRule.SearchTypes.Pattern) ||
					(_searchType == TokenizationRule.SearchTypes.NumericPattern))
				{
					return false;
				}
			}

			return true;
		}
		#endregion # region #
		
	#region Xml and string format descriptions

		/// <summary>
		/// ToXml and Parse both use these names, so changing one changes the format on both sides.
		/// </summary>
		public abstract class Xml
		{
			public const String ROOT_TAG = "tokenizationRule";
			public const String DEFENTRY_ATTR = "defEntry";

			public const String MATCHITEM_TAG = "token";
			public const String DEFID_ATTR = "defid";
			public const String DEFREV_ATTR = "defid";
			public const String ITEMID_ATTR = "itemid";

			public const string DATAITEMID_ATTR = "dataItemId";
			public const string SEARCH_TYPE_ATTR = "searchType";
			public const string TOTALWEIGHT_ATTR = "totalWeight";
		}

		#endregion	// Xml and string format descriptions

		private List<MatchedItem> _matchedItemsList;
		private List<MatchedItemLocation> _matchedItemLocationsList;
		private int _resultTotalWeight;
		private string _tokenizationRuleRef;
		private TokenizationRule.SearchTypes _searchType;
		private object _lock = null;
		private int _dataItemId;
	}
}
