using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.Runtime.Serialization;
using Caltavex.Utils;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Xml;


namespace Caltavex.Common.Policy.Inspector
{
    /// <summary>
    ///<para/> PolicyDefinition object
    ///<para/> Class for handling PolicyDefinition
    ///<para/> after getting it from the SOAP WS
    ///<para/> Wraps the XML object
    ///<para/> Implements serializable interface to pass this object over remoting calls
    /// </summary>
    [Serializable]
    public class PolicyDefinition : IDefItemNode, ISerializable, ICloneableExtended
    {
        /// <summary>
        /// Xml attributes and tags
        /// </summary>
        public abstract class Xml
        {
            // XML tags
            public const string TAG_DEFINITION          = "definition";

            // XML attributes
            public const string ATTR_ID                 = "id";
            public const string ATTR_NAME               = "name";
            public const string ATTR_LAST_SAVED         = "lastSaved";
            public const string ATTR_LAST_SAVED_BY      = "lastSavedBy";
            public const string ATTR_REVISION           = "revision";
            public const string ATTR_DESCRIPTION        = "description";
            public const string ATTR_VERSION            = "version";
            public const string ATTR_READ_ONLY          = "readOnly";
            public const string ATTR_BUILTIN            = "builtin";
            public const string ATTR_FULL_DOWNLOAD      = "fullDownloadHint";
            public const string ATTR_ATOMIC             = "atomic";
            public const string ATTR_DIRECT_DELETION    = "onlyDeleteDirectly";

            /// <summary>
            /// the names of the reserved attributes 
            /// </summary>
            public static string[] ReservedAttributes
            {
                get
                {
                    return new string[] { ATTR_ID, ATTR_NAME, ATTR_LAST_SAVED, ATTR_LAST_SAVED_BY, 
                        ATTR_REVISION, ATTR_DESCRIPTION, ATTR_VERSION, ATTR_READ_ONLY, ATTR_BUILTIN, 
                        ATTR_FULL_DOWNLOAD, ATTR_ATOMIC, ATTR_DIRECT_DELETION };
                }
            }

        } // class Xml


        // Execution const

        // The initial revision
        public const int InitialRevision        = 0;

        /// <summary>
        /// Constant for converting LastSavedTime to/from string
        /// <para/> Pattern is yyyy/MM/dd
        /// </summary>
        public const string DateFormat = "yyyy/MM/dd";

        /// <summary>
        /// Constant for converting LastSavedTime to/from string
        /// <para/> Pattern is HH:mm:ss
        /// </summary>
        public const string TimeFormat = "HH:mm:ss";

        // Default for Xml persistency
        public const string DefaultDescription  = "";
        public const string DefaultLastSavedBy  = "Anonymous";
        public const bool   DefaultReadOnly     = false;

        // Constants with default values
        // with these we determine the default values that we get from the serialized object

        // "old" serialization constants
        private const string HAS_ID                 = "hasId";
        private const string HAS_TEMPLATE           = "hasTemplate";


        // The version of this definition format
        public static readonly int Version;


        // Class static members
        private static DateTimeFormatInfo           dateTimeFormat_;

        // object members
        // the DefinitionDescriptor, stores new, edited and removed items
        private DefModifications                    modificationsDesc_;

        // the definition's unique id
        private object                              id_;
        // the definition's version - used to supply semi-persistency between versions
        private int                                 originalVersion_;

        private uint                                revision_;
        private string                              name_;
        private string                              description_;

        private DateTime                            lastSaved_;
        private string                              lastSavedBy_;

        private bool                                fullDownloadHint_;
        private bool                                isAtomic_;
        private bool                                readOnly_;
        private bool isValid_;

        private object                              templateId_;

        private bool                                allowOnlyDirectDelete_;
        // indicates whether the definition has been downloaded from the SXP
        // or it was locally built by the client
        private bool builtin_;
        // a dictionary of names an their corrosponding values
        // of attributes that are not listed in the doc,
        // or the private storage (e.g deployment status)
        private Dictionary<string, string> additionalAttributes_;


        // static construction
        static PolicyDefinition()
        {
            Version = 1;

            // init date time format
            dateTimeFormat_                 = new DateTimeFormatInfo();
            dateTimeFormat_.ShortDatePattern = DateFormat;
            dateTimeFormat_.ShortTimePattern = TimeFormat;
        }



        #region Construction

