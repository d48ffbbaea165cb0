/*
 * Models one policy definition item: a value with public and private text, a name, description,
 * compare mode and save stamp, an optional owning PolicyDefinition, and a dictionary of child
 * nodes. The element built by ToXml is the single text form, used for output, cloning and
 * serialization. The XML constructors and the serialization constructor read that element back
 * through InitXmlElements_. Property setters forward edits to the definition's modifications
 * descriptor through ReportChange_ and mark the item dirty. Items are made through static
 * factories; the serialization constructor is the only public constructor.
 */
#region Using Directives

using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Collections.Generic;

using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Xml;

#endregion

namespace Caltavex.Common.Policy.Inspector
{
	[Serializable]
    public partial class DefItem : IDefItemNode, ISerializable, IDefItemStorable, ICloneableExtended
	{
        #region Public Static Constant Fields

        /// <summary>
        /// Patterns loaded into the shared dateTimeFormat_ by the static constructor; ToXml writes
        /// lastSaved with that format info and InitXmlElements_ parses it back with the same one.
        /// </summary>
        public const string DateFormat = "yyyy/MM/dd";
        public const string TimeFormat = "HH:mm:ss";

        // Defaults
        public const string DefaultName = "";
        public const string DefaultDescription = "";
        /// <summary>
        /// Used when an item is built from values, or when the XML omits the matching attribute.
        /// </summary>
        public const string DefaultLastSavedBy = "Anonymous";
        #endregion
        /// <summary>
        /// A new DateTimeFormatInfo is culture-invariant and writable, so the static constructor
        /// can set its patterns; the explicit provider keeps writing and reading of lastSaved
        /// independent of the thread's culture.
        /// </summary>
        private static System.Globalization.DateTimeFormatInfo dateTimeFormat_ = new System.Globalization.DateTimeFormatInfo();

        /// <summary>
        /// Runs before any DefItem member is used, so dateTimeFormat_ already holds these patterns
        /// when ToXml or InitXmlElements_ uses it.
        /// </summary>
        static DefItem()
        {
            dateTimeFormat_.ShortDatePattern = DefItem.DateFormat;
            dateTimeFormat_.ShortTimePattern = DefItem.TimeFormat;
        }

        #region Private Static Constant Fields
        // Serialization Data
        private const string HAS_ID = "hasId";
        /// <summary>
        /// These keys hold flags recording whether an optional value was stored; the reading
        /// constructor checks each flag before asking for the value, because a key that was never
        /// added cannot be read back.
        /// </summary>
        private const string HAS_DEF = "hasDef";
        private const string HAS_DEF_ID = "hasDefId";
        private const string HAS_CHILREN_STR = "hasChildren";

        #endregion

        #region Private Fields

        private bool allowOnlyDirectDelete_;
        private bool builtin_;
        /// <summary>
        /// Child nodes keyed by string; the template constructor shares this dictionary with its
        /// source, while cloning builds a new dictionary of cloned children.
        /// </summary>
        private Dictionary<string, IDefItemNode> childrenHt_;
        /// <summary>
        /// Raw outer XML of a children element, kept as text and appended verbatim by ToXml rather
        /// than parsed into childrenHt_.
        /// </summary>
        private string childrenStr_;
        private CompareModes comparisonMode_;
        private PolicyDefinition definition_;
        private string description_;
        private object id_;
        private DateTime lastSaved_;
        private string lastSavedBy_;
        private string name_;
        private string privateInfo_;
        private string publicInfo_;
        private string value_;
        /// <summary>
        /// Starts true, so a newly built or parsed item is dirty until IsDirty is cleared; the
        /// Value, PublicInfo, Name, ComparisonMode and Description setters set it again.
        /// </summary>
        private bool dirty_ = true;

        #endregion

        #region Public Fields

