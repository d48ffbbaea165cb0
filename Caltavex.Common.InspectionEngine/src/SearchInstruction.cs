/*
 * Collects, from a token predicate's rule, what a search needs: the raw provider argument string
 * and its key/value form, the ids of the rule's dictionaries, the rule id, an optional pattern
 * verifier and a case-sensitivity flag. Everything is computed once in the constructor, so setting
 * TokenPred later leaves these values as they were.
 */
using System;
using System.Collections.Generic;
using Caltavex.Common.Policy.Inspector;
using System.Security.Cryptography;
using Caltavex.Utils;

namespace Caltavex
{
    public class SearchInstruction
    {
        private TokenPredicate TokenPred_;
        private IDictionary<string, string> SearchArgument_;
        private string searchArgs_;
        private List<object> dictionaryIds_;
        private object ruleId_;
        private IPatternVerifier verifier_;
        private bool caseSensitive_;


        public SearchInstruction(TokenPredicate pred)
        {
            TokenPred_ = (TokenPredicate)pred;
            searchArgs_ = TokenPred_.TokenRule.SearchProviderArgs;

            SearchArgument_ = ConvertArgsToDictionary_(searchArgs_); ;

            dictionaryIds_ = new List<object>();
            int i = 0;
            // Dictionaries are fetched by increasing index until the first null, so the ids keep
            // the rule's order and the scan stops at the first gap.
            while (true)
            {
                PolicyDefinition dict = TokenPred_.TokenRule.GetDictionary(i);
                if (dict == null) break;
                dictionaryIds_.Add(dict.Id);
                i++;
            }
            ruleId_ = TokenPred_.TokenRule.Id;
            // The verifier is created only when the rule names one; otherwise it stays null.
            if (TokenPred_.TokenRule.TokenVerifer != null)
                verifier_ = CreateVerifier_(TokenPred_.TokenRule);

            // Only the exact value 'Y' under the key spelled 'CaseSensetive' turns this on; 'y' or
            // a missing key leaves the search case-insensitive.
            if ( (SearchArgument_.ContainsKey("CaseSensetive")) && (SearchArgument_["CaseSensetive"] == "Y") )
            {
                caseSensitive_ = true;
            }
        }

        public IDictionary<string, string> SearchArgument
        {
            get { return SearchArgument_;}
        }

        public string SearchArgsText
        {
            get {return searchArgs_; }
        }

        public IList<object> DictionaryIds
        {
            get { return dictionaryIds_; }
        }

        public TokenPredicate TokenPred
        {
            get { return TokenPred_; }
            set { TokenPred_ = value; }
        }

        public object RuleId
        {
          get { return ruleId_ ;}
        }

        public IPatternVerifier Verifier
        {
            get { return verifier_; }
            set { verifier_ = value; }
        }

        public bool CaseSensitive
        {
            get { return caseSensitive_; }
        }


        /// <summary>
        /// Parses 'a=1;b=2' into {a:1, b:2}. An empty string yields an empty dictionary. Any piece
        /// without exactly one '=', such as a trailing ';', 'b' or 'x=y=z', discards all pairs. A
        /// repeated key or a null string does the same, because the exception is caught and an
        /// empty dictionary is returned.
        /// </summary>
        private static IDictionary<string, string> ConvertArgsToDictionary_(string Args)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            try
            {
                string[] pairs = Args.Split(new char[] { ';' });
                if ((pairs != null) && (pairs.Length > 0) && (pairs[0] != String.Empty))
                    foreach (string s in pairs)
                    {
                        string[] pair = s.Split(new char[] { '=' });
                        if (pair.Length != 2)
                            throw new FormatException("Bad search provider arguments");
                        ret.Add(pair[0], pair[1]);
                    }
            }
            catch (Exception e)
            {
                ret = new Dictionary<string, string>();
            }
            return ret;
        }

        private IPatternVerifier CreateVerifier_(TokenizationRule tr)
        {
            return PatternVerifierFactory.GetVerifier(tr.TokenVerifer);
        }
    }
}
