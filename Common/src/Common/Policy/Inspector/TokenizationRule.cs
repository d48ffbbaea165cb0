/*
 * Models a tokenization rule as a BaseRule subclass holding a search type, a search provider id, a
 * provider argument XML fragment, an ordered list of dictionary definitions and an optional token
 * verifier. The scalar settings travel through the rule's XML: InitFromXml_ reads them,
 * WriteToXml_ writes them and InitDefaults_ seeds them. Dictionaries and the verifier live as
 * named children of the DefItem, which FillChildrenFromDefItem_ loads and CommitToDefItem_
 * rebuilds. Every public setter and dictionary mutator calls ToDefItem right after changing its
 * field. Clone copies through the protected copy constructor and, when the id is dropped, turns
 * numeric-pattern settings into plain pattern ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Xml;

#pragma warning disable 1591

namespace Caltavex.Common.Policy.Inspector
{
	/// <summary>
	/// Represents TokenizationRule aka SensitiveContentRule object that holds all needed 
	/// search provider arguments and parameters to create fully functional rule.
	/// </summary>
	public class TokenizationRule : BaseRule
    {
        #region CTORs

		public TokenizationRule( DefItem item )
            : base( item ) 
        { 
        }

        public TokenizationRule( PolicyDefinition def )
            : base( def ) 
        { 
        }
        protected TokenizationRule( TokenizationRule copyObject, bool keepId)
            :base( copyObject, keepId )
        {
 
        }
        #endregion
        #region Public methods

        /// <summary>
        /// Without keepId, the copy is moved from numeric-pattern to plain pattern search: search
        /// type NumericPattern becomes Pattern and provider id 5 becomes 2. With keepId, the copy
        /// is returned as the constructor produced it. Both assignments go through the public
        /// setters, so each also calls ToDefItem on the copy.
        /// </summary>
        public override object Clone( bool keepId )
        {
            TokenizationRule tokenizationRule = new TokenizationRule( this, keepId );
            if( keepId == false )
            {
                if( tokenizationRule.SearchType == SearchTypes.NumericPattern )
                {
                    tokenizationRule.SearchType = SearchTypes.Pattern;
                }
                // The id is compared as text: it is a string when read from XML (empty by default)
                // and an int when set in code.
                if( Convert.ToString( tokenizationRule.SearchProviderId ) == NumericPatternSearchProviderId.ToString() )
                {
                    tokenizationRule.SearchProviderId = PatternSearchProviderId;
                }
            }
            return tokenizationRule;
        }

        /// <summary>
        /// Gets definition of the dictionary identified by the zero-based index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public PolicyDefinition GetDictionary( int index )
        {
            // Only the upper bound is checked. An index at or past DictionaryCount yields null,
            // while a negative index reaches the List indexer, which throws
            // ArgumentOutOfRangeException.
            if( index < this.dictionaries_.Count )
            {
                return this.dictionaries_[index];
            }
            return null;
        }

        /// <summary>
        /// Adds dictionary definition to the rule definition.
        /// </summary>
        /// <param name="dictionary"></param>
        public void AddDictionary( PolicyDefinition dictionary )
        {
            this.dictionaries_.Add( dictionary );
            this.ToDefItem();
        }

        /// <summary>
        /// Removes all dictionaries from the rule definition.
        /// </summary>
        public void ClearDictionaries()
        {
            this.dictionaries_.Clear();
            this.ToDefItem();
        }

        #endregion

        #region Public properties

        public int DictionaryCount
        {
            get { return this.dictionaries_.Count; }
        }

        /// <summary>
        /// Returns type of the inspector rule.
        /// </summary>
		public override RuleTypes Type
        {
            get
            {
                return RuleTypes.Tokenization;
            }
        }

        /// <summary>
        /// Gets search provider xml arguments.
        /// </summary>
        public string SearchProviderArgs
        {
            get
            {
                return this.spArgs_;
            }
            set
            {
                this.spArgs_ = value;
                this.ToDefItem();
            }
        }

        /// <summary>
        /// Gets search provider Id.
        /// </summary>
        public object SearchProviderId
        {
            // WriteToXml_ writes whichever value is held through ToString, so the string "2" read
            // from XML and the int 2 assigned by Clone produce the same attribute text.
            get
            {
                return this.searchProviderId_;
            }
            set
            {
                this.searchProviderId_ = value;
                this.ToDefItem();
            }
        }

        public TokenVerifier TokenVerifer
        {
            get
            {
                return this.tokenVerifier_;
            }
            set
            {
                this.tokenVerifier_ = value;
                this.ToDefItem();
            }
        }

        /// <summary>
        /// Gets search type.
        /// </summary>
        public SearchTypes SearchType
        {
            get
            {
                return this.searchType_;
            }
            set
            {
                this.searchType_ = value;
                this.ToDefItem();
            }
        }

        #endregion

        #region BaseRule overrides

        protected override string RuleXmlTag
        {
            get
            {
                return XmlAttributes.TAG_RULE;
            }
        }

        /// <summary>
        /// Both loads run inside one try, so any exception from either, such as one thrown while
        /// parsing the verifier XML, is rethrown through SOperationAbortedException.FromException
        /// with Errors.InvalidParameter.
        /// </summary>
        protected override void FillChildrenFromDefItem_()
        {
            try
            {
                this.LoadDictionaries_();
                // The verifier is optional: without a tokenVerifier child the field keeps its
                // current value.
                if( this.defItem_.Children.ContainsKey( ChildrenNames.VERIFIER ) )
                {
                    this.tokenVerifier_ = new TokenVerifier(
                        this.defItem_.Children[ChildrenNames.VERIFIER] as DefItem );
                }
            }
            catch( Exception ex )
            {
                throw SOperationAbortedException.FromException( ex, Errors.InvalidParameter,
                    "The DefItem doesn't contain the proper child elements. Tokenization Rule initialization failed" );
            }
        }

        /// <summary>
        /// Reads the child named dictionary first, then dictionary2, dictionary3 and so on,
        /// stopping at the first missing number. With children dictionary, dictionary2 and
        /// dictionary4, only two are loaded because dictionary3 ends the loop. Entries are appended
        /// to whatever the list already holds, and a child that is not a PolicyDefinition is added
        /// as null through the as cast.
        /// </summary>
        private void LoadDictionaries_()
        {
            this.dictionaries_.Add( this.defItem_.Children[ChildrenNames.DICTIONARY] as PolicyDefinition );
            int dictioanryNumber = 2;
            while( true )
            {
                string dictionaryName =
                    String.Format( ChildrenNames.DICTIONARY_FORMAT, dictioanryNumber.ToString() );

                if( this.defItem_.Children.ContainsKey( dictionaryName ) == false )
                {
                    break;
                }

                this.dictionaries_.Add( this.defItem_.Children[dictionaryName] as PolicyDefinition );

                ++dictioanryNumber;
            }
        }

        /// <summary>
        /// Clearing all children first means a dictionary or verifier removed from the fields also
        /// disappears from the DefItem. Naming mirrors LoadDictionaries_: list index 0 is stored as
        /// dictionary and each index i of 1 or more as dictionary{i+1}, so three entries become
        /// dictionary, dictionary2 and dictionary3 and load back in the same order.
        /// </summary>
        protected override void CommitToDefItem_()
        {
            this.defItem_.Children.Clear();

            if( this.dictionaries_.Count > 0 )
            {
                this.defItem_.Children[ChildrenNames.DICTIONARY] = this.dictionaries_[0];
                for( int i = 1; i < this.dictionaries_.Count; ++i )
                {
                    string dictionaryName = String.Format( ChildrenNames.DICTIONARY_FORMAT, ( i + 1 ).ToString() );
                    this.defItem_.Children[dictionaryName] = this.dictionaries_[i];
                }
            }

            if( this.tokenVerifier_ != null )
            {
                // The verifier contributes the same DefItem it was constructed from, so its
                // content passes through unchanged.
                this.defItem_.Children[ChildrenNames.VERIFIER] = this.tokenVerifier_.ToDefItem();
            }

            // Value is taken from ToString only after the children are in place, and
            // AllowOnlyDirectDeletion is set on every commit.
            this.defItem_.Value = this.ToString();
			this.defItem_.AllowOnlyDirectDeletion = true;
        }

        /// <summary>
        /// spArgs_ is assigned as InnerXml, so it must be empty or a well-formed XML fragment, or
        /// XmlDocument throws. The type attribute holds the lowercased enum name; for example,
        /// NumericPattern is written as numericpattern, which InitFromXml_ reads back because it
        /// parses with ignoreCase true.
        /// </summary>
        protected override void WriteToXml_( XmlDocument baseXml )
        {
            XmlElement argsNode = baseXml.CreateElement( XmlAttributes.TAG_SP_ARGS );
            argsNode.InnerXml = this.spArgs_;
            baseXml.DocumentElement.AppendChild( argsNode );
            XmlUtils.SetAttributeValue( baseXml.DocumentElement,
                XmlAttributes.ATTR_SP, this.searchProviderId_.ToString(),
                false );
            XmlUtils.SetAttributeValue( baseXml.DocumentElement,
                XmlAttributes.ATTR_TYPE,
                this.searchType_.ToString().ToLower(), false );
        }

        /// <summary>
        /// The sp attribute is kept as a string. Enum.Parse throws ArgumentException when the type
        /// text is empty or names no SearchTypes member. The args element's inner XML becomes
        /// spArgs_ verbatim.
        /// </summary>
        protected override void InitFromXml_( XmlDocument baseXml )
        {
            this.searchProviderId_ = XmlUtils.GetAttributeValue(
                baseXml.DocumentElement, XmlAttributes.ATTR_SP, true);
            this.searchType_ = (SearchTypes)Enum.Parse(
                typeof(SearchTypes),
                XmlUtils.GetAttributeValue( baseXml.DocumentElement, XmlAttributes.ATTR_TYPE,
                string.Empty, false ), true );

            this.spArgs_ = XmlUtils.GetNode( baseXml.DocumentElement, XmlAttributes.TAG_SP_ARGS, true ).InnerXml;
        }

        /// <summary>
        /// A new rule starts with no provider arguments, an empty string as provider id and keyword
        /// search.
        /// </summary>
        protected override void InitDefaults_()
        {
            this.spArgs_ = string.Empty;
            this.searchProviderId_ = string.Empty;
            this.searchType_ = SearchTypes.Keywords;
        }

        protected override int Version_
        {
            get { return Version; }
        }

        #endregion

        #region Data members

        /// <summary>
        /// Order matters: position 0 maps to the dictionary child and later positions to the
        /// numbered children.
        /// </summary>
        private List<PolicyDefinition> dictionaries_ = new List<PolicyDefinition>();
        private string spArgs_;
        private TokenVerifier tokenVerifier_;
        private object searchProviderId_;
        private SearchTypes searchType_;

        /// <summary>
        /// Provider ids swapped by Clone when the id is not kept.
        /// </summary>
        private const int NumericPatternSearchProviderId = 5;
        private const int PatternSearchProviderId = 2;

        #endregion

        #region Public constants
        /// <summary>
		/// Version of this object
		/// </summary>
        public static readonly int Version = 1;

		/// <summary>
		/// This class contains tag names for xml representation of this object
		/// </summary>
		public static class XmlAttributes
		{

			public const string TAG_RULE = "tr";
			public const string TAG_SP_ARGS = "args";
			public const string ATTR_SP = "sp";
			public const string ATTR_TYPE = "type";

		}

		/// <summary>
		/// Types of search supported by Built-in search providers
		/// </summary>
		public enum SearchTypes
		{
			/// <summary>
			/// Keywords search
			/// </summary>
			Keywords = 0,
			/// <summary>
			/// Pattren (Regular Expressions) search
			/// </summary>
			Pattern,
			/// <summary>
			/// Fingerprint(EDM) search
			/// </summary>
			Fingerprints,
			/// <summary>
			/// Adjacent keywords search
			/// </summary>
			AdjacentKeywords,
			/// <summary>
			/// Numeric pattern search
			/// </summary>
			NumericPattern
		};

        /// <summary>
		/// This class contains names of children 
		/// </summary>
        public static class ChildrenNames
        {
            public const string DICTIONARY = "dictionary";
            public const string VERIFIER = "tokenVerifier";

            public const string DICTIONARY_FORMAT = "dictionary{0}";
        }

        /// <summary>
        /// Read-only view over a verifier DefItem whose Value holds the XML configuration; it keeps
        /// that DefItem and hands it back unchanged from ToDefItem.
        /// </summary>
        public class TokenVerifier
        {

            /// <summary>
            /// The root element must contain verifierArgs, type, assembly and displayNameKey
            /// children, or an indexer returns null and the access throws. Each child of
            /// verifierArgs is cast to XmlElement and must carry name and value attributes, and a
            /// repeated name makes Dictionary.Add throw. With no arguments, verifierArgs_ stays
            /// null.
            /// </summary>
            public TokenVerifier( DefItem item )
            {
                this.defItem_ = item;
                XmlDocument xml = new XmlDocument();
                xml.LoadXml( item.Value );

                XmlElement documentElement = xml.DocumentElement;
                if( documentElement[Xml.VERIFIER_ARGS_TAG].ChildNodes.Count > 0 )
                {
                    this.verifierArgs_ = new Dictionary<string, string>();
                    foreach( XmlElement verifierArgElement in documentElement[Xml.VERIFIER_ARGS_TAG].ChildNodes )
                    {
                        string name = XmlUtils.GetAttributeValue( verifierArgElement, Xml.NAME_ATTR, true );
                        string value = XmlUtils.GetAttributeValue( verifierArgElement, Xml.VALUE_ATTR, true );
                        this.verifierArgs_.Add( name, value );
                    }
                }
                this.type_ = documentElement[Xml.TYPE_TAG].InnerText;
                this.assembly_ = documentElement[Xml.ASSEMBLY_TAG].InnerText;
                this.displayName_ = documentElement[Xml.DISPLAY_NAME_KEY_TAG].InnerText;
            }

            /// <summary>
            /// Returns null rather than an empty dictionary when the configuration had no
            /// arguments. The dictionary returned is the instance's own, so changes made through it
            /// are seen by later callers.
            /// </summary>
            public IDictionary<string, string> GetVerifierArgs()
            {
                return this.verifierArgs_;
            }

            public DefItem ToDefItem()
            {
                return this.defItem_;
            }

            /// <summary>
            /// The recursive flag is ignored; both overloads return the stored DefItem.
            /// </summary>
            public DefItem ToDefItem( bool recursive )
            {
                return this.ToDefItem();
            }

            public string Type
            {
                get
                {
                    return type_;
                }
            }

            public string Assembly
            {
                get
                {
                    return assembly_;
                }
            }

            public string DisplayNameKey
            {
                get
                {
                    return displayName_;
                }
            }

            private DefItem defItem_;
            private IDictionary<string, string> verifierArgs_;
            private string type_;
            private string assembly_;
            private string displayName_;

            /// <summary>
            /// This class contains abstract class for xml tags used for node construction for xml representation of this object
            /// </summary>
            public abstract class Xml
            {
                public const string ROOT_TAG = "verifierConfig";
                public const string DISPLAY_NAME_KEY_TAG = "displayNameKey";
                public const string TYPE_TAG = "type";
                public const string ASSEMBLY_TAG = "assembly";
                public const string VERIFIER_ARGS_TAG = "verifierArgs";
                public const string ARG_TAG = "arg";
                public const string NAME_ATTR = "name";
                public const string VALUE_ATTR = "value";
            }
        }
      #endregion
    }
}