        /// <summary>
        /// Raised by ReportChange_ only after the modifications descriptor records an edit, so it
        /// never fires for an item with no definition or no descriptor.
        /// </summary>
        public EventHandler OnItemModified;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Rebuilds an item from what GetObjectData stored: each optional value is read only when
        /// its flag is true, and the ids are deserialized using the type names saved beside them.
        /// </summary>
        public DefItem(SerializationInfo info, StreamingContext ctxt) 
        {
            this.id_ = null;
            if ((bool)info.GetValue(HAS_ID, typeof(Boolean)))
            {
                this.id_ = info.GetValue("_id", Type.GetType((string)info.GetValue("_idType", typeof(string))));
            }
            this.builtin_ = (bool)info.GetValue("_builtin", typeof(bool));
            this.dirty_ = (bool)info.GetValue("_dirty", typeof(bool));

            this.definition_ = null;
            if ((bool)info.GetValue(HAS_DEF, typeof(bool)))
            {
                string definition = (string)info.GetValue("_definition", typeof(string));
                bool builtIn = (bool)info.GetValue("defBuiltin", typeof(bool));
                object defId = null;
                if ((bool)info.GetValue(HAS_DEF_ID, typeof(bool)))
                {
                    defId = info.GetValue("defId", Type.GetType((string)info.GetValue("defIdType", typeof(string))));
                }
                // The definition is rebuilt from the string GetObjectData wrote while the
                // modifications descriptor was detached.
                this.definition_ = PolicyDefinition.CreateDefinition(definition, defId, builtIn);
            }
            
            this.childrenStr_ = null;

            if ((bool)info.GetValue(HAS_CHILREN_STR, typeof(bool))) 
            {
                this.childrenStr_ = (string)info.GetValue("_childrenStr", typeof(string));
            }
            this.childrenHt_ = (Dictionary<string, IDefItemNode>)info.GetValue("_childrenHt", typeof(Dictionary<string, IDefItemNode>));

            string xml = (string)info.GetValue("xml", typeof(string));
            XmlDocument doc = new XmlDocument();
            // With the resolver cleared, loading does not fetch external DTDs or entities named in
            // the stored string.
            doc.XmlResolver = null;
            doc.PreserveWhitespace = false;
            doc.LoadXml(xml);
            // Runs last, so name, description, compare mode, save stamp and texts come from the
            // XML; a children element found there replaces the childrenStr_ value read above.
            this.InitXmlElements_(doc);
        }

        #region Internal Constructors

        /// <summary>
		/// Constructor
		/// </summary>
		private DefItem(object id, string value, string publicInfo, string privateInfo, PolicyDefinition definition, bool builtin)
		{
            // Stores the given values and fills the rest with defaults: Equals comparison, empty
            // name and description, the anonymous saver and DateTime.MinValue as save time; dirty_
            // stays true.
            this.id_ = id;
            this.builtin_ = builtin;

			this.value_				= value;
			this.publicInfo_		= publicInfo;
			this.privateInfo_		= privateInfo;
			this.definition_		= definition;
			this.childrenHt_	    = new Dictionary<string, IDefItemNode>();
			this.name_              = DefaultName;
		    this.comparisonMode_    = CompareModes.Equals;
			this.description_       = DefaultDescription;
			this.lastSavedBy_       = DefaultLastSavedBy;
			this.lastSaved_         = DateTime.MinValue;
            this.allowOnlyDirectDelete_ = false;
            this.childrenStr_       = null;
		}

        private DefItem(object id, string itemXmlFragment, PolicyDefinition definition, bool builtin) 
        {
            // The root must be the item element: a null fragment throws ArgumentNullException and
            // any other root throws ArgumentException. Children in the XML survive only as
            // childrenStr_, and the dictionary starts empty.
            if (itemXmlFragment == null)
            {
                throw new ArgumentNullException("itemXmlFragment");
            }

            XmlDocument fragmentDoc = XmlUtils.LoadXml(itemXmlFragment, false);
            if (fragmentDoc.DocumentElement.Name != DefItem.Xml.TAG_DEF_ITEM)
            {
                throw new ArgumentException("input XML document is not a DefItem XML");
            }

            this.id_ = id;
            this.builtin_ = builtin;
            this.definition_ = definition;
            this.InitXmlElements_(fragmentDoc);
            this.childrenHt_ = new Dictionary<string, IDefItemNode>();
        }

        /// <summary>
        /// Constructor from an XML
        /// </summary>
        private DefItem(string itemXmlFragment)
            : this(null, itemXmlFragment, null, true)
        {
            // get the ID
            XmlDocument defItemDoc = XmlUtils.LoadXml(itemXmlFragment, false);
            // The chained constructor parsed the fields with a null id and builtin true; the
            // fragment is loaded again to take the id and builtin attributes that ExportItem
            // writes. No definition is attached.
            XmlElement root = defItemDoc.DocumentElement;
            this.id_ = XmlUtils.GetAttributeValue(root, Xml.ATTR_ID, false);
            this.builtin_ = Convert.ToBoolean(XmlUtils.GetAttributeValue(root, Xml.ATTR_BUILTIN, true));
        }

