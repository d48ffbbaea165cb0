using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.Trace;
using Caltavex.UI.Common.Messaging;

using Caltavex.Common.Events;
using Caltavex.Common.DataInspector;

namespace Caltavex
{
    /// <summary>
    /// class used to handle inspection messages to be displayed to the end user
    /// </summary>
    public class InspectorInspectionMessageHandler : BaseInspectionMessageHandler
    {
        /// <summary>
        /// Service configuration
        /// </summary>
        IConfiguration serviceConfig_;

        /// <summary>
        /// Metadata of classification rules checklist
        /// </summary>
        [Serializable]
        private class SensitivityCheckListEntry : CheckListEntry
        {
            public string Classification;
            public string SensitivityLevel;

            public SensitivityCheckListEntry(object id, string toolTipText, bool isChecked, string sensitivityLevel, string classification)
                : base(id, string.Empty, toolTipText, isChecked)
            {
                if (string.IsNullOrEmpty(sensitivityLevel))
                {
                    Text = classification;
                }
                else
                {
                    Text = string.Format("{0} ({1})", classification, sensitivityLevel);
                }
                SensitivityLevel = sensitivityLevel;
                Classification = classification;
            }
        }

        /// <summary>
        /// Constructor for the InspectorInspectionMessageHandler
        /// </summary>
        /// <param name="serviceConfig">service configuration</param>
        public InspectorInspectionMessageHandler(IConfiguration serviceConfig, IEndUserMessageHandler messageHander, Tracer tracer)
            : base(messageHander, tracer)
        {
            serviceConfig_ = serviceConfig;
        }

