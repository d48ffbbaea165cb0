/*
 * Holds the result of applying a classification rule to one data item, and converts it to and from
 * an XML element. ToXml writes the item id, the rule entry, the name, the tags joined by ';', the
 * tag action and one child element per predicate trace. Parse reads the same attributes back and
 * rebuilds the traces through PredicateTraceFactory. While parsing, it also resolves token
 * predicate traces against a search-result table that the caller passes in, and that fills
 * SearchResult. ToXml never writes SearchResult, so after a round trip it holds data only if Parse
 * gets the same table again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Caltavex.Utils.Xml;
using Caltavex.Common.Events.Inspector;
using System.Xml;

namespace Caltavex.Common.Classifier
{
  /// <summary>
  /// The classification class
  /// </summary>
  public class Classification
  {
    /// <summary>
    /// Parse starts from this constructor, so -1 stays as the id only until the dataItemId
    /// attribute is read.
    /// </summary>
    public Classification()
      :this(-1)
    {
      
    }

    public Classification(int obejctId)
    {
      ClassifiedObjectId = obejctId;
      // SearchResult has a private setter, so this list is the one that Parse and callers add to;
      // it is never null.
      SearchResult = new List<SearchResult>();
    }

    public System.Xml.XmlElement ToXml(XmlDocument xDoc)
    {
      XmlElement classificationEle = xDoc.CreateElement(Xml.ROOT_TAG);
      
      XmlUtils.SetAttributeValue(classificationEle, Xml.DATAITEMID_ATTR, ClassifiedObjectId.ToString(), false);
      XmlUtils.SetAttributeValue(classificationEle, Xml.DEFENTRY_ATTR, ClassificationRuleDefEntry, false);
      XmlUtils.SetAttributeValue(classificationEle, Xml.NAME_ATTR, Name, false);

      StringBuilder tagsSB = new StringBuilder();
      // Null Tags and an empty array both give an empty tags attribute. For example, {"a","b"}
      // gives "a;b" and null gives "".
      if (Tags != null)
      {
        foreach (string tag in Tags)
        {
          if (tagsSB.Length>0)
          {
            tagsSB.Append(Xml.TAGS_DELEMITER);
          }
          tagsSB.Append(tag);
        }
      }
      XmlUtils.SetAttributeValue(classificationEle, Xml.TAGS_ATTR, tagsSB.ToString(), false);
      // The enum name (Add or Remove) is written so that Parse can read it back with Enum.Parse.
      XmlUtils.SetAttributeValue(classificationEle, Xml.TAGS_ACTION_ATTR, Action.ToString(), false);

      if (predicatesTrace_ != null)
      {
        foreach (BasePredicateTrace predicate in predicatesTrace_)
        {
          XmlElement pred = predicate.ToXml(xDoc);
          classificationEle.AppendChild(pred);
        }
      }
      return classificationEle;
    }

    public static Classification Parse(XmlElement xmlEle, Dictionary<string, Dictionary<int, SearchResult>> searchResultTable)
    {
      Classification result = new Classification();
      // int.Parse throws on a non-numeric id, so the whole parse fails.
      result.ClassifiedObjectId = int.Parse(XmlUtils.GetAttributeValue(xmlEle, Xml.DATAITEMID_ATTR, true));
      string tags = XmlUtils.GetAttributeValue(xmlEle, Xml.TAGS_ATTR, true);
      // An empty attribute leaves Tags null instead of an empty array. The split character must
      // match TAGS_DELEMITER, which ToXml uses to join the tags.
      if (tags != string.Empty)
      {
        result.Tags = tags.Split(';');
      }
      result.ClassificationRuleDefEntry = XmlUtils.GetAttributeValue(xmlEle, Xml.DEFENTRY_ATTR, true);
      string action = XmlUtils.GetAttributeValue(xmlEle, Xml.TAGS_ACTION_ATTR, true);
      // Enum.Parse is case-sensitive here and throws on any text other than Add or Remove.
      result.Action = (TagAction)Enum.Parse(typeof(TagAction), action);
      string name = XmlUtils.GetAttributeValue(xmlEle, Xml.NAME_ATTR, false);
      // The name is read with a different flag than the other attributes, and a null result
      // becomes an empty string.
      result.Name = name??string.Empty;

      // Only direct child elements named predicate are read. Parse does not check the root
      // element's own name against ROOT_TAG.
      XmlNodeList predicateList = xmlEle.SelectNodes("predicate");
      List<SearchResult> searchResultList = new List<SearchResult>();
      if (predicateList != null)
      {
        result.predicatesTrace_ = new List<BasePredicateTrace>();
        foreach (XmlElement predicateEle in predicateList)
        {
          BasePredicateTrace predTrace = PredicateTraceFactory.ParsePredicate(predicateEle);
          result.predicatesTrace_.Add(predTrace);
          if (predTrace.PredicateType == Policy.Inspector.PredicateTypes.Tokens)
          {
            TokenPredicateTrace tokenPredicateTrace = (TokenPredicateTrace)predTrace;
            // Search results are grouped first by tokenization rule entry, then by item id. For
            // example, a token trace with entry R1 and item ids 3 and 7, where table R1 holds only
            // key 3, adds one result. Missing entries or ids are skipped without error, and an id
            // referenced by two traces is added twice.
            if (searchResultTable != null && searchResultTable.ContainsKey(tokenPredicateTrace.TokenizationRuleDefEntry))
            {
              Dictionary<int, SearchResult> tokenResultTable = searchResultTable[tokenPredicateTrace.TokenizationRuleDefEntry];
              if (tokenPredicateTrace.ItemsRefList != null)
              {
                foreach (Policy.Inspector.ItemRef item in tokenPredicateTrace.ItemsRefList)
                {
                  if (tokenResultTable.ContainsKey(item.ItemId))
                  {
                    searchResultList.Add(tokenResultTable[item.ItemId]);
                  }
                }
              }
            }
          }
        }
      }
      result.SearchResult.AddRange(searchResultList);

      return result;
    }

    public string Name { get; set; }

    public int ClassifiedObjectId { get; set; }

    public string ClassificationRuleDefEntry { get; set; }

    public TagAction Action { get; set; }

    public string[] Tags { get; set; }

    public List<SearchResult> SearchResult { get; private set; }
    
    /// <summary>
    /// Holds the traces of predicates that constructed this classification
    /// </summary>
    public IList<BasePredicateTrace> PredicatesTrace
    {
      get { return predicatesTrace_; }
      set { predicatesTrace_ = value; }
    }
    private IList<BasePredicateTrace> predicatesTrace_;

    public enum TagAction
    {
      Add,
      Remove,
    }

    // XML related
    public abstract class Xml
    {
      public const string ROOT_TAG = "classificationRule";
      public const string DATAITEMID_ATTR = "dataItemId";
      public const string DEFENTRY_ATTR = "defEntry";
      public const string TAGS_ATTR = "tags";
      public const string TAGS_ACTION_ATTR = "tagAction";
      public const char TAGS_DELEMITER = ';';
      public const string NAME_ATTR = "name";
    }
  }
}