        /// <summary>
        /// constructor for serialization
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="ctxt">serialization context - not used</param>
        public PolicyDefinition(SerializationInfo info, StreamingContext ctxt)
        {
            // read id
            id_ = null;
            // The hasId flag is read first because "_id" and "_idType" are written only when the
            // id is not null; reading them for an offline definition would throw.
            if ((bool)info.GetValue(HAS_ID, typeof(bool)))
            {
                // The type of the stored id is rebuilt from the full type name saved next to it,
                // so the id must be of a type that Type.GetType can resolve by that name on the
                // receiving side; otherwise the lookup yields null and GetValue fails.
                id_ = info.GetValue("_id", Type.GetType((string)info.GetValue("_idType", typeof(string))));
            }

            // read template id
            templateId_ = null;
            // The template id is likewise written only when set, so its presence flag must be
            // checked before reading it.
            if ((bool)info.GetValue(HAS_TEMPLATE, typeof(bool)))
            {
                templateId_ = info.GetValue("_templateId", typeof(object));
            }

            this.isValid_ = (bool)info.GetValue("_isValid", typeof(bool));
            this.originalVersion_ = (int)info.GetValue("_originalVersion", typeof(int));
            this.readOnly_ = (bool)info.GetValue("_readOnly", typeof(bool));
            this.builtin_ = (bool)info.GetValue("_builtin", typeof(bool));

            // read XMLDocument
            string defStr = (string)info.GetValue("xml", typeof(string));
            XmlDocument defXML = new XmlDocument();
            defXML.XmlResolver = null;
            defXML.PreserveWhitespace = false;
            defXML.LoadXml(defStr);
            // InitXmlElements_ reads revision, name, flags and metadata from the root attributes
            // and must run before the descriptor is built, since the empty-branch below uses
            // Revision.
            this.InitXmlElements_(defXML);

            // load descriptor
            if (defXML.DocumentElement.InnerXml.Length > 0)
            {
                // The serialized descriptor is used only when the definition XML has child
                // content; for an empty definition a fresh descriptor is made instead, even if one
                // was written.
                this.modificationsDesc_ = (DefModifications)info.GetValue("_modificationsDesc", typeof(DefModifications));
                // Deserialized items do not carry a link back to this object, so each added,
                // edited and removed item is pointed at this definition again.
                this.SetItemsReference_();
            }
            else
            {
                // A fresh descriptor starts at the next revision, e.g. a stored revision of 7
                // gives a descriptor for revision 8.
                this.modificationsDesc_ = new DefModifications(this.Revision + 1);
            }

        }

        /// <summary>
        /// Creates a new, empty definition
        /// Against Remote Mode
        /// </summary>
        /// <param name="isValid">indicates whether the definition is consistent</param>
        private PolicyDefinition(bool isValid, object id, uint revision, DateTime lastSaved, bool builtin)
        {
            originalVersion_ = PolicyDefinition.Version;
            this.isValid_ = isValid;
            this.id_ = id;
            templateId_ = null;
            builtin_ = builtin;
            // The descriptor targets revision + 1, so an offline definition created at revision 0
            // collects its changes for revision 1.
            modificationsDesc_ = new DefModifications(revision + 1);
            revision_ = revision;
            // A new GUID string is used as the name so that a new definition never collides with
            // an existing one by default.
            name_ = UniqueName_;
            description_ = PolicyDefinition.DefaultDescription;
            lastSaved_ = lastSaved;
            lastSavedBy_ = PolicyDefinition.DefaultLastSavedBy;
            allowOnlyDirectDelete_ = false;
            isAtomic_ = false;
            // New definitions default to full download, matching the "true" default used when the
            // attribute is absent from XML.
            fullDownloadHint_ = true;
            additionalAttributes_ = new Dictionary<string, string>();
        }

        /// <summary>
        /// Constructor used by CreateDefinition methods
        /// </summary>
        /// <param name="definition">the source object</param>
        /// <param name="id">the unique ID of the definition</param>
        private PolicyDefinition(PolicyDefinition definition, object id, uint revision)
            : this((XmlDocument)definition.ToXml().Clone(), id, definition.builtin_)
        {
            // The revision from the XML is overwritten with the caller's value after the chained
            // constructor has run InitXmlElements_.
            revision_ = revision;

            // INV: '_readOnly' is only used for built-in definitions which are not allowed to be
            // cloned (hence the order matters here)
            readOnly_ = definition.readOnly_;
        }