        /// <summary>
        /// Should send admin message - depnding on context and message type
        /// </summary>
        /// <param name="context">context in which we may decide to display an admin message</param>
        /// <param name="messageType">message type we may send</param>
        /// <returns>true if the context channel allows sending this message type</returns>
        protected override bool ShouldSendAdminMessage(Caltavex.Common.Policy.Inspector.Context context, InspectionMessageType messageType)
        {
            // Throws if the context has no "Channel" value or if that value is not a Channels
            // name.
            Channels channel = (Channels)Enum.Parse(typeof(Channels), context["Channel"][0]);
            // Non-spooled printer messages go only to printer channels; inspection begin and end
            // messages go only to web and application channels.
            if (messageType == InspectionMessageType.NonSpooledPrinters)
            {
                if (channel == Channels.LocalPrinter || channel == Channels.NetworkPrinter)
                {
                    return true;
                }
            }
            if (channel == Channels.Web || channel == Channels.Webmail || channel == Channels.ApplicationGroup)
            {
                if (messageType == InspectionMessageType.InspectionBegin || messageType == InspectionMessageType.InspectionEnd)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// add fields of context to message context 
        /// </summary>
        /// <param name="incident">Incident info</param>
        /// <param name="msgCtx">Message context to be populated</param>
        protected override void AddToMessageContext_(AgentIncidentInfo incident, Caltavex.Common.Policy.Inspector.Context ctx, ref MessageContext msgCtx)
        {
            msgCtx[MessageContextItems.Scope] = Event.Scopes.Data.ToString();

            // With no window handle on a printer channel, a zero parent handle is added explicitly.
            if (!ctx.Contains("WindowHandleInt32") && ctx.Contains("Channel"))
            {
                if ((Channels)Enum.Parse(typeof(Channels), ctx["Channel"][0]) == Channels.LocalPrinter ||
                    (Channels)Enum.Parse(typeof(Channels), ctx["Channel"][0]) == Channels.NetworkPrinter)
                {
                    // add zero window handle - message center needs this...
                    msgCtx[MessageContextItems.ParentWindowHandle_Int] = 0;
                }
            }

            SecurityDecision decision = incident.SecurityDecision;
            // The dialog step follows the action: PromptAllowed asks for a justification, Prompt
            // asks for a confirmation, and ClassifyData shows the classification checklist.
            if (decision.Action == SecurityActions.AskUserProceed)
            {
                msgCtx[MessageContextItems.AskUserStep] = "Justification";
            }
            else if (decision.Action == SecurityActions.AskUser)
            {
                msgCtx[MessageContextItems.AskUserStep] = "Confirmation";
            }
            else if (decision.Action == SecurityActions.Classify)
            {
                msgCtx[MessageContextItems.ManualClassification] = ClassificationRulesToCheckListEntries_(incident.EvaluatedClassificationRulesMetadata);
            }

            if (incident.Channel == Channels.Web)
            {
                AddWebInfoToContext_(ctx, msgCtx);
            }
        }

        /// <summary>
        /// Processes results from inspection message
        /// changes relevant fields in incident info
        /// </summary>
        /// <param name="incident">incident info to be changed</param>
        /// <param name="resultCtx">message context containing parsed data of user input</param>
        /// <param name="result">dialog result</param>
        protected override void ProcessResult_(AgentIncidentInfo incident, MessageContext resultCtx, string result)
        {
            SecurityDecision decision = incident.SecurityDecision;
            tracer_.Info("Security decision prior to processing user result = {0}", decision.Action.ToString());
            // Allow the user to override an ask/classify metadata/encrypt operation
            if (decision.Action == SecurityActions.AskUser || decision.Action == SecurityActions.Classify || decision.Action == SecurityActions.EncryptFile)
            {
                // An empty result means the dialog gave no answer. Prompt and EncryptFile then
                // fail closed to Block, while ClassifyData falls back to Allow.
                if (result == string.Empty)
                {
                    tracer_.Error("Message center failed to return DialogResult");
                    decision.Action = (decision.Action == SecurityActions.AskUser || decision.Action == SecurityActions.EncryptFile) ? SecurityActions.Block : SecurityActions.Allow;
                    return;
                }
            }

            // Allow the user to override an ask/classify metadata/encrypt operation
            if (decision.Action == SecurityActions.AskUser)
            {
                // if the user chose Cancel, set as cancelled, otherwise as allowed (the user confirmed the operation)
                decision.Action = (result == "Cancel") ? SecurityActions.AskUserAbort : SecurityActions.AskUserProceed;
            }
            else if (decision.Action == SecurityActions.Classify)
            {
                if (result == "Cancel")
                {
                    decision.Action = SecurityActions.ClassifyAbort;
                    // When classification is cancelled, the method returns here, so no
                    // justification or free text is recorded.
                    return;
                }

                decision.Action = SecurityActions.ClassifyProceed;
                // Get the extra justification data only here.
                if (resultCtx.ContainsKey(MessageContextItems.ManualClassification))
                {
                    // The checklist the user returned is matched against the evaluated rules, and
                    // the result replaces the incident's matched rules.
                    incident.EventData[Event.Attributes.UserClassificationRules] = CompareUserClassifications_(incident, resultCtx[MessageContextItems.ManualClassification] as IEnumerable<CheckListEntry>);
                }
            }
            else if (decision.Action == SecurityActions.EncryptFile)
            {
                decision.Action = (result == "Cancel") ? SecurityActions.EncryptFileAbort : SecurityActions.EncryptFileProceed;
            }

            // Justification fields are recorded for every action that gets this far, not only for
            // prompts.
            if (resultCtx.ContainsKey(MessageContextItems.JustificationMultiSelectionControlId))
            {
                incident.EventData[Event.Attributes.DataControlUserJustificationText] = resultCtx[MessageContextItems.JustificationMultiSelectionControlId].ToString();
            }

            // the actual free text user filled
            if (resultCtx.ContainsKey(MessageContextItems.JustificationFreeTextControlId))
            {
                incident.EventData[Event.Attributes.DataControlUserInsertedFreeText] = resultCtx[MessageContextItems.JustificationFreeTextControlId].ToString();
            }
        }

        /// <summary>
        /// Parses metadata information to check list entries to show 
        /// </summary>
        /// <param name="evaluatedRulesMetadata">metadata to show</param>
        private IList<CheckListEntry> ClassificationRulesToCheckListEntries_(IEnumerable<Caltavex.Common.Policy.Inspector.ClassificationRule.Metadata> evaluatedRulesMetadata)
        {
            List<CheckListEntry> entries = new List<CheckListEntry>();

            foreach (Caltavex.Common.Policy.Inspector.ClassificationRule.Metadata metadata in evaluatedRulesMetadata)
            {
                // Entries are deduplicated by rule name, and the "All Data" rule is never offered.
                if (Contains_(entries, metadata.Name) || metadata.Name == "All Data")
                {
                    continue;
                }

                entries.Add(new SensitivityCheckListEntry(metadata.Id, metadata.Description, metadata.AutoDecision, metadata.SensitivityLevel, metadata.Name));
            }

            IEnumerable<Caltavex.Common.Policy.Inspector.ClassificationRule.Metadata> metadatas;
            // Configured rules are added unchecked, so only evaluated rules start out ticked.
            // Duplicates are found by Text, which includes the level suffix, for example "PII
            // (High)".
            if (serviceConfig_.HasItem(SettingsPolicyProperties.ContentInspection.UserVisibleClassificationRulesMetadata.ToString()))
            {
                string configItem = Convert.ToString(serviceConfig_[SettingsPolicyProperties.ContentInspection.UserVisibleClassificationRulesMetadata.ToString()]);
                metadatas = Caltavex.Common.Policy.Inspector.ClassificationRule.ParseMetadata(configItem);
                foreach (Caltavex.Common.Policy.Inspector.ClassificationRule.Metadata metadata in metadatas)
                {
                    var entry = new SensitivityCheckListEntry(metadata.Id, metadata.Description, false, metadata.SensitivityLevel, metadata.Name);
                    if (!Contains_(entries, entry.Text))
                    {
                        entries.Add(entry);
                    }
                }
            }

            // order list by relevance
            entries.Sort(delegate(CheckListEntry x, CheckListEntry y)
            {
                if (!x.IsChecked && y.IsChecked)
                {
                    return 1;
                }
                else if (x.IsChecked && !y.IsChecked)
                {
                    return -1;
                }
                else
                {
                    return string.Compare(x.Text, y.Text);
                }
            });

            return entries;
        }

        /// <summary>
        /// Checking list entries if contains a specific rule name
        /// </summary>
        /// <param name="entries">list entries</param>
        /// <param name="name">rule name</param>
        private bool Contains_(List<CheckListEntry> entries, string name)
        {
            return entries.FindIndex(entry => entry.Text == name) >= 0;
        }

        /// <summary>
        /// Compare between user classification and evaluated clasiffications result to get final
        /// matched classifications
        /// </summary>
        /// <param name="incidentInfo">incident holding the evaluated classification results</param>
        /// <param name="userClassificationResults">user classification resilts</param>
        /// <returns>Compared classifications</returns>
        private static string CompareUserClassifications_(AgentIncidentInfo incidentInfo, IEnumerable<CheckListEntry> userClassificationResults)
        {
            ArgumentGuard.NotNull(incidentInfo.EvaluatedClassificationRulesMetadata, "evaluatedRulesMetadata");
            ArgumentGuard.NotNull(userClassificationResults, "userClassificationResults");

            // those are the two lists we're going to compare
            List<Caltavex.Common.Policy.Inspector.ClassificationRule.Metadata> resolvedRulesMetadata = new List<Caltavex.Common.Policy.Inspector.ClassificationRule.Metadata>();
            List<Caltavex.Common.Policy.Inspector.ClassificationRule.Metadata> manuallyMatchedRulesMetadata = new List<Caltavex.Common.Policy.Inspector.ClassificationRule.Metadata>();

            foreach (var result in userClassificationResults)
            {
                var evaluated = incidentInfo.EvaluatedClassificationRulesMetadata.Find(c => c.Id.Equals(result.Id));
                Caltavex.Common.Policy.Inspector.ClassificationRule.Metadata resolved = null;

                if (result is SensitivityCheckListEntry)
                {
                    SensitivityCheckListEntry sensitivityResult = result as SensitivityCheckListEntry;
                    // A rule the user picked that was not among the evaluated ones gets new
                    // metadata built from the entry.
                    resolved = evaluated ?? new Caltavex.Common.Policy.Inspector.ClassificationRule.Metadata(sensitivityResult.Id, sensitivityResult.Classification, sensitivityResult.SensitivityLevel, sensitivityResult.ToolTipText);
                }
                else
                {
                    resolved = evaluated ?? new Caltavex.Common.Policy.Inspector.ClassificationRule.Metadata(result.Id, result.Text, string.Empty, result.ToolTipText);
                }

                // Unchecked rules are kept in the generated metadata, marked with
                // ManualDecision=false; only checked ones become matched rules.
                resolved.ManualDecision = result.IsChecked;

                resolvedRulesMetadata.Add(resolved);

                // we add only ones the user approved
                if (result.IsChecked)
                {
                    manuallyMatchedRulesMetadata.Add(resolved);
                }
            }

            incidentInfo.MatchedClassificationRulesMetadata = manuallyMatchedRulesMetadata;

            return Caltavex.Common.Policy.Inspector.ClassificationRule.GenerateMetadata(resolvedRulesMetadata);
        }

        /// <summary>
        /// Adding web properties to message context to show
        /// </summary>
        /// <param name="ctx">ojbect containing web properties to show</param>
        /// <param name="msgCtx">object to use in send message</param>
        private static void AddWebInfoToContext_(Caltavex.Common.Policy.Inspector.Context ctx, MessageContext msgCtx)
        {
            if (!ctx.Contains("URL"))
            {
                return;
            }

            string url = ctx.GetSingleValue("URL");
            int index = url.IndexOf("//");
            if (index > 0)
            {
                // If the URL starts with "http(s)://", this will give the index of the "/" that
                // separates the host name and the rest of the URL.
                int indexOfSlash = url.IndexOf('/', index + 2);

                if (indexOfSlash > 0)
                {
                    url = url.Substring(0, indexOfSlash + 1);
                }
            }

            msgCtx["WebPageTitle"] = url;
        }
    }
}