 #endregion

        /// <summary>
        /// search:clone:def_item
        /// </summary>
        private DefItem(DefItem copyObject, bool keepId) 
            : this(keepId || copyObject.definition_.IsAtomic ? copyObject.Id : null,
              copyObject.ToString(),
              (copyObject.definition_.Clone(keepId) as PolicyDefinition),
              keepId || copyObject.definition_.IsAtomic ? copyObject.BuiltIn : false)
        {
            // The id and built-in flag are kept when keepId is true or the definition is atomic.
            // Otherwise the copy gets a null id and builtin false: keepId false with a non-atomic
            // definition yields an id-less, non-built-in item. The source must have a definition,
            // and its fields are re-parsed from its ToString output.
            this.childrenHt_ = new Dictionary<string, IDefItemNode>(copyObject.childrenHt_.Count);

            foreach (string key in copyObject.childrenHt_.Keys)
            {
                // Each child is cloned with the same keepId and stored under the same key in the
                // new dictionary.
                this.childrenHt_.Add(key, copyObject.childrenHt_[key].Clone(keepId) as IDefItemNode);
            }            
        }

        private DefItem(object id, DefItem copyObject, PolicyDefinition definition, bool builtIn)
            : this(id, copyObject.ToString(), definition, builtIn)
        {
            // The dictionary reference is shared, not copied, so adding or removing a child
            // through either item changes both; dirty_ is copied instead of staying true.
            this.childrenHt_ = copyObject.childrenHt_;
            this.dirty_ = copyObject.dirty_;
        }

        #endregion

        /// <summary>
        /// Serializes this object and its content
        /// </summary>
        /// 
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Fields held in the XML travel as one unindented string; the id, built-in flag, dirty
            // flag, definition and children go under separate keys.
            info.AddValue("xml", this.ToString(false));
            info.AddValue("_builtin", this.builtin_);
            info.AddValue("_dirty", this.dirty_);
            if (this.id_ == null)
            {
                info.AddValue(HAS_ID, false);
            }
            else
            {
                info.AddValue(HAS_ID, true);
                info.AddValue("_id", this.id_);
                // The runtime type's full name is stored so the reading constructor can request
                // the id as that type.
                info.AddValue("_idType", this.id_.GetType().FullName);
            }
            if (this.definition_ == null)
            {
                info.AddValue(HAS_DEF, false);
            }
            else
            {
                info.AddValue(HAS_DEF, true);

                // Serialize the definition without its modifications descriptor
                DefModifications tmpModifications = this.definition_.ModificationsDescriptor;
                // The descriptor is detached only while the definition is turned into text and put
                // back afterwards, so the stored string leaves it out and the live definition
                // keeps it.
                this.definition_.ModificationsDescriptor = null;
                info.AddValue("_definition", this.definition_.ToString());
                info.AddValue("defBuiltin", this.definition_.BuiltIn);
                if (this.definition_.Id == null)
                {
                    info.AddValue(HAS_DEF_ID, false);
                }
                else
                {
                    info.AddValue(HAS_DEF_ID, true);
                    info.AddValue("defId", this.definition_.Id);
                    info.AddValue("defIdType", this.definition_.Id.GetType().FullName);
                }
                this.definition_.ModificationsDescriptor = tmpModifications;
            }
            if (this.childrenStr_ == null)
            {
                info.AddValue(HAS_CHILREN_STR, false);
            }
            else
            {
                info.AddValue(HAS_CHILREN_STR, true);
                info.AddValue("_childrenStr", this.childrenStr_);
            }
            // The whole dictionary goes to the formatter, so each child node must itself be
            // serializable.
            info.AddValue("_childrenHt", this.childrenHt_);                        
        }

        #region Public Factory Methods

		public static DefItem CreateDefItem(object id, string value, 
			string publicInfo, string privateInfo, 
			PolicyDefinition definition, bool builtin)
		{
            return new DefItem(id, value, publicInfo, privateInfo, definition, builtin);
		}