        /// <summary>
        /// Called by CreateOfflineDefinition functions
        /// and from the ImportDefinition function
        /// </summary>
        /// <param name="defXml">the xml document that holds the definition</param>
        /// <param name="id">the definition ID</param>
        private PolicyDefinition(XmlDocument defXml, object id, bool builtin)
        {
            if (defXml == null)
            {
                throw new ArgumentNullException("defXml");
            }

            XmlElement root = defXml.DocumentElement;
            // Only a document whose root element is named "definition" is accepted; any other root
            // throws before any field is set.
            if (root.Name != Xml.TAG_DEFINITION)
            {
                throw new ArgumentException("input XML document is not a definition XML");
            }

            this.builtin_ = builtin;
            this.id_ = id;

            // template id - for the newly created object - is NULL
            this.templateId_ = null;

            // init values
            this.isValid_ = true;
            this.originalVersion_ = PolicyDefinition.Version;
            // Attribute parsing happens before the descriptor is built because the empty-content
            // branch relies on the parsed Revision.
            this.InitXmlElements_(defXml);

            // create descriptor
            // if definition is empty create empty descriptor
            if (defXml.DocumentElement.InnerXml.Length > 0)
            {
                // backward compatibility
                this.modificationsDesc_ = new DefModifications(defXml.DocumentElement.InnerXml);
                this.SetItemsReference_();
            }
            else
            {
                // An empty definition gets a descriptor for the next revision, e.g. revision 3
                // gives a descriptor for revision 4.
                this.modificationsDesc_ = new DefModifications(this.Revision + 1);
            }
        }

        /// <summary>
        /// Called by ImportDefinition functions
        /// </summary>
        /// <param name="defXml">the xml document that holds the definition</param>
        private PolicyDefinition(XmlDocument defXml)
        {
            if (defXml == null)
            {
                throw new ArgumentNullException("defXml");
            }

            XmlElement root = defXml.DocumentElement;
            if (root.Name != Xml.TAG_DEFINITION)
            {
                throw new ArgumentException("input XML document is not a definition XML");
            }

            // init built-in generic values
            this.id_ = XmlUtils.GetAttributeValue(root, Xml.ATTR_ID, true);
            this.templateId_ = null;
            // A missing or non-boolean builtin attribute makes Convert.ToBoolean throw, so
            // imported XML must carry a valid "True" or "False" value.
            this.builtin_ = Convert.ToBoolean(XmlUtils.GetAttributeValue(root, Xml.ATTR_BUILTIN, true));

            this.isValid_ = true;
            this.originalVersion_ = PolicyDefinition.Version;
            this.InitXmlElements_(defXml);

            if (defXml.DocumentElement.InnerXml.Length > 0)
            {
                this.modificationsDesc_ = new DefModifications(defXml.DocumentElement.InnerXml);
                this.SetItemsReference_();
            }
            else
            {
                this.modificationsDesc_ = new DefModifications(this.Revision + 1);
            }
        }

        /// <summary>
        /// Called from the Clone method
        /// </summary>
        /// <param name="copyObject">the original definition object</param>
        /// <param name="keepId">boolean flag</param>
        private PolicyDefinition(PolicyDefinition copyObject, bool keepId)
        {
            XmlDocument defXml = copyObject.ToXml();
            // All attribute-based fields, including the name, are first copied from the source
            // XML; the branch below may then replace id, template id and name.
            this.InitXmlElements_(defXml);

            // new ID
            id_ = keepId || copyObject.builtin_ ? copyObject.id_ : null;

            // backup original ID
            // if definition is built-in
            // never edit its name
            if (!keepId && !copyObject.builtin_)
            {
                // For a true copy the source id is kept as the template id, and the new object has
                // no id until it is assigned one.
                templateId_ = copyObject.id_;

                // append unique suffix to produce a distinct name
                // the original name is truncated so the result does not exceed the maximal name length
                int copyDefNameMaxLength = Math.Min(230 ,copyObject.Name.Length);
                // The UTC tick count makes the copy's name differ from the original; two copies
                // made within the same tick would still get the same name.
                this.Name = copyObject.Name.Substring(0, copyDefNameMaxLength)  + '_' + DateTime.UtcNow.Ticks.ToString(); 
            }

            this.readOnly_ = copyObject.readOnly_;
            this.originalVersion_ = copyObject.originalVersion_;
            this.isValid_ = copyObject.isValid_;
            this.builtin_ = copyObject.builtin_;

            // clone descriptor - allow null descriptors
            if (copyObject.modificationsDesc_ != null)
            {
                // The descriptor clone receives keepId, so the copied items follow the same id
                // policy as the definition itself.
                modificationsDesc_ = copyObject.modificationsDesc_.Clone(keepId) as DefModifications;
            }
            else
            {
                // With no descriptor on the source, the new one uses the source revision itself,
                // not revision + 1 as the other constructors do.
                modificationsDesc_ = new DefModifications(copyObject.Revision);
            }
        }

        #endregion // construction



        #region Public API - Static methods

