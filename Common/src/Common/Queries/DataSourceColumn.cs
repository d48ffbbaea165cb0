/*
 * Describes one column of a queryable data source: its name, the type and assembly of its values,
 * display label, metadata, primary key and visibility flags, the application feature it needs, and
 * an optional filter. It is built either from an XML element, whose attributes and optional filter
 * child supply the values, or directly from arguments. After construction it is read only through
 * its properties.
 */
using System;
using System.Xml;
using Caltavex.Utils;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Queries
{
    [Serializable]
    public class DataSourceColumn
    {
        #region Constructors

        /// <summary>
        /// The name, type and assembly attributes must be present, because their Value is read
        /// without a check. The other attributes fall back to an empty label, no metadata, not a
        /// primary key, visible and BuiltIn; the last two come from the field initializers.
        /// </summary>
        public DataSourceColumn(XmlNode xmlConfig)
        {
            ArgumentGuard.NotNull(xmlConfig);

            name_ = xmlConfig.Attributes[Xml.name].Value;
            typeName_ = xmlConfig.Attributes[Xml.type].Value;
            assemblyName_ = xmlConfig.Attributes[Xml.assembly].Value;
            
            if (xmlConfig.Attributes[Xml.metadata] != null)
                metadata_ = xmlConfig.Attributes[Xml.metadata].Value;
            
            label_ = xmlConfig.Attributes[Xml.label] != null ? xmlConfig.Attributes[Xml.label].Value : String.Empty;
            
            // Boolean.Parse accepts true or false in any letter case and throws FormatException on
            // any other text.
            if (xmlConfig.Attributes[Xml.primaryKey] != null)
                primaryKey_ = Boolean.Parse(xmlConfig.Attributes[Xml.primaryKey].Value);
            
            if (xmlConfig.Attributes[Xml.visible] != null) {
                visible_ = Boolean.Parse(xmlConfig.Attributes[Xml.visible].Value);
            }
            
            // The cast requires xmlConfig to be an element. The feature value is parsed with
            // Enum.Parse, case-sensitively.
            if (XmlUtils.AttributeExists((XmlElement)xmlConfig, Xml.feature)) {
                requiredFeature_ = (ApplicationFeatures)Enum.Parse(typeof(ApplicationFeatures), xmlConfig.Attributes[Xml.feature].Value);
            }
            
            XmlNode filterNode = xmlConfig.SelectSingleNode(String.Format("./{0}", Xml.Filter));
            // The filter is created with this column's name, type and assembly, so those must
            // already be read before this point.
            if (filterNode != null)
                filter_ = QueryFilterFactory.FromXml(name_, typeName_, assemblyName_, filterNode);
        }

        /// <summary>
        /// Stores the arguments as given, without validation. IsAnnotatedWithLabel splits Label, so
        /// it needs a non-null label.
        /// </summary>
        public DataSourceColumn(string name, string typeName, string assembleName, string label, ApplicationFeatures requiredFeature, string metadata, bool primaryKey, bool visible, IQueryFilter filter)
        {
            name_ = name;
            typeName_ = typeName;
            assemblyName_ = assembleName;
            label_ = label;
            requiredFeature_ = requiredFeature;
            metadata_ = metadata;
            primaryKey_ = primaryKey;
            visible_ = visible;
            filter_ = filter;
        }


        #endregion Constructors

        #region Public methods

        #endregion

        #region Properties

        public string Name
        {
            get { return name_; }
        }

        public string TypeName
        {
            get { return typeName_; }
        }

        public Type Type
        {
            // Resolved through ReflectionUtils on every access rather than cached.
            get	{ return ReflectionUtils.GetType(typeName_, assemblyName_);	}
        }

        public string Assembly
        {
            get { return assemblyName_; }
        }
        
        public string Metadata
        {
            get { return metadata_; }
        }
        
        public string Label
        {
            get { return label_; }
        }
        public bool PrimaryKey
        {
            get { return primaryKey_; }
        }
        
        public bool Visible
        {
            get { return visible_; }
        }

        public override string ToString()
        {
            return name_;
        }

        public bool HasFilter
        {
            get	{ return filter_ != null; }
        }

        public IQueryFilter Filter
        {
            // Hands out the result of filter_.Copy() rather than the stored filter, and null when
            // the column has no filter.
            get { return filter_ != null ? filter_.Copy() : null; }
        }

        public ApplicationFeatures RequiredFeature {
            get { return requiredFeature_; }
        }
        #endregion

        #region Fields
		
        private string name_;
        private string typeName_;
        private string assemblyName_;
        private string label_;
        private string metadata_;
        private bool primaryKey_;
        private IQueryFilter filter_;
        private ApplicationFeatures requiredFeature_ = ApplicationFeatures.BuiltIn;
        private bool visible_ = true;

        #endregion

        #region XmlUtils

        /// <summary>
        /// Label is read as a comma-separated list and matched by exact, case-sensitive comparison
        /// with no trimming. For Label "a, b", "a" matches but "b" does not, because the second
        /// entry is " b".
        /// </summary>
        public bool IsAnnotatedWithLabel(string label)
        {
            string[] labels = Label.Split(LABEL_DELIMETER, StringSplitOptions.RemoveEmptyEntries);
            
            foreach (string l in labels)
                if (label.Equals(l))
                    return true;
			
            return false;
        }
        
        
        public static readonly char[] LABEL_DELIMETER = new char[]{','};
        #endregion
    } // class DataSourceColumn
} // namespace Caltavex.Common.Queries
