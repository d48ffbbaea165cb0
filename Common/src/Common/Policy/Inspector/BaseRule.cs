using System;
using System.Xml;
using Caltavex.Common;

namespace Caltavex.Common.Policy.Inspector
{
    /// <summary>
    /// base class for all policy rules - implements common functions common to all rules
    /// </summary>
    public abstract class BaseRule : BaseDefItemStorable
    {
        /// <summary>
        /// return the rule type
        /// </summary>
        public abstract RuleTypes Type { get;}

        /// <summary>
        /// return the XML tag for the rule
        /// </summary>
        protected abstract string RuleXmlTag { get;}
        
        /// <summary>
        /// constructor from def item 
        /// </summary>
        protected BaseRule(DefItem item)
            : base(item)
        {
        }

        /// <summary>
        /// constructor from policy def
        /// </summary>
        protected BaseRule(PolicyDefinition definition)
            : base(definition)
        {
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        protected BaseRule(BaseRule copyObject,
            bool keepId)
            : base(copyObject,
                keepId)
        {
        }

        /// <summary>
        /// provide a rule-specific root Xml tag
        /// </summary>
        protected override string RootXmlTag_
        {
            get
            {
                // each rule kind uses its own tag as the root, the same value ValidateXml_ checks
                // against, so saved and loaded XML stay in agreement
                return this.RuleXmlTag;
            }
        }

        /// <summary>
        /// make sure a given XML document contains a valid rule Xml
        /// </summary>
        protected override void ValidateXml_(XmlDocument baseXml)
        {
            // the root element name must equal this rule's own tag exactly, compared
            // case-sensitively and including any namespace prefix, so XML stored by another rule
            // kind is refused here
            if( baseXml.DocumentElement.Name != this.RuleXmlTag )
            {
                // reject the document rather than load another kind's data
                throw new ArgumentException("input XML document is not a Rule XML");
            }
        }
    }
}
