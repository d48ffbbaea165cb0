/*
 * Wraps another query filter and applies it to a different column. The constructor reads the
 * subtype and delegated column from the XML node, then builds InnerFilter from the node's first
 * child, using the delegated column name with the base's column type. Predicate building, XML
 * output and copying all go through that inner filter.
 */
using System;
using System.Xml;

using Caltavex.Utils.DB;

namespace Caltavex.Common.Queries
{
    [Serializable]
    public class DelegatedFilter : BaseQueryFilter
    {
        //for serialization
        private DelegatedFilter() { }

        public DelegatedFilter(
            string columnName, string columnTypeName, string columnTypeAssembly,
            XmlNode xmlConfig, IQueryFilter filterTemplate)
            : base(columnName, columnTypeName, columnTypeAssembly, xmlConfig, filterTemplate)
        {
            if(xmlConfig == null)
                throw new ArgumentNullException("xmlConfig");
            
            type_ = QueryFilters.Delegated;
            // Must run before InnerFilter is built, because building it reads DelegatedColumn.
            Initialize_(xmlConfig);
            
            // Only the first child node is used; any further children are ignored.
            InnerFilter = QueryFilterFactory.FromXml(DelegatedColumn, columnTypeName_, columnTypeAssembly_, xmlConfig.ChildNodes[0]);
        }


        private static class Xml
        {
            public const string SUB_TYPE = "subtype";
            public const string DELEGATED_COLUMN = "delegated_column";
        }

        public enum SubTypes
        {
            VendorName
        }

        public SubTypes SubType { get; private set; }

        public string DelegatedColumn { get; private set; }

        public IQueryFilter InnerFilter { get; private set; }

        public override IPredicate ToPredicate(IQueryBuilder queryBuilder) 
        {
            return InnerFilter.ToPredicate(queryBuilder);
        }


        /// <summary>
        /// Writes subtype and delegated_column as attributes, then lets the inner filter write
        /// itself into the same node, which is the layout the constructor reads back.
        /// </summary>
        protected override void ToXml_(XmlNode filterNode) 
        {
            XmlAttribute attribute = filterNode.Attributes.Append(filterNode.OwnerDocument.CreateAttribute(Xml.SUB_TYPE));
            attribute.Value = SubType.ToString();

            attribute = filterNode.Attributes.Append(filterNode.OwnerDocument.CreateAttribute(Xml.DELEGATED_COLUMN));
            attribute.Value = DelegatedColumn;

            InnerFilter.ToXml(filterNode);
        }

        /// <summary>
        /// Copies InnerFilter too, so later changes to the copy's inner filter don't reach the
        /// original.
        /// </summary>
        protected override IQueryFilter Copy_()
        {
            return new DelegatedFilter
            {
                SubType = SubType,
                DelegatedColumn = DelegatedColumn,
                InnerFilter = InnerFilter.Copy()
            };
        }

        protected override void Initialize_(XmlNode xmlConfig) 
        {
            if(xmlConfig == null)
                throw new ArgumentNullException("xmlConfig");
            // A missing subtype or delegated_column attribute makes the indexer return null and
            // throws NullReferenceException; Enum.Parse is case-sensitive, so only VendorName is
            // accepted.
            SubType = (SubTypes)Enum.Parse(typeof(SubTypes), xmlConfig.Attributes["subtype"].Value);
            DelegatedColumn = xmlConfig.Attributes["delegated_column"].Value;
        }
    }
}
