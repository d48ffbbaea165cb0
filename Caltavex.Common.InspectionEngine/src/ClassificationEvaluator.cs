/*
 * Decides whether an incident matches classification rules by walking each rule's predicate tree
 * and answering predicates when the walker asks. A ClassificationTreeWalker per rule is made
 * lazily and calls back into EvaluatePred_; context predicates go to ContextPredicateEvaluator,
 * token predicates run a text search over the incident's raw infos. Before either kind is
 * evaluated, a caller-supplied callback runs once to gather extra incident data and may replace
 * the context. Predicate results sit in one dictionary shared by all walkers, and a keyword,
 * pattern or numeric-pattern search settles every predicate of that search type across all
 * remaining rules in one pass.
 */
using Caltavex.Common.Policy.Inspector;
namespace Caltavex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using Caltavex.Common.Classifier;
    using Caltavex.Common.Events.Inspector;
    using Caltavex.Common.InspectorEntities;
    using Caltavex.Utils;
    using Caltavex.Utils.TextExtraction;
    using Caltavex.Utils.Trace;
    

    /// <summary>
    /// Cached predicate results, trails and fetched raw infos are kept for the instance's lifetime
    /// and are never reset.
    /// </summary>
    public class ClassificationEvaluator
    {
        #region Ctor

        /// <summary>
        /// Invoked at most once per evaluator, before the first predicate that needs incident data;
        /// filterText carries whether the channel requires tokenization, and any Context the
        /// handler assigns through the ref parameter is kept by the evaluator.
        /// </summary>
        public delegate void AdditionalInfoRequiredHandler(AgentIncidentInfo info,
                                                           bool filterText,
                                                           Channels channel,
                                                           ProcessedInspectionData inspectionData,
                                                           ref Context incidentContext);

        /// <summary>
        /// Initializes a new instance of the <see cref="ClassificationEvaluator"/> class.
        /// </summary>
        /// <param name="incidentContext">The incident context.</param>
        /// <param name="incidentInfo">The information.</param>
        /// <param name="inspectionData">The inspection data.</param>
        /// <param name="collectAdditionalInfoCallback">The collect additional information callback.</param>
        public ClassificationEvaluator(Context incidentContext,
                                       AgentIncidentInfo incidentInfo,
                                       ProcessedInspectionData inspectionData,
                                       IReadOnlyPolicyRepository repository,
                                       AdditionalInfoRequiredHandler collectAdditionalInfoCallback)
        {
            // repository and incidentContext are not checked and may be null.
            ArgumentGuard.NotNull(inspectionData, "inspectionData");
            ArgumentGuard.NotNull(collectAdditionalInfoCallback, "collectAdditionalInfoCallback");
            ArgumentGuard.NotNull(incidentInfo, "incidentInfo");

            incidentInfo_ = incidentInfo;
            tracer_ = TracerFactory.GetTracer(typeof(ClassificationEvaluator));
            inspectionData_ = inspectionData;
            repository_ = repository;
            incidentContext_ = incidentContext;
            collectAdditionalInfoCallback_ = collectAdditionalInfoCallback;
            predIdtoResult_ = new Dictionary<string, bool?>();
            tokenPredIdSearchInstruction_ = new Dictionary<long, SearchInstruction>();

            // Keys are compared with ProcessedInspectionData.ClassificationComparer; if two rules
            // from ClassificationToMergedRule compare equal under it, Add throws
            // ArgumentException.
            classifications_ =
                new Dictionary<ClassificationRule, ClassificationObjects>(new ProcessedInspectionData.ClassificationComparer());
            foreach (ClassificationRule c in incidentInfo.ClassificationToMergedRule.Keys)
            {
                classifications_.Add(c, new ClassificationObjects(c));
            }

            tracer_.Info("Classification Evaluator was initialized with {0} classifications", classifications_.Count);

        }

        #endregion

        #region Public

        public bool EvaluateClassification(ClassificationRule classification)
        {
            tracer_.Info("Evaluating classification type={0}. may call EvaluatePred_", classification.Name);

            // Throws KeyNotFoundException for a rule not supplied through incidentInfo or already
            // removed. The chosen entry is the trail that context traces and single-predicate
            // token results are attached to during this run.
            currentClassification_ = classifications_[classification];

            // The walker is reused on later calls and may already exist if GetUnifiedPatterns_
            // created it during another rule's search.
            if (currentClassification_.TreeWalker == null)
            {
                currentClassification_.TreeWalker = new ClassificationTreeWalker(classification,
                                                                                 predIdtoResult_,
                                                                                 currentClassification_.
                                                                                     ClassificationTrail.
                                                                                     PredicatesTrace,
                                                                                 EvaluatePred_);
            }
            bool result = currentClassification_.TreeWalker.RunEvaluation();

            tracer_.Info("EvaluateClassificatio:Evaluation of classification= {0} returned {1}", classification.Name,
                result.ToString());
            return result;
        }

        /// <summary>
        /// Removed rules are skipped by later unified searches, so their trails stop receiving
        /// matches.
        /// </summary>
        public void RemoveClassification(ClassificationRule classification)
        {
            classifications_.Remove(classification);
        }

        public Classification GetClassificationTrail(ClassificationRule classification)
        {
            return classifications_[classification].ClassificationTrail;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Both supported predicate types call GetInfo_ first so raw text and the possibly replaced
        /// context are available.
        /// </summary>
        private bool EvaluatePred_(BasePredicate pred)
        {
            switch (pred.Type)
            {
                case PredicateTypes.Tokens:
                    GetInfo_();
                    bool tokenResult = EvaluateTokenPred_((TokenPredicate) pred);
                    tracer_.Info("EvaluatePred_:Evaluation of Token Predicate {0} returned {1}", pred.Name, tokenResult.ToString());
                    return tokenResult;

                case PredicateTypes.Context:
                    GetInfo_();
                    BasePredicateTrace trace = PredicateTraceFactory.GetPredicateTrace(pred);
                    bool contextResult = ContextPredicateEvaluator.Evaluate((ContextPredicate) pred, incidentContext_,
                        trace, repository_);
                    // The result is cached even when false, but the trace joins the current trail
                    // only for a true result.
                    predIdtoResult_[ClassificationTreeWalker.CalcPredicateId(pred)] = contextResult;
                    trace.EvaluationResult = contextResult;
                    if (contextResult)
                        currentClassification_.ClassificationTrail.PredicatesTrace.Add(trace);
                    return contextResult;

                default:
                    throw new ArgumentException("predicate is of invalid type");
            }
        }

        private void GetInfo_()
        {
            // The guard makes the callback run once; raw infos are copied to an array right after
            // it, so items added to ListRawInfo later are not searched.
            if (!gotInfo_)
            {
                collectAdditionalInfoCallback_(incidentInfo_,
                                               inspectionData_.ChannelRequiresTokenization(incidentInfo_.Channel,
                                                                                           incidentInfo_.
                                                                                               ApplicationGroups),
                                               incidentInfo_.Channel, inspectionData_, ref incidentContext_);
                rawInfos_ = incidentInfo_.ListRawInfo.ToArray();
                gotInfo_ = true;
            }
        }

        private bool EvaluateTokenPred_(TokenPredicate tokenPredicate)
        {
            // With no raw text the predicate is false and nothing is recorded in the shared result
            // dictionary.
            if (rawInfos_.Length == 0)
            {
                return false;
            }
            IList<MatchedItem> matchedItems;

            // This default serves NumericPattern directly; Keywords and Pattern replace it and
            // jump into the NumericPattern branch, so all three share the unified search.
            IUnifiedSearchProvider unifiedSearch = new SpNumericPattern();

            switch (tokenPredicate.TokenRule.SearchType)
            {
                case TokenizationRule.SearchTypes.Keywords:
                    unifiedSearch = new SpKeyword();
                    goto case TokenizationRule.SearchTypes.NumericPattern;

                case TokenizationRule.SearchTypes.Pattern:
                    unifiedSearch = new SpPattern();
                    goto case TokenizationRule.SearchTypes.NumericPattern;

                case TokenizationRule.SearchTypes.NumericPattern:
                    tracer_.Info("Searching text(Numeric Pattern)");
                    IDictionary<TokenPredicate, IList<ClassificationObjects>> predToClassifications;
                    // One search covers the patterns of every predicate of this search type in all
                    // remaining classifications; the out map tells which classifications own each
                    // predicate.
                    matchedItems = unifiedSearch.Search(rawInfos_,
                                                                                    GetUnifiedPatterns_(
                                                                                        tokenPredicate.TokenRule.
                                                                                            SearchType,
                                                                                        out predToClassifications));
                    return ProcessSearchResults_(tokenPredicate, matchedItems, predToClassifications);
                // Fingerprints searches only this predicate, using its rule's first dictionary;
                // AdjacentKeywords below uses the first and second.
                case TokenizationRule.SearchTypes.Fingerprints:
                    SpFingerprints fingerprints = new SpFingerprints();
                    matchedItems = fingerprints.Search(rawInfos_, new SearchInstruction(tokenPredicate),
                                                  inspectionData_.GetDictionary(tokenPredicate.TokenRule.
                                                                                    GetDictionary(0).Id,
                                                                                Convert.ToInt64(
                                                                                    tokenPredicate.TokenRule.Id)));
                    break;
                case TokenizationRule.SearchTypes.AdjacentKeywords:
                    SpAdjacentKeywords adjacentKeywords = new SpAdjacentKeywords();
                    matchedItems = adjacentKeywords.Search(rawInfos_, new SearchInstruction(tokenPredicate),
                                                      inspectionData_.GetDictionary(
                                                          tokenPredicate.TokenRule.GetDictionary(0).Id,
                                                          Convert.ToInt64(tokenPredicate.TokenRule.Id)),
                                                      inspectionData_.GetDictionary(
                                                          tokenPredicate.TokenRule.GetDictionary(1).Id,
                                                          Convert.ToInt64(tokenPredicate.TokenRule.Id)));
                    break;
                default:
                    throw new ArgumentException("Could not evaluate TokenPredicate with invalid search type");

            }
            // For these two search types, results are credited only to the current classification.
            Dictionary<TokenPredicate, IList<ClassificationObjects>> predToClassifications2 =
                new Dictionary<TokenPredicate, IList<ClassificationObjects>>(new TokenPredComparer_());
            predToClassifications2.Add(tokenPredicate, new[] { currentClassification_ });

            // Registered before processing because ValidateMatch_ and CalcWeight_ look the
            // instruction up by predicate id.
            tokenPredIdSearchInstruction_[Convert.ToInt64(tokenPredicate.Id)] = new SearchInstruction(tokenPredicate);
            return ProcessSearchResults_(tokenPredicate, matchedItems, predToClassifications2);
            
        }

        /// <summary>
        /// Groups valid matches by predicate id, then by data item id with one SearchResult per
        /// item, then stores true or false in predIdtoResult_ for every predicate in the map. On
        /// success the results and a trace are appended to each owning classification's trail, and
        /// the stored value for tokenPredicate is returned.
        /// </summary>
        private bool ProcessSearchResults_(TokenPredicate tokenPredicate, IEnumerable<MatchedItem> matchedItems,
                                           IDictionary<TokenPredicate, IList<ClassificationObjects>> predToClassifications)
        {
            Dictionary<long, Dictionary<int, SearchResult>> predIdToClassByDataIdTolRes =
                new Dictionary<long, Dictionary<int, SearchResult>>(predToClassifications.Count);

            foreach (MatchedItem matched in matchedItems)
            {
                TokenPatternData data = (TokenPatternData)matched.Pattern;
                if (!ValidateMatch_(matched, data))
                    continue;
                Dictionary<int, SearchResult> dataIdToClassByDataIdTolRes;
                if (!predIdToClassByDataIdTolRes.TryGetValue(data.PredId, out dataIdToClassByDataIdTolRes))
                {
                    dataIdToClassByDataIdTolRes = new Dictionary<int, SearchResult>();
                    predIdToClassByDataIdTolRes.Add(data.PredId, dataIdToClassByDataIdTolRes);
                }

                SearchResult classByDataIdTolRes;
                if (!dataIdToClassByDataIdTolRes.TryGetValue(matched.DataItemId, out classByDataIdTolRes))
                {
                    // The entry string names the token rule behind the match and is built only for
                    // a data item's first match.
                    DefinitionEntry de = new DefinitionEntry(TokenRuleItemType, data.RuleId, 0);
                    classByDataIdTolRes = new SearchResult(matched.DataItemId, de.ToString());
                    classByDataIdTolRes.SearchType = tokenPredicate.TokenRule.SearchType;
                    dataIdToClassByDataIdTolRes.Add(matched.DataItemId, classByDataIdTolRes);
                }
                classByDataIdTolRes.AddMatch(matched);
            }

            // A predicate with no surviving match is marked false and gets no trace.
            foreach (TokenPredicate predicate in predToClassifications.Keys)
            {
                Dictionary<int, SearchResult> dataIdToResult;
                if (!predIdToClassByDataIdTolRes.TryGetValue(Convert.ToInt64(predicate.Id), out dataIdToResult))
                {
                    //No mathces were found for this token predicate => evaluation result of this predicate:false
                    predIdtoResult_[ClassificationTreeWalker.CalcPredicateId(predicate)] = false;
                    continue;
                }
                else
                {
                    // Each distinct lexeme counts once across all data items, so repeated hits of
                    // the same text do not add weight.
                    int weight = CalcWeight_(dataIdToResult.Values, Convert.ToInt64(predicate.Id));
                    TokenPredicateTrace tTrace = new TokenPredicateTrace(predicate);
                    foreach(SearchResult result in dataIdToResult.Values)
                        tTrace.AddItemRef(new ItemRef(result.DataItemId));
                    // For example, MinWeight 3 with distinct lexemes of weight 2 and 1 sums to 3
                    // and passes; one lexeme of weight 2 found twice gives only 2 and fails.
                    if (weight >= predicate.MinWeight)
                    {
                        tTrace.EvaluationResult = true;
                        predIdtoResult_[ClassificationTreeWalker.CalcPredicateId(predicate)] = true;
                        foreach (ClassificationObjects classificationObjects in predToClassifications[predicate])
                        {
                            // The same trace object and result list entries are shared by every
                            // classification containing this predicate.
                            classificationObjects.ClassificationTrail.SearchResult.AddRange(dataIdToResult.Values);
                            classificationObjects.ClassificationTrail.PredicatesTrace.Add(tTrace);
                        }
                    }
                    else
                    {
                        //Matches were found but weight sum is smaller then predicate.MinWeight=> evaluation result of this predicate:false
                        predIdtoResult_[ClassificationTreeWalker.CalcPredicateId(predicate)] = false;
                    }
                }
            }
            // Reads back the result just stored for the requested predicate instead of tracking it
            // locally.
            return predIdtoResult_[ClassificationTreeWalker.CalcPredicateId(tokenPredicate)].Value;
        }

        /// <summary>
        /// Lexemes are deduplicated with an invariant-culture comparer that ignores case unless the
        /// predicate's instruction is case sensitive. Example: hits "Card"(2), "card"(2), "PIN"(1)
        /// give 3 when case is ignored and 5 when it is not.
        /// </summary>
        private int CalcWeight_(IEnumerable<SearchResult> dataIdToResult, long predId)
        {
            StringComparer comparer = IsCaseSensitive_(predId) ? StringComparer.InvariantCulture : StringComparer.InvariantCultureIgnoreCase;
            Dictionary<string, bool> lexems = new Dictionary<string, bool>(comparer);
            int weightedCount = 0;
            bool dummy;
            foreach (SearchResult searchResult in dataIdToResult)
            {
                foreach (MatchedItem matchedItem in searchResult.MatchedItems)
                {
                    if (!lexems.TryGetValue(matchedItem.Lexem, out dummy))
                    {
                        lexems.Add(matchedItem.Lexem, true);
                        weightedCount += matchedItem.Weight;
                    }
                }
            }
            return weightedCount;
        }

        /// <summary>
        /// A match is dropped when the instruction's verifier rejects the lexeme or, for
        /// case-sensitive instructions, when the instruction's first dictionary reports it does not
        /// contain the found text.
        /// </summary>
        private bool ValidateMatch_(MatchedItem matched, TokenPatternData data)
        {
            // Throws KeyNotFoundException unless the predicate's instruction was registered before
            // the search results are processed.
            SearchInstruction si = tokenPredIdSearchInstruction_[data.PredId];
            if (si.Verifier != null && !TestVerifier_(si.Verifier, matched.Lexem))
                return false;
            if (si.CaseSensitive && !TestCase_(data.RuleId, Convert.ToInt64(si.DictionaryIds[0]), matched.Lexem))
                return false;
            return true;
        }

        /// <summary>
        /// Looks the dictionary up by dictionary id and rule id, the same order the search calls
        /// use.
        /// </summary>
        private bool TestCase_(long ruleId, long dictionaryId,  string foundText)
        {
            TokenDictionary dictionaryEntry = inspectionData_.GetDictionary(dictionaryId, ruleId);
            return dictionaryEntry.ContainsPattern(foundText);
        }

        private static bool TestVerifier_(IPatternVerifier verifier, string foundText)
        {
            return verifier.Verify(foundText);
        }

        private bool IsCaseSensitive_(long predId)
        {
            SearchInstruction si = tokenPredIdSearchInstruction_[predId];
            return si.CaseSensitive;
        }

        /// <summary>
        /// Presents several token dictionaries as one read-only pattern collection for the unified
        /// search; enumeration yields each dictionary's patterns in turn, and every mutating or
        /// lookup member throws NotSupportedException. Count reports the number of dictionaries.
        /// </summary>
        private class DictionaryUnifier_ : ICollection<IPattern>
        {
            private readonly ICollection<TokenDictionary> dictionaries_;

            public DictionaryUnifier_(ICollection<TokenDictionary> dictionaries)
            {
                dictionaries_ = dictionaries;
            }

            public IEnumerator<IPattern> GetEnumerator()
            {
                foreach (TokenDictionary dictionary in dictionaries_)
                    foreach (IPattern pattern in dictionary)
                        yield return pattern;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public void Add(IPattern item)
            {
                throw new NotSupportedException();
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public bool Contains(IPattern item)
            {
                throw new NotSupportedException();
            }

            public void CopyTo(IPattern[] array, int arrayIndex)
            {
                throw new NotSupportedException();
            }

            public bool Remove(IPattern item)
            {
                throw new NotSupportedException();
            }

            public int Count
            {
                get { return dictionaries_.Count; }
            }

            public bool IsReadOnly
            {
                get { return true; }
            }
        }

        /// <summary>
        /// Gathers the token predicates of the given search type from every remaining
        /// classification. Each distinct predicate id adds its rule's first dictionary once and
        /// registers its search instruction, while the out map, keyed by id through
        /// TokenPredComparer_, lists every classification using that predicate.
        /// </summary>
        private ICollection<IPattern> GetUnifiedPatterns_(TokenizationRule.SearchTypes searchTypes,
                                                         out IDictionary<TokenPredicate, IList<ClassificationObjects>>
                                                             predToClassifications)
        {
            predToClassifications =
                new Dictionary<TokenPredicate, IList<ClassificationObjects>>((2 * classifications_.Count),
                                                                             new TokenPredComparer_());
            List<long> ruleIds = new List<long>();

            List<TokenDictionary> dictionaries = new List<TokenDictionary>();
            foreach (KeyValuePair<ClassificationRule, ClassificationObjects> classificationObjects in classifications_)
            {
                // A walker is created here for classifications not evaluated yet, so their
                // predicates can be listed.
                if (classificationObjects.Value.TreeWalker == null)
                {
                    classificationObjects.Value.TreeWalker = new ClassificationTreeWalker(
                        classificationObjects.Key,
                        predIdtoResult_,
                        classificationObjects.Value.ClassificationTrail.PredicatesTrace,
                        EvaluatePred_);
                }

                foreach (TokenPredicate predicate in
                    classificationObjects.Value.TreeWalker.GetAllTokenPredicatesOfType(searchTypes))
                {
                    // ruleIds holds predicate ids, so a predicate shared by two classifications
                    // adds its dictionary once but is mapped to both.
                    if (!ruleIds.Contains(Convert.ToInt64(predicate.Id)))
                    {
                        ruleIds.Add(Convert.ToInt64(predicate.Id));
                        dictionaries.Add(inspectionData_.GetDictionary(predicate.TokenRule.GetDictionary(0).Id,
                                                                      Convert.ToInt64(predicate.TokenRule.Id)));
                        tokenPredIdSearchInstruction_[Convert.ToInt64(predicate.Id)] =
                            new SearchInstruction(predicate);
                    }

                    IList<ClassificationObjects> classByPred;
                    if (!predToClassifications.TryGetValue(predicate, out classByPred))
                    {
                        classByPred = new List<ClassificationObjects>();
                        predToClassifications.Add(predicate, classByPred);
                    }
                    classByPred.Add(classifications_[classificationObjects.Key]);
                }
            }
            return new DictionaryUnifier_(dictionaries);
        }

        /// <summary>
        /// Compares predicates only by Id converted to long, so separate instances with the same id
        /// act as one key; two nulls are equal and null hashes like id 0.
        /// </summary>
        private class TokenPredComparer_ : IEqualityComparer<TokenPredicate>
        {
            public bool Equals(TokenPredicate x, TokenPredicate y)
            {
                if (x == null && y == null)
                    return true;
                else if (x == null || y == null)
                    return false;
                return Convert.ToInt64(x.Id) == Convert.ToInt64(y.Id);
            }

            public int GetHashCode(TokenPredicate obj)
            {
                long retHashCode = 0;
                if (obj != null)
                {
                    retHashCode = Convert.ToInt64(obj.Id);
                }
                return (retHashCode.GetHashCode());
            }
        }
        #endregion Private Methods

        #region Privates

        /// <summary>
        /// Pairs a rule's lazily created walker with the Classification trail that gathers its
        /// predicate traces and search results.
        /// </summary>
        private class ClassificationObjects
        {
            public ClassificationObjects(ClassificationRule classification)
            {
                 // The trail starts as an Add tag action with the rule's single tag, an empty
                 // trace list and ClassifiedObjectId of -1.
                 ClassificationTrail = new Classification();
                 ClassificationTrail.ClassificationRuleDefEntry = classification.ToDefItem(false).Entry.ToString();
                 ClassificationTrail.Name = classification.Name;
                 ClassificationTrail.Action = Classification.TagAction.Add;
                 ClassificationTrail.Tags = new string[]{classification.Tag};
                 ClassificationTrail.ClassifiedObjectId = -1;
                 ClassificationTrail.PredicatesTrace = new List<BasePredicateTrace>();
            }

            public ClassificationTreeWalker TreeWalker { get; set; }

            public Classification ClassificationTrail { get; private set; }
        }

        /// <summary>
        /// Item type given to DefinitionEntry when naming the token rule behind a SearchResult.
        /// </summary>
        private const long TokenRuleItemType = 0x40000011;

        private readonly Dictionary<ClassificationRule, ClassificationObjects> classifications_;
        private ClassificationObjects currentClassification_;
        /// <summary>
        /// Shared with every tree walker; keys come from ClassificationTreeWalker.CalcPredicateId.
        /// </summary>
        private readonly Dictionary<string, bool?> predIdtoResult_;
        /// <summary>
        /// Search instructions keyed by predicate id, filled before matches for that predicate are
        /// processed.
        /// </summary>
        private readonly Dictionary<long, SearchInstruction> tokenPredIdSearchInstruction_;
        private Context incidentContext_;
        private readonly ProcessedInspectionData inspectionData_;
        private readonly Tracer tracer_;
        private readonly AgentIncidentInfo incidentInfo_;
        /// <summary>
        /// Null until GetInfo_ runs; token evaluation reads it only after GetInfo_.
        /// </summary>
        private RawInfo[] rawInfos_;
        private readonly AdditionalInfoRequiredHandler collectAdditionalInfoCallback_;
        private bool gotInfo_;

        private readonly IReadOnlyPolicyRepository repository_;

        #endregion
    }
}