        /// <summary>
        /// Called by the SPExplorer component after retrieving a definition from the SXP
        /// </summary>
        /// <param name="definitionXml">XML document holding the definition</param>
        /// <param name="id">definition ID</param>
        /// <returns>the policy definition</returns>
        public static PolicyDefinition CreateDefinition(XmlDocument definitionXml, object id, bool builtin)
        {
            return new PolicyDefinition(definitionXml, id, builtin);
        }


        /// <summary>
        /// Called when creating a new definition to be sent to SXP,
        /// OR to generate a new copy of a definition
        ///<para/> NOTE !!! the definition is not automatically added to the SXP !!!
        /// </summary>
        /// <param name="definition">The definition to use as template</param>
        /// <param name="id">The id for the new definition - null for no ID</param>
        /// <returns>a new definition</returns>
        public static PolicyDefinition CreateDefinition(PolicyDefinition definition, object id, uint revision)
        {
            return new PolicyDefinition(definition, id, revision);
        }


        /// <summary>
        /// If called, the new definition must later be assigned to the SXP through
        /// other means
        /// </summary>
        /// <param name="defXmlFragment">the xml holding the definition (not the xml "documnet"
        /// string format, can be used for CreateDefinition() from CreateOfflineDefinition()</param>
        /// <param name="id">the short name representing this definition</param>
        /// <returns>policy definition</returns>
        public static PolicyDefinition CreateDefinition(string defXmlFragment, object id, bool builtin)
        {
            // call XmlUtils.LoadXml to make sure we preserve white spaces
            // this is important for decryption on SXP.PMD
            // PreserveWhitepsaces should always be true, but we
            // inherit XmlUtils.LoadXml's behaviour
            XmlDocument defXml = XmlUtils.LoadXml(defXmlFragment, false);
            return CreateDefinition(defXml, id, builtin);
        }


        /// <summary>
        /// If called, the new policy object is returned, and if any definition
        /// is added to it, the definition's only persistency method is through the
        /// XML format
        /// In order to send the definition to the server a CreateDefinition will have to
        /// be called with the same parameters, only after the ExportDefinition is called
        /// </summary>
        /// <param name="builtin">Indicates whether the creator of this object is a provider-type function
        /// (ex. a provider that dynamically matches hw in the local computer) or on the other hand
        /// a consumer-type function. When this parameter is true, it means that the created definitions
        /// are stored/shared
        /// For example a provider of HDD serial numbers will set this flag,
        /// as it will enumerate all the HDDs connected
        /// </param>
        /// <returns>an offline policy definition</returns>
        public static PolicyDefinition CreateOfflineDefinition(bool builtin)
        {
            // Offline definitions have no id, start at revision 0 and use the library's null date
            // as their last-saved time.
            return new PolicyDefinition(true, null, 0, TimingUtils.DateTimeNullValue, builtin);
        }


        /// <summary>
        /// If called, the new definition must later be assigned to the SXP through
        /// other means
        /// </summary>
        /// <param name="defXmlFragment">the xml holding the definition (not the xml "documnet"
        /// string format, can be used for CreateDefinition() from CreateOfflineDefinition()</param>
        /// <returns>policy definition</returns>
        public static PolicyDefinition CreateOfflineDefinition(string defXmlFragment, bool builtin)
        {
            XmlDocument defXml = new XmlDocument();
            defXml.XmlResolver = null;
            // Whitespace is not preserved on this path, unlike CreateDefinition(string, ...) which
            // goes through XmlUtils.LoadXml.
            defXml.LoadXml(defXmlFragment);
            return CreateOfflineDefinition(defXml, builtin);
        }


        /// <summary>
        /// If called, the new definition must later be assigned to the SXP through
        /// other means
        /// </summary>
        /// <param name="defXml">the xml document holding the definition</param>
        /// <returns>policy definition</returns>
        public static PolicyDefinition CreateOfflineDefinition(XmlDocument defXml, bool builtin)
        {
            return new PolicyDefinition(defXml, null, builtin);
        }


        /// <summary>
        /// Import a definition from an external XML format. use ImportDefinition to create
        /// definitions from exported XMLs NOT from fragments (like the SPExplorer uses to
        /// call CreateDefinition and CreateOfflineDefinition - both are reserved methods)
        /// </summary>
        /// <param name="defXmlFragment">the xml holding the definition (not the xml "documnet"
        /// string format</param>
        /// <returns>policy definition</returns>
        public static PolicyDefinition ImportDefinition(string defXmlFragment)
        {
            XmlDocument defXml = new XmlDocument();
            defXml.XmlResolver = null;
            defXml.LoadXml(defXmlFragment);

            return new PolicyDefinition(defXml);
        }


