/*
 * Decides whether a classification rule matches by walking its predicate tree depth-first and
 * short-circuiting AND, OR and NOT nodes. The constructor first runs a cost pass over the whole
 * tree. That pass gives each predicate a cost, registers its id in the caller-supplied result
 * dictionary with a null (not yet evaluated) value, and groups token predicates by search type.
 * RunEvaluation then evaluates the root, trying cheaper children before costlier ones. Leaf
 * results come from the callback, and every result is cached by predicate id. Each complex
 * predicate actually evaluated also appends a trace to the caller's trace list.
 */
using System;
using System.Collections.Generic;

using Caltavex.Common.Events.Inspector;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
    public class ClassificationTreeWalker
    {
        #region consts and fields

        /// <summary>
        /// Relative weights used only to order sibling predicates so cheaper checks run first; a
        /// complex predicate's cost is the sum of its children's.
        /// </summary>
        private enum Costs
        {
            ContextPredicateCost = 1,
            KeywordsRuleCost = 1500,
            PatternRuleCost = 2000,
            NumericPatternRuleCost = 1000,
            FingerprintsRuleCost = 7000,
            AdjacentKeywordsRuleCost = 3000,
        }
    

        /// <summary>
        /// Keys both the cost and result dictionaries, e.g. a Tokens predicate with id 7 becomes
        /// "Tokens-7".
        /// </summary>
        private const string PREDICATE_ID_FORMAT = "{0}-{1}";

        private readonly IList<BasePredicateTrace> predTraces_;
        private readonly ClassifyPredicateHandler callback_;
        private readonly ClassificationRule classification_;
        private Dictionary<string, int> predIdtoCost_;
        /// <summary>
        /// Shared with the caller: null means not evaluated yet, and a value already set is reused
        /// without re-evaluating that predicate.
        /// </summary>
        private readonly IDictionary<string, Boolean?> predIdtoResult_;
        private Dictionary<TokenizationRule.SearchTypes, List<TokenPredicate>> searchTypeToTokenPreds_;
        #endregion

        /// <summary>
        /// The returned bool becomes the cached result for that leaf predicate.
        /// </summary>
        public delegate bool ClassifyPredicateHandler(BasePredicate pred);

        public ClassificationTreeWalker(ClassificationRule classification, IDictionary<string, bool?> predIdtoResult, IList<BasePredicateTrace> predTraces, ClassifyPredicateHandler callback)
        {
            callback_ = callback;
            classification_ = classification;
            predIdtoResult_ = predIdtoResult;
            predTraces_ = predTraces;

            // Must run before the cost pass, which writes into the dictionaries created here; the
            // cost pass throws ArgumentException on an unknown predicate or search type.
            Init_();

            CalcPredicateCost_(classification.Predicate);
        }

        /// <summary>
        /// starts the evaluation of the classification.
        /// </summary>
        public bool RunEvaluation()
        {
            // A repeated call returns the root's cached value and adds no new traces.
            return EvaluateComplexPredicate_(classification_.Predicate);
        }


        /// <summary>
        /// Gets all the predicates of a specific search type in the classification tree.
        /// </summary>
        public IList<TokenPredicate> GetAllTokenPredicatesOfType(TokenizationRule.SearchTypes searchType)
        {
            // Init_ creates a list for every search type, so this returns an empty list rather
            // than throwing when the tree has none of that type.
            return searchTypeToTokenPreds_[searchType];
        }

        /// <summary>
        /// Creates unique id for the evaluated predicate
        /// </summary>
        public static string CalcPredicateId(BasePredicate pred)
        {
            
            return CalcPredicateId(pred.Type, pred.Id);
        }

        public static string CalcPredicateId(PredicateTypes predType, object predId)
        {
            return string.Format(PREDICATE_ID_FORMAT, predType.ToString(), predId);
        }

        /// <summary>
        /// set initial values to gather info about the classification tree
        /// </summary>
        private void Init_()
        {
            predIdtoCost_ = new Dictionary<string, int>();
            searchTypeToTokenPreds_ = new Dictionary<TokenizationRule.SearchTypes, List<TokenPredicate>>();

            // Pre-filling every enum value lets the cost pass and GetAllTokenPredicatesOfType
            // index without existence checks.
            foreach (TokenizationRule.SearchTypes value in Enum.GetValues(typeof(TokenizationRule.SearchTypes)))
                searchTypeToTokenPreds_.Add(value, new List<TokenPredicate>());
        }

        /// <summary>
        /// evaluates a complex predicate
        /// </summary>
        private bool EvaluateComplexPredicate_(ComplexPredicate complexPredicate)
        {
            var predId = CalcPredicateId(complexPredicate);

            // The indexer throws if the id is absent; the constructor's cost pass registers every
            // predicate in the tree.
            if (predIdtoResult_[predId].HasValue)
                return predIdtoResult_[predId].Value;

            // if there are no children, then evaluates to false
            if (complexPredicate.Children.Count == 0)
            {
                AddToPredTraces_(complexPredicate, false);
                return (predIdtoResult_[predId] = false).Value;
            }

            // Children run in ascending cost order, so an AND of a Context predicate (1) and a
            // Keywords predicate (1500) tries the Context one first and may never reach the
            // keyword search.
            foreach (var childPredicate in SortChildPredsByCost_(complexPredicate.Children))
            {
                var childEvaluateResult = EvaluatePredicate_(childPredicate);

                // AND operator
                if (complexPredicate.Operator == PredicateOps.AND)
                {
                    // if one predicate fails, the AND result is FALSE
                    if (childEvaluateResult == false)
                    {
                        AddToPredTraces_(complexPredicate, false);
                        return (predIdtoResult_[predId] = false).Value;
                    }
                }
                // OR operator
                else if (complexPredicate.Operator == PredicateOps.OR)
                {
                    // if one predicate passes, the OR result is TRUE
                    if (childEvaluateResult == true)
                    {
                        AddToPredTraces_(complexPredicate, true);
                        return (predIdtoResult_[predId] = true).Value;
                    }
                }
                // NOT operator should use its only child as a predicate
                else if (complexPredicate.Operator == PredicateOps.NOT)
                {
                    // Decided by the first child in cost order; the empty-children check above
                    // already returned false for a childless NOT.
                    AddToPredTraces_(complexPredicate, !childEvaluateResult);
                    return (predIdtoResult_[predId] = !childEvaluateResult).Value;
                }
            }

            // Reached only when no child short-circuited: an AND whose children were all true
            // gives true, an OR whose children were all false gives false, and any other operator
            // evaluates every child and gives false.
            var result = complexPredicate.Operator == PredicateOps.AND;
            AddToPredTraces_(complexPredicate, result);
            return (predIdtoResult_[predId] = result).Value;
        }

        private void AddToPredTraces_(ComplexPredicate complexPredicate, bool result)
        {
            // Only complex predicates are traced here; leaf predicates evaluated through the
            // callback add no trace.
            BasePredicateTrace trace = PredicateTraceFactory.GetPredicateTrace(complexPredicate);
            trace.EvaluationResult = result;
            predTraces_.Add(trace);
        }

        /// <summary>
        /// sorts the child predicate by their cost, so predicates with minimal cost will run first
        /// </summary>
        private IEnumerable<BasePredicate> SortChildPredsByCost_(ICollection<BasePredicate> preds)
        {
            var sortedList = new List<KeyValuePair<int, BasePredicate>>(preds.Count);
            foreach (var pred in preds)
            {
                // Every child has a cost entry because the constructor's cost pass visited the
                // whole tree.
                var predCost = predIdtoCost_[CalcPredicateId(pred)];

                int i = 0;
                for (; i < sortedList.Count; i++)
                {
                    // Strict comparison inserts after earlier equal costs, keeping ties in their
                    // original order; e.g. costs 2000, 1, 1500 sort to 1, 1500, 2000.
                    if (predCost < sortedList[i].Key)
                        break;
                }
                sortedList.Insert(i, new KeyValuePair<int, BasePredicate>(predCost, pred));
            }

            var retVal = new List<BasePredicate>(sortedList.Count);

            foreach(var pair in sortedList)
                retVal.Add(pair.Value);

            return retVal;
        }

        /// <summary>
        /// evaluates a predicate
        /// </summary>
        private bool EvaluatePredicate_(BasePredicate pred)
        {
            var predId = CalcPredicateId(pred);

            // The callback runs at most once per id while its cached entry stays set.
            if (predIdtoResult_[predId].HasValue)
                return predIdtoResult_[predId].Value;

            switch (pred.Type)
            {
                case PredicateTypes.Tokens:
                case PredicateTypes.Context:
                    // The callback result is stored before returning, so a later occurrence of the
                    // same id reuses it.
                    return (predIdtoResult_[predId] = callback_(pred)).Value;

                // EvaluateComplexPredicate_ already caches this value; storing it again here
                // writes the same result.
                case PredicateTypes.Complex:
                    return (predIdtoResult_[predId] = EvaluateComplexPredicate_((ComplexPredicate)pred)).Value;

                default: // shouldn't get here
                    throw new ArgumentException("Classification contains invalid predicate types");
            }
        }

        #region DFS functions

        /// <summary>
        /// Recursive pass from the constructor that fills both dictionaries and the search-type
        /// lists before any evaluation starts.
        /// </summary>
        private int CalcPredicateCost_(BasePredicate pred)
        {
            int cost;
            switch (pred.Type)
            {
                case PredicateTypes.Tokens:
                    cost = CalcTokenPredicateCost_((TokenPredicate)pred);
                    break;

                case PredicateTypes.Context:
                    cost = (int)Costs.ContextPredicateCost;
                    break;

                case PredicateTypes.Complex:
                    cost = CalcComplexPredicateCost_((ComplexPredicate)pred);
                    break;

                default:
                    throw new ArgumentException("pred is of invalid type " + pred.Type);
            }

            // update the predId-result dictionary to add the predicates's id
            var predId = CalcPredicateId(pred);
            // An existing entry keeps its value, so a result preset by the caller survives
            // construction.
            if (!predIdtoResult_.ContainsKey(predId))
                predIdtoResult_.Add(predId, null);

            // Predicates in the tree that share the same type and id share one cost entry.
            predIdtoCost_[predId] = cost;

            return cost;
        }

        /// <summary>
        /// Sums the child costs, e.g. an OR of Pattern (2000) and NumericPattern (1000) costs 3000;
        /// a complex predicate with no children costs 0.
        /// </summary>
        private int CalcComplexPredicateCost_(ComplexPredicate pred)
        {
            int cost = 0;

            foreach (var child in pred.Children)
                cost += CalcPredicateCost_(child);

            return cost;
        }

        private int CalcTokenPredicateCost_(TokenPredicate pred)
        {
            Costs cost;
            switch (pred.TokenRule.SearchType)
            {
                case TokenizationRule.SearchTypes.Keywords:
                    cost = Costs.KeywordsRuleCost;
                    break;

                case TokenizationRule.SearchTypes.Pattern:
                    cost = Costs.PatternRuleCost;
                    break;

                case TokenizationRule.SearchTypes.Fingerprints:
                    cost = Costs.FingerprintsRuleCost;
                    break;

                case TokenizationRule.SearchTypes.AdjacentKeywords:
                    cost = Costs.AdjacentKeywordsRuleCost;
                    break;

                case TokenizationRule.SearchTypes.NumericPattern:
                    cost = Costs.NumericPatternRuleCost;
                    break;

                default:
                    throw new ArgumentException("Invalid search type for Tokenization Rule " + pred.TokenRule.SearchType);
            }

            // Added on each visit, so a token predicate reached twice in the tree appears twice in
            // its list.
            searchTypeToTokenPreds_[pred.TokenRule.SearchType].Add(pred);
            return (int)cost;
        }
        #endregion
    }
}
