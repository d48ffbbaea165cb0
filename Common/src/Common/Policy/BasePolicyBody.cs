using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Xml;

using Caltavex.Common.Policy.Inspector;

namespace Caltavex.Common.Policy
{
    /// <summary>
    /// Base class for policy body.<br></br>
    /// This includes all policy elements except admin credentials.
    /// </summary>
    [Serializable()]
    public abstract class BasePolicyBody : ISerializable, IEnumerable<PolicyDefinition>
    {
        #region Fields (5)

        /// <summary>
        /// Prefix for the symmetric key which is used to encrypt security rules
        /// </summary>
        public const string SECURITY_RULES_PREFIX = "$7-^$SecRules";

        /// <summary>
        /// Prefix for the symmetric key which is used to encrypt end user messages
        /// </summary>
        public const string END_USER_MESSAGES_PREFIX = "$7-^$EndUserMsgs";

        /// <summary>
        /// The body content is stored as the inner XML of a "body" root element. ToString returns
        /// only that inner content, without the root tag.
        /// </summary>
        public const string TAG_BODY = "body";
        public const string ATTR_VERSION = "version";

        protected static readonly string TAG_INLINE_DEFINITIONS_ = "inlinedefs";

        private XmlDocument bodyXml_;
        protected XmlElement rootElement_;

        /// <summary>
        /// Definitions for all policy features.
        /// </summary>
        protected Dictionary<string, PolicyDefinition> definitions_;
        protected List<PolicyDefinition> inlineDefinitions_;

        #endregion Fields 

        #region Constructors (3) 

        /// <summary>
        /// An empty body creates no definitions, because InitDefinitions_ is skipped for empty
        /// input.
        /// </summary>
        public BasePolicyBody() : this(string.Empty) { }

        /// <summary>
        /// Constructor 2
        /// </summary>
        /// <param name="bodyString">XML representation of the policy</param>
        /// <remarks>
        /// Throws:<br></br>
        /// ArgumentNullException - <i>bodyString</i> is a null reference<br></br>
        /// XmlException - <i>bodyString</i> is not valid policy XML
        /// </remarks>
        public BasePolicyBody(string bodyString)
        {
            if (null == bodyString)
            {
                throw new ArgumentNullException("bodyString");
            }

            // The skeleton must exist before InnerXml is assigned, and the collections must exist
            // before InitDefinitions_ fills them.
            CreateXmlSkeleton_();

            definitions_ = new Dictionary<string, PolicyDefinition>();
            inlineDefinitions_ = new List<PolicyDefinition>();

            // The string is parsed as an XML fragment under the body root. Malformed XML throws
            // XmlException from this line.
            rootElement_.InnerXml = bodyString;

            // Create the definitions from the XML.
            if (bodyString.Length > 0)
            {
                // InitDefinitions_ is a virtual call made from the base constructor, so it runs
                // before the derived constructor body. Overrides cannot rely on fields that the
                // derived constructor sets.
                InitDefinitions_();
            }
        }


        /// <summary>
        ///  ISerializable constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public BasePolicyBody(SerializationInfo info, StreamingContext ctxt)
        {
            // Deserialization restores the collections directly and does not call
            // InitDefinitions_. The keys read here must match those written in GetObjectData.
            CreateXmlSkeleton_();

            // Get values from info and assign them to the object properties
            string xmlStr = (string)info.GetValue("xml", typeof(string));
            rootElement_.InnerXml = xmlStr;
            definitions_ = (Dictionary<string, PolicyDefinition>)info.GetValue("_definitions", typeof(Dictionary<string, PolicyDefinition>));
            inlineDefinitions_ = (List<PolicyDefinition>)info.GetValue("_inlineDefinitions", typeof(List<PolicyDefinition>));
        }

        #endregion Constructors 

        #region Properties (2) 

        public virtual Dictionary<string, PolicyDefinition> Definitions
        {
            get { return definitions_; }
        }

        public virtual List<PolicyDefinition> InlineDefinitions
        {
            get { return inlineDefinitions_; }
        }

        #endregion Properties 

        #region Public Methods (5) 

        public override string ToString()
        {
            // Returns the current content of the root element, so changes made to rootElement_ are
            // reflected here and in serialization.
            return rootElement_.InnerXml;
        }

        public abstract BasePolicyBody Clone();

        public virtual string GetLegacyBody()
        {
            return rootElement_.InnerXml;
        }

        /// <summary>
        /// ISerializable interface implementation
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("xml", ToString());
            info.AddValue("_definitions", definitions_);
            info.AddValue("_inlineDefinitions", inlineDefinitions_);
        }

        #endregion Public Methods 

        #region Abstract Properties (2) 

        public abstract string FeatureName
        {
            get;
        }

        public abstract int BodyVersion
        {
            get;
        }

        #endregion Abstract Properties 

        #region Implementation of IEnumerable<T> (4) 

        // Delegate functionality to the underlying list
        public IEnumerator<PolicyDefinition> GetEnumerator()
        {
            // Enumerates only the dictionary definitions. The inline definitions are not included.
            return definitions_.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return definitions_.Values.GetEnumerator();
        }

        #endregion Implementation of IEnumerable<T> 

        #region Private Methods (3) 

        // ---------------------------------------------------- Private Methods
        protected virtual void InitDefinitions_() { }

        private void CreateXmlSkeleton_()
        {
            bodyXml_ = new XmlDocument();
            // Whitespace-only text between elements is dropped when the body is loaded, so
            // ToString may not reproduce the input string exactly.
            bodyXml_.PreserveWhitespace = false;
                
            rootElement_ = bodyXml_.CreateElement(TAG_BODY);

            bodyXml_.AppendChild(rootElement_);
        }

        #endregion Private Methods 
    }
}
