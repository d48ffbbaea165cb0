using Caltavex.Common.Policy.Inspector;

namespace Caltavex.Common.Events.Inspector
{
    /// <summary>
    /// The class describes an incident rule trigger.
    /// </summary>
    public class EffectiveIncidentItem
    {
        /// <summary>
        /// Plain data holder with no validation. Unset references stay null and IsSpecificInText
        /// stays false until assigned.
        /// </summary>
        public EffectiveIncidentItem()
        {
        }

        private int[] _itemsIdArr;
        private string _ruleName;
        private string _classificationName;
        private string _specific;
        private string _classificationRule;

        private bool _isSpecificInText;
        private MatchedItemLocation _matchedItemLocation;
        private BasePredicateTrace _matchedPredicate;

        /// <summary>
        /// The incident items (captured file details) that have taken effect in this rule.
        /// </summary>
        public int[] ItemsIds
        {
            // Returns the stored array itself, so changes made through it are seen by every holder
            // of this item.
            get { return _itemsIdArr; }
            set { _itemsIdArr = value; }
        }

        /// <summary>
        /// The name of the matched rule predicate, that triggered in this incident.
        /// </summary>
        public string RuleName
        {
            get { return _ruleName; }
            set { _ruleName = value; }
        }

        /// <summary>
        /// The name of the matched classification rule (e.g The classification types : PII, PHI, PCI).
        /// </summary>
        public string ClassificationName
        {
            get { return _classificationName; }
            set { _classificationName = value; }
        }

        /// <summary>
        /// The classification rule which caused the incident (Context, Tokenization, etc.).
        /// </summary>
        public string ClassificationRule
        {
            get { return _classificationRule; }
            set { _classificationRule = value; }
        }

        /// <summary>
        /// Classification rule specific values - The file path or the match string in text.
        /// </summary>
        public string Specific
        {
            // Read together with IsSpecificInText to tell whether this is matched text or a
            // context value such as a file path.
            get { return _specific; }
            set { _specific = value; }
        }

        /// <summary>
        /// Is the rule trigger specific value is text (comes from a tokenization search)
        /// or a context value.
        /// </summary>
        public bool IsSpecificInText
        {
            // Per the summaries, when true, Specific holds matched text and MatchedItemLocation
            // gives its cause. When false, Specific holds a context value. Nothing in this class
            // enforces that pairing.
            get { return _isSpecificInText; }
            set { _isSpecificInText = value; }
        }

        /// <summary>
        /// Contains the cause of the rule trigger, if it is in text.
        /// </summary>
        public MatchedItemLocation MatchedItemLocation
        {
            get { return _matchedItemLocation; }
            set { _matchedItemLocation = value; }
        }

        /// <summary>
        /// The exact predicate that triggered the incident.
        /// </summary>
        public BasePredicateTrace MatchedPredicate
        {
            get { return _matchedPredicate; }
            set { _matchedPredicate = value; }
        }
    }
}
