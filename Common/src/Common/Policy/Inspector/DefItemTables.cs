/*
 * Holds the element and attribute names that ToXml, ExportItem, the XML constructors and
 * InitXmlElements_ share when writing and reading an item element.
 */
using System.Xml;

using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy.Inspector
{
    public partial class DefItem
    {
        /// <summary>
        /// Abstract and made only of constants, so it serves as a name table; changing a value
        /// changes the XML format both written and read.
        /// </summary>
        public abstract class Xml 
        {
            #region Public Constants

            public const string TAG_DEF_ITEM = "item";
            public const string TAG_VALUE = "value";
            public const string TAG_PUBLIC = "public";
            public const string TAG_PRIVATE = "private";

            public const string ATTR_ID = "id";
            public const string ATTR_NAME = "name";
            public const string ATTR_COMPARE = "compare";
            public const string ATTR_BUILTIN = "builtin";
            public const string ATTR_DESC = "desc";
            public const string ATTR_LAST_SAVED = "lastSaved";
            public const string ATTR_LAST_SAVED_BY = "lastSavedBy";
            public const string ATTR_DIRECT_DELETION = "onlyDeleteDirectly";

            #endregion
        }
    }
}