        /// <summary>
        /// Import a definition from an external XML format. use ImportDefinition to create
        /// definitions from exported XMLs NOT from fragments (like the SPExplorer uses to
        /// call CreateDefinition and CreateOfflineDefinition - both are reserved methods)
        /// </summary>
        /// <param name="defXml">the xml holding the definition</param>
        /// <returns>policy definition</returns>
        public static PolicyDefinition ImportDefinition(XmlDocument defXml)
        {
            return new PolicyDefinition(defXml);
        }


        #endregion // Public API - Static methods



        // Public API - Definition Manipulation

        /// <summary>
        /// Export clear text of the definition to the XML document
        /// </summary>
        /// <returns>the XML document with the definition in clear text</returns>
        public XmlDocument ExportDefinition()
        {
            // ToXml already writes the descriptor content; the inner XML is then replaced with the
            // exported form, which is what ImportDefinition reads back.
            XmlDocument xml = this.ToXml();

            if (modificationsDesc_ != null)
            {
                // Replacing InnerXml keeps the root's attributes but drops every child written by
                // ToXml.
                xml.DocumentElement.InnerXml = modificationsDesc_.Export();
            }
            else
            {
                xml.DocumentElement.InnerXml = string.Empty;
            }

            // Export needs a non-null id, since id_.ToString() is called without a check; an
            // offline definition without an id throws here.
            XmlUtils.SetAttributeValue(xml.DocumentElement, Xml.ATTR_ID, id_.ToString(), false);
            XmlUtils.SetAttributeValue(xml.DocumentElement, Xml.ATTR_BUILTIN, builtin_.ToString(), false);

            return xml;
        }

        /// <summary>
        /// Create the persistent form of the definition 
        /// in clear txt. Used either for export or
        /// for creation of the definition.
        /// </summary>
        /// <returns>the definition in persistent form</returns>
        public virtual XmlDocument ToXml()
        {
            XmlDocument xml = new XmlDocument();
            xml.PreserveWhitespace = false;

            XmlElement defElement = xml.CreateElement(Xml.TAG_DEFINITION);
            xml.AppendChild(defElement);

            // The attribute order here only affects the output text; InitXmlElements_ reads each
            // attribute by name.
            XmlUtils.SetAttributeValue(defElement, Xml.ATTR_DIRECT_DELETION, allowOnlyDirectDelete_.ToString(), false);
            XmlUtils.SetAttributeValue(defElement, Xml.ATTR_REVISION, revision_.ToString(), false);
            XmlUtils.SetAttributeValue(defElement, Xml.ATTR_DESCRIPTION, description_, false);
            XmlUtils.SetAttributeValue(defElement, Xml.ATTR_ATOMIC, isAtomic_.ToString(), false);
            XmlUtils.SetAttributeValue(defElement, Xml.ATTR_FULL_DOWNLOAD, fullDownloadHint_.ToString(), false);
            XmlUtils.SetAttributeValue(defElement, Xml.ATTR_NAME, name_, false);
            XmlUtils.SetAttributeValue(defElement, Xml.ATTR_LAST_SAVED_BY, lastSavedBy_, false);
            // The date is written with the "yyyy/MM/dd" and "HH:mm:ss" patterns that
            // InitXmlElements_ uses to parse it back.
            XmlUtils.SetAttributeValue(defElement, Xml.ATTR_LAST_SAVED, lastSaved_.ToString(dateTimeFormat_), false);

            // set the items
            if (modificationsDesc_ != null)
            {
                // The descriptor's ToString form is stored as the children, which the XML-based
                // constructors later pass back to DefModifications.
                defElement.InnerXml = modificationsDesc_.ToString();
            }
            else
            {
                defElement.InnerXml = string.Empty;
            }

            // set definition object attributes (ID, BUILTIN)
            if (id_ != null)
            {
                // An id attribute is written only when the id is set, so offline definitions
                // produce XML without one.
                XmlUtils.SetAttributeValue(defElement, Xml.ATTR_ID, id_.ToString(), false);
            }

            XmlUtils.SetAttributeValue(defElement, Xml.ATTR_BUILTIN, builtin_.ToString(), false);

            return xml;
        }


        /// <summary>
        /// override default ToString to return the serialized
        /// version of the definition
        /// </summary>
        /// <returns>the xml document string representation</returns>
        public virtual string ToString(bool indent)
        {
            // The text is built from a freshly generated document each time, so it always reflects
            // the current field values.
            return XmlUtils.ToString(ToXml().DocumentElement, indent);
        }