		public static DefItem CreateDefItem(object id, string itemXmlFragment, PolicyDefinition definition, bool builtin)
		{
            return new DefItem(id, itemXmlFragment, definition, builtin);
		}

        /// <summary>
        /// Unlike cloning, the new item shares the template's children dictionary and copies its
        /// dirty flag; only the XML-held fields are re-parsed.
        /// </summary>
        public static DefItem CreateDefItem(object id, DefItem template, PolicyDefinition definition, bool builtIn)
        {
            return new DefItem(id, template, definition, builtIn);
        }

        /// <summary>
        /// Counterpart of ExportItem: id and builtin come from the fragment's attributes, and the
        /// item has no definition.
        /// </summary>
        public static DefItem ImportDefItem(string itemXmlFragment)
        {
            return new DefItem(itemXmlFragment);
        }

        /// <summary>
        /// Creates a new DefItem meant to be used in an offline PolicyDefinition.
        /// It's ID is set to null, therefore it cannot retrieve the latest version of itself from 
        /// the DefItemProvider. 
        /// The only way to get this item onto the server is to have a PolicyDefinition containing 
        /// is as an addition (new item) and upload the PolicyDefinition to the server. Only then 
        /// will it be added to the DB (and as such receive an ID).
        /// </summary>
        /// <param name="value"></param>
        /// <param name="publicInfo"></param>
        /// <param name="privateInfo"></param>
        /// <param name="definition"></param>
        /// <returns></returns>
        public static DefItem CreateOfflineDefItem(string value, string publicInfo, string privateInfo, 
                                                   PolicyDefinition definition)
        {
            // Built with a null id and builtin false, then registered as an added item in the
            // definition's modifications descriptor; the definition and its descriptor must be
            // set.
            DefItem offlineDefItem = new DefItem(null, value, publicInfo, privateInfo, definition, false);
            offlineDefItem.Definition.ModificationsDescriptor.AddItem(offlineDefItem);

            return offlineDefItem;
        }
        #endregion

        #region Public Methods

        public void RemoveFromDefinition() 
        {
            // Built-in items cannot be removed; other items are recorded as removals in the
            // definition's descriptor, not deleted here.
            if (builtin_) 
            {
                throw new SOperationAbortedException(Caltavex.Utils.Exceptions.Errors.E_CANNOT_REMOVE_BUILT_IN_DEFITEM, "Cannot remove built in item");
            }

            this.Definition.ModificationsDescriptor.RemoveItem(this);
        }

		public string ExportItem()
		{
            // Starts from the normal XML and adds the id and builtin attributes, which ToXml
            // leaves out; ImportDefItem reads them back.
            XmlDocument doc = this.ToXml();
            XmlElement itemNode = doc.DocumentElement;

            // Change to use the id and not the alias
            XmlUtils.SetAttributeValue(itemNode, Xml.ATTR_ID, this.id_.ToString(), false);

            // Keep track whether builtin or not
            XmlUtils.SetAttributeValue(itemNode, Xml.ATTR_BUILTIN, builtin_.ToString(), false);

            return XmlUtils.ToString(itemNode, false);
		}

