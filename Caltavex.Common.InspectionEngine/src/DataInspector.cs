/*
 * Runs inspection jobs in two phases. NewJob_ runs either on the caller's thread through Inspect
 * or on the inspection queue through BeginInspect. It applies channel pre-parsing rules, loads the
 * user's policy data, merges the matching security rules and publishes an early security action on
 * the job status. The incident is then queued at idle priority to LazyInspection_ in three cases:
 * pre-parsing decides but events are still wanted, the channel is allowed, or classification is
 * required. LazyInspection_ evaluates classifications, settles the sensitivity level, extracts
 * text where needed and dispatches the event before marking the job completed. Size limits, the
 * printer action, sensitivity levels and the cloud whitelist are reloaded on each configuration
 * change and are shared by both phases.
 */
using Caltavex.Common;
using Caltavex.Common.DataInspector;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Scheduler;
using Caltavex.Utils.Trace;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace Caltavex
{
    /// <summary>
    /// NewJob_ produces the security action that callers wait for. LazyInspection_ finishes
    /// classification and event reporting later on the same incident. Both phases report through
    /// the job's status object, first with SecurityActionReady and then with InspectionCompleted or
    /// ExceptionOccured.
    /// </summary>
    public class DataInspector : IDataInspector
    {
        /// <summary>
        /// Multiplied by 1024 when no notification size is configured, giving 110 * 1024 = 112640
        /// bytes as the threshold for showing the "inspection started" message.
        /// </summary>
        private const long DEFAULT_MIN_INSPECTION_NOTIFICATION_SIZE = 110; // KB

        private readonly Tracer tracer_;
        private readonly TextExtractor textExtractor_;
        private readonly IApplicationManager applicationManager_;
        /// <summary>
        /// Byte limit passed to every text extraction call. It is built from the configured KB
        /// value times 1024, so a setting of 500 gives 512000.
        /// </summary>
        private int maxTextSizeToExtractInBytes_;
        /// <summary>
        /// Total incident size in bytes at or above which the user is told that inspection may take
        /// time. It is compared against the summed DataSize values of the data items.
        /// </summary>
        private long minSizeForInspectionNotificationInBytes_;
        private readonly InspectionQueue inspectionQueue_;
        /// <summary>
        /// Set by ToggleSuspension. While true, NewJob_ treats every channel as allowed, but
        /// pre-parsing rules and the idle-priority classification still run.
        /// </summary>
        private bool suspended_;
        private readonly IConfiguration serviceConfig_;
        /// <summary>
        /// Action applied in pre-parsing to printer jobs whose context marks them as non-spooling.
        /// NotDefined disables that rule.
        /// </summary>
        private SecurityActions nonSpoolingNetworkPrinterSecurityAction_;
        /// <summary>
        /// Serializes the read-increment-store sequence on the scanned-files counter in the data
        /// repository, so concurrent lazy jobs cannot both read the same count.
        /// </summary>
        private readonly object discoveryLockObj_;
        private readonly IRawBytesRepository rawBytesRepos_;
        private readonly IReadOnlyPolicyRepository repository_;
        private readonly IDataRepository dataRepository_;
        /// <summary>
        /// Reloaded on configuration change. It supplies the sensitivity levels, data label
        /// templates and replacement tokens used when labeling.
        /// </summary>
        private SensitivityLevelsConfig sensitivityLevelsConfig_;
        /// <summary>
        /// Case-insensitive pattern matched against the bare file name of cloud storage
        /// destinations. A match lets the file through without an event.
        /// </summary>
        private Regex cloudStorageWhitelistRegex_;

        /// <summary>
        /// Order matters here. The raw bytes repository must exist before CreateTextExtractor_ uses
        /// it, and serviceConfig_ must be assigned before OnConfigurationChange_ and
        /// AddToScheduledTasks_ read it. The initial explicit call loads settings that later change
        /// notifications refresh.
        /// </summary>
        public DataInspector(IConfiguration serviceConfig)
        {
            tracer_ = TracerFactory.GetTracer(typeof(DataInspector));
            repository_ = DIUtils.GetComponent<IReadOnlyPolicyRepository>();
            dataRepository_ = DIUtils.GetComponent<IDataRepository>();
            rawBytesRepos_ = AgentUtils.CreateRawBytesRepository();
            applicationManager_ = DIUtils.GetComponent<IApplicationManager>();
            textExtractor_ = CreateTextExtractor_(serviceConfig);
            // Jobs taken from the queue are run by NewJob_. The same queue later receives the
            // idle-priority lazy work.
            inspectionQueue_ = new InspectionQueue(tracer_, new WaitCallback(NewJob_), "DataInspector");
            // Both events start with an empty delegate, so raising them needs no null check. These
            // handlers add the begin and end user messages.
            InspectionStarted_ += new OnInspectionStarted(DataInspector_InspectionStarted);
            InspectionCompleted_ += new OnInspectionCompleted(DataInspector_InspectionCompleted);
            discoveryLockObj_ = new object();
            serviceConfig_ = serviceConfig;
            serviceConfig_.OnConfigurationChange += OnConfigurationChange_;
            OnConfigurationChange_();
            AddToScheduledTasks_();
        }

        #region IDataInspector Members

        /// <summary>
        /// Only flips the flag read at the start of each new job. Jobs already past the
        /// allowed-channel check are unaffected.
        /// </summary>
        public void ToggleSuspension(bool suspend)
        {
            suspended_ = suspend;
        }

        /// <summary>
        /// The queue is disposed before the text extractor is stopped, so no queued job starts a
        /// new extraction on a stopped extractor.
        /// </summary>
        public void TerminateAllInspections()
        {
            inspectionQueue_.Dispose();
            textExtractor_.Stop();
        }

        public void TerminateInspection(IInspectionStatus status, bool removeRecoveryFile)
        {
            status.TerminateInspection(removeRecoveryFile);
        }

        /// <summary>
        /// Returns at once. The job's status object is the way to learn the result when the queue
        /// runs NewJob_.
        /// </summary>
        public void BeginInspect(IInspectionJob iij)
        {
            inspectionQueue_.BeginInspect(iij);
        }

        public IInspectionStatus Inspect(IInspectionJob iij)
        {
            // Runs on the caller's thread. The returned status may still be SecurityActionReady if work was
            // sent to the idle queue.
            NewJob_(iij);
            return iij.Status;
        }

        #endregion

        /// <summary>
        /// Registers a cleanup task that removes files older than two days from a "temp" folder
        /// beside the executing assembly and from the quarantine folder. The task runs on a
        /// schedule read from configuration.
        /// </summary>
        private void AddToScheduledTasks_()
        {
            var archiveRetentionPeriod = new TimeSpan(2, 0, 0, 0);
            ICollection<string> pathsToClean = new List<string>();
            pathsToClean.Add(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "temp"));
            pathsToClean.Add(AgentUtils.GetQuarantinePath());
            var fileSystemCleanUpTask = new FileSystemCleanUpTask(tracer_, archiveRetentionPeriod, pathsToClean);

            // The setting is parsed with LoadXml, so it must hold well-formed XML whose root
            // element describes the schedule. A parse error propagates out of the constructor.
            var scheduleString = (string)serviceConfig_[SettingsPolicyProperties.ScheduledTasks.FoldersCleanUpTaskSchedule.ToString()];
            var scheduleDoc = new XmlDocument();
            scheduleDoc.LoadXml(scheduleString);

            var schedule = new Schedule(scheduleDoc.DocumentElement);
            ITasksScheduler taskScheduler = DIUtils.GetComponent<ITasksScheduler>();
            // The task is added before its schedule, and the schedule is registered under the
            // task's Name.
            taskScheduler.AddTask(fileSystemCleanUpTask);
            taskScheduler.AddSchedule(fileSystemCleanUpTask.Name, schedule);
        }

        /// <summary>
        /// Main synchronous phase of a job. Each path ends in one of four ways: completion after
        /// pre-parsing with Ignore, hand-off to lazy inspection, completion when the user declines
        /// to report, or completion without classification. Exceptions are recorded on the status
        /// instead of being thrown.
        /// </summary>
        private void NewJob_(object state)
        {
            var inspectionJob = (IInspectionJob)state;
            var incidentInfo = inspectionJob.GetAgentIncidentInfo(rawBytesRepos_);

            // Tracks whether the begin message was shown, so the finally block shows the matching
            // end message even when inspection fails.
            bool guiMessageSent = false;

            TraceInfo_(incidentInfo, "NewJob:Inspection process started");

            try
            {
                SecurityActions textExtractionSecurityAction = PreParsingTreatment_(incidentInfo, inspectionJob.InspectionMessageHandler);
                Context context = incidentInfo.Incident[0].Context;
                Channels channel = incidentInfo.Channel;

                TraceInfo_(incidentInfo, "Performing inspection for {0} channel", channel.ToString());

                string [] applicationGroups = incidentInfo.ApplicationGroups;

                // A pre-parsing decision (non-spooling printer or whitelisted cloud file) bypasses
                // policy loading and rule merging altogether.
                if (textExtractionSecurityAction != SecurityActions.NotDefined)
                {
                    inspectionJob.Status.SetJobStatus(JobStatus.SecurityActionReady, textExtractionSecurityAction);
                    incidentInfo.SecurityDecision.Action = textExtractionSecurityAction;
                    TraceInfo_(incidentInfo, "NewJob:Security action decided in preparsing = {0}", textExtractionSecurityAction);

                    // Only the cloud storage whitelist sets Ignore, so such jobs finish here.
                    // Non-spooling printer jobs set Log and continue to lazy inspection for event
                    // reporting.
                    if (incidentInfo.SecurityDecision.Events == EventActions.Ignore)
                    {
                        TraceInfo_(incidentInfo, "NewJob:Event action decided in preparsing = Ignore. Inspection is complete.");
                        inspectionJob.Status.SetJobStatus(JobStatus.InspectionCompleted, incidentInfo.SecurityDecision);
                    }
                    else
                    {
                        SendToLazyInspection_(incidentInfo, inspectionJob);
                    }
                    
                    return;
                }

                ProcessedInspectionData inspectionData = GetProcessedInspectionData_(incidentInfo, inspectionJob.SecurityFeature);
                // Suspension or an allowed policy publishes Allow straight away, but the incident
                // still goes to lazy inspection so classifications and events are processed.
                if (suspended_ || inspectionData.IsAllAllowed() || inspectionData.IsChannelAllowed(incidentInfo.Channel, applicationGroups))
                {
                    TraceInfo_(incidentInfo, "Channel is allowed - skipping right to lazy classification");
                    inspectionJob.Status.SetJobStatus(JobStatus.SecurityActionReady, SecurityActions.Allow);
                    incidentInfo.SecurityDecision.Action = SecurityActions.Allow;
                    TraceInfo_(incidentInfo, "Security action = {0}", SecurityActions.Allow.ToString());
                    SendToLazyInspection_(incidentInfo, inspectionJob);
                    return;
                }

                TraceInfo_(incidentInfo, "NewJob_:The inspection process will continue in the normal priority.");

                // Both conditions must hold. Small incidents or channels that need no monitoring
                // never show the begin message.
                if (inspectionData.ChannelRequiresMonitoring(channel, applicationGroups) && CheckMinSizeLimitForUserNotification_(incidentInfo))
                {
                    TraceInfo_(incidentInfo, "The inspection process might take some time - notifying the user");
                    InspectionStarted_(new StatusChangedEventArgs(incidentInfo, inspectionJob.InspectionMessageHandler), this);
                    guiMessageSent = true;
                }

                TraceInfo_(incidentInfo, "NewJob_:Processing security rules - checking exclusion lists and merging by most specific.");

                // Init classification data binding
                InitInspectionModules_(incidentInfo, context, channel, applicationGroups, inspectionData);

                // Get the security decision
                bool classificationRequired;
                // Fills incidentInfo.SecurityDecision and reports through classificationRequired
                // whether classification rules still need evaluating. That flag decides later
                // between lazy inspection and immediate completion.
                SecurityAnalyzer.GetSecurityDecision(
                    sensitivityLevelsConfig_,
                    inspectionJob, 
                    incidentInfo, 
                    channel, 
                    context, 
                    inspectionJob.InspectionMessageHandler, 
                    inspectionData, 
                    applicationGroups, 
                    out classificationRequired);
                TraceInfo_(incidentInfo, "NewJob_:Security action = {0}", incidentInfo.SecurityDecision.Action);

                // default to Allow is no security action was decided
                if (incidentInfo.SecurityDecision.Action == SecurityActions.NotDefined)
                {
                    incidentInfo.SecurityDecision.Action = SecurityActions.Allow;
                }

                // Published before labeling, quarantine copying and user messages, so a waiting
                // caller can act on the decision while those steps run.
                inspectionJob.Status.SetJobStatus(JobStatus.SecurityActionReady, incidentInfo.SecurityDecision);

                // Email-only step that copies an attachment to quarantine for blocking or
                // encrypting actions. It must follow the defaulting to Allow above.
                PostSecurityDecision_(incidentInfo);

                // Labeling needs both a labeling flag and at least one matched classification
                // name. Otherwise any labeling data already produced is cleaned through the job's
                // labeler.
                if (ShouldApplyDataLabel_(incidentInfo))
                {
                    TraceInfo_(incidentInfo, "NewJob_: calling ApplyDataLabel");
                    ApplyDataLabel_(incidentInfo, inspectionJob);
                }
                else
                {
                    TraceInfo_(incidentInfo, "NewJob_: NOT calling ApplyDataLabel");
                    CleanDataLabelingData_(incidentInfo, inspectionJob);
                }

                // Sends a message, and return if user wants to report or not.
                if (!SendMessage_(incidentInfo, context, inspectionJob.InspectionMessageHandler))
                {
                    TraceInfo_(incidentInfo, "User chose not to report");
                    inspectionJob.Status.SetJobStatus(JobStatus.InspectionCompleted, incidentInfo.SecurityDecision);
                    return;
                }

                //Only send the event to the classifier, in case classification rules existed that weren't relevant
                if (classificationRequired)
                {
                    SendToLazyInspection_(incidentInfo, inspectionJob);
                }
                else
                {
                    TraceInfo_(incidentInfo, "Avoiding Idle classification as the security decision is complete because no classification applies");
                    // Without lazy inspection, event dispatch happens synchronously here, using
                    // the decision as it stands.
                    PostInspectionIncidentTreatment_(incidentInfo, inspectionJob.InspectionEventDispatcher, inspectionData);
                    inspectionJob.Status.SetJobStatus(JobStatus.InspectionCompleted, incidentInfo.SecurityDecision);
                    TraceInfo_(incidentInfo, "Inspection is completed");
                }
            }
            catch (Exception ex)
            {
                TraceError_(incidentInfo, ex, "Error while inspecting");
                inspectionJob.Status.SetJobStatus(JobStatus.ExceptionOccured, ex);
            }
            finally
            {
                if (guiMessageSent)
                {
                    FireInspectionCompleted_(incidentInfo, inspectionJob);
                }

                // Runs on every path. Handing off to lazy inspection clears DisposeOnExit before
                // queuing, and LazyInspection_ later calls Dispose(true) on the incident it
                // retrieves.
                incidentInfo.Dispose(false);
            }
        }

        /// <summary>
        /// Example: DataLabelingRequired true with ClassificationsMatched "PII" returns true. The
        /// same flag with an empty or null match string returns false.
        /// </summary>
        private bool ShouldApplyDataLabel_(AgentIncidentInfo incidentInfo)
        {
            if (!incidentInfo.SecurityDecision.DataLabelingRequired)
            {
                tracer_.Info("ShouldApplyDataLabel_:DatalaberlingRequired is false.  returning false");
                return false;
            }
            else if (string.IsNullOrEmpty(incidentInfo.SecurityDecision.ClassificationsMatched))
            {
                tracer_.Info("ShouldApplyDataLabel_:Skipping data labeling since no classifications matched");
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Builds the label template for the decided sensitivity level and matched classifications.
        /// Whatever modifications the job's labeler returns are appended to the decision. A failing
        /// labeler is logged and does not fail the inspection.
        /// </summary>
        private void ApplyDataLabel_(AgentIncidentInfo incidentInfo, IInspectionJob job)
        {
            if (job.DataLabeler == null)
            {
                tracer_.Error("Inspection decision includes data labeling, but a data labeler was not specified! Skipping.");
                return;
            }

            tracer_.Info("Applying data label");

            var template = CreateDataLabelTemplate_(incidentInfo.SecurityDecision.SensitivityLevel, 
                incidentInfo.SecurityDecision.ClassificationsMatched, sensitivityLevelsConfig_);

            tracer_.Info("Data label template: {0}", template.ToXml(new XmlDocument()).OuterXml);

            try
            {
                incidentInfo.SecurityDecision.DataModifications.AddRange(
                    job.DataLabeler.Label(sensitivityLevelsConfig_, template, incidentInfo));
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Data labeling failed.");
            }
        }

        /// <summary>
        /// Called when no label is applied. It lets the labeler remove any labeling data from the
        /// incident. A missing labeler is normal here and logs only at debug level.
        /// </summary>
        private void CleanDataLabelingData_(AgentIncidentInfo incidentInfo, IInspectionJob job)
        {
            if (job.DataLabeler == null)
            {
                tracer_.Debug("Data label isn't needed and no data labeler is defined.");
                return;
            }

            tracer_.Info("Data label isn't needed - cleaning data");

            try
            {
                job.DataLabeler.Clean(incidentInfo);
            }
            catch (Exception ex)
            {
                tracer_.Error(ex, "Data labeling clean failed.");
            }
        }

        /// <summary>
        /// The basic template is used unless the configuration is in Advanced mode and a level was
        /// decided; then the level's own template wins. Tokens are replaced on a new
        /// DataLabelTemplate instance filled with CopyFrom, not on the configuration's template
        /// object itself.
        /// </summary>
        private static DataLabelTemplate CreateDataLabelTemplate_(SensitivityLevel sensitivityLevel, string classificationsMatched, SensitivityLevelsConfig config)
        {
            DataLabelTemplate template = config.BasicTemplate;
            if (config.GetMode() == SensitivityLevelsConfig.Modes.Advanced && sensitivityLevel != null)
            {
                template = sensitivityLevel.Template;
            }

            DataLabelTemplate incidentTemplate = new DataLabelTemplate();
            incidentTemplate.CopyFrom(template);
            // An undefined template is returned unchanged, with no token replacement.
            if (!incidentTemplate.IsDefined())
            {
                return incidentTemplate;
            }

            // With no sensitivity level, the sensitivity token is replaced by an empty string
            // rather than left in place.
            string sensitivityName = (sensitivityLevel == null)? string.Empty :sensitivityLevel.Name;
            foreach (DataLabel label in incidentTemplate)
            {
                if (label.Enabled)
                {
                    FillIncidentDataLabelTemplate_(classificationsMatched, sensitivityName, config, label);
                }
            }

            return incidentTemplate;
        }

        /// <summary>
        /// For each format of the label that has text, both tokens are replaced. For example, a
        /// format holding the sensitivity token and the classification token becomes "Confidential
        /// ... PII" for level "Confidential" and matches "PII". Empty formats are left as they are.
        /// </summary>
        private static void FillIncidentDataLabelTemplate_(string classificationMatched, string sensitivityName,
            SensitivityLevelsConfig config, DataLabel label)
        {
            foreach (DataLabel.Formats format in Enum.GetValues(typeof(DataLabel.Formats)))
            {
                string str = label.GetFormat(format);
                if (!string.IsNullOrEmpty(str))
                {
                    str = str.Replace(config.SensitivityLevelToken, sensitivityName);
                    str = str.Replace(config.ClassificationNameToken, classificationMatched);
                    label.SetFormat(format, str);
                }
            }
        }

        /// <summary>
        /// The user comes from the first "User" value in the first item's context, falling back to
        /// the configured UserName. The data source is resolved from the container on every call.
        /// </summary>
        private ProcessedInspectionData GetProcessedInspectionData_(AgentIncidentInfo incidentInfo, string securityFeature)
        {
            Context context = incidentInfo.Incident[0].Context;
            string userName = (context["User"] != null) ? context["User"][0] : Convert.ToString(serviceConfig_["UserName"]);
            IInspectionDataSource inspectionDataSource = DIUtils.GetComponent<IInspectionDataSource>();
            return inspectionDataSource.GetInspectionData(userName, securityFeature);
        }

        /// <summary>
        /// Returns whether inspection should go on to reporting. ReadOnly and Restrict decisions,
        /// and decisions without a message, skip the prompt and return true. Otherwise the
        /// handler's answer to the incident message decides.
        /// </summary>
        private static bool SendMessage_(AgentIncidentInfo incidentInfo, Context context, IInspectionMessageHandler messageHandler)
        {
            if (incidentInfo.SecurityDecision.Action == SecurityActions.ReadOnly ||
                 incidentInfo.SecurityDecision.Action == SecurityActions.Restrict)
            {
                return true;
            }

            string message = incidentInfo.SecurityDecision.Message;

            if (string.IsNullOrEmpty(message))
            {
                return true;
            }

            return messageHandler.DisplayMessage(context, incidentInfo, message, InspectionMessageType.IncidentOccurred);
        }

        /// <summary>
        /// Groups this channel's data security rules by classification rule and merges them onto
        /// the incident. It then installs an evaluator, which calls CollectAdditionalInfo_ when it
        /// needs extracted text and context.
        /// </summary>
        private void InitInspectionModules_(AgentIncidentInfo incidentInfo,
            Context context, Channels channel, IEnumerable<string> applicationGroups, ProcessedInspectionData inspectionData)
        {
            IDictionary<ClassificationRule, IList<AgentDataSecurityRule>> classificationRuleToRules =
                inspectionData.GetAllDataSecurityRulesForChannel(channel, applicationGroups);

            TraceInfo_(incidentInfo, "{0} classifications apply to this incident. Merging their rules.", classificationRuleToRules.Count);

            SecurityRuleMerger.ProcessRules(classificationRuleToRules, incidentInfo, context, repository_);

            incidentInfo.Evaluator = new ClassificationEvaluator(context, incidentInfo, inspectionData, repository_, CollectAdditionalInfo_);
        }

        /// <summary>
        /// Callback for the evaluator. It runs extraction with the configured byte limit and
        /// replaces the caller's context through the ref parameter.
        /// </summary>
        private void CollectAdditionalInfo_(AgentIncidentInfo info, bool filterText, Channels channel, ProcessedInspectionData inspectionData, ref Context incidentContext)
        {
            incidentContext =
                TextAndContextParser.ExtractIncidentData(info, textExtractor_, inspectionData, maxTextSizeToExtractInBytes_, filterText, tracer_);
        }

        /// <summary>
        /// Increments the lazy job counter, which LazyInspection_ decrements on pickup.
        /// </summary>
        private void SendToLazyInspection_(AgentIncidentInfo incidentInfo, IInspectionJob job)
        {
            TraceInfo_(incidentInfo, "Continuing inspection in idle priority.");
            incidentInfo.DisposeOnExit = false;
            PerformanceCountersFactory.Instance.Increment(PerformanceCounters.LazyInspectionJobs);
            // Work queued here runs LazyInspection_ at idle priority, after NewJob_ has already
            // set an interim SecurityActionReady status.
            inspectionQueue_.AddToQueue(
                new WaitCallback(LazyInspection_),
                SchedulerPriority.Idle,
                new LazyInspectionItem(incidentInfo, job.InspectionEventDispatcher, job.InspectionMessageHandler, job.SecurityFeature));
        }

        /// <summary>
        /// Raises the end-of-inspection event. Subscriber exceptions are traced with the job prefix
        /// and then rethrown to the caller.
        /// </summary>
        private void FireInspectionCompleted_(AgentIncidentInfo incidentInfo, IInspectionJob job)
        {
            try
            {
                InspectionCompleted_(new StatusChangedEventArgs(incidentInfo, job.InspectionMessageHandler), this);
            }
            catch (Exception ex)
            {
                TraceError_(incidentInfo, ex, "An exception was thrown from a subscriber of InspectionCompleted");
                throw;
            }
        }

        /// <summary>
        /// Returns NotDefined unless a channel rule decides the action itself. Some channels only
        /// add or update context (application groups, the email quarantine location) and leave the
        /// decision open.
        /// </summary>
        private SecurityActions PreParsingTreatment_(AgentIncidentInfo incidentInfo, IInspectionMessageHandler messageHandler)
        {
            SecurityActions securityAction = SecurityActions.NotDefined;
            Context context = incidentInfo.Incident[0].Context;

            TraceInfo_(incidentInfo, "PreParsingTreatment:incidentInfo.Channel:={0}", incidentInfo.Channel);

            switch (incidentInfo.Channel)
            {
                case Channels.ApplicationGroup:
                    // Lets the application manager refresh the context for application group
                    // incidents before policy rules read it.
                    applicationManager_.UpdateApplicationContext(context, incidentInfo.Incident);
                    break;
                case Channels.LocalPrinter:
                case Channels.NetworkPrinter:
                    // A "Spooling" value of "0" marks a non-spooling network printer. The
                    // configured action applies only when it is not NotDefined.
                    if (context.Contains("Spooling") && (context["Spooling"][0] == "0") &&
                        (nonSpoolingNetworkPrinterSecurityAction_ != SecurityActions.NotDefined))
                    {
                        TraceInfo_(incidentInfo, "Non spooled printer found. Decision: {0}", nonSpoolingNetworkPrinterSecurityAction_.ToString());
                        securityAction = nonSpoolingNetworkPrinterSecurityAction_;
                        incidentInfo.SecurityDecision.Events = EventActions.Log;
                        incidentInfo.SecurityDecision.MonLevel = MonitoringLevels.IncidentOnly;
                        incidentInfo.SecurityDecision.Action = nonSpoolingNetworkPrinterSecurityAction_;
                        incidentInfo.SecurityDecision.Message = null;
                        // The message text is empty and the type marks the non-spooling printer
                        // case, so the handler picks what to display.
                        messageHandler.DisplayMessage(context, incidentInfo, string.Empty, InspectionMessageType.NonSpooledPrinters);
                    }
                    break;
                case Channels.Email:
                    if (context.Contains("IncidentDestination"))
                    {
                        // Matches the path that PostSecurityDecision_ later copies to: the
                        // quarantine folder plus the destination's file name.
                        string quarantineLocation = Path.Combine(AgentUtils.GetQuarantinePath(), Path.GetFileName(context["IncidentDestination"][0]));
                        context.AddInfo("QuarantineLocation", quarantineLocation, false);
                    }
                    break;
                case Channels.CloudStorage:
                    // Only the file name is tested. For example, a destination of
                    // "C:\\sync\\report.tmp" is matched as "report.tmp", so the pattern cannot
                    // depend on folders.
                    string fileName = Path.GetFileName(context.GetSingleValue("IncidentDestination"));
                    if (!string.IsNullOrEmpty(fileName) && cloudStorageWhitelistRegex_.IsMatch(fileName))
                    {
                        tracer_.Warning("File name is whitelisted in Cloud Storage channel: {0}", fileName);
                        securityAction = SecurityActions.Allow;
                        incidentInfo.SecurityDecision.Events = EventActions.Ignore;
                        incidentInfo.SecurityDecision.MonLevel = MonitoringLevels.NotDefined;
                        incidentInfo.SecurityDecision.Message = null;
                    }
                    break;
            }

            return securityAction;
        }

        /// <summary>
        /// Trims data items, optionally extracts text, then always dispatches the event. Extraction
        /// failures are logged so the event is still sent.
        /// </summary>
        private void PostInspectionIncidentTreatment_(AgentIncidentInfo incidentInfo, IInspectionEventDispatcher inspectionEventDispatcher, ProcessedInspectionData inspectionData)
        {
            // Remove unnecessary data items
            RemoveUnnecessaryDataItems_(incidentInfo);

            TraceInfo_(incidentInfo, "Event action = {0}", incidentInfo.SecurityDecision.Events);

            // Text is extracted only when an event is wanted, the monitoring level is TextOnly and
            // the channel does not require tokenization.
            if (incidentInfo.SecurityDecision.Events != EventActions.Ignore &&
                incidentInfo.SecurityDecision.Events != EventActions.NotDefined &&
                incidentInfo.SecurityDecision.MonLevel == MonitoringLevels.TextOnly && 
                !inspectionData.ChannelRequiresTokenization(incidentInfo.Channel, incidentInfo.ApplicationGroups))
            {
                try
                {
                    // Without parsed raw info, full incident extraction (context and filtered
                    // text) is needed. Otherwise only the text is extracted from the existing raw
                    // info.
                    if (incidentInfo.ListRawInfo == null)
                    {
                        TextAndContextParser.ExtractIncidentData(incidentInfo, textExtractor_, inspectionData, maxTextSizeToExtractInBytes_, true, tracer_);
                    }
                    else
                    {
                        TextAndContextParser.ExtractText(incidentInfo, textExtractor_, maxTextSizeToExtractInBytes_, tracer_);
                    }
                }
                catch (TextExtractionAbortedException tea)
                {
                    tracer_.Error(tea, "Incident data extraction failed due to text length");
                }
                catch (Exception ex)
                {
                    tracer_.Error(ex, "Incident data extraction failed");
                }
            }

            inspectionEventDispatcher.SendEvent(incidentInfo);
        }

        private void PostSecurityCompletion_(AgentIncidentInfo incidentInfo)
        {
            // File System - especially in copy operations - is too performance heavy so we don't fully wait
            // for classification. Only if reaching the limit - we stop inspecting and set monlevel = 1
            if (incidentInfo.Channel == Channels.ExternalStorage)
            {
                // Applies only when the file system incident would be logged or reported. After
                // the limit is reached it is downgraded to IncidentOnly with Log.
                if (incidentInfo.SecurityDecision.Events != EventActions.NotDefined ||
                    incidentInfo.SecurityDecision.MonLevel != MonitoringLevels.NotDefined)
                {
                    // Check no. of files on currently copied/backed-up - to see if we need to change monLevel
                    if (checkAndUpdateNumberOfScannedFiles_())
                    {
                        incidentInfo.SecurityDecision.MonLevel = MonitoringLevels.IncidentOnly;
                        incidentInfo.SecurityDecision.Events = EventActions.Log;
                    }
                }
            }
        }

        /// <summary>
        /// Quarantines an email attachment. Every condition below must hold: an Email channel, at
        /// least two data items, an encrypting or restricting action, a destination in the context,
        /// and a file path on the second item.
        /// </summary>
        private void PostSecurityDecision_(AgentIncidentInfo incidentInfo)
        {
            if (incidentInfo.Channel != Channels.Email)
            {
                return;
            }

            if (incidentInfo.Incident.Count <= 1)
            {
                return;
            }

            if ((incidentInfo.SecurityDecision.Action != SecurityActions.Encrypt) &&
                (incidentInfo.SecurityDecision.Action != SecurityActions.ReadOnly) &&
                (incidentInfo.SecurityDecision.Action != SecurityActions.Restrict) &&
                (incidentInfo.SecurityDecision.Action != SecurityActions.EncryptFileProceed))
            {
                return;
            }

            Context context = incidentInfo.Incident[0].Context;
            if (!context.Contains("IncidentDestination"))
            {
                return;
            }

            string quarantinePath = AgentUtils.GetQuarantinePath();
            string quarantineFile = Path.Combine(quarantinePath, Path.GetFileName(context["IncidentDestination"][0]));
            // The second data item is taken as the attachment whose file is quarantined.
            ItemData fileData = incidentInfo.Incident[1];
            if (fileData.Data == null || fileData.Data.FilePath == null || fileData.Data.FilePath == string.Empty)
            {
                return;
            }

            TraceInfo_(incidentInfo, "Copy file to quarantine location: {0}", quarantineFile);

            try
            {
                if (!Directory.Exists(quarantinePath))
                {
                    Directory.CreateDirectory(quarantinePath);
                }

                // Overwrites any earlier file of the same name. Setting attributes to Archive
                // alone replaces whatever attributes the copied file had.
                File.Copy(fileData.Data.FilePath, quarantineFile, true);
                File.SetAttributes(quarantineFile, FileAttributes.Archive);
            }
            catch (Exception ex)
            {
                TraceError_(incidentInfo, ex, "Unable to copy file to quarantine location");
            }
        }

        /// <summary>
        /// Runs only when the first item's context holds "ShowOneDataItemOnly" with text that
        /// bool.Parse reads as true. It then releases the raw info of every data item without a
        /// matching search result, keeping the matched items for the event.
        /// </summary>
        private static void RemoveUnnecessaryDataItems_(IncidentInfo incidentInfo)
        {
            Context context = incidentInfo.Incident[0].Context;
            if (!context.Contains("ShowOneDataItemOnly") ||
                !bool.Parse(context["ShowOneDataItemOnly"][0]))
            {
                return;
            }

            if (incidentInfo.Classifications == null)
            {
                return;
            }

            IList<Caltavex.Common.Classifier.Classification> classifications = incidentInfo.Classifications.GetClassifications();
            if (classifications.Count == 0)
            {
                return;
            }

            // Used as a set of data item IDs that had at least one matched item in any
            // classification.
            IDictionary<int, bool> dataItemIds = new Dictionary<int, bool>();
            foreach (Caltavex.Common.Classifier.Classification classification in classifications)
            {
                foreach (Caltavex.Common.Events.Inspector.SearchResult searchResult in classification.SearchResult)
                {
                    if (searchResult.MatchedItems.Count > 0)
                    {
                        dataItemIds[searchResult.DataItemId] = true;
                    }
                }
            }

            if (dataItemIds.Count == 0)
            {
                return;
            }

            foreach (ItemData itemData in incidentInfo.Incident)
            {
                // Items with PIID -1 are never released. Others are released unless their IID is
                // in the matched set.
                if (itemData.PIID != -1 && !dataItemIds.ContainsKey(itemData.IID))
                {
                    itemData.RawInfo.Dispose();
                }
            }
        }

        /// <summary>
        /// Idle-priority phase. It reuses or builds the evaluator, completes the decision, records
        /// matching classifications and sensitivity level, then dispatches the event. Errors are
        /// recorded on the incident's status, and the incident is always disposed with
        /// Dispose(true).
        /// </summary>
        private void LazyInspection_(object obj)
        {
            PerformanceCountersFactory.Instance.Decrement(PerformanceCounters.LazyInspectionJobs);
            IInspectionJob inspectionJob = (IInspectionJob)obj;
            var incidentInfo = inspectionJob.GetAgentIncidentInfo(rawBytesRepos_);
            IInspectionStatus status = incidentInfo.InspectionStatus;

            ProcessedInspectionData inspectionData = GetProcessedInspectionData_(incidentInfo, inspectionJob.SecurityFeature);

            TraceInfo_(incidentInfo, "Starting Idle inspection");

            try
            {
                // Null when NewJob_ returned early through the pre-parsing or allowed-channel
                // paths, before InitInspectionModules_ ran.
                if (incidentInfo.Evaluator == null)
                {
                    //initialize evaluator incase rules data list was empty,
                    //in this case, Evaluator was not initialized in the normal flow
                    Context context = incidentInfo.Incident[0].Context;
                    Channels channel = incidentInfo.Channel;
                    string[] applicationGroups = null;

                    // Application groups are rebuilt from the context only for the
                    // ApplicationGroup channel. An empty list is turned into null.
                    if (channel == Channels.ApplicationGroup && context.Contains("ApplicationGroupId"))
                    {
                        applicationGroups = context["ApplicationGroupId"];
                        if (applicationGroups == null ||  applicationGroups.Length == 0)
                        {
                            applicationGroups = null;
                        }
                    }

                    InitInspectionModules_(incidentInfo, context, channel, applicationGroups, inspectionData);
                }

                // If no merged rule wants an event, the job completes without completing the
                // decision or evaluating classifications.
                if (!DoMergedRulesHaveEventAction_(incidentInfo))
                {
                    TraceInfo_(incidentInfo, "All merged rules don't require sending events - skipping event processing.");
                    status.SetJobStatus(JobStatus.InspectionCompleted, incidentInfo.SecurityDecision);
                    TraceInfo_(incidentInfo, "Inspection is completed");
                    return;
                }

                SecurityAnalyzer.CompleteSecurityDecision(incidentInfo);

                if (incidentInfo.Classifications == null)
                {
                    incidentInfo.Classifications = new Caltavex.Common.Classifier.ClassificationBinder();
                }

                foreach (ClassificationRule currentClassification in incidentInfo.ClassificationToMergedRule.Keys)
                {
                    if (incidentInfo.Evaluator.EvaluateClassification(currentClassification))
                    {
                        // Unless the user classified the data, the level comes from each matching classification
                        // and the most sensitive one is kept. After ClassifyProceed it is taken once
                        // from the matched rule metadata.
                        if (incidentInfo.SecurityDecision.Action != SecurityActions.ClassifyProceed)
                        {
                            if (!string.IsNullOrEmpty(currentClassification.SensitivityLevel))
                            {
                                if (incidentInfo.SecurityDecision.SensitivityLevel == null)
                                {
                                    incidentInfo.SecurityDecision.SensitivityLevel =
                                        sensitivityLevelsConfig_.Levels[currentClassification.SensitivityLevel];
                                }
                                else
                                {
                                    // Example: a current level with priority 3 and a new match
                                    // with priority 1 keeps the new one, since the lower number
                                    // wins.
                                    incidentInfo.SecurityDecision.SensitivityLevel =
                                        GetHighestSensitivityLevel_(sensitivityLevelsConfig_.Levels[currentClassification.SensitivityLevel],
                                        incidentInfo.SecurityDecision.SensitivityLevel);
                                }
                            }
                        }
                        else if (incidentInfo.SecurityDecision.SensitivityLevel == null)
                        {
                            // Taken from the matched rule metadata only while no level is set, so
                            // it is computed once per incident unless it returns null.
                            incidentInfo.SecurityDecision.SensitivityLevel = 
                                GetHighestSensitivityLevelFromClassify_(incidentInfo, sensitivityLevelsConfig_);
                        }

                        TraceInfo_(incidentInfo, "Post decision summary: Classification {0} applies.", currentClassification.Name);
                        // The evaluator's trail for each matching classification is added to the
                        // incident's classifications. RemoveUnnecessaryDataItems_ later reads
                        // these to decide which data items to keep.
                        incidentInfo.Classifications.AddClassification(incidentInfo.Evaluator.GetClassificationTrail(currentClassification));
                    }
                }

                PostSecurityCompletion_(incidentInfo);
                PostInspectionIncidentTreatment_(incidentInfo, inspectionJob.InspectionEventDispatcher, inspectionData);
                status.SetJobStatus(JobStatus.InspectionCompleted, incidentInfo.SecurityDecision);
                TraceInfo_(incidentInfo, "Inspection is completed");
            }
            catch (Exception e)
            {
                TraceError_(incidentInfo, e, "Error while inspecting");
                status.SetJobStatus(JobStatus.ExceptionOccured, e);
            }
            finally
            {
                incidentInfo.Dispose(true);
            }
        }

        private static bool DoMergedRulesHaveEventAction_(AgentIncidentInfo incidentInfo)
        {
            // Returns true as soon as one rule has an action other than Ignore or NotDefined. An
            // empty rule set gives false.
            foreach (AgentDataSecurityRule rule in incidentInfo.ClassificationToMergedRule.Values)
            {
                if (rule.EventAction != EventActions.Ignore && rule.EventAction != EventActions.NotDefined)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks up each matched metadata level, skips names the configuration lacks, sorts by
        /// ascending Priority and returns the first. For priorities 2, 5 and 1, the sorted order is
        /// 1, 2, 5 and priority 1 is returned. With no levels it returns null.
        /// </summary>
        private static SensitivityLevel GetHighestSensitivityLevelFromClassify_(AgentIncidentInfo incidentInfo, SensitivityLevelsConfig sensitivityLevelsConfig)
        {
            var sensitivityLevels = new List<SensitivityLevel>();
            SensitivityLevel matchedSensitivityLevel;
            foreach (ClassificationRule.Metadata metadata in incidentInfo.MatchedClassificationRulesMetadata)
            {
                matchedSensitivityLevel = sensitivityLevelsConfig.Levels[metadata.SensitivityLevel];
                if (matchedSensitivityLevel != null)
                {
                    sensitivityLevels.Add(matchedSensitivityLevel);
                }
            }

            sensitivityLevels.Sort(delegate(SensitivityLevel s1, SensitivityLevel s2) { return s1.Priority - s2.Priority; });
            if (sensitivityLevels.Count <= 0)
            {
                return null;
            }

            return sensitivityLevels[0];
        }

        /// <summary>
        /// A current level with an empty name counts as unset and is replaced. Otherwise the new
        /// level wins only on a strictly lower Priority, so ties keep the current level.
        /// </summary>
        private static SensitivityLevel GetHighestSensitivityLevel_(SensitivityLevel newSensitivityLevel, 
            SensitivityLevel currentSensitivityLevel)
        {
            if (string.IsNullOrEmpty(currentSensitivityLevel.Name))
            {
                return newSensitivityLevel;
            }

            if (newSensitivityLevel.Priority < currentSensitivityLevel.Priority)
            {
                return newSensitivityLevel;
            }

            return currentSensitivityLevel;
        }

        /// <summary>
        /// Returns true once the stored scan count has reached the stored maximum. Otherwise it
        /// increments and stores the count and returns false. For example, with a maximum of 3 and
        /// a count of 2, the count becomes 3 and false is returned; the next call returns true. A
        /// maximum of -1 never limits and never increments.
        /// </summary>
        private bool checkAndUpdateNumberOfScannedFiles_()
        {
            lock (discoveryLockObj_)
            {
                int currentNumberOfScannedFiles = Convert.ToInt32(
                    dataRepository_.GetData(DataRepositoryKeys.NumberOfScannedFiles.ToString(), false));
                int maxNumberOfInspectionClassificationLevel = Convert.ToInt32(
                    dataRepository_.GetData(DataRepositoryKeys.TopCContinuesMaxNumberOfFiles.ToString(), false));

                // if max number is not set the limit is unlimited - return false
                if (maxNumberOfInspectionClassificationLevel == -1)
                {
                    return false;
                }
                
                // if max number is reached - return true
                if (maxNumberOfInspectionClassificationLevel <= currentNumberOfScannedFiles)
                {
                    return true;
                }
                
                // if max number is higher - add 1 to number
                currentNumberOfScannedFiles++;
                dataRepository_.StoreData(DataRepositoryKeys.NumberOfScannedFiles.ToString(), Convert.ToString(currentNumberOfScannedFiles), true);
            }

            return false;
        }

        /// <summary>
        /// Sums the DataSize values of items whose PIID is not -1. Unparsable values add 0. For
        /// example, 60000 and 55000 give 115000, which meets the default 112640-byte threshold.
        /// </summary>
        private bool CheckMinSizeLimitForUserNotification_(AgentIncidentInfo incidentInfo)
        {
            float totalIncidentSize = 0;
            for (int i=0; i < incidentInfo.Incident.Count; i++)
            {
                if (incidentInfo.Incident[i].PIID != -1 && incidentInfo.Incident[i].Context.Contains("DataSize"))
                {
                    string[] dataSize = incidentInfo.Incident[i].Context["DataSize"];
                    if (dataSize != null)
                    {
                        float currentDataItemSize;
                        float.TryParse(dataSize[0], out currentDataItemSize);
                        totalIncidentSize += currentDataItemSize;
                    }
                }
            }
            return (totalIncidentSize >= minSizeForInspectionNotificationInBytes_);
        }

        #region Tracing Helper Methods

        /// <summary>
        /// Prefixes "Job[n]: " to the format string before formatting. The prefix has no braces, so
        /// argument placeholders are unaffected.
        /// </summary>
        private void TraceInfo_(AgentIncidentInfo info, string messageFormat, params object[] args)
        {
            tracer_.Info(CreateJobString_(info) + messageFormat, args);
        }

        private void TraceError_(AgentIncidentInfo info, Exception ex, string message)
        {
            tracer_.Error(ex, CreateJobString_(info) + message);
        }

        private static string CreateJobString_(AgentIncidentInfo info)
        {
            return string.Format("Job[{0}]: ", info.JobCounter);
        }
        #endregion

        #region Configuration Helpers

        /// <summary>
        /// Reloads all derived settings in order. If one setting fails to parse, the error is
        /// logged and the fields after it keep their earlier values, or their defaults on the first
        /// call.
        /// </summary>
        private void OnConfigurationChange_()
        {
            try
            {
                maxTextSizeToExtractInBytes_ =
                    int.Parse(Convert.ToString(serviceConfig_[SettingsPolicyProperties.ContentInspection.MaxTextSizeToInspectInKB.ToString()])) * 1024;

                minSizeForInspectionNotificationInBytes_ =
                    serviceConfig_.HasItem(SettingsPolicyProperties.ContentInspection.MinSizeForInspectionNotificationInKB.ToString()) ?
                    Convert.ToInt64(serviceConfig_[SettingsPolicyProperties.ContentInspection.MinSizeForInspectionNotificationInKB.ToString()]) * 1024 :
                    DEFAULT_MIN_INSPECTION_NOTIFICATION_SIZE * 1024;

                // The configured text must name a SecurityActions member, or Enum.Parse throws and
                // the later settings in this block are not reloaded.
                nonSpoolingNetworkPrinterSecurityAction_ = (SecurityActions)Enum.Parse(typeof(SecurityActions), serviceConfig_[SettingsPolicyProperties.NetworkPrinters.NonSpoolingSecurityDecision.ToString()].ToString());
                sensitivityLevelsConfig_ = new SensitivityLevelsConfig(serviceConfig_[SettingsPolicyProperties.ContentInspection.SensitivityLevelsConfig.ToString()].ToString());
                cloudStorageWhitelistRegex_ = new Regex((string)serviceConfig_[SettingsPolicyProperties.ContentInspection.CloudStorageWhitelistRegex.ToString()], RegexOptions.IgnoreCase);
            }
            catch (Exception ex)
            {
                tracer_.Error(ex, "Error updating Data Inspector configuration");
            }
        }
        #endregion

        #region TextExtractor Helper methods

        /// <summary>
        /// Builds the extractor from two parser configurations (the remote key-value parser and the
        /// web MIME parser) plus the file-format extraction configuration. It uses rawBytesRepos_,
        /// so that field must already be set.
        /// </summary>
        private TextExtractor CreateTextExtractor_(IConfiguration serviceConfig)
        {
            TextExtractor textExtractor = new TextExtractor(serviceConfig, rawBytesRepos_);

            List<ParserConfig> parserConfigList = new List<ParserConfig>();
            parserConfigList.Add(CreateRemoteKVConfig_());
            parserConfigList.Add(MIMEParser.CreateWebParserConfig(serviceConfig));

            textExtractor.Init(parserConfigList, FileFormatsExtraction.GetExtractionConfiguration());

            return textExtractor;
        }

        /// <summary>
        /// Describes the remote parser by assembly and type name. It has an empty context-condition
        /// list, an OS-dependent parser name and a retry-on-failure flag stored as the string
        /// "True".
        /// </summary>
        private static ParserConfig CreateRemoteKVConfig_()
        {
            var remoteParserConfig = new ParserConfig();

            remoteParserConfig.ContextConditions = new List<Dictionary<string, string>>();

            remoteParserConfig.ParserAssembly = typeof(RemoteParser).Assembly.FullName;
            remoteParserConfig.ParserType = typeof(RemoteParser).FullName;
            remoteParserConfig.ParserName = EnvironmentUtils.IsWindows() ? "KeyViewFileParser" : "KeyViewParser";
            remoteParserConfig.ParserInitInfo = new Dictionary<string, string>();
            remoteParserConfig.ParserInitInfo.Add("RemoteParserRetryOnRemoteFailure", true.ToString());

            return remoteParserConfig;
        }
        #endregion
        
        private delegate void OnInspectionStarted(StatusChangedEventArgs args, object sender);

        private delegate void OnInspectionCompleted(StatusChangedEventArgs args, object sender);

        private event OnInspectionStarted InspectionStarted_ = new OnInspectionStarted(delegate(StatusChangedEventArgs e, object o) { });
        private event OnInspectionCompleted InspectionCompleted_ = new OnInspectionCompleted(delegate(StatusChangedEventArgs e, object o) { });

        /// <summary>
        /// Carries the incident and its message handler to the begin and end handlers. Both are set
        /// once at construction.
        /// </summary>
        private class StatusChangedEventArgs
        {
            internal StatusChangedEventArgs(AgentIncidentInfo incidentInfo, IInspectionMessageHandler messageHandler)
            {
                IncidentInfo = incidentInfo;
                InspectionMessageHandler = messageHandler;
            }

            public AgentIncidentInfo IncidentInfo { get; private set; }
            public IInspectionMessageHandler InspectionMessageHandler { get; private set; }
        }

        /// <summary>
        /// Shows the end-of-inspection message with empty text, using the first data item's
        /// context.
        /// </summary>
        private static void DataInspector_InspectionCompleted(StatusChangedEventArgs args, object sender)
        {
            AgentIncidentInfo incidentInfo = args.IncidentInfo;
            args.InspectionMessageHandler.DisplayMessage(incidentInfo.Incident[0].Context, incidentInfo,
                string.Empty, InspectionMessageType.InspectionEnd);
        }

        /// <summary>
        /// Shows the begin-of-inspection message with empty text, using the first data item's
        /// context. NewJob_ raises this only for large incidents on monitored channels.
        /// </summary>
        private static void DataInspector_InspectionStarted(StatusChangedEventArgs args, object sender)
        {
            AgentIncidentInfo incidentInfo = args.IncidentInfo;
            args.InspectionMessageHandler.DisplayMessage(incidentInfo.Incident[0].Context, incidentInfo,
                string.Empty, InspectionMessageType.InspectionBegin);
        }
    }
}
