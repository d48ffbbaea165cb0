/*
 * Turns an XML filter definition for an enum-typed column into a query predicate, and turns it
 * back into XML. The constructor checks the column type and then calls Initialize_. Initialize_
 * fills IsFlags, Include, Exclude and Values in that order, taking the first three from a template
 * EnumerationFilter when one exists and otherwise parsing them from attributes. ToPredicate turns
 * Values into a bitmask predicate in flags mode or an in-set predicate otherwise. ToXml_ writes
 * Values back as a comma-joined attribute, and Copy_ builds an independent instance with its own
 * lists.
 */
using System;
using System.Xml;

using System.Collections.Generic;
using System.Text;

using Caltavex.Utils;
using Caltavex.Utils.DB;


namespace Caltavex.Common.Queries
{   
    /// <summary>
    /// Include and Exclude are null when not given and may not both be set; after initialization
    /// Values is a list, possibly empty, and not null.
    /// </summary>
    [Serializable]
    public class EnumerationFilter : BaseQueryFilter
    {
        #region XML constants

        /// <summary>
        /// Attribute names that the Initialize*_ methods read from the filter node; ToXml_ writes
        /// the VALUES one.
        /// </summary>
        private static class Xml
        {
            public const string INCLUDE = "include";
            public const string EXCLUDE = "exclude";
            public const string VALUES = "values";
            public const string FLAGS = "flags";
        }

        #endregion


        #region Private members

        /// <summary>
        /// Separates entries in the include, exclude and values attributes and in the string ToXml_
        /// produces, so parsing and serializing use the same delimiter.
        /// </summary>
        private const char VALUES_SEPARATOR = ',';

        #endregion


        #region Construction

        /// <summary>
        /// Used by Copy_; it skips the enum check and Initialize_, so Copy_ has to set every
        /// property itself.
        /// </summary>
        private EnumerationFilter(): base()
        {
            // For copying only
        }

        public EnumerationFilter(
            string columnName,
            string columnTypeName,
            string columnTypeAssembly,
            XmlNode xmlConfig, 
            IQueryFilter filterTemplate):
            base(columnName, columnTypeName, columnTypeAssembly, xmlConfig, filterTemplate)
        {
            if (xmlConfig == null)
                throw new ArgumentNullException("xmlConfig");

            // Every enum type derives directly from System.Enum, so this accepts enums and rejects
            // other types, including System.Enum itself, whose base type is ValueType.
            if (ColumnType.BaseType != typeof(Enum))
                throw new ArgumentException(String.Format("{0} is not an enum type", ColumnName));

            type_ = QueryFilters.Enumeration;

            // Runs after the enum check, so the name and number parsing in the Initialize*_
            // methods can rely on ColumnType being an enum.
            Initialize_(xmlConfig);
        }

        #endregion


        #region Properties

        /// <summary>
        /// Null means no include list was configured or inherited; the parser turns an attribute
        /// holding only blanks and separators into null rather than an empty list.
        /// </summary>
        public ICollection<long> Include         { get; set; }
        public ICollection<long> Exclude         { get; set; }
        /// <summary>
        /// The values the predicate is built from; InitializeValues_ sets a fresh list, and
        /// ToPredicate and Copy_ read it without a null check.
        /// </summary>
        public ICollection<long> Values          { get; set; }
        /// <summary>
        /// Set during initialization from the template or the 'flags' attribute, and copied by
        /// Copy_; the private setter keeps outside code from changing it.
        /// </summary>
        public bool              IsFlags         { get; private set; }

        #endregion


        #region Filtering

        public override IPredicate ToPredicate(IQueryBuilder queryBuilder)
        {
            if (queryBuilder == null)
                throw new ArgumentNullException("queryBuilder");

            // Copied into an array because the in-set predicate takes an array; the array length
            // also drives the empty check.
            long[] values = new long[Values.Count];
            Values.CopyTo(values, 0);

            // No values means no restriction, so null is returned instead of a predicate and
            // callers must handle null.
            if (values.Length == 0)
                return null;

            IPredicate ret;
            if (IsFlags)
            {
                // Flags mode ORs every value into one mask: values 1 and 4 give mask 5. A negative
                // long keeps its two's-complement bits when cast to ulong.
                ulong mask = 0;
                foreach (long value in values)
                {
                    mask |= (ulong) value;
                }

                ret = PredicateUtils.CreateMaskPredicate(queryBuilder, ColumnName, mask);
            }
            else
            {
                // In plain enum mode the column is matched against the listed values as a set.
                ret = PredicateUtils.CreateInSetPredicate(queryBuilder, ColumnName, values);
            }

            return ret;
        }