        /// <summary>
        /// Get the definition item as an XML DOM
        /// </summary>
        /// <returns></returns>
        public XmlDocument ToXml()
        {
			// load XML element for the current def item
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = false;
            // The value, public and private elements are always written, in that order and even
            // when empty, because InitXmlElements_ looks each of them up when reading.
            XmlElement itemNode = doc.CreateElement(Xml.TAG_DEF_ITEM);
            XmlElement valueNode = doc.CreateElement(Xml.TAG_VALUE);
		    XmlElement publicNode = doc.CreateElement(Xml.TAG_PUBLIC);
		    XmlElement privateNode = doc.CreateElement(Xml.TAG_PRIVATE);
			doc.AppendChild(itemNode);
		    itemNode.AppendChild(valueNode);
		    itemNode.AppendChild(publicNode);
		    itemNode.AppendChild(privateNode);

            XmlUtils.SetAttributeValue(itemNode, Xml.ATTR_DIRECT_DELETION, this.allowOnlyDirectDelete_.ToString(), false);
            XmlUtils.SetAttributeValue(itemNode, Xml.ATTR_COMPARE, this.comparisonMode_.ToString(), false);
            XmlUtils.SetAttributeValue(itemNode, Xml.ATTR_DESC, XmlUtils.XmlEscape(this.description_), false);
            XmlUtils.SetAttributeValue(itemNode, Xml.ATTR_LAST_SAVED, this.lastSaved_.ToString(DefItem.dateTimeFormat_),false);
            XmlUtils.SetAttributeValue(itemNode, Xml.ATTR_LAST_SAVED_BY, this.lastSavedBy_, false);
            XmlUtils.SetAttributeValue(itemNode, Xml.ATTR_NAME, XmlUtils.XmlEscape(this.name_), false);

            // Texts are escaped before being set as inner XML, so markup characters in them stay
            // text rather than becoming elements; InitXmlElements_ passes them through
            // XmlDecodeValue when reading.
            privateNode.InnerXml = XmlUtils.XmlEscape(this.privateInfo_);
			publicNode.InnerXml = XmlUtils.XmlEscape(this.publicInfo_);	
			valueNode.InnerXml = XmlUtils.XmlEscape(this.value_);

            if (!string.IsNullOrEmpty(this.childrenStr_))
            {
                // The children markup goes after the three text elements; assigning InnerXml
                // re-parses the whole content, so childrenStr_ must be well-formed XML or this
                // throws.
                itemNode.InnerXml += this.childrenStr_;
            }

		    return doc;
        }

        public virtual string ToString(bool indent) 
		{
			// Writes only the root element; the unindented form is what the cloning constructors
			// re-parse and GetObjectData stores.
			return XmlUtils.ToString(ToXml().DocumentElement, indent);
		}


        public override string ToString()
        {
            return ToString(false);
        }

        #endregion

        #region Private Methods

        #region Xml Parsing

        /// <summary>
        /// Initializes members of this class from a DefItem XML definition
        /// </summary>
        /// <param name="itemXml"></param>
        private void InitXmlElements_(XmlDocument itemXml) 
        {
			// load XML element for the current definition
            XmlElement itemNode = itemXml.DocumentElement;

            // parse data given on this specific node
            XmlElement childrenNode = (XmlElement)XmlUtils.GetNode(itemNode, DefinitionRelationParsers.TAG_CHILDREN, false);
            // A children element, if present, is kept as raw outer XML; if absent, childrenStr_
            // keeps whatever value it already had.
            if (childrenNode != null)
            {
                this.childrenStr_ = childrenNode.OuterXml;
            }

            name_ = XmlUtils.GetAttributeValue(itemNode, Xml.ATTR_NAME, DefItem.DefaultName, true);
		    // A missing compare attribute means Equals; a present one must name a CompareModes
		    // member or Enum.Parse throws.
		    comparisonMode_ = (CompareModes) Enum.Parse(typeof(CompareModes), XmlUtils.GetAttributeValue(itemNode, Xml.ATTR_COMPARE, CompareModes.Equals.ToString(), false));
		    description_ = XmlUtils.GetAttributeValue(itemNode, Xml.ATTR_DESC, DefItem.DefaultDescription, true);
            lastSavedBy_ = XmlUtils.GetAttributeValue(itemNode, Xml.ATTR_LAST_SAVED_BY, DefItem.DefaultLastSavedBy, false);

            // A missing lastSaved attribute falls back to DateTime.MinValue written in the shared
            // format, so that case parses to DateTime.MinValue.
            this.lastSaved_ = System.Convert.ToDateTime(XmlUtils.GetAttributeValue(itemNode, Xml.ATTR_LAST_SAVED, DateTime.MinValue.ToString(dateTimeFormat_), false), dateTimeFormat_);
            // A missing onlyDeleteDirectly attribute means false; a present one must be text that
            // Convert.ToBoolean accepts.
            this.allowOnlyDirectDelete_ = Convert.ToBoolean(XmlUtils.GetAttributeValue(itemNode, Xml.ATTR_DIRECT_DELETION, System.Boolean.FalseString, false));

            value_ = XmlUtils.XmlDecodeValue(XmlUtils.GetNode(itemNode, Xml.TAG_VALUE, true).InnerXml);
            privateInfo_ = XmlUtils.XmlDecodeValue(XmlUtils.GetNode(itemNode, Xml.TAG_PRIVATE, true).InnerXml);
            publicInfo_ = XmlUtils.XmlDecodeValue(XmlUtils.GetNode(itemNode, Xml.TAG_PUBLIC, true).InnerXml);
        }