        /// <summary>
        /// override default ToString to return the serialized
        /// version of the definition
        /// </summary>
        /// <returns>the xml document string representation</returns>
        public override string ToString()
        {
            return ToString(false);
        }


        /// <summary>
        /// implement the serialization methods
        /// this serialization method does not return the xml representation of the object
        /// but rather serializes its XML to a string
        /// </summary>
        /// <param name="info">object used to serialize</param>
        /// <param name="context">context, not used</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The XML text holds the attributes and items; the fields below carry state that the
            // XML does not hold, such as validity and template id.
            info.AddValue("xml", ToString());

            // add id
            if (id_ == null)
            {
                info.AddValue(HAS_ID, false);
            }
            else
            {
                info.AddValue(HAS_ID, true);
                info.AddValue("_id", id_);
                // The id's full type name is stored so the deserializing constructor can read
                // "_id" back as the same type.
                info.AddValue("_idType", id_.GetType().FullName);
            }

            // add template id
            if (templateId_ == null)
            {
                info.AddValue(HAS_TEMPLATE, false);
            }
            else
            {
                info.AddValue(HAS_TEMPLATE, true);
                info.AddValue("_templateId", templateId_);
            }

            info.AddValue("_isValid", isValid_);
            info.AddValue("_originalVersion", originalVersion_);
            info.AddValue("_readOnly", readOnly_);

            // bacwards compatibility
            info.AddValue("_builtin", builtin_);

            // The descriptor is written even for empty definitions, but the reader uses it only
            // when the XML has child content.
            info.AddValue("_modificationsDesc", modificationsDesc_);
        }


        /// <summary>
        /// Generates an offline item
        /// </summary>
        /// <param name="value">item value</param>
        /// <param name="publicInfo">item public info</param>
        /// <param name="privateInfo">item private info</param>
        /// <returns>an offline item (not to be used as a public info holder yet - only as
        /// a value holder to be added to the definition)
        /// </returns>
        public DefItem GenerateDefItem(string value, string publicInfo, string privateInfo)
        {
            return DefItem.CreateOfflineDefItem(value, publicInfo, privateInfo, this);
        }



        // Public API - Properties

        /// <summary>
        /// definition short reference
        /// send this object as parameter to all the API calls
        /// </summary>
        public DefinitionEntry Entry
        {
            get
            {
                // Each call builds a new entry from the current id and revision, so a stored entry
                // does not follow later revision changes.
                return new DefinitionEntry(this.id_, null, this.Revision);
            }
        }

        /// <summary>
        /// Sets the descriptor seperately for cases where the engine
        /// is scanning a frangment (in this cases definition properties)
        /// such as the Id are not know
        /// </summary>
        /// <returns>returns the current descriptor</returns>
        public DefModifications ModificationsDescriptor
        {
            get
            {
                return modificationsDesc_;
            }
            set
            {
                modificationsDesc_ = value;
            }
        }


        /// <summary>
        /// Gets the original version of the definition
        /// </summary>
        public int OriginalVersion
        {
            get { return originalVersion_; }
        }


        /// <summary>
        /// Indicates if the definition is consistent
        /// </summary>
        public bool IsValid
        {
            get { return isValid_; }
        }

        /// <summary>
        /// definition ID in the SXP DefBank
        /// ID == null means offline definition (created offline)
        /// </summary>
        public object Id
        {
            get
            {
                return id_;
            }
        }


        /// <summary>
        /// template ID in the SXP DefBank
        /// TemplateId == null means the definition was not created by copying
        /// TemplateId is set when defintion is copied - this is the ID of the original instance
        /// </summary>
        public object TemplateId
        {
            get
            {
                return templateId_;
            }
            set
            {
                templateId_ = value;
            }
        }


        /// <summary>
        /// definition revision, unique for every definition change
        /// </summary>
        public uint Revision
        {
            get
            {
                return revision_;
            }
            set
            {
                revision_ = value;
            }
        }


        /// <summary>
        /// definition short name (max length = 255)
        /// (!!! UNIQUE within the policy file and between all policies !!!)
        /// </summary>
        public string Name
        {
            get
            {
                return name_;
            }
            set
            {
                name_ = value;
            }
        }


        /// <summary>
        /// definition description (max length = 255)
        /// </summary>
        public string Description
        {
            get
            {
                return description_;
            }
            set
            {
                description_ = value;
            }
        }


        /// <summary>
        /// Time the definition was last saved
        /// The setter requires a full datetime
        /// and does not trim it
        /// </summary>
        public DateTime LastSaved
        {
            get
            {
                return lastSaved_;
            }
            set
            {
                lastSaved_ = value;
            }
        }