        #endregion


        #region BaseQueryFilter implementation

        protected override void ToXml_(XmlNode filterNode)
        {
            // Builds "v1,v2,...,vn," and then drops the trailing separator, so Values {3, 5}
            // becomes "3,5" and an empty or null Values gives an empty attribute.
            StringBuilder valuesStr = new StringBuilder();

            if (Values != null)
            {
                foreach (long value in Values)
                {
                    valuesStr.AppendFormat("{0}{1}", value.ToString(), VALUES_SEPARATOR);
                }
            }

            // Remove the last (',')
            if (valuesStr.Length > 0)
                valuesStr.Length -= 1;

            // The attribute is created through the node's owner document, because XmlDocument
            // nodes must be created by the document that will contain them.
            XmlAttribute attr = filterNode.Attributes.Append(filterNode.OwnerDocument.CreateAttribute(Xml.VALUES));
            attr.Value = valuesStr.ToString();
        }

        protected override IQueryFilter Copy_()
        {
            // Each list is copied element by element, so the copy and the original never share a
            // collection and later edits to one do not reach the other.
            EnumerationFilter copyFilter = new EnumerationFilter();

            if (Include != null)
            {
                copyFilter.Include = new List<long>(this.Include.Count);
                foreach (long includeValue in Include)
                {
                    copyFilter.Include.Add(includeValue);
                }
            }

            if (Exclude != null)
            {
                copyFilter.Exclude = new List<long>(this.Exclude.Count);

                foreach (long excludeValue in Exclude)
                {
                    copyFilter.Exclude.Add(excludeValue);
                }
            }

            // No null check is made here; this relies on initialization having set Values.
            copyFilter.Values = new List<long>(this.Values.Count);
            foreach (long value in Values)
            {
                copyFilter.Values.Add(value);
            }

            copyFilter.IsFlags = this.IsFlags;

            return copyFilter;
        }

        protected override void Initialize_(XmlNode xmlConfig)
        {
            if (xmlConfig == null)
                throw new ArgumentNullException("xmlConfig");

            // The cast yields null when there is no template or the template is another filter
            // type; in that case every setting comes from xmlConfig.
            EnumerationFilter templateFilter = filterTemplate_ as EnumerationFilter;

            // Handle "flags"
            InitializeFlags_(xmlConfig, templateFilter);

            // Handle "include"
            InitializeInclude_(xmlConfig, templateFilter);

            // Handle "exclude"
            InitializeExclude_(xmlConfig, templateFilter);

            // Handle "values"
            InitializeValues_(xmlConfig);

            // Verify that it's not both include and exclude
            if ((Include != null) && (Exclude != null))
            {
                // Also reached when one list comes from the template and the other from this node,
                // for example a template with an include list plus an 'exclude' attribute here.
                throw new InvalidOperationException("'include' and 'exclude' attributes may not be defined simultaneously.");
            }
        }

        private void InitializeValues_(XmlNode xmlConfig)
        {
            // Reset first, so Values is an empty list rather than null when the attribute is
            // missing or blank.
            Values = new List<long>();
            if (xmlConfig.Attributes[Xml.VALUES] == null)
            {
                return;
            }

            string valuesStr = xmlConfig.Attributes[Xml.VALUES].Value.Trim();

            if (valuesStr.Length == 0)
            {
                return;
            }

            // Splits the untrimmed value. Int64.Parse tolerates spaces around each number, but an
            // empty entry such as the middle of "1,,2" throws FormatException. Enum names are not
            // accepted here, unlike in include and exclude.
            string[] valuesArray = xmlConfig.Attributes[Xml.VALUES].Value.Split(VALUES_SEPARATOR);
            foreach (string value in valuesArray)
            {
                Values.Add(Int64.Parse(value));
            }
        }

        private void InitializeFlags_(XmlNode xmlConfig, EnumerationFilter filterTemplate)
        {
            IsFlags = false;

            // A derived filter definition may not override the template filter's definition
            if (filterTemplate != null)
            {
                // The template decides even when this node has its own 'flags' attribute; that
                // attribute is read only when there is no template.
                IsFlags = filterTemplate.IsFlags;
                return;
            }

            // Boolean.Parse accepts "true" or "false" in any letter case and throws
            // FormatException for other text.
            if (xmlConfig.Attributes[Xml.FLAGS] != null)
                IsFlags = Boolean.Parse(xmlConfig.Attributes[Xml.FLAGS].Value);
        }

