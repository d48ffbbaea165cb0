/*
 * Decides the security action for an inspected incident from its classifications, which are
 * grouped by action in incidentInfo.SecurityActionToClassification. GetSecurityDecision
 * re-evaluates each classification against the current tags and drops those that no longer match.
 * The first surviving one in the first action group sets the winning rule, and AskUser,
 * EncryptFile and Classify decisions go through the message handler before the decision is
 * rebuilt. It can also attach a sensitivity level from the config when a rule asks for labeling,
 * and it reports through continueLazy whether evaluation should go on. CompleteSecurityDecision
 * later raises event and monitoring levels across every classification that still matches, and
 * SecurityActionToInspectionReturnValue maps an action to an inspection result. All shared state
 * lives on AgentIncidentInfo.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Caltavex.Common;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Events.Inspector;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    public static class SecurityAnalyzer
    {
        private static readonly Tracer TRACER = TracerFactory.GetTracer(typeof(SecurityAnalyzer));

        /// <summary>
        /// The method ends in one of three ways. First, an Allow shortcut that sets continueLazy to
        /// true. Second, a return right after the first winning classification, unless labeling
        /// applies and the resulting action is a proceed action. Third, a post-loop step that
        /// either shows the Classify message and labels, with continueLazy true, or falls back to
        /// Allow with continueLazy false.
        /// </summary>
        public static void GetSecurityDecision(SensitivityLevelsConfig sensitivityLevelsConfig, IInspectionJob job, AgentIncidentInfo incidentInfo, Channels channel, Context context,
            IInspectionMessageHandler messageHandler, ProcessedInspectionData inspectionData, string[] applicationGroups, out bool continueLazy)
        {
            // The flag is set only by a Classify winner. lazyHasEnded becomes true after the first
            // action group is fully walked, so classifications in later groups are still evaluated
            // and pruned but can never become the winner.
            bool winningRuleHasEndUserMessage = false;
            bool lazyHasEnded = false;
            AgentDataSecurityRule winningRule = null;
            RuleTrace trace = null;

            // Computed once, before any classification is pruned.
            bool hasDataLabel = HasDataLabel_(sensitivityLevelsConfig, incidentInfo);

            foreach (SecurityActions action in incidentInfo.SecurityActionToClassification.Keys)
            {
                // The short-cut is taken only when no end-user message is needed on this channel
                // and no label applies. An Allow or NotDefined action then ends the whole evaluation
                // right away.
                if ((action == SecurityActions.Allow || action == SecurityActions.NotDefined) &&
                    (false == inspectionData.ChannelRequiresEndUserMessages(channel, applicationGroups)) &&
                    false == hasDataLabel)
                {
                    continueLazy = true;
                    incidentInfo.SecurityDecision = new SecurityDecision();
                    incidentInfo.SecurityDecision.Action = SecurityActions.Allow;
                    return;
                }

                // The classifications are copied to an array because the loop below removes
                // entries from this same collection.
                ClassificationRule[] classifications = new ClassificationRule[incidentInfo.SecurityActionToClassification[action].Count];
                incidentInfo.SecurityActionToClassification[action].CopyTo(classifications, 0);
                foreach (ClassificationRule classification in classifications)
                {
                    // Once a Classify message is pending, hidden classifications under other
                    // actions are skipped entirely. They are neither re-evaluated nor removed.
                    if (winningRuleHasEndUserMessage && action != SecurityActions.Classify && classification.UserVisible == false)
                    {
                        continue;
                    }

                    // Re-evaluate the classification based on new tags found
                    bool wasClassificationEvaluated = incidentInfo.Evaluator.EvaluateClassification(classification);

                    // Metadata is recorded even for classifications that now fail, with
                    // AutoDecision false. Hidden classifications are recorded only under Classify.
                    if (classification.UserVisible || action == SecurityActions.Classify)
                    {
                        ClassificationRule.Metadata classificationMetadata = new ClassificationRule.Metadata(classification);
                        classificationMetadata.Evaluated = true;
                        classificationMetadata.AutoDecision = wasClassificationEvaluated;
                        incidentInfo.EvaluatedClassificationRulesMetadata.Add(classificationMetadata);
                    }

                    if (wasClassificationEvaluated == false)       // classification is no longer applicable with the new tags
                    {
                        // Removed from all three places together. Later steps, such as labeling
                        // and CompleteSecurityDecision, iterate ClassificationToMergedRule, so a
                        // removed classification no longer counts there.
                        incidentInfo.ClassificationToMergedRule.Remove(classification);
                        incidentInfo.SecurityActionToClassification[action].Remove(classification);
                        incidentInfo.Evaluator.RemoveClassification(classification);
                        continue;
                    }
                    else if (false == winningRuleHasEndUserMessage && false == lazyHasEnded)
                    {
                        // With the information gathered so far, the incident is covered by a classification
                        winningRule = incidentInfo.ClassificationToMergedRule[classification];
                        incidentInfo.SecurityDecision = new SecurityDecision(winningRule);

                        // Reuses the trace already in ListTriggeredRules for this rule, so tag
                        // results build up on a single trace.
                        trace = FindRuleTrace_(incidentInfo, winningRule);

                        UpdateTraceWithClassification_(trace, classification.Tag);
                        UpdateSecurityDecisionWithIds_(incidentInfo, classification);

                        // Set here because the branches below may return straight away.
                        continueLazy = true;
                        if (action == SecurityActions.AskUser)
                        {
                            TRACER.Info("GetSecurityDecision:Calling to show Ask User message");
                            messageHandler.DisplayMessage(context, incidentInfo, trace.Message, InspectionMessageType.IncidentOccurred);
                            // Rebuilt from the same rule, keeping whatever Action
                            // incidentInfo.SecurityDecision holds once DisplayMessage returns.
                            incidentInfo.SecurityDecision = new SecurityDecision(winningRule, incidentInfo.SecurityDecision.Action);
                        }
                        else if (action == SecurityActions.EncryptFile)
                        {
                            HandleEncryptFile_(job, incidentInfo, context, messageHandler, trace, winningRule);
                        }
                        else if (action == SecurityActions.Encrypt)
                        {
                            TreatActionEncrypt_(incidentInfo.SecurityDecision, channel, context);
                        }
                        else if (action == SecurityActions.Classify)
                        {
                            // We gathered all the relevant incidents and now need to display them to the user
                            winningRuleHasEndUserMessage = true;
                            // Classify does not return here; later classifications are still
                            // evaluated so their metadata is gathered for the single message shown
                            // after the loop.
                            continue;
                        }

                        // Goes on scanning only when labeling applies and the action is in
                        // IsProceedAction_. For example, an AskUser decision that ends up as Block
                        // goes on to reach label setup, while one still set to AskUser returns
                        // here without a label.
                        if (hasDataLabel == false || false == IsProceedAction_(incidentInfo.SecurityDecision.Action))
                        {
                            return;
                        }
                    }
                }
                // From here on, only the pruning part of the loop runs for later action groups.
                lazyHasEnded = true;
            }

            // Handle the message to the user that warns about the classifications that will occur and respective data labeling. 
            if (winningRuleHasEndUserMessage || hasDataLabel)
            {
                if (winningRuleHasEndUserMessage)
                {
                    TRACER.Info("GetSecurityDecision::Calling to show Classify message");
                    // Here trace is the trace of the Classify winner, which is set whenever the
                    // flag is true.
                    messageHandler.DisplayMessage(context, incidentInfo, trace.Message, InspectionMessageType.IncidentOccurred);
                    incidentInfo.SecurityDecision = new SecurityDecision(winningRule, incidentInfo.SecurityDecision.Action);
                }

                if (hasDataLabel)
                {
                    InitializeLabelInfo_(incidentInfo, sensitivityLevelsConfig);
                }

                continueLazy = true;
            }
            else
            {
                // Reached when nothing matched, no Classify message is pending, and no rule asks
                // for labeling.
                TRACER.Info("GetSecurityDecision:no label and no classification match. action will turn to be Allow");
                continueLazy = false;
                incidentInfo.SecurityDecision = new SecurityDecision();
                incidentInfo.SecurityDecision.Action = SecurityActions.Allow;
            }
        }

        /// <summary>
        /// Has three outcomes. With no encryptor, the decision becomes Block. When nothing can be
        /// encrypted, it becomes Allow with a null message. Otherwise the message is shown, and
        /// files are encrypted only if the resulting action is EncryptFileProceed.
        /// </summary>
        private static void HandleEncryptFile_(IInspectionJob job, AgentIncidentInfo incidentInfo, Context context, IInspectionMessageHandler messageHandler, RuleTrace trace, AgentDataSecurityRule winningRule)
        {
            if (job.DataEncryptor == null)
            {
                TRACER.Error("Security decision is Encrypt File, but a data encryptor was not specified! Aborting.");
                incidentInfo.SecurityDecision = new SecurityDecision(winningRule, SecurityActions.Block);
                return;
            }

            if (!job.DataEncryptor.CanEncrypt(incidentInfo, context))
            {
                TRACER.Warning("Security decision is Encrypt File, but incident has no files to encrypt. Allowing.");
                incidentInfo.SecurityDecision = new SecurityDecision(winningRule, SecurityActions.Allow);
                incidentInfo.SecurityDecision.Message = null;
                return;
            }

            TRACER.Info("Calling to show Encrypt File message");
            messageHandler.DisplayMessage(context, incidentInfo, trace.Message, InspectionMessageType.IncidentOccurred);
            incidentInfo.SecurityDecision = new SecurityDecision(winningRule, incidentInfo.SecurityDecision.Action);

            if (incidentInfo.SecurityDecision.Action == SecurityActions.EncryptFileProceed)
            {
                EncryptFiles_(job, incidentInfo, winningRule, context);
            }
        }

        /// <summary>
        /// Any result other than Success turns the decision into Block. MissingDependency
        /// additionally sends an admin message through a handler resolved from the
        /// dependency-injection container, with a null payload.
        /// </summary>
        private static void EncryptFiles_(IInspectionJob job, AgentIncidentInfo incidentInfo, AgentDataSecurityRule winningRule, Context context)
        {
            TRACER.Info("User chose to encrypt the incident - encrypting");
            FileEncryptorErrorCodes encryptionResult = job.DataEncryptor.Encrypt(incidentInfo, context);
            if (FileEncryptorErrorCodes.Success != encryptionResult)
            {
                if (FileEncryptorErrorCodes.MissingDependency == encryptionResult)
                {
                    TRACER.Error("MissingDependency, calling to show missing dependency message - aborting");
                    IEndUserMessageHandler iEndUserMessageHandler = DIUtils.GetComponent<IEndUserMessageHandler>();
                    iEndUserMessageHandler.SendAdminMessage(AdminMessageTypes.MissingEncryptionApplication, null);
                }
                else
                {
                    TRACER.Error("One or more files could not be encrypted - aborting");
                }
                incidentInfo.SecurityDecision = new SecurityDecision(winningRule, SecurityActions.Block);
            }
        }

        /// <summary>
        /// Uondates the security decision with identifiers for the relevant items for this classification.
        /// </summary>
        /// <param name="incidentInfo"></param>
        /// <param name="classification"></param>
        private static void UpdateSecurityDecisionWithIds_(AgentIncidentInfo incidentInfo, ClassificationRule classification)
        {
            Common.Classifier.Classification classificationResult = incidentInfo.Evaluator.GetClassificationTrail(classification);

            // For each search hit, climbs PIID links from the hit item until it reaches an item
            // whose PIID is 0, and records that root's id. For example, item 7 with PIID 3, where
            // item 3 has PIID 0, adds 3. If any item in the chain is missing, the whole method
            // returns and skips the remaining hits.
            foreach (SearchResult searchResult in classificationResult.SearchResult)
            {
                int currentItemId = searchResult.DataItemId;
                int parentId;

                do
                {
                    parentId = currentItemId;
                    ItemData itemData = GetItemById_(incidentInfo, parentId);
                    if (itemData == null)
                    {
                        return;
                    }
                    currentItemId = itemData.PIID;
                }
                while (currentItemId != 0);

                incidentInfo.SecurityDecision.RelevantItems.Add(parentId);
            }
        }

        /// <summary>
        /// Linear scan that returns the first item whose IID matches, or null.
        /// </summary>
        private static ItemData GetItemById_(AgentIncidentInfo incident, int id)
        {
            foreach (ItemData itemData in incident.Incident)
            {
                if (itemData.IID == id)
                {
                    return itemData;
                }
            }

            return null;
        }

        /// <summary>
        /// True when any rule asks for labeling. In Basic mode the answer depends on
        /// whether the template is defined, and only the first such rule is checked.
        /// </summary>
        private static bool HasDataLabel_(SensitivityLevelsConfig sensitivityLevelsConfig, AgentIncidentInfo incidentInfo)
        {
            // With no rules at all the result is false.
            foreach (AgentDataSecurityRule rule in incidentInfo.ClassificationToMergedRule.Values)
            {
                if (DataLabeling.DataLabel == rule.DataLabel)
                {
                    if (sensitivityLevelsConfig.GetMode() == SensitivityLevelsConfig.Modes.Basic)
                    {
                        return sensitivityLevelsConfig.BasicTemplate.IsDefined();
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sorts ascending by Priority and takes index 0, the smallest Priority value. For
        /// priorities 3, 1 and 2 it picks the level with priority 1. DataLabelingRequired is set
        /// even when no level was found, and SensitivityLevel is then left as it was.
        /// </summary>
        private static void InitializeLabelInfo_(AgentIncidentInfo incidentInfo, SensitivityLevelsConfig sensitivityLevelsConfig)
        {
            List<SensitivityLevel> sensitivityLevelList;
            incidentInfo.SecurityDecision.ClassificationsMatched = GetClassificationsAndSensitivityMatched_(sensitivityLevelsConfig, incidentInfo, out sensitivityLevelList);

            Comparison<SensitivityLevel> comp = delegate(SensitivityLevel s1, SensitivityLevel s2)
            {
                return s1.Priority - s2.Priority;
            };
            sensitivityLevelList.Sort(comp);

            //select the highest sensitivity level
            if (sensitivityLevelList.Count > 0)
            {
                incidentInfo.SecurityDecision.SensitivityLevel = sensitivityLevelList[0];
            }

            incidentInfo.SecurityDecision.DataLabelingRequired = true;
        }

        /// <summary>
        /// Returns the matched names joined by ", ". For the names A and B, "A, B, " is trimmed to
        /// "A, B". After ClassifyProceed the names come from the classifications the user saw.
        /// </summary>
        private static string GetClassificationsAndSensitivityMatched_(SensitivityLevelsConfig sensitivityLevelsConfig, AgentIncidentInfo incidentInfo, out List<SensitivityLevel> sensitivityLevelList)
        {
            sensitivityLevelList = new List<SensitivityLevel>();
            StringBuilder classificationNames = new StringBuilder();

            // After ClassifyProceed the names come from the metadata of the classifications the
            // user saw. Otherwise every remaining classification is re-evaluated, and only those
            // that still match are used.
            if (incidentInfo.SecurityDecision.Action == SecurityActions.ClassifyProceed)
            {
                foreach (ClassificationRule.Metadata classification in incidentInfo.MatchedClassificationRulesMetadata)
                {
                    InitializeClassificationNamesAndSensitivityList_(classificationNames, sensitivityLevelList, classification.Name, classification.SensitivityLevel, sensitivityLevelsConfig);
                }
            }
            else
            {
                foreach (ClassificationRule classification in incidentInfo.ClassificationToMergedRule.Keys)
                {
                    if (incidentInfo.Evaluator.EvaluateClassification(classification))
                    {
                        InitializeClassificationNamesAndSensitivityList_(classificationNames, sensitivityLevelList, classification.Name, classification.SensitivityLevel, sensitivityLevelsConfig);
                    }
                }
            }

            // A single name A leaves "A, ", which is trimmed to "A". With no names the result is
            // the empty string.
            if (classificationNames.Length > 2)
            {
                return classificationNames.ToString(0, classificationNames.Length - 2); //cut last two chars ', '
            }

            return classificationNames.ToString();
        }

        /// <summary>
        /// The name is always appended, even when its sensitivity level is absent. A null level
        /// from Levels is simply not added to the list.
        /// </summary>
        private static void InitializeClassificationNamesAndSensitivityList_(StringBuilder classificationNames, List<SensitivityLevel> sensitivityLevelList, string classificationName, string sensitivityLevel, SensitivityLevelsConfig sensitivityLevelsConfig)
        {
            classificationNames.Append(classificationName);
            classificationNames.Append(", ");
            SensitivityLevel sl = sensitivityLevelsConfig.Levels[sensitivityLevel];
            if (sl != null)
            {
                sensitivityLevelList.Add(sl);
            }
        }

        /// <summary>
        /// These are the actions after which GetSecurityDecision keeps scanning for labeling
        /// instead of returning.
        /// </summary>
        private static bool IsProceedAction_(SecurityActions securityActions)
        {
            return securityActions == SecurityActions.Classify ||
                    securityActions == SecurityActions.Block ||
                    securityActions == SecurityActions.EncryptFileProceed ||
                    securityActions == SecurityActions.Allow ||
                    securityActions == SecurityActions.NotDefined;
        }

        /// <summary>
        /// Only Events and MonLevel are merged into the existing decision, and each is only ever
        /// raised. For example, current Events of 1 and a rule with 3 give 3. Every matching
        /// classification also adds its rule id to ListEffectiveRules and marks its tag on the
        /// trace.
        /// </summary>
        public static void CompleteSecurityDecision(AgentIncidentInfo incidentInfo)
        {
            // Iterate over all detected classifications
            foreach (KeyValuePair<ClassificationRule, AgentDataSecurityRule> classification in incidentInfo.ClassificationToMergedRule)
            {
                // Check if classification was evaluated as true
                if (incidentInfo.Evaluator.EvaluateClassification(classification.Key))
                {
                    // In case that multiple classifications are evaluated as true, merge into the trace and security decision, the most critical settings
                    AgentDataSecurityRule winningRuleForClassification = classification.Value;
                    RuleTrace trace = FindRuleTrace_(incidentInfo, winningRuleForClassification);
                    incidentInfo.ListEffectiveRules.Add(trace.RuleID);
                    UpdateTraceWithClassification_(trace, classification.Key.Tag);
                    // Built only to read the rule's Events and MonLevel. Its action is the current
                    // action.
                    SecurityDecision securityDecision = new SecurityDecision(winningRuleForClassification, incidentInfo.SecurityDecision.Action);

                    // verify if the events level is most critical
                    if (incidentInfo.SecurityDecision.Events < securityDecision.Events)
                    {
                        incidentInfo.SecurityDecision.Events = securityDecision.Events;
                    }

                    // verify if the monitoring level is most critical
                    if (incidentInfo.SecurityDecision.MonLevel < securityDecision.MonLevel)
                    {
                        incidentInfo.SecurityDecision.MonLevel = securityDecision.MonLevel;
                    }
                }
            }
        }

        public static InspectionReturnValues SecurityActionToInspectionReturnValue(
            SecurityActions action,
            Channels channel)
        {
            // Any action not listed here, such as AskUser, Classify or EncryptFile, maps to
            // InspectionError.
            switch (action)
            {
                case SecurityActions.Allow:
                case SecurityActions.AllowAndShadow:
                    return InspectionReturnValues.Allow;
                case SecurityActions.EncryptFileProceed:
                    // For Web the caller is told to encrypt; on other channels the operation
                    // goes on and encryption happens later.
                    return (channel != Channels.Web) ? /* continue with the operation,
                                                               upper layer knows to call to encrypt later on */
                               InspectionReturnValues.Allow :
                               InspectionReturnValues.Encrypt;
                case SecurityActions.Restrict:
                case SecurityActions.ReadOnly:
                case SecurityActions.Encrypt:
                case SecurityActions.Block:
                    return InspectionReturnValues.Block;
                default:
                    return InspectionReturnValues.InspectionError;
            }
        }

        /// <summary>
        /// Only on the email channel, an Encrypt action becomes Allow with an empty
        /// message when the context reports a first value of "1" for DestinationStorageEncrypted.
        /// </summary>
        private static void TreatActionEncrypt_(SecurityDecision securityDecisionResult, Channels currentChannel, Context channelContex)
        {
            if (currentChannel != Channels.Email)
            {
                return;
            }

            string[] destinationStorageEncrypted
                            = channelContex["DestinationStorageEncrypted"];

            //check whether target file is encrypt
            if (destinationStorageEncrypted != null &&
                destinationStorageEncrypted.Length > 0 &&
                destinationStorageEncrypted[0] == "1")
            {
                // Here the message is cleared to an empty string, whereas HandleEncryptFile_ sets
                // it to null.
                securityDecisionResult.Action = SecurityActions.Allow;
                securityDecisionResult.Message = string.Empty;
            }
        }

        private static RuleTrace FindRuleTrace_(AgentIncidentInfo incidentInfo, AgentDataSecurityRule winningRule)
        {
            // A fresh trace is built from the rule so that its RuleID can be compared. An existing
            // trace with that id is returned instead, and a new trace is appended only when none
            // matches.
            RuleTrace trace = new RuleTrace();
            trace.PopulateFromRule(winningRule);
            bool wasFound = false;
            foreach (RuleTrace traceInList in incidentInfo.ListTriggeredRules)
            {
                if (trace.RuleID == traceInList.RuleID)
                {
                    trace = traceInList;
                    wasFound = true;
                    break;
                }
            }

            if (false == wasFound)
            {
                incidentInfo.ListTriggeredRules.Add(trace);
            }

            return trace;
        }

        /// <summary>
        /// Updates the trace info with the predicates that were found true.
        /// </summary>
        /// <param name="trace"></param>
        /// <param name="tag"></param>
        private static void UpdateTraceWithClassification_(RuleTrace trace, string tag)
        {
            // Only the first tag predicate whose tag equals the given tag is set to true.
            foreach (BasePredicateTrace basePredicateTrace in trace.EffectivePredicates)
            {
                TagPredicateTrace tagPredicateTrace = basePredicateTrace as TagPredicateTrace;
                if (tagPredicateTrace != null && tagPredicateTrace.Tag == tag)
                {
                    tagPredicateTrace.EvaluationResult = true;
                    break;
                }
            }
        }
    }
}