        /// <summary>
        /// definition last changes were committed by
        /// </summary>
        public string LastSavedBy
        {
            get
            {
                return lastSavedBy_;
            }
            set
            {
                if (value == null)
                {
                    // A null value is rejected because ToXml writes this name as an attribute
                    // value.
                    throw new ArgumentNullException("value");
                }

                lastSavedBy_ = value;
            }
        }

        /// <summary>
        /// definition download status hint
        /// set to <b>true</b> to explicitly instruct that
        /// the definition must be downloaded within a bulk of definitions,
        /// <b>this does not guarentee the definition will be downloaded 
        /// within the next bulk of definitions</b>
        /// OR <b>false</b> to indicate the definition should
        /// not be downloaded by itself
        /// <para/>The SXP implements here an "optimization algorithm" to determine which
        /// definitions to download first
        /// </summary>
        public bool FullDownloadHint
        {
            get
            {
                return fullDownloadHint_;
            }
            set
            {
                fullDownloadHint_ = value;
            }
        }


        /// <summary>
        /// defintion modification persistency model
        /// true == atomic - the definition must be saved
        /// completely (if modified)
        /// false == non-atomic - the definition supports "cheap"
        /// save mode - in which only modified items are sent
        /// </summary>
        public bool IsAtomic
        {
            get
            {
                return isAtomic_;
            }
        }


