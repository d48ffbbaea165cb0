/*
 * Records the outcome of evaluating classified-content predicates as trace objects that can be
 * written to XML and read back. PredicateTraceFactory dispatches on PredicateTypes, either to a
 * subclass constructor that copies a live BasePredicate or to the subclass's static Parse that
 * reads a predicate element. BasePredicateTrace holds the fields every kind shares (type, result,
 * name, description, definition entry and item references) and writes and reads them through
 * _AddCommonXmlAttributes and _ParseBasicElements. Each subclass adds its own attributes around
 * those calls, so an attribute added to one subclass's ToXml must also be read in its Parse.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Caltavex.Utils.Xml;
using Caltavex.Utils.Exceptions;

using Caltavex.Common.Policy.Inspector;


namespace Caltavex.Common.Events.Inspector
{
    /// <summary>
    /// This class should create the right predicate trace (classified content tracing).
    /// </summary>
    public static class PredicateTraceFactory
    {

        #region Fields (1) 

        /// <summary>
        /// Cached Type of PredicateTypes, set once by the static constructor and passed to
        /// Enum.Parse in ParsePredicate.
        /// </summary>
        private static Type _predicateTypesEnumType;

        #endregion Fields 

        #region Constructors (1) 

        static PredicateTraceFactory()
        {
            _predicateTypesEnumType = typeof(PredicateTypes);
        }

        #endregion Constructors 

        #region Public Methods (2) 

        /// <summary>
        /// Get a predicate trace (for classified content tracing).
        /// </summary>
        [ThrowsAttribute(typeof(NotSupportedException),
            "Thrown when the given predicate type isn't supported")]
        public static BasePredicateTrace GetPredicateTrace(BasePredicate pred)
        {
            // Dispatches on the predicate's own Type value and casts to the matching class. If
            // Type disagrees with the runtime class, the cast throws InvalidCastException rather
            // than NotSupportedException.
            switch (pred.Type)
            {
                case PredicateTypes.Complex:
                    return new ComplexPredicateTrace((ComplexPredicate)pred);

                case PredicateTypes.Context:
                    return new ContextPredicateTrace((ContextPredicate)pred);

                case PredicateTypes.Tags:
                    return new TagPredicateTrace((TagPredicate)pred);

                case PredicateTypes.Tokens:
                    return new TokenPredicateTrace((TokenPredicate)pred);

                // Reached by any PredicateTypes member that has no trace class, or by a numeric
                // value that is not a defined member.
                default:
                    throw new NotSupportedException("The given predicate type isn't supported!");
            }
        }

        /// <summary>
        /// Parse the given predicate XML to create a Predicate Trace.
        /// </summary>
        [ThrowsAttribute(typeof(NotSupportedException),
            "Thrown when the given predicate type isn't supported")]
        [ThrowsAttribute(typeof(FormatException),
            "Thrown when the xml element isn't in the expected format")]
        public static BasePredicateTrace ParsePredicate(XmlElement predicateXml)
        {
            // The type attribute is read here only to choose the subclass. _ParseBasicElements
            // never reads it, because each parameterless subclass constructor sets PredicateType
            // itself.
            string typeStr = XmlUtils.GetAttributeValue(predicateXml, "type", true);

            // we assume the type string is always valid, because of the xsd check
            PredicateTypes predType = (PredicateTypes)Enum.Parse(_predicateTypesEnumType, typeStr);

            // Enum.Parse compares names case-sensitively here, so "Complex" matches and "complex"
            // throws ArgumentException. A numeric string is accepted even when undefined and then
            // falls to the default branch.
            switch (predType)
            {
                case PredicateTypes.Complex:
                    return ComplexPredicateTrace.Parse(predicateXml);

                case PredicateTypes.Context:
                    return ContextPredicateTrace.Parse(predicateXml);

                case PredicateTypes.Tags:
                    return TagPredicateTrace.Parse(predicateXml);

                case PredicateTypes.Tokens:
                    return TokenPredicateTrace.Parse(predicateXml);

                default:
                    throw new NotSupportedException("The given predicate type isn't supported!");
            }
        }

        #endregion Public Methods 
    }

    /// <summary>
    /// The base class for classified content predicate traces.
    /// </summary>
    public abstract class BasePredicateTrace
    {
        #region Fields (6) 

        /// <summary>
        /// Kind of predicate; copied from the source predicate, or set by a subclass's
        /// parameterless constructor before parsing.
        /// </summary>
        private PredicateTypes _predicateType;
        /// <summary>
        /// Stays false after the copy constructor; it changes only through EvaluationResult or the
        /// result attribute during parsing.
        /// </summary>
        private bool _evaluationResult;
        private string _defEntry;
        /// <summary>
        /// Set by neither constructor. A null value is written as an empty description attribute,
        /// and parsing turns a missing attribute into an empty string.
        /// </summary>
        private string _description;
        private string _name;

        /// <summary>
        /// List of items referenced by the predicate 
        /// </summary>
        private List<ItemRef> _itemsRefList;

        #endregion Fields 

        #region Constructors (2) 

        /// <summary>
        /// Creates an empty instance of a predicate trace.
        /// </summary>
        public BasePredicateTrace()
        {
            // The reference list is created lazily by AddItemRef, so a trace without references
            // keeps it null.
            _itemsRefList = null;
        }

        /// <summary>
        /// Creates a predicate trace from the original one.
        /// </summary>
        /// <param name="pred">Copy from</param>
        public BasePredicateTrace(BasePredicate pred)
        {
            _itemsRefList = null;

            // The copy takes only the definition entry, type and name from the predicate; result
            // and description are left for the caller to fill in.
            _defEntry = pred.ToDefItem(false).Entry.ToString();
            _predicateType = pred.Type;
            _name = pred.Name;
        }

        #endregion Constructors 

        #region Public Methods (2) 

        /// <summary>
        /// Add an item ref to the item ref list.
        /// </summary>
        /// <param name="itemRef">The item ref to add.</param>
        public void AddItemRef(ItemRef itemRef)
        {
            // The first call allocates the list; ItemsRefList returns null until then.
            if (_itemsRefList == null)
            {
                _itemsRefList = new List<ItemRef>();
            }

            // Duplicates are kept: each call appends one entry, and each entry becomes one itemRef
            // child in the XML.
            _itemsRefList.Add(itemRef);
        }

        /// <summary>
        /// Get this predicate trace as XML.
        /// </summary>
        /// <param name="xDoc">Used to create the new element</param>
        /// <returns>The new predicate trace element.</returns>
        public abstract XmlElement ToXml(XmlDocument xDoc);

        #endregion Public Methods 

        #region Protected Methods (2) 

        /// <summary>
        /// Writes the shared attributes and then appends one itemRef child per reference. Each
        /// subclass ToXml calls it right after creating the predicate element and adds its own
        /// attributes afterwards.
        /// </summary>
        protected void _AddCommonXmlAttributes(XmlElement xmlEle, XmlDocument xDoc)
        {
            XmlUtils.SetAttributeValue(xmlEle, "type", _predicateType.ToString(), false);
            // bool.ToString gives "True" or "False", which bool.Parse in _ParseBasicElements
            // accepts back.
            XmlUtils.SetAttributeValue(xmlEle, "result", _evaluationResult.ToString(), false);

            if (_description == null)
            {
                XmlUtils.SetAttributeValue(xmlEle, "description", string.Empty, false);
            }
            else
            {
                XmlUtils.SetAttributeValue(xmlEle, "description", _description, false);
            }

            XmlUtils.SetAttributeValue(xmlEle, "defEntry", _defEntry, false);
            XmlUtils.SetAttributeValue(xmlEle, "name", _name, false);

            // A trace with no references gets no itemRef children at all.
            if (_itemsRefList != null)
            {
                foreach (ItemRef itemRef in _itemsRefList)
                {
                    XmlElement itemEle = xDoc.CreateElement("itemRef");

                    XmlUtils.SetAttributeValue(itemEle, "iid", itemRef.ItemId.ToString(), false);
                    // A ValueIndex of -1 or below is left out of the XML. When parsing, a missing
                    // valueIndex keeps whatever ValueIndex the ItemRef constructor set.
                    if (itemRef.ValueIndex > -1)
                    {
                        XmlUtils.SetAttributeValue(itemEle, "valueIndex", itemRef.ValueIndex.ToString(), false);
                    }
                    XmlUtils.SetAttributeValue(itemEle, "param", itemRef.ContextParameter, false);

                    xmlEle.AppendChild(itemEle);
                }
            }
        }

        /// <summary>
        /// Parse basic predicate elements.
        /// </summary>
        protected void _ParseBasicElements(XmlElement xmlEle)
        {
            // A result value other than true or false in any letter case makes bool.Parse throw
            // FormatException.
            _evaluationResult = bool.Parse(XmlUtils.GetAttributeValue(xmlEle, "result", true));

            _defEntry = XmlUtils.GetAttributeValue(xmlEle, "defEntry", true);

            // A missing description or name becomes an empty string, so a parsed trace never holds
            // null in these fields.
            _description = XmlUtils.GetAttributeValue(xmlEle, "description", false);
            if (_description == null)
            {
                _description = string.Empty;
            }

            _name = XmlUtils.GetAttributeValue(xmlEle, "name", false);
            if (_name == null)
            {
                _name = string.Empty;
            }

            // create the itemref list
            XmlNodeList refNodes = xmlEle.SelectNodes("itemRef");

            // Only direct itemRef children are selected. Each one must carry a numeric iid or
            // int.Parse throws; for example, <itemRef iid="12" valueIndex="0"/> gives ItemRef(12)
            // with ValueIndex 0 and the param value as ContextParameter.
            if (refNodes != null)
            {
                foreach (XmlElement itemRefElement in refNodes)
                {
                    int itemId = int.Parse(XmlUtils.GetAttributeValue(itemRefElement, "iid", true));
                    ItemRef item = new ItemRef(itemId);

                    string valueIndexStr = XmlUtils.GetAttributeValue(itemRefElement, "valueIndex", false);
                    if (valueIndexStr != null)
                    {
                        item.ValueIndex = int.Parse(valueIndexStr);
                    }

                    item.ContextParameter = XmlUtils.GetAttributeValue(itemRefElement, "param", false);

                    // Goes through AddItemRef so the list is created only on the first reference;
                    // an element without itemRef children leaves ItemsRefList null.
                    AddItemRef(item);
                }
            }
        }

        #endregion Protected Methods 

        #region Public Types (1) 

        /// <summary>
        /// Names used by the shared predicate element. ToXml and _ParseBasicElements use equal
        /// string literals except for ROOT_TAG, so a rename must change both places.
        /// </summary>
        public abstract class BaseXml
        {

            #region Fields (10) 

            public const string ROOT_TAG = "predicate";

            public const string TYPE_ATTR = "type";
            public const string RESULT_ATTR = "result";
            public const string DEFENTRY_ATTR = "defEntry";
            public const string DESCRIPTION_ATTR = "description";
            public const string NAME_ATTR = "name";

            public const string ITEMREF_TAG = "itemRef";
            public const string ITEMREF_IID_ATTR = "iid";
            public const string ITEMREF_VALUEINDEX_ATTR = "valueIndex";
            public const string ITEMREF_PARAM_ATTR = "param";

            #endregion Fields 
        }

        #endregion Public Types 

        #region Properties (6) 

        /// <summary>
        /// Assigning null stores an empty string.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (value == null)
                {
                    _name = string.Empty;
                }
                else
                {
                    _name = value;
                }
            }
        }

        public bool EvaluationResult
        {
            get { return _evaluationResult; }
            set { _evaluationResult = value; }
        }

        public PredicateTypes PredicateType
        {
            get { return _predicateType; }
            set { _predicateType = value; }
        }

        /// <summary>
        /// A string that uniquely identifies the predicate among all the composers.
        /// It must be a valid XML attribute value string.
        /// </summary>
        public string DefEntry
        {
            get { return _defEntry; }
            set { _defEntry = value; }
        }

        /// <summary>
        /// Returns the live list, not a copy; it is null until the first AddItemRef, so callers
        /// must check for null.
        /// </summary>
        public List<ItemRef> ItemsRefList
        {
            get { return _itemsRefList; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        #endregion Properties 
    }

    /// <summary>
    /// Predicate trace for context predicates.
    /// </summary>
    public class ContextPredicateTrace : BasePredicateTrace
    {
        #region Fields (4) 

        /// <summary>
        /// Holds a boxed int when set by Parse; null means the valuesDefId attribute is left out of
        /// the XML.
        /// </summary>
        private object _valuesDefId;
        /// <summary>
        /// Same rule as the id: null leaves valuesDefRev out, and Parse stores an int.
        /// </summary>
        private object _valuesDefRev;
        /// <summary>
        /// Context parameter being compared, written as comparisonParameter.
        /// </summary>
        private string _parameter;
        /// <summary>
        /// Written as the enum member name and read back with Enum.Parse.
        /// </summary>
        private ConditionalOperators _operator;

        #endregion Fields 

        #region Constructors (2) 

        /// <summary>
        /// Creates a copy from the given predicate.
        /// </summary>
        /// <param name="pred">The predicate to create a copy from.</param>
        public ContextPredicateTrace(ContextPredicate pred) : base(pred)
        {            
            // The copy constructor leaves both values-definition fields null; only the properties
            // or Parse set them.
            _valuesDefId = null;
            _valuesDefRev = null;

            _parameter = pred.ContextParameter;
            _operator = pred.ConditionalOperator;
        }

        /// <summary>
        /// Creates a predicate trace of a context predicate.
        /// Use only by the fromXml function.
        /// </summary>
        public ContextPredicateTrace()
        {
            // Only the kind is set here; Parse fills in everything else.
            PredicateType = PredicateTypes.Context;
        }

        #endregion Constructors 

        #region Public Methods (2) 

        /// <summary>
        /// Create the predicate element.
        /// </summary>
        /// <param name="xDoc"></param>
        public override XmlElement ToXml(XmlDocument xDoc)
        {
            XmlElement ele = xDoc.CreateElement(BaseXml.ROOT_TAG);

            _AddCommonXmlAttributes(ele, xDoc);

            // handle specific predicate attributes
            if (_valuesDefId != null)
            {
                // Written with ToString of the stored object, and Parse reads it back with
                // int.Parse, so only integer values survive the round trip.
                XmlUtils.SetAttributeValue(ele, "valuesDefId", _valuesDefId.ToString(), false);
            }

            if (_valuesDefRev != null)
            {
                XmlUtils.SetAttributeValue(ele, "valuesDefRev", _valuesDefRev.ToString(), false);
            }

            XmlUtils.SetAttributeValue(ele, "operator", _operator.ToString(), false);
            XmlUtils.SetAttributeValue(ele, "comparisonParameter", _parameter, false);

            return ele;
        }

        /// <summary>
        /// Builds an empty Context trace and reads the shared attributes. It then reads the
        /// optional values-definition pair and the required operator and comparisonParameter. A
        /// missing id or revision leaves that field null, and a non-numeric one makes int.Parse
        /// throw FormatException.
        /// </summary>
        public static ContextPredicateTrace Parse(XmlElement ele)
        {
            ContextPredicateTrace pt = new ContextPredicateTrace();

            pt._ParseBasicElements(ele);

            // parse the valuesDefId
            string itemStr = XmlUtils.GetAttributeValue(ele, "valuesDefId", false);
            if (itemStr != null)
            {
                pt._valuesDefId = int.Parse(itemStr);
            }

            string revStr = XmlUtils.GetAttributeValue(ele, "valuesDefRev", false);
            if (revStr != null)
            {
                pt._valuesDefRev = int.Parse(revStr);
            }

            string opStr = XmlUtils.GetAttributeValue(ele, "operator", true);
            // An operator name that is not a ConditionalOperators member makes Enum.Parse throw
            // ArgumentException.
            pt._operator = (ConditionalOperators)Enum.Parse(typeof(ConditionalOperators), opStr);

            pt._parameter = XmlUtils.GetAttributeValue(ele, "comparisonParameter", true);

            return pt;
        }

        #endregion Public Methods 

        #region Public Types (1) 

        /// <summary>
        /// Attribute names specific to context traces; ToXml and Parse use equal literals, so both
        /// must change together.
        /// </summary>
        public abstract class Xml
        {

            #region Fields (4) 

            public const string VALUESDEFID_ATTR = "valuesDefId";
            public const string VALUESDEFREV_ATTR = "valuesDefRev";
            public const string COMPARISONPARAM_ATTR = "comparisonParameter";
            public const string OPERATOR_ATTR = "operator";

            #endregion Fields 
        }

        #endregion Public Types 

        #region Properties (4) 

        /// <summary>
        /// Typed as object so that null can mean absent.
        /// </summary>
        public object ValuesDefId
        {
            get { return _valuesDefId; }
            set { _valuesDefId = value; }
        }

        public object ValuesDefRev
        {
            get { return _valuesDefRev; }
            set { _valuesDefRev = value; }
        }

        public string Parameter
        {
            get { return _parameter; }
            set { _parameter = value; }
        }

        public ConditionalOperators Operator
        {
            get { return _operator; }
            set { _operator = value; }
        }

        #endregion Properties 
    }

    /// <summary>
    /// Predicate trace for token predicate.
    /// </summary>
    public class TokenPredicateTrace : BasePredicateTrace
    {
        #region Fields (1) 

        /// <summary>
        /// Definition-entry string of the tokenization rule the predicate uses, written as
        /// tokenizationRuleDefEntry.
        /// </summary>
        private string _tokenizationRuleDefEntry;

        #endregion Fields 

        #region Constructors (2) 

        /// <summary>
        /// Creates a copy from the given predicate.
        /// </summary>
        public TokenPredicateTrace(TokenPredicate pred) : base(pred)
        {
            // The entry is built from the reserved tokenization-rules definition, the rule's Id
            // and 0, and only its string form is kept.
            DefinitionEntry entry = new DefinitionEntry((int)ReservedDefinitions.TokenizationRules, pred.TokenRule.Id, 0);

            _tokenizationRuleDefEntry = entry.ToString();
        }

        /// <summary>
        /// Creates a predicate trace of a token predicate.
        /// Use only by the fromXml function.
        /// </summary>
        public TokenPredicateTrace()
        {
            PredicateType = PredicateTypes.Tokens;
        }

        #endregion Constructors 

        #region Public Methods (2) 

        /// <summary>
        /// Create the predicate element.
        /// </summary>
        /// <param name="xDoc"></param>
        public override XmlElement ToXml(XmlDocument xDoc)
        {
            XmlElement ele = xDoc.CreateElement(BaseXml.ROOT_TAG);
            
            _AddCommonXmlAttributes(ele, xDoc);

            XmlUtils.SetAttributeValue(ele, "tokenizationRuleDefEntry", _tokenizationRuleDefEntry, false);
            
            return ele;
        }

        /// <summary>
        /// The tokenizationRuleDefEntry attribute is required and is stored as the raw string,
        /// without checking its content.
        /// </summary>
        public static TokenPredicateTrace Parse(XmlElement ele)
        {
            TokenPredicateTrace pt = new TokenPredicateTrace();

            pt._ParseBasicElements(ele);

            // parse the token
            pt._tokenizationRuleDefEntry = XmlUtils.GetAttributeValue(ele, "tokenizationRuleDefEntry",  true);

            return pt;
        }

        #endregion Public Methods 

        #region Public Types (1) 

        public abstract class Xml
        {
            #region Fields (1) 

            public const string TOKENRULE_DEF_ENTRY_ATTR = "tokenizationRuleDefEntry";

            #endregion Fields 
        }

        #endregion Public Types 

        #region Properties (1) 

        public string TokenizationRuleDefEntry
        {
            get { return _tokenizationRuleDefEntry; }
            set { _tokenizationRuleDefEntry = value; }
        }

        #endregion Properties 
    }

    /// <summary>
    /// Predicate trace of tag predicates.
    /// </summary>
    public class TagPredicateTrace : BasePredicateTrace
    {
        #region Fields (2) 

        /// <summary>
        /// Definition-entry string of the classification rule, taken from ToDefItem(false) in the
        /// same way as the predicate's own entry.
        /// </summary>
        private string _classificationRuleRef;
        /// <summary>
        /// Tag text, taken from the rule's Name.
        /// </summary>
        private string _tag;

        #endregion Fields 

        #region Constructors (2) 

        /// <summary>
        /// Creates a new predicate trace based on the given predicate.
        /// </summary>
        public TagPredicateTrace(TagPredicate pred) : base(pred)
        {
            _tag = pred.Rule.Name;

            _classificationRuleRef = pred.Rule.ToDefItem(false).Entry.ToString();
        }

        /// <summary>
        /// Creates a predicate trace of a tag predicate.
        /// Use only by the fromXml function.
        /// </summary>
        public TagPredicateTrace()
        {
            PredicateType = PredicateTypes.Tags;
        }

        #endregion Constructors 

        #region Public Methods (2) 

        /// <summary>
        /// Create the predicate element.
        /// </summary>
        /// <param name="xDoc"></param>
        public override XmlElement ToXml(XmlDocument xDoc)
        {
            XmlElement ele = xDoc.CreateElement(BaseXml.ROOT_TAG);

            _AddCommonXmlAttributes(ele, xDoc);

            // handle specific predicate attributes
            XmlUtils.SetAttributeValue(ele, "classificationRuleDefEntryRef", _classificationRuleRef, false);
            XmlUtils.SetAttributeValue(ele, "tag", _tag, false);

            return ele;
        }

        /// <summary>
        /// Both classificationRuleDefEntryRef and tag are required and kept as plain strings.
        /// </summary>
        public static TagPredicateTrace Parse(XmlElement ele)
        {
            TagPredicateTrace pt = new TagPredicateTrace();

            pt._ParseBasicElements(ele);

            // parse the classification rule id.
            pt._classificationRuleRef = XmlUtils.GetAttributeValue(ele, "classificationRuleDefEntryRef", true);

            // Parse the tag string
            pt._tag = XmlUtils.GetAttributeValue(ele, "tag", true);

            return pt;
        }

        #endregion Public Methods 

        #region Public Types (1) 

        public abstract class Xml
        {
            #region Fields (2) 

            public const string CLASSIFICATION_RULE_REF_ATTR = "classificationRuleDefEntryRef";
            public const string TAG_ATTR = "tag";

            #endregion Fields 
        }

        #endregion Public Types 

        #region Properties (2) 

        public string ClassificationRuleRef
        {
            get { return _classificationRuleRef; }
            set { _classificationRuleRef = value; }
        }

        public string Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        #endregion Properties 
    }

    /// <summary>
    /// Predicates trace of the complex predicates.
    /// </summary>
    public class ComplexPredicateTrace : BasePredicateTrace
    {
        #region Fields (3) 

        /// <summary>
        /// Copied from AtLeast; written and parsed as a decimal integer.
        /// </summary>
        private int _atLeastValue;
        /// <summary>
        /// Definition-entry strings of the child predicates, in Children order; null when the
        /// source predicate had no Children collection.
        /// </summary>
        private List<string> _childrenRef;
        /// <summary>
        /// Operator that combines the children, written by its enum member name.
        /// </summary>
        private PredicateOps _complexOperator;

        #endregion Fields 

        #region Constructors (2) 

        /// <summary>
        /// Creates a predicate trace based on the given complex predicate.
        /// </summary>
        public ComplexPredicateTrace(ComplexPredicate pred) : base(pred)
        {
            _atLeastValue = pred.AtLeast;
            _complexOperator = pred.Operator;

            // Create the child ref list.
            if (pred.Children != null)
            {
                // Each string comes from ToDefItem(false), the same expression the base copy
                // constructor uses for defEntry. A child's reference therefore matches the
                // defEntry its own trace writes.
                _childrenRef = new List<String>();
                foreach (BasePredicate childPred in pred.Children)
                {
                    _childrenRef.Add(childPred.ToDefItem(false).Entry.ToString());
                }
            }
        }

        /// <summary>
        /// Creates a predicate trace of a complex predicate.
        /// Use only by the fromXml function.
        /// </summary>
        public ComplexPredicateTrace()
        {
            PredicateType = PredicateTypes.Complex;
        }

        #endregion Constructors 

        #region Public Methods (2) 

        /// <summary>
        /// Create the predicate element.
        /// </summary>
        /// <param name="xDoc"></param>
        public override XmlElement ToXml(XmlDocument xDoc)
        {
            XmlElement ele = xDoc.CreateElement(BaseXml.ROOT_TAG);
          
            _AddCommonXmlAttributes(ele, xDoc);

            // handle specific predicate attributes
            XmlUtils.SetAttributeValue(ele, "atLeastValue", _atLeastValue.ToString(), false);
            XmlUtils.SetAttributeValue(ele, "complexOp", _complexOperator.ToString(), false);

            // add the children def entries
            if (_childrenRef != null)
            {
                // Each child becomes a childPred element holding one defEntry attribute, appended
                // after any itemRef children already added by _AddCommonXmlAttributes.
                foreach (String childRef in _childrenRef)
                {
                    XmlElement childEle = xDoc.CreateElement("childPred");

                    XmlUtils.SetAttributeValue(childEle, "defEntry", childRef, false);

                    ele.AppendChild(childEle);
                }
            }

            return ele;
        }

        /// <summary>
        /// Parse the given element to create a complex predicate trace.
        /// </summary>
        public static ComplexPredicateTrace Parse(XmlElement ele)
        {
            ComplexPredicateTrace pt = new ComplexPredicateTrace();

            pt._ParseBasicElements(ele);

            // parse the operator
            string opStr = XmlUtils.GetAttributeValue(ele, "complexOp", true);
            // complexOp must name a PredicateOps member and atLeastValue must be an integer, or
            // Enum.Parse or int.Parse throws.
            pt._complexOperator = (PredicateOps)Enum.Parse(typeof(PredicateOps), opStr);

            // parse the at least attributes
            string atLeastValStr = XmlUtils.GetAttributeValue(ele, "atLeastValue", true);
            pt._atLeastValue = int.Parse(atLeastValStr);

            // create the children ref list
            XmlNodeList childPredsList = ele.SelectNodes("childPred");

            // The list is created whenever SelectNodes returns a list. An element without
            // childPred children therefore yields an empty list, while a trace copied from a
            // predicate with null Children keeps null.
            if (childPredsList != null)
            {
                pt._childrenRef = new List<String>();

                foreach (XmlElement childPredEle in childPredsList)
                {
                    // Each childPred must carry defEntry, and its value is stored unchanged.
                    string defEntry = XmlUtils.GetAttributeValue(childPredEle, "defEntry", true);

                    // add the item to the list
                    pt._childrenRef.Add(defEntry);
                }
            }

            return pt;
        }

        #endregion Public Methods 

        #region Public Types (1) 

        public abstract class Xml
        {
            #region Fields (4) 

            public const string ATLEASTVALUE_ATTR = "atLeastValue";
            public const string COMPLEX_OPERATOR_ATTR = "complexOp";

            public const string CHILD_PRED_REF_TAG = "childPred";
            public const string CHILD_PRED_DEF_ENTRY_ATTR = "defEntry";

            #endregion Fields 
        }

        #endregion Public Types 

        #region Properties (3) 

        public int AtLeastValue
        {
            get { return _atLeastValue; }
            set { _atLeastValue = value; }
        }

        public PredicateOps ComplexOperator
        {
            get { return _complexOperator; }
            set { _complexOperator = value; }
        }

        /// <summary>
        /// Returns the live list, not a copy; it may be null for a copied trace and empty for a
        /// parsed one.
        /// </summary>
        public List<string> ChildrenRef
        {
            get { return _childrenRef; }
        }

        #endregion Properties 
    }
}