        #endregion

        /// <summary>
        /// Reports a change of this item to the modifications descriptor of its definition
        /// </summary>
        private void ReportChange_()
        {
            // Nothing is reported or raised for an item outside a definition, or one whose
            // definition has no modifications descriptor.
            if (this.Definition != null && this.Definition.ModificationsDescriptor != null)
            {
                this.Definition.ModificationsDescriptor.EditItem(this);
                // The event fires after the descriptor records the edit but before the calling
                // setter sets dirty_, so handlers see the previous dirty state.
                if (this.OnItemModified != null)
                {
                    this.OnItemModified(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Public Properties

        public string ChildrenString
        {
            get { return this.childrenStr_; }
            set { this.childrenStr_ = value; }
        }

        public DefinitionEntry Entry 
        {
            // Builds a new entry on each read from the definition's id and revision and this
            // item's id; the item must have a definition.
            get { return new DefinitionEntry(definition_.Id, this.id_, definition_.Revision); }
        }

        public PolicyDefinition Definition
        {
            get { return definition_; }
            set { definition_ = value; }
        }

        public object Id
        {
            get { return id_; }
        }

        public string Value
        {
            get { return value_; }
            set { 
                // Only an actual change reports and dirties the item; assigning the same string
                // does nothing, and PublicInfo follows the same rule.
                if (this.value_ != value)
                {
                    this.value_ = value;
                    this.ReportChange_();
                    this.dirty_ = true;
                }
            }
        }

        public string PublicInfo
        {
            get { return publicInfo_; }
            set 
            {
                if (this.publicInfo_ != value)
                {
                    this.publicInfo_ = value;
                    this.ReportChange_();
                    this.dirty_ = true;
                }
            }
        }

        public string PrivateInfo
        {
            get { return privateInfo_; }
            set 
            { 
                // Unlike Value and PublicInfo, this setter neither reports the change nor marks
                // the item dirty.
                this.privateInfo_ = value; 
            }
        }

        public string Name
        {
            get { return name_; }
            set 
            {
                // Null is rejected; any other assignment, even of the current name, reports a
                // change and marks the item dirty.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                this.name_ = value; 
                this.ReportChange_();
                this.dirty_ = true;
            }
        }

        public CompareModes ComparisonMode
        {
            get { return comparisonMode_; }
            set 
            { 
                // Reported and marked dirty on every assignment, with no equality check.
                this.comparisonMode_ = value; 
                this.ReportChange_();
                this.dirty_ = true;
            }
        }

        public bool BuiltIn
        {
            get { return builtin_; }
        }

        public string Description 
        {
            get { return description_; }
            set 
            {
                // Same rule as Name: null throws, and any other value always reports and dirties.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                this.description_ = value; 
                this.ReportChange_();
                this.dirty_ = true;
            }
        }

        public DateTime LastSaved
        {
            get { return this.lastSaved_; }
            // Setting the save time neither reports a change nor marks the item dirty.
            set { this.lastSaved_ = value; }
        }

        public string LastSavedBy
        {
            get { return this.lastSavedBy_; }
            set 
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                this.lastSavedBy_ = value; 
            }
        }

        /// <summary>
        /// Signals whether the definition can remove this DefItem by itself or whether it should 
        /// be removed by removing the definition containing it
        /// </summary>
        /// 
        public bool AllowOnlyDirectDeletion 
        { 
            get { return this.allowOnlyDirectDelete_; }
            set { this.allowOnlyDirectDelete_ = value; }
        }

        /// <summary>
        /// Signals the item that it should update the DB with its changes next time we hit up the defItemProvider
        /// </summary>
        public bool IsDirty 
        { 
            get 
            {
                return dirty_;
            }
            set
            {
                this.dirty_ = value;
            }
        }

        public IDictionary<string, IDefItemNode> Children
        {
            // Returns the live dictionary, so callers edit the children directly, and such edits
            // are not reported through ReportChange_.
            get { return this.childrenHt_; }
        }

        #endregion

        #region Clone Methods

        public object Clone(bool keepId) 
        {
            // Goes through the copy constructor: XML fields are re-parsed, the definition is
            // cloned with keepId, and children are cloned into a new dictionary.
            return new DefItem(this, keepId);
        }

        #endregion Clone Methods
    }
}