        /// <summary>
        /// indicated whether the definition is read-only
        /// true == no update is allowed through the API
        /// false == no restrains
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return readOnly_;
            }
            set
            {
                readOnly_ = value;
            }
        }

        /// <summary>
        /// indicated whether the definition is a built-in definition
        /// true == the definition is built-in and storage in the definitions BANK is not allowed
        /// false == use normal methods
        /// </summary>
        public bool BuiltIn
        {
            get
            {
                return builtin_;
            }
        }


        /// <summary>
        /// indicates whether the definition allows lazy deletion only
        /// or whether it should be deleted right away
        /// </summary>
        public bool AllowOnlyDirectDeletion
        {
            get
            {
                return allowOnlyDirectDelete_;
            }
            set
            {
                allowOnlyDirectDelete_ = value;
            }
        }


        /// <summary>
        /// gets the value of the additional attribute
        /// with the given name; if the attribute does not exist 
        /// the behavior depends on the "validate" parameter:
        /// a) TRUE -> throw an exception
        /// b) FALSE -> return null
        /// </summary>
        /// <param name="attributeName">the name of the attribute</param>
        /// <param name="validate">specifies how to handle the case where the 
        /// attribute does not exist; TRUE means that an exception will be thrown,
        /// FALSE means that NULL will be returned</param>
        /// <returns>the attribute value</returns>
        /// <exception cref="ArgumentNullException"> if the specified name is null</exception>
        /// <exception cref="ArgumentException"> if the specified name is an empty string
        /// after trimming whitespaces, or if the specified name is not found
        /// and <em>validate</em> is TRUE</exception>
        public string GetMetadataAttribute(string attributeName, bool validate)
        {
            ArgumentGuard.NotNull(attributeName, "attributeName");
            // Names are trimmed and lower-cased, so " Owner " and "owner" refer to the same entry.
            string attrName = attributeName.Trim().ToLower();
            ArgumentGuard.NotNullOrEmpty(attrName, "attributeName");
            // Attributes read from XML are stored under lower-cased names, so this lower-cased
            // lookup matches them.
            if (additionalAttributes_.ContainsKey(attrName))
            {
                return additionalAttributes_[attrName];
            }
            else if (!validate)
            {
                return null;
            }
            else
            {
                throw new ArgumentException(string.Format("Attribute {0} was not found", attributeName));
            }
        }


        /// <summary>
        /// sets an additional attribute with the given name 
        /// and the corrosponding value
        /// to the xml
        /// </summary>
        /// <param name="attributeName">the name of the attribute</param>
        /// <param name="value">the attribute value</param>
        /// <exception cref="ArgumentNullException"> if any of the arguments is null</exception>
        /// <exception cref="ArgumentException"> if the specified name is an empty string
        /// after trimming whitespaces</exception>
        /// <exception cref="SOperationAbortedException">if the specified name 
        /// is a reserved attribute name</exception>
        public void SetMetadataAttribute(string attributeName, string value)
        {
            ArgumentGuard.NotNull(value, "value");
            ArgumentGuard.NotNull(attributeName, "attributeName");
            string attrName = attributeName.Trim().ToLower();
            ArgumentGuard.NotNullOrEmpty(attrName, "attributeName");

            // Reserved names are compared ignoring case so that a name such as "Revision" cannot
            // overwrite a standard attribute.
            foreach (string reservedAttr in PolicyDefinition.Xml.ReservedAttributes)
            {
                if (string.Equals(reservedAttr, attrName, StringComparison.OrdinalIgnoreCase))
                {
                    throw new SOperationAbortedException(Errors.DEFINITION_METADATA_ATTR_NAME_RESERVED, "Reserved attribute name - cannot set directly");
                }
            }

            // An existing value with the same normalized name is overwritten rather than
            // duplicated.
            additionalAttributes_[attrName] = value;
        }


        // Helpers - Constructions

        /// <summary>
        /// Check the attributes of the definition and initialize 
        /// the corresponding properties
        /// </summary>
        /// <param name="defXml">the input definition</param>
        private void InitXmlElements_(XmlDocument defXml)
        {
            XmlElement root = defXml.DocumentElement;

            // get all the attributes from the xml

            // on-delete aatribute
            allowOnlyDirectDelete_ = Convert.ToBoolean(XmlUtils.GetAttributeValue(root, Xml.ATTR_DIRECT_DELETION, bool.FalseString, false));

            // revision
            revision_ = Convert.ToUInt32(XmlUtils.GetAttributeValue(root, Xml.ATTR_REVISION, Revision.ToString(), false));

            // description
            description_ = XmlUtils.GetAttributeValue(root, Xml.ATTR_DESCRIPTION, PolicyDefinition.DefaultDescription, false);

            // atomicity
            isAtomic_ = Convert.ToBoolean(XmlUtils.GetAttributeValue(root, Xml.ATTR_ATOMIC, bool.FalseString, false));

            // full dl hint
            fullDownloadHint_ = Convert.ToBoolean(XmlUtils.GetAttributeValue(root, Xml.ATTR_FULL_DOWNLOAD, bool.TrueString, false));

            // name
            name_ = XmlUtils.GetAttributeValue(root, Xml.ATTR_NAME, UniqueName_, false);

            // last saved by
            lastSavedBy_ = XmlUtils.GetAttributeValue(root, Xml.ATTR_LAST_SAVED_BY, PolicyDefinition.DefaultLastSavedBy, false);

            // last saved
            lastSaved_ = Convert.ToDateTime(XmlUtils.GetAttributeValue(root, Xml.ATTR_LAST_SAVED, DateTime.MinValue.ToString(dateTimeFormat_), false), dateTimeFormat_);

            // get and save additional attributes (those the aren't reserved)
            IDictionary attrsMap = XmlUtils.GetAttributeValueMap(root);

            // The additional attributes are rebuilt each time this runs, so any values set earlier
            // through SetMetadataAttribute are dropped.
            this.additionalAttributes_ = new Dictionary<string, string>(attrsMap.Count);
            // Reserved names are removed with their exact case, so a reserved name written in
            // another case in the XML stays in the additional attributes.
            foreach (string reservedAttr in PolicyDefinition.Xml.ReservedAttributes)
            {
                attrsMap.Remove(reservedAttr);
            }

            foreach (object attrName in attrsMap.Keys)
            {
                this.additionalAttributes_[attrName.ToString().ToLower()] = attrsMap[attrName].ToString();
            }
        }


        /// <summary>
        /// generate a unique name for the definition
        /// </summary>
        private string UniqueName_
        {
            get
            {
                // Every read returns a new GUID, so callers must store the value rather than read
                // the property twice.
                return Guid.NewGuid().ToString();
            }
        }


        /// <summary>
        /// SetItemsReference go over the modification descriptors to init the items reference
        /// </summary>
        private void SetItemsReference_()
        {
            // added items
            foreach (DefItem addedItem in modificationsDesc_.AddedItems)
            {
                addedItem.Definition = this;
            }

            // edited items
            foreach (DefItem editedItem in modificationsDesc_.EditedItems)
            {
                editedItem.Definition = this;
            }

            // removed items
            foreach (DefItem removedItem in modificationsDesc_.RemovedItems)
            {
                removedItem.Definition = this;
            }
        }


        #region IDefItemNode Members

        // duplicate this object
        public object Clone(bool keepId)
        {
            return new PolicyDefinition(this, keepId);
        }

        // type
        public DefObjType ObjType
        {
            get
            {
                return DefObjType.PolicyDefinition;
            }
        }

        // dirty
        public bool IsDirty
        {
            get
            {
                // Dirty tracking is not supported on this type; both the getter and the setter
                // always throw.
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }
        #endregion
    } // class PolicyDefinition
} // namespace Caltavex.Common.Policy.Inspector
