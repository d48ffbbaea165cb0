/*
 * Chooses the dominant trace among an incident's effective rules, and maps a rule trace to the
 * incident classification that shares a tag with that rule's true tag predicates. Both methods
 * read only the IncidentInfo and trace passed in. Each returns null when nothing qualifies.
 */
using System.Collections.Generic;

using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.DataInspector;
using CC = Caltavex.Common.Classifier;
using CP = Caltavex.Common.Policy;

namespace Caltavex.Common.Events.Inspector
{
    public static class IncidentUtils
    {
        public static RuleTrace GetMostEffectiveRule(IncidentInfo info) 
        {
            // Indexes the triggered traces by rule ID so each effective rule ID can be resolved to
            // its trace; if an ID repeats, the last trace wins.
            Dictionary<string, RuleTrace> allRules = new Dictionary<string, RuleTrace>();
            foreach(RuleTrace trace in info.ListTriggeredRules)
            {
                allRules[trace.RuleID] = trace;
            }

            RuleTrace mostEffective = null;
            MonitoringLevels maxMonLevel = MonitoringLevels.NotDefined;
            EventActions maxEvents = EventActions.NotDefined;
 
            // Comparison is lexicographic: a higher Action wins, then a higher MonLevel, then a
            // higher Events value compared as an int; on a full tie the earlier rule stays.
            // Example: A(Action 2, Mon 1), B(2, 3), C(2, 3) gives B, because C only ties it. An
            // empty list returns null.
            foreach(string effectiveRule in info.ListEffectiveRules)
            {
                // Throws KeyNotFoundException if an effective rule ID has no matching entry in
                // ListTriggeredRules.
                RuleTrace currentTrace = allRules[effectiveRule];
                if(mostEffective == null) // no traces yet
                {
                    mostEffective = currentTrace;
                    maxMonLevel = mostEffective.MonLevel;
                    maxEvents = mostEffective.Events;
                    continue;
                }

                if(currentTrace.Action > mostEffective.Action)
                {
                    mostEffective = currentTrace;
                    maxMonLevel = mostEffective.MonLevel;
                    maxEvents = mostEffective.Events;
                    continue;
                }

                if(currentTrace.Action != mostEffective.Action) // currentTrace.Action < mostEffective.Action                
                    continue;

                // currentTrace and mostEffective have the same action
                MonitoringLevels curMonLevel = currentTrace.MonLevel;
                if(curMonLevel > maxMonLevel) // Action == mostEffective.Action
                {
                    mostEffective = currentTrace;
                    maxMonLevel = curMonLevel;
                    maxEvents = mostEffective.Events;
                    continue;
                }

                if(curMonLevel != maxMonLevel)
                    continue;

                // currentTrace and mostEffective have the same monitoring level
                EventActions curEventActions = currentTrace.Events;
                if((int)curEventActions > (int)maxEvents) // Action == mostEffective.Action
                {
                    mostEffective = currentTrace;
                    maxMonLevel = curMonLevel;
                    maxEvents = curEventActions;
                    continue;
                }
            }

            return mostEffective;
        }

        public static CC.Classification GetClassificationFromRule(RuleTrace trace, IncidentInfo info)
        {
            // Collects tags only from tag predicates that evaluated true; false tag predicates and
            // other predicate types add nothing.
            List<string> tags = new List<string>();
            foreach(BasePredicateTrace pt in trace.EffectivePredicates)
            {
                if(pt.PredicateType == PredicateTypes.Tags && pt.EvaluationResult)
                {
                    TagPredicateTrace tpt = (TagPredicateTrace)pt;
                    tags.Add(tpt.Tag);
                }
            }

            if(tags.Count == 0)
                return null;

            IList<CC.Classification> clsList = info.Classifications.GetClassifications();
            // Returns the first classification, in GetClassifications order, that shares any tag
            // with the list, so that order decides between several matches.
            foreach(CC.Classification cls in clsList)
            {
                foreach(string tag in cls.Tags)
                {
                    if(tags.Contains(tag))
                        return cls;
                }
            }

            return null;
        }
    }
}
