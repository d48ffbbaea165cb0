/*
 * Holds one crawler category: an action, an integer index and an ordered list of match rules. It
 * round-trips through the element shown in the sample below. ToXml writes the action and index as
 * attributes and appends each rule's element under a rules child. FromXml reads those back and
 * rebuilds the rules in document order. Enum.Parse and int.Parse throw on attribute values they
 * cannot parse.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Caltavex
{
    //Sample xml syntax:
    //<crawlerInspectionCategory action="MatchContents" index="1">
    //    <rules>
    //        <matchRule matchType="MatchPath" value="documents\And Settings"/>
    //        <matchRule matchType="MatchExtension" value="doc"/>
    //        <matchRule matchType="MatchContent" value="confidential"/>
    //    </rules>
    //</crawlerInspectionCategory>
    public class CrawlerInspectionCategory
    {
        private class Xml
        {
            public const string ROOT_TAG = "crawlerInspectionCategory";
            public const string ACTION_ATTR = "action";
            public const string INDEX_ATTR = "index";
            public const string RULES_TAG = "rules";
        }

        #region private members
        /// <summary>
        /// Set only by the constructor; serialized by its enum name.
        /// </summary>
        private CrawlerAction action_;
        private List<MatchRule> rules_;
        /// <summary>
        /// Holds the constructor's priority argument. FileDiscoveryConfiguration sorts categories
        /// by it in ascending order.
        /// </summary>
        private int index_;      
        #endregion

        #region Public properties
        public CrawlerAction Action
        {
            get { return action_; }
        }

        /// <summary>
        /// Returns the live list, not a copy; FromXml fills a new category's rules through it.
        /// </summary>
        public List<MatchRule> Rules
        {
            get { return rules_; }
        }

        public int Index
        {
            get { return index_; }
        }
        #endregion

        #region Ctor
        public CrawlerInspectionCategory(CrawlerAction action, int priority)
        {
            action_ = action;
            index_ = priority;
            rules_ = new List<MatchRule>();
        }
        #endregion

        #region Xml Serialization/Deserialization
        public XmlElement ToXml(XmlDocument doc)
        {
            var result = doc.CreateElement(Xml.ROOT_TAG);
            result.SetAttribute(Xml.ACTION_ATTR, action_.ToString());
            result.SetAttribute(Xml.INDEX_ATTR, index_.ToString());

            var rulesElement = doc.CreateElement(Xml.RULES_TAG);
            result.AppendChild(rulesElement);

            foreach (var rule in rules_)
            {
                rulesElement.AppendChild(rule.ToXml(doc));
            }

            return result;
        }

        /// <summary>
        /// Callers pass an element whose rules child contains only matchRule elements and comments.
        /// </summary>
        public static CrawlerInspectionCategory FromXml(XmlElement element)
        {
            var action = (CrawlerAction)Enum.Parse(typeof(CrawlerAction), element.GetAttribute(Xml.ACTION_ATTR));
            var index = int.Parse(element.GetAttribute(Xml.INDEX_ATTR));

            var result = new CrawlerInspectionCategory(action, index);

            var rulesElement = element.SelectSingleNode(Xml.RULES_TAG);
            foreach (XmlNode childElement in rulesElement.ChildNodes)
            {
                // Every child that is not a comment is cast to XmlElement and handed to
                // MatchRule.FromXml.
                if (childElement.NodeType == XmlNodeType.Comment) continue; // ignore comments.
                result.Rules.Add(MatchRule.FromXml((XmlElement)childElement));
            }
            return result;
        }
        #endregion
    }
}
