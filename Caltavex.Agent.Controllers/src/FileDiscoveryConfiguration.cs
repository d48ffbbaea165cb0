/*
 * Holds the settings for file discovery: a default action, a recursive-scan flag, a sleep between
 * incidents and a list of inspection categories. It converts to and from a
 * fileDiscoveryConfiguration element. ToXml writes the class's own full type name in the type
 * attribute. DiscoveryConfiguration.FromXml resolves that name with Type.GetType and invokes the
 * public static FromXml here by reflection, so that method's name and signature must stay as they
 * are. FromXml parses the attributes, rebuilds each category, then sorts the categories by Index.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Caltavex
{
    public class FileDiscoveryConfiguration : IDiscoveryConfiguration
    {
        #region private members
        private CrawlerAction defaultAction_;
        private bool recursiveScan_;
        /// <summary>
        /// The value comes from the sleepBetweenIncidentsInMs attribute, so it is in milliseconds.
        /// </summary>
        private int sleepBetweenIncidents_;
        private List<CrawlerInspectionCategory> categories_;
        #endregion

        #region public properties
        public CrawlerAction DefaultAction
        {
            get { return defaultAction_; }
        }

        public bool RecursiveScan
        {
            get { return recursiveScan_; }
        }

        public int SleepBetweenIncidents
        {
            get { return sleepBetweenIncidents_; }
        }

        /// <summary>
        /// Returns the live list, which FromXml fills and then sorts in place.
        /// </summary>
        public List<CrawlerInspectionCategory> Categories
        {
            get { return categories_; }
        }
        #endregion

        #region Ctor
        public FileDiscoveryConfiguration(CrawlerAction defaultAction, bool recursive, int sleepBetweenIncidents)
        {
            defaultAction_ = defaultAction;
            recursiveScan_ = recursive;
            sleepBetweenIncidents_ = sleepBetweenIncidents;
            categories_ = new List<CrawlerInspectionCategory>();
        }
        #endregion

        #region Xml Serialization/Deserialization
        public XmlElement ToXml(XmlDocument doc)
        {
            var result = doc.CreateElement(Xml.ROOT_TAG);
            result.SetAttribute(Xml.DEFAULT_ACTION_ATTR, defaultAction_.ToString());
            // GetType() gives the runtime type, so an instance of a subclass writes the subclass
            // name. Type.GetType with a name that is not assembly-qualified only finds types in
            // the calling assembly or the core library.
            result.SetAttribute(Xml.TYPE_ATTR, GetType().FullName);
            result.SetAttribute(Xml.RECURSIVE_SCAN_ATTR, recursiveScan_.ToString());
            result.SetAttribute(Xml.SLEEP_BETWEEN_INCIDENTS, sleepBetweenIncidents_.ToString());

            var categoriesElement = doc.CreateElement(Xml.CATEGORIES_TAG);
            result.AppendChild(categoriesElement);

            foreach (var category in categories_)
            {
                categoriesElement.AppendChild(category.ToXml(doc));
            }

            return result;
        }

        public static FileDiscoveryConfiguration FromXml(XmlElement element)
        {
            var defaultAction = (CrawlerAction)Enum.Parse(typeof(CrawlerAction), element.GetAttribute(Xml.DEFAULT_ACTION_ATTR));
            // bool.Parse is case-insensitive, so it reads back the "True" and "False" written by
            // ToString.
            var recursiveScan = bool.Parse(element.GetAttribute(Xml.RECURSIVE_SCAN_ATTR));
            var sleepBetweenIncidents = int.Parse(element.GetAttribute(Xml.SLEEP_BETWEEN_INCIDENTS));

            var result = new FileDiscoveryConfiguration(defaultAction, recursiveScan, sleepBetweenIncidents);

            var categoriesElement = element.SelectSingleNode(Xml.CATEGORIES_TAG);
            foreach (XmlNode childElement in categoriesElement.ChildNodes)
            {
                // Every other child is cast to XmlElement and parsed as a category.
                if (childElement.NodeType == XmlNodeType.Comment) continue; // ignore comments.
                result.Categories.Add(CrawlerInspectionCategory.FromXml((XmlElement)childElement));
            }

            // make sure the categories are sorted by their priority in ascending order
            result.Categories.Sort(CompareCategoriesPriority_);

            return result;
        }

        private static int CompareCategoriesPriority_(CrawlerInspectionCategory category1,
                                                      CrawlerInspectionCategory category2)
        {
            // This is a subtraction comparer: indexes 1 and 3 give -2, so index 1 sorts first.
            // List.Sort is not stable, so categories with equal indexes may end up in any order.
            return category1.Index - category2.Index;
        }
        #endregion

        public class Xml
        {
            public const string ROOT_TAG = "fileDiscoveryConfiguration";
            public const string TYPE_ATTR = "type";
            public const string DEFAULT_ACTION_ATTR = "defaultAction";
            public const string RECURSIVE_SCAN_ATTR = "recursiveScan";
            public const string SLEEP_BETWEEN_INCIDENTS = "sleepBetweenIncidentsInMs";
            public const string CATEGORIES_TAG = "categories";
        }
    }
}
