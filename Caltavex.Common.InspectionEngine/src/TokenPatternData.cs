/*
 * Holds one keyword pattern together with the identifiers attached to it, all set once in the
 * constructor and exposed read-only. SpKeyword casts matched patterns to this type to read ItemId
 * and PublicInfo for each MatchedItem.
 */
using Caltavex.Utils.TextExtraction;

namespace Caltavex
{
    public class TokenPatternData: IPattern
    {
        public TokenPatternData(string pattern, long itemId, string publicInfo, long ruleId, long predId)
        {
            pattern_ = pattern;
            itemId_ = itemId;
            publicInfo_ = publicInfo;
            ruleId_ = ruleId;
            predId_ = predId;
        }

        private string pattern_;
        public string Pattern
        {
            get { return pattern_; }
        }

        /// <summary>
        /// SpKeyword converts this value with Convert.ToInt32, so it must be null or decimal
        /// integer text for keyword searches to succeed.
        /// </summary>
        private string publicInfo_;
        public string PublicInfo
        {
            get { return publicInfo_; }
        }

        private long itemId_;
        public long ItemId
        {
            get { return itemId_; }
        }

        private long ruleId_;
        public long RuleId
        {
            get { return ruleId_; }
        }

        private long predId_;
        public long PredId
        {
            get { return predId_; }
        }
    }
}
