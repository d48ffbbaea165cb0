/*
 * Turns an inspected incident's rule traces and classifications into a flat list of
 * EffectiveIncidentItem entries that explain what triggered it. GetIncidentEffectiveTriggers
 * gathers tag predicates from the effective rules, then indexes classifications by rule and object
 * ID and search results by tokenization rule and data item ID. Each tag predicate leads to its
 * classifications, whose complex predicate tree is walked recursively; context and token
 * predicates add entries, and nested tag predicates are followed through the same path. Localize
 * must run before any token predicate is processed, because token entries read their descriptions
 * from the dictionary that Localize builds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.Classifier;
using Caltavex.Common.ClassifierDetails;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Resources;

using System.Collections;
using System.Reflection;
using System.Resources;

using Caltavex.Common.InspectorEntities;

namespace Caltavex.Common.Events.Inspector
{
    /// <summary>
    /// The class is responsible for parsing incident's classifications into strings.
    /// </summary>
    public class ClassificationDetailsHandler : ILocalized
    {
        /// <summary>
        /// The class contains common tokenization rule select types, used in classification tracking.
        /// </summary>
        public abstract class Strings
        {
            /// <summary>
            /// Prefix id for localized descriptions for search type strings.
            /// </summary>
            public const string TokenRuleSearchTypePrefix = "ClassificationRule_TokenSearchType_";
        }

        #region Members
        /// <summary>
        /// Null until Localize runs; holds one description for each tokenization search type.
        /// </summary>
        Dictionary<TokenizationRule.SearchTypes, string> _localizedTokenRulesDescription;

        Tracer _tracer;
        EventLocalizer _eventLocalizer;
        FileFormatsLocalizer _fileFormatsLocalizer;

        System.Resources.ResourceManager _resourceManager;
        #endregion Members

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public ClassificationDetailsHandler(Tracer tracer)
        {
            _tracer = tracer;

            // Both localizers take the culture that LocalizationUtils holds at construction time.
            _eventLocalizer = new EventLocalizer(LocalizationUtils.CultureInfo);

            _fileFormatsLocalizer = new FileFormatsLocalizer(LocalizationUtils.CultureInfo);

            // The resource set is named after this class's full name plus ".Strings"; both context
            // and search type descriptions are read from it.
            _resourceManager = LocalizationUtils.OpenResource(typeof(ClassificationDetailsHandler).FullName + ".Strings");
        } 
        #endregion Constructor

        /// <summary>
        /// Localizes the strings this class uses, according the culture that was set in LocalizationUtils.
        /// </summary>
        public void Localize()
        {
            _localizedTokenRulesDescription = _GetLocalizedSearchTypeStrings();
        }

        /// <summary>
        /// Creates a list of strings, describing why the incident has occurred,
        /// or by which rule it was triggered.
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public List<EffectiveIncidentItem> GetIncidentEffectiveTriggers(IncidentInfo info)
        {
            List<EffectiveIncidentItem> effectiveItems = new List<EffectiveIncidentItem>();

            // Effective rules are referenced by ID; each one must appear among the triggered
            // rules, or the lookup below throws.
            Dictionary<string, RuleTrace> triggeredRulesMap = _NormalizeSecurityTraceList(info.ListTriggeredRules);

            // Sort out tokenization rule trace (relate to exceptions rules)
            List<TagPredicateTrace> effectiveClassifications = new List<TagPredicateTrace>();
            foreach (string effectiveRuleRef in info.ListEffectiveRules)
            {
                RuleTrace effectiveRuleTrace = triggeredRulesMap[effectiveRuleRef];
                // This step only collects tag predicates, deduplicated by tag; it adds no entries
                // itself.
                _ProcessRuleTrace(effectiveRuleTrace, info, ref effectiveItems, ref effectiveClassifications);
            }
            
            // Sort out classifications rule (tags) trace            
            if (info.Classifications != null)
            {
                // Filled by the call below; it is only needed when classifications exist.
                Dictionary<string, Dictionary<int, SearchResult>> searchResultsMap = null;
                Dictionary<string, Dictionary<int, Classification>> classificationsEffectiveItemsMap
                    = _NormalizeIncidentClassifications(info.Classifications.GetClassifications(), out searchResultsMap);

                foreach (TagPredicateTrace tagPred in effectiveClassifications)
                {
                    // Each distinct tag is expanded into its classifications, which may add more
                    // entries and follow further nested tags.
                    _ProcessTagPredicateTrace(tagPred, info, classificationsEffectiveItemsMap, searchResultsMap, ref effectiveItems);
                }
            }

            return effectiveItems;
        }

        private string _GetLocalizedContextString(string contextParameter)
        {
            // Looks up the resource key "ContextParameters_" followed by the parameter name.
            return LocalizationUtils.GetString(_resourceManager, "ContextParameters_" + contextParameter);
        }

        /// <summary>
        /// Generate localized search type strings.
        /// </summary>
        /// <returns></returns>
        private Dictionary<TokenizationRule.SearchTypes, string> _GetLocalizedSearchTypeStrings()
        {
            Dictionary<TokenizationRule.SearchTypes, string> localizedDescriptions = new Dictionary<TokenizationRule.SearchTypes, string>();

            localizedDescriptions[TokenizationRule.SearchTypes.Keywords] =
                LocalizationUtils.GetString(_resourceManager, Strings.TokenRuleSearchTypePrefix + TokenizationRule.SearchTypes.Keywords.ToString());
            // Pattern and NumericPattern share the Pattern text through chained assignment. Only
            // these five search types get an entry, so any other type fails the lookup in
            // _ProcessTokenPredicate.
            localizedDescriptions[TokenizationRule.SearchTypes.Pattern] =
                localizedDescriptions[TokenizationRule.SearchTypes.NumericPattern] =
                LocalizationUtils.GetString(_resourceManager, Strings.TokenRuleSearchTypePrefix + TokenizationRule.SearchTypes.Pattern.ToString());
            localizedDescriptions[TokenizationRule.SearchTypes.Fingerprints] =
                LocalizationUtils.GetString(_resourceManager, Strings.TokenRuleSearchTypePrefix + TokenizationRule.SearchTypes.Fingerprints.ToString());
            localizedDescriptions[TokenizationRule.SearchTypes.AdjacentKeywords] =
                LocalizationUtils.GetString(_resourceManager, Strings.TokenRuleSearchTypePrefix + TokenizationRule.SearchTypes.AdjacentKeywords.ToString());

            return localizedDescriptions;
        }

        /// <summary>
        /// Explains one classified object by walking its complex predicate tree, and then expands
        /// any tag predicates found inside that tree.
        /// </summary>
        private void _ProcessClassification(Classification classItem, IncidentInfo mainInfo, Dictionary<string, Dictionary<int, Classification>> classificationsItemsMap, 
                                            Dictionary<string, Dictionary<int, SearchResult>> searchResultsMap, ref List<EffectiveIncidentItem> effectiveItems)
        {
            List<TagPredicateTrace> effectiveClassifications = new List<TagPredicateTrace>();
            
            IDictionary<string, BasePredicateTrace> predicatesInTrace = new Dictionary<string, BasePredicateTrace>();
            ComplexPredicateTrace complexPred = null;
            foreach (BasePredicateTrace predTrace in classItem.PredicatesTrace)
            { 
                // Indexes this classification's traces by definition entry so that complex
                // predicates can resolve their children by reference. A later trace with the same
                // entry replaces an earlier one.
                predicatesInTrace[predTrace.DefEntry] = predTrace;

                if (predTrace is ComplexPredicateTrace)
                {
                    // If there are several complex traces, the last one becomes the root; the walk
                    // below dereferences it, so one must be present.
                    complexPred = predTrace as ComplexPredicateTrace;
                }
            }

            _ProcessComplexPredicate(complexPred, classItem.Name, mainInfo, searchResultsMap, predicatesInTrace, ref effectiveItems, ref effectiveClassifications);

            // Add complex sub-rules to trace.
            foreach (TagPredicateTrace tagPred in effectiveClassifications)
            {
                _ProcessTagPredicateTrace(tagPred, mainInfo, classificationsItemsMap, searchResultsMap, ref effectiveItems);
            }
        }


        private void _ProcessRuleTrace(RuleTrace ruleTrace, IncidentInfo mainInfo, ref List<EffectiveIncidentItem> effectiveItems, ref List<TagPredicateTrace> effectiveClassifications)
        {
            foreach (BasePredicateTrace effectiveTempl in ruleTrace.EffectivePredicates)
            {
                // Only tag predicates are taken here. A trace is skipped if it is already in the
                // list, or if another collected trace has equal Tag text.
                if (effectiveTempl.PredicateType == PredicateTypes.Tags)
                {
                    TagPredicateTrace tagPred = (TagPredicateTrace)effectiveTempl;
                    if (!effectiveClassifications.Contains(tagPred))
                    {
                        bool addTemplValue = true;
                        foreach (TagPredicateTrace tagTemplItem in effectiveClassifications)
                        {
                            if (String.Compare(tagTemplItem.Tag, tagPred.Tag) == 0)
                            {
                                addTemplValue = false;
                                break;
                            }
                        }                        

                        if (addTemplValue)
                        {
                            effectiveClassifications.Add(tagPred);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches a child predicate by type. Tag traces are only collected for later expansion
        /// and are deduplicated only by the list's Contains check, not by tag text. Types other
        /// than the four handled here are ignored.
        /// </summary>
        private void _ProcessPredicateTrace(BasePredicateTrace predTrace, string parentRuleDesc, IncidentInfo mainInfo, Dictionary<string, Dictionary<int, SearchResult>> searchResultsMap, IDictionary<string, BasePredicateTrace> predicatesInTrace, ref List<EffectiveIncidentItem> effectiveItems, ref List<TagPredicateTrace> effectiveClassifications)
        {
            switch (predTrace.PredicateType)
            { 
                case PredicateTypes.Tags:
                    TagPredicateTrace tagPred = (TagPredicateTrace)predTrace;
                    if (!effectiveClassifications.Contains(tagPred))
                    {
                        effectiveClassifications.Add(tagPred);
                    }
                    break;

                case PredicateTypes.Context:
                    ContextPredicateTrace ctxPred = (ContextPredicateTrace)predTrace;
                    _ProcessContextPredicate(ctxPred, parentRuleDesc, mainInfo, ref effectiveItems);
                    break;

                case PredicateTypes.Tokens:
                    // Without any search results there is nothing to report for a token predicate,
                    // so it is skipped.
                    if (searchResultsMap == null)
                    {
                        return;
                    }
                    TokenPredicateTrace tempPred = (TokenPredicateTrace)predTrace;
                    _ProcessTokenPredicate(tempPred, parentRuleDesc, searchResultsMap, mainInfo, ref effectiveItems);
                    break;

                case PredicateTypes.Complex:
                    ComplexPredicateTrace complexPred = (ComplexPredicateTrace)predTrace;
                    // Recursion for nested complex predicates shares the same result and tag
                    // lists.
                    _ProcessComplexPredicate(complexPred, parentRuleDesc, mainInfo, searchResultsMap, predicatesInTrace, ref effectiveItems, ref effectiveClassifications);
                    break;

                default:
                    break;
            }
        }

        private void _ProcessTagPredicateTrace(TagPredicateTrace tagPred, IncidentInfo mainInfo, Dictionary<string, Dictionary<int, Classification>> classificationsItemsMap,
                                            Dictionary<string, Dictionary<int, SearchResult>> searchResultsMap, ref List<EffectiveIncidentItem> effectiveItems)
        {
            // A tag that refers to a classification rule which classified nothing in this incident
            // produces no entries.
            if (!classificationsItemsMap.ContainsKey(tagPred.ClassificationRuleRef))
            {
                return;
            }

            Dictionary<int, Classification> effectiveClassificationItemIds = classificationsItemsMap[tagPred.ClassificationRuleRef];
            // The item references list is null (none) or empty - context is the whole incident. so all items which matched
            // the classification are relevant.
            if (tagPred.ItemsRefList == null || tagPred.ItemsRefList.Count == 0)
            {
                // Iterate over all items which had effect in the classification
                foreach (Classification classItem in effectiveClassificationItemIds.Values)
                {
                    _ProcessClassification(classItem, mainInfo, classificationsItemsMap, searchResultsMap, ref effectiveItems);
                }
            }
            else
            { 
                foreach (ItemRef itemRef in tagPred.ItemsRefList)
                {
                    // Each referenced item ID must exist under that classification rule; an
                    // unknown ID makes the indexer throw.
                    _ProcessClassification(effectiveClassificationItemIds[itemRef.ItemId], mainInfo, classificationsItemsMap, searchResultsMap, ref effectiveItems);
                }
            }
        }

        /// <summary>
        /// Builds one entry for each distinct context value, listing every item that produced that
        /// value.
        /// </summary>
        private void _ProcessContextPredicate(ContextPredicateTrace ctxPredTrace, string parentRuleDescription, IncidentInfo mainInfo, ref List<EffectiveIncidentItem> effectiveItems)
        {
            // A null reference list yields no entries; an empty list also yields none, because the
            // loops below never run.
            if (ctxPredTrace.ItemsRefList == null)
            {
                return;
            }

            // A map of context parameter's values to items ids which has effect in the trigger.
            Dictionary<string, List<int>> valuesItemsMap = new Dictionary<string, List<int>>();
            foreach (ItemRef itemRef in ctxPredTrace.ItemsRefList)
            {
                ItemData itemData = null;
                //If item id is set to -1, it indicates that the whole incident is relevant.
                if (itemRef.ItemId == -1)
                {
                    // An ID of -1 stands for the whole incident, and the first incident item is
                    // used to represent it.
                    itemData = mainInfo.Incident[0];
                }
                else
                {
                    itemData = _GetItemById(itemRef.ItemId, mainInfo.Incident);
                }

                if (itemData != null)
                {
                    if (ctxPredTrace.Operator == ConditionalOperators.Exist)
                    {
                        /// See how many items hold that context parameter
                        string[] values = null;
                        // For AllFileProperties the actual property name comes from each item
                        // reference rather than from the predicate.
                        if (ctxPredTrace.Parameter == "AllFileProperties")
                        {
                            values = itemData.Context[itemRef.ContextParameter];
                        }
                        else
                            values = itemData.Context[ctxPredTrace.Parameter];


                        foreach (string value in values)
                        {
                            if (ctxPredTrace.Parameter == "DataFormat")
                            {
                                // In the Exist branch, DataFormat values are added without
                                // localization, unlike the branch below.
                                _AddValueToList(value, itemData.IID, valuesItemsMap);
                            }
                            else if (ctxPredTrace.Parameter == "AllFileProperties")
                            {
                                // Prefixes the value with its property name, as in "name: value",
                                // so that different properties with equal values stay separate.
                                _AddValueToList(string.Format("{0}: {1}", itemRef.ContextParameter, value), itemData.IID, valuesItemsMap);
                            }
                            else
                            {
                                _AddValueToList(value, itemData.IID, valuesItemsMap);
                            }
                        }
                    }
                    else
                    {
                        string contextValue = null;
                        // The context parameter used developer defined value index.                                                                      
                        if (itemRef.ValueIndex == -1)
                        {
                            // A value index of -1 takes this check first, so it applies even to
                            // DataSize and AllFileProperties.
                            contextValue = itemData.Context.GetSingleValue(ctxPredTrace.Parameter);
                        }
                        else if (ctxPredTrace.Parameter == "DataSize")
                        {
                            // DataSize reports the incident's total top-level size rather than
                            // this item's own value, so every such reference maps to the same key.
                            contextValue = _AggregateItemsSize(mainInfo).ToString();
                        }
                        else if (ctxPredTrace.Parameter == "AllFileProperties")
                        {
                            contextValue = string.Format("{0}: {1}", itemRef.ContextParameter, itemData.Context.GetSingleValue(itemRef.ContextParameter, itemRef.ValueIndex));
                        }
                        else
                        {
                            contextValue = itemData.Context.GetSingleValue(ctxPredTrace.Parameter, itemRef.ValueIndex);
                        }

                        //get it locallized
                        if (ctxPredTrace.Parameter == "DataFormat")
                            contextValue = _GetLocalizedDataFormat(contextValue);

                        // Equal values from different items merge. For example, items 3 and 5 both
                        // giving "v" produce one entry with ItemsIds [3, 5]; the same item listed
                        // twice adds its ID twice.
                        _AddValueToList(contextValue, itemData.IID, valuesItemsMap);
                    }
                }
                else
                {
                    // Items that are not found are logged and skipped instead of failing the whole
                    // explanation.
                    _tracer.Warning(string.Format("Item with id {0} wasn't foung for incident!", itemRef.ItemId));                
                }
            }

            // Create an effective item for each context parameter value
            foreach (KeyValuePair<string, List<int>> itemsValuesMapPair in valuesItemsMap)
            {
                EffectiveIncidentItem effectiveItem = new EffectiveIncidentItem();
                effectiveItem.IsSpecificInText = false;

                if (ctxPredTrace.Parameter == "DataSize")
                {
                    // The DataSize key is the aggregated number as text; it is parsed back here so
                    // it can be formatted as a storage size.
                    effectiveItem.Specific = _eventLocalizer.FormatStorageSize(ulong.Parse(itemsValuesMapPair.Key));
                }
                else
                {
                    effectiveItem.Specific = itemsValuesMapPair.Key;
                }            

                // The context rule/predicate
                effectiveItem.RuleName = ctxPredTrace.Name;
                effectiveItem.MatchedPredicate = ctxPredTrace;
                // The items which cause the context rule to evaluate to true
                effectiveItem.ItemsIds = itemsValuesMapPair.Value.ToArray();
                // The context name, as it appears on the prediate description
                effectiveItem.ClassificationRule = _GetLocalizedContextString(ctxPredTrace.Parameter);
                // The parent classification rule of the context
                effectiveItem.ClassificationName = parentRuleDescription;

                effectiveItems.Add(effectiveItem);
            }
        }

        /// <summary>
        /// Localize the Data format.
        /// </summary>
        /// <param name="formatString"></param>
        /// <returns></returns>
        private string _GetLocalizedDataFormat(string formatString)
        {
            // Any name that is not defined in FileFormats (the check is case sensitive) falls back
            // to Unknown_Fmt before localization.
            FileFormats fileFormat = FileFormats.Unknown_Fmt;

            if (Enum.IsDefined(typeof(FileFormats), formatString))
            {
                fileFormat = (FileFormats)Enum.Parse(typeof(FileFormats), formatString);
            }
            
            return _fileFormatsLocalizer.ToString(fileFormat); 
        }

        /// <summary>
        /// Sums DataSize only for top-level items (PIID 0). For example, sizes 100 and 40 at PIID 0
        /// plus 30 at PIID 1 give 140. A value that is not numeric makes Parse throw.
        /// </summary>
        private Int64 _AggregateItemsSize(IncidentInfo mainInfo)
        {
            Int64 aggregatedSize = 0;
            Int64 itemSize;

            foreach(ItemData item in mainInfo.Incident){
                if (item.Context.Contains("DataSize")
                    && item.PIID == 0)
                {
                    itemSize = Int64.Parse(item.Context.GetSingleValue("DataSize"));
                    aggregatedSize += itemSize;
                }
            }

            return aggregatedSize;
        }

        private void _ProcessTokenPredicate(TokenPredicateTrace tokenPredTrace, string parentRuleDescription, Dictionary<string, Dictionary<int, SearchResult>> searchResultsMap, IncidentInfo mainInfo, ref List<EffectiveIncidentItem> effectiveItems)
        {
            // Does nothing when there are no item references, or when the tokenization rule has no
            // search results.
            if (tokenPredTrace.ItemsRefList == null)
            {
                return;
            }
            if (!searchResultsMap.ContainsKey(tokenPredTrace.TokenizationRuleDefEntry))
            {
                return;
            }

            Dictionary<int, SearchResult> tokenRuleSearchResults = searchResultsMap[tokenPredTrace.TokenizationRuleDefEntry];
            foreach (ItemRef itemRef in tokenPredTrace.ItemsRefList)
            {                
               // Every referenced item must have a search result under this rule, or the indexer
               // throws.
               SearchResult tokenSearchItem = tokenRuleSearchResults[itemRef.ItemId];
               // For each matched item location produce an effective item
               foreach(MatchedItemLocation matchedItemLocation in tokenSearchItem.MatchedItemLocations)
               {
                   // Creates one entry for each matched location. For example, an item with three
                   // matches yields three entries, each carrying that item's ID alone.
                   EffectiveIncidentItem effectiveItem = new EffectiveIncidentItem();
                                
                   // Requires that Localize has already run and that the search type is one of the
                   // five it maps.
                   effectiveItem.ClassificationRule = _localizedTokenRulesDescription[tokenSearchItem.SearchType];
                   effectiveItem.ClassificationName = parentRuleDescription;
                   effectiveItem.IsSpecificInText = true;
                   effectiveItem.ItemsIds = new int[] { itemRef.ItemId };
                   effectiveItem.MatchedItemLocation = matchedItemLocation;
                   effectiveItem.MatchedPredicate = tokenPredTrace;
                   effectiveItem.RuleName = tokenPredTrace.Name;
                   effectiveItem.Specific = matchedItemLocation.MatchedItem.Lexem;
                                                
                   effectiveItems.Add(effectiveItem);
               }
            }
        }

        private void _ProcessComplexPredicate(ComplexPredicateTrace predTrace, string parentRuleDesc, IncidentInfo mainInfo, Dictionary<string, Dictionary<int, SearchResult>> searchResultsMap, IDictionary<string, BasePredicateTrace> predicatesInTrace, ref List<EffectiveIncidentItem> effectiveItems, ref List<TagPredicateTrace> effectiveClassifications)
        {
            // Children that have no trace in this classification are skipped.
            foreach (string childRefId in predTrace.ChildrenRef)
            {
                if (predicatesInTrace.ContainsKey(childRefId))
                {
                    BasePredicateTrace childTrace = predicatesInTrace[childRefId];
                    // NOT complex operator - process complex child templates that are not effective.
                    if (predTrace.ComplexOperator == PredicateOps.NOT)
                    {
                        // Under NOT, the children that explain the result are those whose result
                        // differs. For example, a NOT evaluated true processes its children that
                        // evaluated false.
                        if (childTrace.EvaluationResult != predTrace.EvaluationResult)
                        {                            
                            _ProcessPredicateTrace(childTrace, parentRuleDesc, mainInfo, searchResultsMap, predicatesInTrace, ref effectiveItems, ref effectiveClassifications);
                        }                        
                    }
                    // OR/AND complex operator - process complex child templates that are effective.
                    else if (predTrace.ComplexOperator == PredicateOps.OR || predTrace.ComplexOperator == PredicateOps.AND)
                    {
                        // Under AND or OR, only children whose result matches the parent's result
                        // are explained.
                        if (childTrace.EvaluationResult == predTrace.EvaluationResult)
                        {
                            _ProcessPredicateTrace(childTrace, parentRuleDesc, mainInfo, searchResultsMap, predicatesInTrace, ref effectiveItems, ref effectiveClassifications);
                        }                        
                    }
                    else
                    {
                        // Any operator other than NOT, AND or OR stops the whole explanation with
                        // an exception.
                        throw new Exception("Illegal operator in rule trace calculation");
                    }
                }
            }
        }

        #region Help methods
        /// <summary>
        /// Find incident item by incident item id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="itemsList"></param>
        /// <returns></returns>
        private ItemData _GetItemById(int id, List<ItemData> itemsList)
        {
            // Linear scan that returns the first item with a matching IID, or null when none
            // matches.
            foreach (ItemData item in itemsList)
            {
                if (item.IID == id)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Groups item IDs by value; the first occurrence of a value creates its list.
        /// </summary>
        private void _AddValueToList(string value, int itemId, Dictionary<string, List<int>> valuesItemsMap)
        {
            if (valuesItemsMap.ContainsKey(value))
            {
                valuesItemsMap[value].Add(itemId);
            }
            else
            {
                List<int> itemIds = new List<int>();
                itemIds.Add(itemId);

                valuesItemsMap.Add(value, itemIds);
            }
        }

        private Dictionary<string, RuleTrace> _NormalizeSecurityTraceList(List<RuleTrace> rulesTraceList)
        {
            Dictionary<string, RuleTrace> rulesTraceMap = new Dictionary<string, RuleTrace>();
            foreach (RuleTrace ruleTrace in rulesTraceList)
            {
                // If two traces share a RuleID, the later one replaces the earlier.
                rulesTraceMap[ruleTrace.RuleID] = ruleTrace;
            }
            return rulesTraceMap;
        }

        /// <summary>
        /// Returns classifications keyed by classification rule and then by object ID, and through
        /// the out parameter, search results keyed by tokenization rule and then by data item ID.
        /// </summary>
        private Dictionary<string, Dictionary<int, Classification>> _NormalizeIncidentClassifications(IList<Classification> classificationsList, out Dictionary<string, Dictionary<int, SearchResult>> searchResultsMap)
        {
            Dictionary<string, Dictionary<int, Classification>> templateItemsMap = new Dictionary<string, Dictionary<int,Classification>>();
            searchResultsMap = new Dictionary<string,Dictionary<int,SearchResult>>();
             
            foreach (Classification classItem in classificationsList)
            {
                if (!templateItemsMap.ContainsKey(classItem.ClassificationRuleDefEntry))
                {
                    Dictionary<int, Classification> items = new Dictionary<int, Classification>();
                    items.Add(classItem.ClassifiedObjectId, classItem);

                    templateItemsMap.Add(classItem.ClassificationRuleDefEntry, items);
                }
                else
                {
                    // The same object ID appearing twice under one rule makes Dictionary.Add
                    // throw.
                    templateItemsMap[classItem.ClassificationRuleDefEntry].Add(classItem.ClassifiedObjectId, classItem);
                }

                // Aggregate search results by token search rule (token rule id)
                foreach(SearchResult searchItem in classItem.SearchResult)
                {
                    if (searchResultsMap.ContainsKey(searchItem.TokenizationRuleRef))
                    {
                        Dictionary<int, SearchResult> ruleSearchResult = searchResultsMap[searchItem.TokenizationRuleRef];
                        // Only the first search result for each data item under a rule is kept;
                        // later ones from other classifications are ignored.
                        if (!ruleSearchResult.ContainsKey(searchItem.DataItemId))
                        {
                            ruleSearchResult.Add(searchItem.DataItemId, searchItem);
                        }
                    }
                    else
                    {
                        Dictionary<int, SearchResult> ruleSearchResult = new Dictionary<int, SearchResult>();
                        ruleSearchResult.Add(searchItem.DataItemId, searchItem);
                        searchResultsMap.Add(searchItem.TokenizationRuleRef, ruleSearchResult);
                    }
                }
            }
            return templateItemsMap;
        }        
        #endregion Help methods
    }
}