        private void InitializeExclude_(XmlNode xmlConfig, EnumerationFilter filterTemplate)
        {
            // Starts from null, so a missing attribute leaves no exclude list.
            Exclude = null;

            // A derived filter definition may not override a template filter's
            // 'exclude' attribute
            if ((filterTemplate != null) && (filterTemplate.Exclude != null))
            {
                // The template's list is copied, not shared, and this node's own 'exclude'
                // attribute is not read.
                this.Exclude = new List<long>(filterTemplate.Exclude.Count);
                foreach (long excludeValue in filterTemplate.Exclude)
                {
                    this.Exclude.Add(excludeValue);
                }
            }
            else if (xmlConfig.Attributes[Xml.EXCLUDE] != null)
            {
                Exclude = new List<long>();

                // Entries are trimmed and blank ones skipped, so "Red, Blue," yields two entries.
                string[] excludeList = xmlConfig.Attributes[Xml.EXCLUDE].Value.Split(VALUES_SEPARATOR);
                foreach (string excludeValue in excludeList)
                {
                    string trimmedValue = excludeValue.Trim();

                    if (trimmedValue.Length == 0)
                        continue;

                    long value;
                    // Each entry is first tried as a number and otherwise taken as a member name.
                    // For an enum with Red = 1 and Blue = 4, "Red, Blue" yields {1, 4}.
                    bool isLong = Int64.TryParse(trimmedValue, out value);

                    if (isLong)
                    {
                        // A number was specified, just make sure it's a valid enum value
                        if (!Enum.IsDefined(this.ColumnType, value))
                        {
                            throw new ArgumentException(
                                String.Format("Invalid enum value {0} for type {1}", trimmedValue, ColumnType.FullName));
                        }

                        Exclude.Add(value);
                    }
                    else
                    {
                        // Treat it as an enum name
                        try
                        {
                            // This Enum.Parse overload is case-sensitive; any failure is rethrown
                            // as ArgumentException with the original exception as inner exception.
                            Exclude.Add(Convert.ToInt64(Enum.Parse(this.ColumnType, trimmedValue)));
                        }
                        catch (Exception ex)
                        {
                            throw new ArgumentException(
                                String.Format("Invalid enum value {0} for type {1}", trimmedValue, ColumnType.FullName), ex);
                        }
                    }
                }

                // An attribute holding only separators and blanks ends as null, the same as no
                // attribute, so it does not trigger the include/exclude conflict check.
                if (Exclude.Count == 0)
                    Exclude = null;
            }
        }

        /// <summary>
        /// Same rules as InitializeExclude_: template first, then the 'include' attribute, with
        /// numbers checked by Enum.IsDefined and names resolved by Enum.Parse.
        /// </summary>
        private void InitializeInclude_(XmlNode xmlConfig, EnumerationFilter filterTemplate)
        {
            Include = null;

            // A derived filter definition may not override a template filter's
            // 'include' attribute
            if ((filterTemplate != null) && (filterTemplate.Include != null))
            {
                // The template's include list is copied, not shared, and this node's 'include'
                // attribute is not read.
                this.Include = new List<long>(filterTemplate.Include.Count);
                foreach (long includeValue in filterTemplate.Include)
                {
                    this.Include.Add(includeValue);
                }
            }
            else if (xmlConfig.Attributes[Xml.INCLUDE] != null)
            {
                Include = new List<long>();

                string[] includeList = xmlConfig.Attributes[Xml.INCLUDE].Value.Split(VALUES_SEPARATOR);
                foreach (string includeValue in includeList)
                {
                    string trimmedValue = includeValue.Trim();

                    if (trimmedValue.Length == 0)
                        continue;

                    long value;
                    bool isLong = Int64.TryParse(trimmedValue, out value);

                    if (isLong)
                    {
                        // A number was specified, just make sure it's a valid enum value
                        if (!Enum.IsDefined(this.ColumnType, value))
                        {
                            throw new ArgumentException(
                                String.Format("Invalid enum value {0} for type {1}", trimmedValue, ColumnType.FullName));
                        }

                        Include.Add(value);
                    }
                    else
                    {
                        // Treat it as an enum name
                        try
                        {
                            Include.Add(Convert.ToInt64(Enum.Parse(this.ColumnType, trimmedValue)));
                        }
                        catch (Exception ex)
                        {
                            throw new ArgumentException(
                                String.Format("Invalid enum value {0} for type {1}", trimmedValue, ColumnType.FullName), ex);
                        }
                    }
                }

                // An include attribute with no real entries becomes null, exactly like a missing
                // one.
                if (Include.Count == 0)
                    Include = null;
            }
        }
        #endregion
    }
}
