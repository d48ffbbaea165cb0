/*
 * Takes events from callers, decides for each one whether it is ignored, logged or alerted, and
 * moves it through up to three background threads. Dispatch puts a QueuedEvent on eventsQueue_.
 * The handling thread copies the attached data into the shadow repository, runs the processing
 * chain, and then writes the event into the open log or alert session. In online mode an alert
 * instead goes into a single-alert session that is pushed onto transmissionQueue_. The timing
 * thread closes the open sessions and queues stored ones, and the transmit thread hands batches to
 * the transmitter, whose callbacks delete sent sessions and shadows or stamp them for a later
 * retry. Shadow tag 0 links a file to its session, tag 1 holds the raw data id, and tag 2 holds
 * either a non-date uid or the time of a deferred attempt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml;
using Caltavex.Common;
using Caltavex.Common.Events;
using Caltavex.Common.Policy;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.InspectorEntities;
using Caltavex.Utils;
using Caltavex.Utils.Collections;
using Caltavex.Utils.Config;
using Caltavex.Utils.DB;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Files;
using Caltavex.Utils.Trace;
using IO=System.IO;

namespace Caltavex
{
	/// <summary>
	/// Several locks are involved: configLock_ guards limits and the header, the two session locks
	/// guard the open log and alert sessions, eventSessionLock_ guards repository file tags, and
	/// transmissionQueue_.SyncRoot keeps enqueueing ordered against TreatWaitingEvents_.
	/// </summary>
	public class EventDispatcher : IEventsDispatcherControl, IEventsDispatcher
	{
		public const string EVENT_PROCESSOR_CONFIG_KEY = "processor";
		public const string SHADOWS_RETRANSMITT_TAG = "[retransmitt]";
		/// <summary>
		/// This is the dataRepository_ key holding the time of the last successful transmission.
		/// IsToTreatEvents_ reads it to apply the maximum-delay override.
		/// </summary>
		public const string LAST_LOGS_DISPATCH_STORE_KEY = "LastLogsDispatchStoreKey";
        private const string MEMORY_SHADOWED_EXTENSION = "mem";
        /// <summary>
        /// This is the dataRepository_ key holding the time of the last "failed to send events"
        /// alert. SendFailedToSendEvents_ uses it to send that alert at most once a day.
        /// </summary>
        private const string LAST_FAILED_TO_SEND_EVENTS_LOG_DATE_TIME = "LastFailedToSendEventsLogDateTime";

		#region Consts

		private static class EventsRepositoryConsts
		{
			public const string TRACER_NAME = "EventsRepository";
			public const string EVENTS_FOLDER = "events";
			public const string METADATA_FILE_NAME = "events.db";
		}

		private static class ShadowsRepositoryConsts
		{
			public const string TRACER_NAME = "ShadowsRepository";
			public const string SHADOWS_FOLDER = "shadows";
			public const string METADATA_FILE_NAME = "shadows.db";
		}

		private static class RepositoriesConsts
		{
			public const string RAW_BYTES_TEMP_DIR = "temp";
		}

		private static class EventDispatcherConsts
		{
			/// <summary>
			/// This is 512000, compared against EventSession.Size. A log or alert session that
			/// reaches this size is closed and a new one is started. The same value is passed to
			/// FSEventSessionRepository.
			/// </summary>
			public const int EVENT_SESSION_MAX_MEMORY_SIZE = 500*1024;
            /// <summary>
            /// This is the default number of sessions taken per transmission batch, in both
            /// TransmitEventsLoop_ and SendAllEvents_.
            /// </summary>
            public const int EVENT_SESSION_TRANSMIT_LIMIT = 2;
			public const EventActions DEFAULT_ACTION = EventActions.Log;
			public const int EVENT_SESSION_MAX_SIZE = 10;
			/// <summary>
			/// The init attribute values (tracer, username, policy, id) match the property keys
			/// that ProcessWithChain_ fills for each event.
			/// </summary>
			public const string PROCESSING_CHAIN_XML =
				"<eventProcessors>" +
					"<processor name=\"ClientCommonProcessor\" assembly=\"CommonServices\" type=\"Caltavex.ClientCommonProcessor\">" +
						"<init tracerKey=\"tracer\" userNameKey=\"username\" policyKey=\"policy\" idKey=\"id\"/>" +
					"</processor>" +
				"</eventProcessors>";
        }
		#endregion

		#region Private Members
        /// <summary>
        /// This is the backing delegate for LogsSentSuccessfully. It is replaced atomically by the
        /// event accessors and invoked from transmitter callbacks.
        /// </summary>
        private ActionHandler logsSentSuccessfully_;
        /// <summary>
        /// All three thread loops test this flag between iterations. Clearing it only ends a loop
        /// once a blocked wait returns.
        /// </summary>
        private bool isRunning_ = false;
		/// <summary>
		/// This lock guards the session limits, the shadow repository reference, the header line
		/// and event preprocessing. It is also taken inside the session locks when deciding whether
		/// to close a session.
		/// </summary>
		private readonly object configLock_ = new object();
		private EventDispatcherWorkModes workMode_ = EventDispatcherWorkModes.Offline;
		private IEventTransmitter transmitter_;
		private ClientEventProcessor processor_;
		private IEventSessionRepository eventsRepository_;
		private readonly Tracer tracer_ = TracerFactory.GetTracer(typeof(EventDispatcher));
		private readonly SynchQueue<QueuedEvent> eventsQueue_ = new SynchQueue<QueuedEvent>();
        private readonly SynchQueue<QueuedEventSession> transmissionQueue_ = new SynchQueue<QueuedEventSession>();
		private PolicyTypes currentPolicyType_ = PolicyTypes.Client;
		private EventSession currentLogSession_ = null;
		private EventSession currentAlertSession_ = null;
		private readonly object currentLogSessionLock_ = new object();
		private readonly object currentAlertSessionLock_ = new object();
		private readonly IRawBytesRepository rawBytesRepos_ = new RawBytesFSRepository();
		private readonly IDataRepository dataRepository_;
		private readonly object eventSessionLock_ = new object();
		/// <summary>
		/// This is 0 or 1 and is switched by Interlocked.CompareExchange. It lets only one of
		/// TreatWaitingEvents_ and SendAllEvents_ collect stored sessions at a time.
		/// </summary>
		private int transmissionInProgress_ = 0;
		private Thread eventsHandlingThread_;
		private Thread eventsTransmittingThread_;
		private Thread eventsTimingTread_;
		/// <summary>
		/// It is signalled on a relevant configuration change or on stop. This cuts the timing
		/// thread's current wait short without treating events.
		/// </summary>
		private readonly AutoResetEvent timingSynchronizerEvent_ = new AutoResetEvent(false);
		private bool transferTimeRestrictionEnabled_ = false;
		private bool transferTimeRestrictAlerts_ = false;
		private TimeSpan transferTimeRestrictionFrom_ = new TimeSpan();
		private TimeSpan transferTimeRestrictionTo_ = new TimeSpan();
		private int transferTimeMaxDelay_ = 0;
		private string slgHeaderLine_ = null;
		private string currentUser_ = String.Empty;
		private string effectivePolicies_ = null;
		/// <summary>
		/// This maps the int value of a ClientEvents id to its configured EventActions. It is
		/// rebuilt whole on each configuration change, and ids not in it get defaultAction_.
		/// </summary>
		private IDictionary eventActionsMapping_ = null;
        /// <summary>
        /// This is the timing thread's wait between passes. It is 5 seconds unless the
        /// configuration says otherwise.
        /// </summary>
        private TimeSpan eventsSendInterval_ = new TimeSpan(0, 0, 5);
        private int eventSessionMaxSize_ = EventDispatcherConsts.EVENT_SESSION_MAX_SIZE;
		private EventActions defaultAction_ = EventDispatcherConsts.DEFAULT_ACTION;
		private IFileRepository shadowRepos_ = null;
		private int transmitLimit_ = EventDispatcherConsts.EVENT_SESSION_TRANSMIT_LIMIT;
		private int eventSessionPhysicalMaxSize_ = EventDispatcherConsts.EVENT_SESSION_MAX_MEMORY_SIZE;
		/// <summary>
		/// A session or shadow stamped with a retry time is not queued again by TreatWaitingEvents_
		/// until this much time has passed.
		/// </summary>
		private TimeSpan retransmissionInterval_ = new TimeSpan(0, 30, 0);
		private readonly IConfiguration serviceConfig_;
		private IStateManager stateManager_;
		#endregion

		#region Ctor, Init & Terminate

		/// <summary>
		/// The change handler runs once right away so that the action mapping, intervals and
		/// restrictions are loaded before StartOffline creates the repositories and the handling
		/// thread.
		/// </summary>
		public EventDispatcher(IConfiguration serviceConfig)
		{
            dataRepository_ = DIUtils.GetComponent<IDataRepository>();
            stateManager_ = DIUtils.GetComponent<IStateManager>();
            
			serviceConfig_ = serviceConfig;
			serviceConfig_.OnConfigurationChange += serviceConfig_OnConfigurationChange_;
			serviceConfig_OnConfigurationChange_();

			StartOffline();
        }

        public event ActionHandler LogsSentSuccessfully
        {
            add
            {
                // This is a lock-free add: the current delegate is read, combined with value, and
                // swapped in only if no other thread has changed the field in between. Otherwise
                // the loop retries.
                ActionHandler oldHandler, newHandler;
                do
                {
                    oldHandler = logsSentSuccessfully_;
                    newHandler = (ActionHandler)Delegate.Combine(oldHandler, value);
                } while (oldHandler != Interlocked.CompareExchange(ref logsSentSuccessfully_, newHandler, oldHandler));
            }
            remove
            {
                // This is the same compare-and-swap retry as add, using Delegate.Remove. Removing
                // a handler that is not present leaves the field as it is.
                ActionHandler oldHandler, newHandler;
                do
                {
                    oldHandler = logsSentSuccessfully_;
                    newHandler = (ActionHandler)Delegate.Remove(oldHandler, value);
                } while (oldHandler != Interlocked.CompareExchange(ref logsSentSuccessfully_, newHandler, oldHandler));
            }
        }

        /// <summary>
        /// The constructor already calls this, so calling it again on the same instance throws
        /// unless Stop or StopWait has cleared isRunning_. It resets the limits, builds the shadow
        /// and event repositories and the processing chain, and starts only the handling thread.
        /// </summary>
        [Throws(Errors.EventDispatcherIsRunning, "Thrown when the start method was already called")]
		public void StartOffline()
		{
			CheckIsRunning_(false);

			lock (configLock_)
			{
				defaultAction_ = EventDispatcherConsts.DEFAULT_ACTION;
				eventSessionMaxSize_ = EventDispatcherConsts.EVENT_SESSION_MAX_SIZE;
				eventSessionPhysicalMaxSize_ = EventDispatcherConsts.EVENT_SESSION_MAX_MEMORY_SIZE;
                effectivePolicies_ = string.Empty;
				// The shadow repository is rebuilt here, under configLock_, because readers such
				// as HandleEventData_ take their snapshot of it under the same lock.
				shadowRepos_ = CreateShadowRepository_();
				transmitLimit_ = EventDispatcherConsts.EVENT_SESSION_TRANSMIT_LIMIT;
				tracer_.Info("Start method - config values were set");

				processor_ = new ClientEventProcessor(tracer_);
				processor_.Load(
					GetProcessingChainXML_(),
					GetProcessingChainInitArgs_(),
					EVENT_PROCESSOR_CONFIG_KEY);
				tracer_.Info("Start method - processing chain created was and set");

				IFileRepository eventsReposBase = CreateEventRepository_();
				eventsRepository_ = new FSEventSessionRepository(eventsReposBase, CreateEventSessionEncryptor_(), EventDispatcherConsts.EVENT_SESSION_MAX_MEMORY_SIZE, tracer_);

				tracer_.Info("Start method - event session repository was created and set");
				// The flag is set before the thread starts because HandleEventLoop_ exits at once
				// if it sees false.
				isRunning_ = true;

				eventsHandlingThread_ = new Thread(HandleEventLoop_);
				eventsHandlingThread_.Name = "Events handling thread";
				eventsHandlingThread_.Start();
				tracer_.Info("Start method completed");
			}
		}

		/// <summary>
		/// This switches the dispatcher to online mode. It wires the transmitter callbacks to
		/// HandleTransmittedEvent_ and HandleTransmittedShadow_, stores the default header, and
		/// starts the transmit and timing threads. It then resumes work left over in the
		/// repositories.
		/// </summary>
		public void Init(Dictionary<string, object> slgHeader)
		{
			transmitter_ = EventTransmitterFactory.GetEventTransmitter(serviceConfig_, tracer_);
            transmitter_.Init(rawBytesRepos_, new TransmittedEventSession(HandleTransmittedEvent_), new TransmittedShadow(HandleTransmittedShadow_));
			
			tracer_.Info("InitOnlineMode Method - The event session send timer have started");

			SetSlgHeaderInfo_(slgHeader);

			eventsTransmittingThread_ = new Thread(TransmitEventsLoop_);
            eventsTransmittingThread_.Name = "Events transmit thread";
			eventsTransmittingThread_.Start();

			eventsTimingTread_ = new Thread(TimingEventsLoop_);
			eventsTimingTread_.Name = "Events timing thread";
			eventsTimingTread_.Start();

			// Until this assignment, alerts and error alerts are still handled as offline, even
			// though both new threads are already running.
			workMode_ = EventDispatcherWorkModes.Online;
			
			// This runs after the switch to online so that any error alerts it raises are queued
			// for transmission.
			continueTransmission_();
		}

        /// <summary>
        /// This does not wait for the threads. It releases blocked waits and wakes the timing
        /// thread so that each loop can see isRunning_ false and return, then disposes the
        /// transmitter.
        /// </summary>
        [Throws(Errors.EventDispatcherIsNotRunning, "Thrown when the Start method wasn't called")]
		public void Stop()
		{
			CheckIsRunning_(true);
			isRunning_ = false;

			if (workMode_ == EventDispatcherWorkModes.Online)
			{
				transmissionQueue_.DisableWait();
                timingSynchronizerEvent_.Set();
			}
			eventsQueue_.DisableWait();
			if (transmitter_ != null)
				transmitter_.Dispose();
		}

		/// <summary>
		/// This only reports the two in-memory queues. Events already written to open or stored
		/// sessions are not counted.
		/// </summary>
		public bool AreEventQueuesEmpty()
		{
			return eventsQueue_.IsEmpty() && transmissionQueue_.IsEmpty();
		}

        /// <summary>
        /// The transmit and timing threads are joined first, and the events queue is released last.
        /// The handling thread can therefore keep draining queued events into sessions until it
        /// dequeues null.
        /// </summary>
        [Throws(Errors.EventDispatcherIsNotRunning, "Thrown when the Start method wasn't called")]
		public void StopWait()
		{
			CheckIsRunning_(true);
			isRunning_ = false;

			if (workMode_ == EventDispatcherWorkModes.Online)
			{
				transmissionQueue_.DisableWait();

                if (eventsTransmittingThread_ != null)
                    eventsTransmittingThread_.Join();

				if (eventsTimingTread_ != null)
				{
					timingSynchronizerEvent_.Set();
					eventsTimingTread_.Join();
				}
			}
            
		    eventsQueue_.DisableWait();

            if (eventsHandlingThread_ != null)
                eventsHandlingThread_.Join();
		}

        /// <summary>
        /// This forces every stored session out in batches now, ignoring the time-window
        /// restriction. It does nothing if another collection pass is running.
        /// </summary>
        [Throws(Errors.EventDispatcherIsNotRunning, "Thrown when the Start method wasn't called")]
        public void SendEvents()
        {
            SendAllEvents_();
        }

		#endregion

		#region Public Properties

		public IFileRepository ShadowRepository
		{
			get 
			{ 
				return shadowRepos_; 
			}
		}

		public PolicyTypes CurrentPolicyType
		{
			get
			{
				return currentPolicyType_;
			}
            set
            {
                currentPolicyType_ = value;
            }
		}

		/// <summary>
		/// This is rebuilt on every read from the state manager's client states. Each effective
		/// policy of each client is merged into one PoliciesManager and returned as XML, so each
		/// call costs a state read.
		/// </summary>
		public string EffectivePolicies
		{
			get
            {
                AgentState state = stateManager_.GetConfiguration(false);

                PoliciesManager policies = new PoliciesManager();
                foreach ( IClientState clientState in state.ClientStates.Values )
                {
                    foreach (EffectivePolicyInfo epi in clientState.EffectivePolicies)
                        policies.AddPolicy(epi.Feature, epi.Name, epi.Revision, epi.Type);
                }

                return policies.ToXml();
            }
		}

		#endregion

		#region Public Methods

        /// <summary>
        /// These overloads use the caller's action as given, unless it is Unknown. The user name
        /// overrides the one on the event and the configured current user.
        /// </summary>
        public DispatchResult Dispatch(Event eve, ICollection<RawBytes> eventData, EventActions action, string userName)
		{
			CheckIsRunning_(true);
			return Dispatch_(eve, eventData, action, false, userName, CurrentPolicyType, string.Empty);
		}

        public DispatchResult Dispatch(Event eve, ICollection<RawBytes> eventData, EventActions action, string userName, PolicyTypes policyType)
		{
			CheckIsRunning_(true);
			return Dispatch_(eve, eventData, action, false, userName, policyType, string.Empty);
		}

        /// <summary>
        /// The header dictionary is turned into a per-event header line. That line is written
        /// before this event in its session, instead of the default header.
        /// </summary>
        public DispatchResult Dispatch(Dictionary<string, object> header, Event eve, ICollection<RawBytes> eventData, EventActions action, string userName, PolicyTypes policyType)
		{
			CheckIsRunning_(true);
			return Dispatch_(eve, eventData, action, false, userName, policyType, CreateSlgStringFromDictionary_(header));
		}

		/// <summary>
		/// With checkAction true, the passed action is replaced by the configured mapping or the
		/// default action.
		/// </summary>
		public virtual DispatchResult Dispatch(Event eve, ICollection<RawBytes> eventData, EventActions action)
		{
			CheckIsRunning_(true);
			return Dispatch_(eve, eventData, action, true, null, CurrentPolicyType, string.Empty);
		}

		public DispatchResult Dispatch(Event eve)
		{
			CheckIsRunning_(true);
			// EventActions.Unknown also forces the mapping lookup in EventPreprocess_.
			return Dispatch_(eve, null, EventActions.Unknown, true, null, CurrentPolicyType, string.Empty);
		}
        #endregion

		#region Private & Protected Methods

		/// <summary>
		/// Configuration errors are only traced, so a bad value leaves the earlier settings that
		/// were not yet overwritten in place.
		/// </summary>
		private void serviceConfig_OnConfigurationChange_()
		{
			try
			{
                bool shouldNotifyTimingThread = false;

                // A new table is filled and then assigned in one step. GetActionForEvent_ on other
                // threads therefore sees either the whole old mapping or the whole new one.
                IDictionary newActionMapping = new Hashtable();
			    IEnumerator clientEvents = Enum.GetValues(typeof(ClientEvents)).GetEnumerator();
			    while (clientEvents.MoveNext())
			    {
			        ClientEvents clientEvent = (ClientEvents)clientEvents.Current;
			        string key = string.Format(Caltavex.Common.Policy.Inspector.SettingsPolicyBody.ClientEventsValueFormat, clientEvent.ToString());
			        if (serviceConfig_.HasItem(key))
			        {
			            newActionMapping.Add((int)clientEvent, (EventActions)serviceConfig_[key]);
			        }
			    }
			    eventActionsMapping_ = newActionMapping;

                shouldNotifyTimingThread |= UpdateEventsSendInterval_();

                shouldNotifyTimingThread |= UpdateLoggingRestrictions_();

                if (serviceConfig_.HasItem(SettingsPolicyProperties.Logging.RetransmissionIntervalMinutes.ToString()))
                {
                    // The configured value is converted to long and used as the TimeSpan tick
                    // count.
                    this.retransmissionInterval_ = new TimeSpan(Convert.ToInt64(this.serviceConfig_[SettingsPolicyProperties.Logging.RetransmissionIntervalMinutes.ToString()]));
                }

                if (serviceConfig_.HasItem(ClientConstants.UserName))
                {
                    this.currentUser_ = Convert.ToString(this.serviceConfig_[ClientConstants.UserName]);
                }

                // Waking the timing thread makes its WaitOne return true. That pass skips
                // treatment and starts a new wait using the updated interval and restrictions.
                if (shouldNotifyTimingThread)
                    this.timingSynchronizerEvent_.Set();
            }
            catch ( Exception e )
            {
                this.tracer_.Error(e);
            }
		}

        /// <summary>
        /// Updates any setting affecting the events send interval.
        /// </summary>
        /// <returns>True, if any effecting setting was updated.
        /// False, otherwise.</returns>
	    private bool UpdateEventsSendInterval_()
	    {
            TimeSpan oldEventsSendInterval = this.eventsSendInterval_;

            // When this setting is true the interval stays at a fixed 5 seconds. Otherwise the
            // LogInterval value is converted to long and used as ticks. A missing key gives
            // whatever Convert does with the indexer's result.
            bool usePolicyServer =
                Convert.ToBoolean(this.serviceConfig_[SettingsPolicyProperties.Logging.SendLogsImmediately.ToString()]);

            TimeSpan newEventsSendInterval = new TimeSpan(0, 0, 5);
            if (!usePolicyServer)
            {
                long newValue = Convert.ToInt64(this.serviceConfig_[SettingsPolicyProperties.Logging.LogInterval.ToString()]);
                newEventsSendInterval = new TimeSpan(newValue);
            }

            this.eventsSendInterval_ = newEventsSendInterval;
            return this.eventsSendInterval_ != oldEventsSendInterval;
        }

        /// <summary>
        /// Updates all settings that match logging restriction policy.
        /// </summary>
        /// <returns>True, if any effecting setting was updated.
        /// False, otherwise.</returns>
        private bool UpdateLoggingRestrictions_()
        {
            bool oldIsEnabled = this.transferTimeRestrictionEnabled_;
            bool oldApplyToAlerts = this.transferTimeRestrictAlerts_;
            TimeSpan oldFrom = this.transferTimeRestrictionFrom_;
            TimeSpan oldTo = this.transferTimeRestrictionTo_;
            int oldDelay = this.transferTimeMaxDelay_;

            // The restriction settings are parsed from one string value. The From and To times
            // become time-of-day spans that IsToTreatEvents_ compares with the current time.
            LoggingRestrictions loggingRestrictions = new LoggingRestrictions(
                (string)this.serviceConfig_[SettingsPolicyProperties.Logging.LoggingRestrictions.ToString()]);

            this.transferTimeRestrictionEnabled_ = loggingRestrictions.IsEnabled;
            this.transferTimeRestrictionFrom_ = loggingRestrictions.From.ToTimeSpan();
            this.transferTimeRestrictionTo_ = loggingRestrictions.To.ToTimeSpan();
            this.transferTimeRestrictAlerts_ = loggingRestrictions.ApplyToAlerts;
            this.transferTimeMaxDelay_ = loggingRestrictions.MaxDelayInSeconds;

            return oldIsEnabled != this.transferTimeRestrictionEnabled_ ||
                   oldApplyToAlerts != this.transferTimeRestrictAlerts_ ||
                   oldFrom != this.transferTimeRestrictionFrom_ ||
                   oldTo != this.transferTimeRestrictionTo_ ||
                   oldDelay != this.transferTimeMaxDelay_;
        }

        #region Events Handling
        
        /// <summary>
        /// The loop ends when DequeueWait returns null, which happens after DisableWait during Stop
        /// or StopWait, or when isRunning_ is false before the next wait.
        /// </summary>
        private void HandleEventLoop_()
		{
			while (isRunning_)
			{
                // Disposing the QueuedEvent after handling disposes its RawBytes without deleting
                // their source files, because the data has been copied into the shadow repository
                // by then.
                using (QueuedEvent qEve = eventsQueue_.DequeueWait())
                {
                    if (qEve == null)
                    {
                        tracer_.Info("HandleEventLoop exited");
                        return;
                    }
                    HandleEvent_(qEve);
                }
			}
			tracer_.Info("TransmitEventLoop exited");
		}

		/// <summary>
		/// The data is shadowed first, then the processing chain runs, and then the event is routed
		/// by action. An overflow while shadowing drops the event, and a chain error stops it after
		/// an error alert. Actions other than Alert and Log are not written anywhere.
		/// </summary>
		protected void HandleEvent_(QueuedEvent qEve)
		{
			tracer_.Info("Started to handle event {0} of type {1}", qEve.Id, qEve.Event.Id);
			ICollection<IFileRepositoryFile> relevantFiles = null;
			try
			{
                List<string> errorList;
				if (qEve.EventData != null && qEve.EventData.Count > 0)
				{
					// An event without attachments leaves relevantFiles null, which the handlers
					// treat the same as an empty list.
					relevantFiles = HandleEventData_(qEve, out errorList);
                    if (errorList != null && errorList.Count > 0)
                    {
                        // An id is created only when the event has none. This lets the error alert
                        // refer back to it through SecurityIncidentIdentifier.
                        if (qEve.Id == null)
                            qEve.Id = CreateEventId_();

                        string errors =
                            string.Format(
                                "Failed to handle event data, the following errors occurred:");

                        string dataErrorMessage = CreateStringFromCollection_(errors, errorList);

                        this.EnqueueErrorAlert_(Event.Ids.EventDispatcherError, Event.Scopes.EventDispatcher, dataErrorMessage, qEve, false, true);
                    }
				}
                
			}
			catch (SOperationAbortedException e)
			{
				// Unlike the overflow case, this path does not return. The event still goes
				// through the chain and is written, but relevantFiles stays null, so no shadows
				// are attached.
				EnqueueErrorAlert_(Event.Ids.LogError, Event.Scopes.EventDispatcher, e.ToString(), qEve, true, true);
			}
			catch (OverflowException e)
			{
				tracer_.Error(e, "Failed to shadow data for event {0} of type {1}", qEve.Id, qEve.Event.Id);
				EnqueueErrorAlert_(Event.Ids.LogError, Event.Scopes.EventDispatcher, e.ToString(), qEve, true, true);
				// An overflow rethrown from HandleEventData_ ends handling of this event entirely.
				// Only the error alert, created with memory storage in online mode, is left.
				return;
			}

			string processChainError;
			ProcessWithChain_(qEve, out processChainError);

			if (processChainError != null)
			{
				EnqueueErrorAlert_(Event.Ids.EventDispatcherError, Event.Scopes.EventDispatcher, processChainError, qEve, false, true);
				tracer_.Info("Failed to handle event {0} of type {1} - exited after processing chain", qEve.Id, qEve.Event.Id);
				return;
			}

		    switch (qEve.Action)
		    {
		        case EventActions.Alert:
		        {
		            qEve.Event.Type = Event.Types.Alert;
	                // An online alert goes out immediately unless the transfer-time restriction
	                // also covers alerts. In that case it is batched in the alert session like an
	                // offline alert.
	                if ((workMode_ == EventDispatcherWorkModes.Online) && (transferTimeRestrictAlerts_ == false))
	                {
	                    tracer_.Info("Dispatcher in online mode, going to send alert for event {0} of type {1}", qEve.Id, qEve.Event.Id);
	                    HandleOnlineAlert_(qEve, relevantFiles);
	                }
	                else
	                {
	                    tracer_.Info("Dispatcher in offline mode, going to persist alert for event {0} of type {1}", qEve.Id, qEve.Event.Id);
	                    HandleOfflineAlert_(qEve, relevantFiles);
	                }
		    	    break;
		        }
	            case EventActions.Log:
	            {
                    qEve.Event.Type = Event.Types.Log;
	                HandleLog_(qEve, relevantFiles);
		            break;
	            }
		    }
		}

        /// <summary>
        /// Each online alert gets its own closed session, stored both on disk and in memory, and is
        /// queued directly for transmission. If the disk is full it falls back to a memory-only
        /// session and raises an error alert. If memory also fails, the alert is dropped.
        /// </summary>
        private void HandleOnlineAlert_(QueuedEvent qEve, ICollection<IFileRepositoryFile> relevantFiles)
		{
			bool slgOutOfSpace = false;
            SOperationAbortedException slgOutOfSpaceException = null;
			EventSession eveSession = null;

			// Holding the queue's SyncRoot keeps TreatWaitingEvents_ from queuing the same session
			// between its creation and this Enqueue. It is also why the nested EnqueueErrorAlert_
			// calls pass false for locking.
			lock(transmissionQueue_.SyncRoot)
			{
				try
				{
					eveSession = CreateSLGForSingleAlert_(qEve, EventSessionStores.Repository | EventSessionStores.Memory);
					tracer_.Info("Alert SLG file was created for event {0} of type {1}", qEve.Id, qEve.Event.Id);
				}
				catch (SOperationAbortedException e)
				{
                    // Only NoSpaceLeft leads to a retry in memory. Any other creation failure
                    // becomes an error alert and the alert itself is not queued.
                    if (e.Error == Errors.NoSpaceLeft)
					{
						tracer_.Error(e, "Failed to write alert to file for event {0} of type {1} it will be still tried to be sent via memory", qEve.Id, qEve.Event.Id);
						slgOutOfSpace = true;
                        slgOutOfSpaceException = e;
					}
					else
					{
                        string error = string.Format("Failed to create SLG for alert for event {0} of type {1}!", 
                            qEve.Id, qEve.Event.Id);
						tracer_.Error(e, error);
						EnqueueErrorAlert_(Event.Ids.EventDispatcherError, Event.Scopes.EventDispatcher, error, qEve, false, false);
						return;
					}
				}

				if (slgOutOfSpace)
				{
					// in order for the client to have complete data in this scenario we must send the alert in memory as well
					// and notify on the error.
					string memoryError = null;
					try
					{
						eveSession = CreateSLGForSingleAlert_(qEve, EventSessionStores.Memory);
					}
					catch (SOperationAbortedException e)
					{
                        tracer_.Error(e, "Failed to create SLG in memory for event {0} of type {1}!", 
                            qEve.Id, qEve.Event.Id);
                        memoryError = e.ToString();
					}

					StringBuilder attentionBuilder = new StringBuilder();

					// in case both mem and disk slg creation failed 
					if (memoryError != null)
					{
						if (qEve.Id != null)
							attentionBuilder.AppendFormat("Failed to create SLG for alert of type {0} and id {1}, in file, and in memory.",
							                              qEve.Event.Id, qEve.Id);
						else
							attentionBuilder.AppendFormat("Failed to create SLG for alert of type {0}, in file, and in memory.", qEve.Event.Id);

						attentionBuilder.AppendFormat("IO Error: {0}: ",slgOutOfSpaceException);
                        attentionBuilder.AppendFormat("Memory Error {0}: ", memoryError);

                        string error = attentionBuilder.ToString();
                        // isIoError true makes the error alert memory-only in online mode, because
                        // writing it to the full disk would fail again.
                        EnqueueErrorAlert_(Event.Ids.EventDispatcherError, Event.Scopes.EventDispatcher, error, qEve, true, false);
                        tracer_.Info("Finished handling event {0} of type {1} - exited due to an error", qEve.Id, qEve.Event.Id);
						return;
					}
					// in case only file slg creation failed
					else
					{
						if (qEve.Id != null)
							attentionBuilder.AppendFormat("Failed to create SLG for alert of type {0} and id {1}, in the file system.",
							                              qEve.Event.Id, qEve.Id);
						else
							attentionBuilder.AppendFormat("Failed to create SLG for alert of type {0}, in the file system.", qEve.Event.Id);

                        attentionBuilder.AppendFormat("IO Error: {0}: ", slgOutOfSpaceException);
                        string error = attentionBuilder.ToString();
						EnqueueErrorAlert_(Event.Ids.EventDispatcherError, Event.Scopes.EventDispatcher, error, qEve, true, false);
					}
				}

				// This is reached only when eveSession was created, on disk or in memory.
				if (relevantFiles != null && relevantFiles.Count > 0)
				{
				    string errorMessage;
					// Attaching writes the session id into tag 0 of each shadow, which
					// ObtainRelevantFiles_ later uses to find the files belonging to a session.
					AttachFilesToEventSession_(eveSession, qEve, relevantFiles, out errorMessage);

					if (errorMessage != null)
						EnqueueErrorAlert_(Event.Ids.EventDispatcherError, Event.Scopes.EventDispatcher, errorMessage, qEve, false, false);
				}

				// The shadow list travels with the session with checkFiles false. The transmit
				// loop therefore sends these files as they are instead of querying the repository.
				transmissionQueue_.Enqueue(new QueuedEventSession(eveSession, relevantFiles, false));
			}
		}

        /// <summary>
        /// Offline alerts are appended to one shared alert session that is closed after 10 events
        /// or 512000 bytes by default. Closed sessions stay in the repository until the timing
        /// thread or SendEvents picks them up.
        /// </summary>
        private void HandleOfflineAlert_(QueuedEvent qEve, ICollection<IFileRepositoryFile> relevantFiles)
		{
			lock (currentAlertSessionLock_)
			{
				tracer_.Info("Started to handle offline alert for event {0} of type {1}, it will be written to the alerts session", qEve.Id, qEve.Event.Id);
				if (currentAlertSession_ == null)
				{
					tracer_.Info("Going to create new alert session for event {0} of type {1}", qEve.Id, qEve.Event.Id);
					try
					{
						// If creation fails the method returns without writing. The event is lost
						// apart from the trace, and the next alert tries to create the session
						// again.
						currentAlertSession_ = eventsRepository_.CreateNewEventSession(EventSessionStores.Repository|EventSessionStores.Memory, Event.Types.Alert);
						currentAlertSession_.Open();
						currentAlertSession_.Initialize();
						// The default header is written once, at creation, only when this first
						// event brings no header of its own. Events that have their own header
						// write it before themselves.
						if (string.IsNullOrEmpty(qEve.SlgHeader))
						{
							currentAlertSession_.WriteHeader(GetHeaderLine_());
						}
					}
					catch (Exception e)
					{
                        tracer_.Error(e, "Failed to create new alert session for event {0} of type {1}", qEve.Id, qEve.Event.Id);
						return;
					}
				}

				try
				{
					if (!string.IsNullOrEmpty(qEve.SlgHeader))
					{
						currentAlertSession_.WriteHeader(qEve.SlgHeader);
					}
					currentAlertSession_.Write(qEve.Event);
				}
                catch (OverflowException e)
                {
                    string errorMessage = string.Format("Failed to write event to alert session for event {0} of type {1}", qEve.Id, qEve.Event.Id);
                    tracer_.Error(e, errorMessage);
                    this.EnqueueErrorAlert_(Event.Ids.LogError, Event.Scopes.EventDispatcher, errorMessage,
                        qEve, true, true);
                }
				catch (Exception e)
				{
					string error = string.Format("Failed to write event to alert session for event {0} of type {1}", qEve.Id, qEve.Event.Id);
					tracer_.Error(e, error);
					EnqueueErrorAlert_(Event.Ids.LogError, Event.Scopes.EventDispatcher, error, qEve, false, true);
					return;
				}

				if (relevantFiles != null && relevantFiles.Count > 0)
				{
				    string errorMessage;
					AttachFilesToEventSession_(currentAlertSession_, qEve, relevantFiles, out errorMessage);

					if (errorMessage != null)
						EnqueueErrorAlert_(Event.Ids.EventDispatcherError, Event.Scopes.EventDispatcher, errorMessage, qEve, false, true);
				}

				// The count limit is checked before the size limit. Both are read under
				// configLock_ because StartOffline resets them. A failed Close disposes the
				// session and clears the field so that the next alert starts a new one.
				lock (configLock_)
				{
					try
					{
						if (currentAlertSession_.EventsCount >= eventSessionMaxSize_)
						{
							currentAlertSession_.Close();
							tracer_.Info("Current alert session was closed with number of events {0} and size {1}", currentAlertSession_.EventsCount, currentAlertSession_.Size);
							currentAlertSession_ = null;
						}
						else if (currentAlertSession_.Size >= eventSessionPhysicalMaxSize_)
						{
							currentAlertSession_.Close();
							tracer_.Info("Current alert session was closed with number of events {0} and size {1}", currentAlertSession_.EventsCount, currentAlertSession_.Size);
							currentAlertSession_ = null;
						}
					}
					catch (Exception e)
					{
						string error = string.Format("Failed to close logs Failed to close logs event session for event {0} of type {1}", qEve.Id, qEve.Event.Id);
						tracer_.Error(e, error);
						EnqueueErrorAlert_(Event.Ids.EventDispatcherError, Event.Scopes.EventDispatcher, error, qEve, false, true);
						try
						{
							currentAlertSession_.Dispose();
						}
						catch
						{
						}
						currentAlertSession_ = null;
					}
				}

			}
		}

        /// <summary>
        /// This works like HandleOfflineAlert_ but for the shared log session. Shadows are attached
        /// before the event is written, and every write failure returns before the close check.
        /// </summary>
        private void HandleLog_(QueuedEvent qEve, ICollection<IFileRepositoryFile> relevantFiles)
		{
			lock (currentLogSessionLock_)
			{
				tracer_.Info("Started to handle log for event {0} of type {1}, it will be written to the logs session",
					qEve.Id, qEve.Event.Id);

#region Initialize Session
				if (currentLogSession_ == null)
				{
					tracer_.Debug("Going to create new logs session for event {0} of type {1}",
						qEve.Id, qEve.Event.Id);
					try
					{
						currentLogSession_ = eventsRepository_.CreateNewEventSession(
							EventSessionStores.Repository | EventSessionStores.Memory, Event.Types.Log);
						currentLogSession_.Open();
						currentLogSession_.Initialize();
						if (string.IsNullOrEmpty(qEve.SlgHeader))
						{
							currentLogSession_.WriteHeader(GetHeaderLine_());
						}
					}
					catch (Exception e)
					{
						tracer_.Error(e, "Failed to create new log session for event {0} of type {1}",
							qEve.Id, qEve.Event.Id);
						return;
					}
				}
#endregion

				// Files are attached before the write is attempted. If the write then fails, the
				// shadows still point at this session through tag 0.
				if (relevantFiles != null && relevantFiles.Count > 0)
				{
				    string errorMessage;
					AttachFilesToEventSession_(currentLogSession_, qEve, relevantFiles, out errorMessage);

					if (errorMessage != null)
						EnqueueErrorAlert_(Event.Ids.EventDispatcherError, Event.Scopes.EventDispatcher, errorMessage, qEve, false, true);
				}

#region Write to session
				try
				{
					if (!string.IsNullOrEmpty(qEve.SlgHeader))
					{
						currentLogSession_.WriteHeader(qEve.SlgHeader);
					}
					currentLogSession_.Write(qEve.Event);
				}
                catch (OverflowException e)
                {
                    string errorMessage = string.Format("Failed to write event to log session for event {0} of type {1}", qEve.Id, qEve.Event.Id);
                    tracer_.Error(e, errorMessage);
                    this.EnqueueErrorAlert_(Event.Ids.LogError, Event.Scopes.EventDispatcher, errorMessage,
                        qEve, true, true);
                    return;
                }
                catch (Exception e)
				{
					string error = string.Format("Failed to write event to log session for event {0} of type {1}",
						qEve.Id, qEve.Event.Id);
					tracer_.Error(e, error);
					EnqueueErrorAlert_(Event.Ids.LogError, Event.Scopes.EventDispatcher, error, qEve, false, true);
					return;
				}
#endregion

#region Close Session if needed
				// A session closed here is picked up by the timing thread like any other stored
				// session. Setting the field to null makes the next log start a new session.
				lock (configLock_)
				{
					try
					{
						if (currentLogSession_.EventsCount >= eventSessionMaxSize_)
						{
							currentLogSession_.Close();
							tracer_.Info("Current log session was closed with number of events {0} and size {1}",
								currentLogSession_.EventsCount, currentLogSession_.Size);
							currentLogSession_ = null;
						}
						else if (currentLogSession_.Size >= eventSessionPhysicalMaxSize_)
						{
							currentLogSession_.Close();
							tracer_.Info("Current log session was closed with number of events {0} and size {1}",
								currentLogSession_.EventsCount, currentLogSession_.Size);
							currentLogSession_ = null;
						}
					}
					catch (Exception e)
					{
						tracer_.Error(e, "Failed to close log event session for event {0} of type {1}",
							qEve.Id, qEve.Event.Id);
						try
						{
							currentLogSession_.Dispose();
						}
						catch
						{
						}
						currentLogSession_ = null;
					}
				}
#endregion
			}
		}

		/// <summary>
		/// For example, "Failed:" with ["a", "b"] gives three lines: "Failed:", "Error 1: a" and
		/// "Error 2: b".
		/// </summary>
		private static string CreateStringFromCollection_(string startText, IEnumerable<string> errorList)
        {
            var errorMessage = new StringBuilder();
            errorMessage.AppendLine(startText);
            int i = 1;
            foreach (string error in errorList)
            {
                errorMessage.AppendLine(string.Format("Error {0}: {1}", i, error));
                i++;
            }

            return errorMessage.ToString();
        }
		#endregion

		#region Events Sending

		#region Events Transmission

		/// <summary>
		/// WaitOne returns false only on timeout. A signal from a configuration change or from Stop
		/// skips this pass, and the loop then rechecks isRunning_.
		/// </summary>
		private void TimingEventsLoop_()
		{
			while (isRunning_)
			{
				if ((timingSynchronizerEvent_.WaitOne(eventsSendInterval_, false) == false) && (IsToTreatEvents_()))
				{
					TreatWaitingEvents_();
				}
			}
		}

		/// <summary>
		/// When the restriction is off, events are always treated. Otherwise they are treated if
		/// the last successful send is older than transferTimeMaxDelay_ seconds, or if the current
		/// time of day falls inside the From–To window.
		/// </summary>
		private bool IsToTreatEvents_()
		{
			if (transferTimeRestrictionEnabled_ == false)
			{
				return true;
			}

            // With no stored dispatch time, or one that cannot be parsed, only the time window
            // decides.
            DateTime? lastLogsDispatchTime = LastEventDispatched_;
            if (lastLogsDispatchTime != null &&
				(DateTime.Now - lastLogsDispatchTime.Value).TotalSeconds > transferTimeMaxDelay_)
			{
				return true;
			}

			// When To is after From the window is a same-day range: with From 09:00 and To 17:00,
			// 12:00 passes and 18:00 does not. Otherwise it wraps midnight: with From 22:00 and To
			// 06:00, both 23:00 and 03:00 pass. Both bounds are exclusive.
			if (transferTimeRestrictionTo_ > transferTimeRestrictionFrom_)
			{
				return (DateTime.Now.TimeOfDay > transferTimeRestrictionFrom_) &&
					(DateTime.Now.TimeOfDay < transferTimeRestrictionTo_);
			}
			else
			{
				return (DateTime.Now.TimeOfDay > transferTimeRestrictionFrom_) ||
					(DateTime.Now.TimeOfDay < transferTimeRestrictionTo_);
			}
		}

        /// <summary>
        /// This reads the stored dispatch time. It returns null when nothing is stored or the text
        /// does not parse, and only traces the parse error.
        /// </summary>
        private DateTime? LastEventDispatched_
        {
            get
            {
                string lastDispatchString = dataRepository_.GetData(LAST_LOGS_DISPATCH_STORE_KEY, false);
                if (lastDispatchString != null)
                {
                    try
                    {
                        return DateTime.Parse(lastDispatchString);
                    }
                    catch (Exception e)
                    {
                        tracer_.Error(e);
                    }
                }
                return null;
            }
        }

		/// <summary>
		/// Each pass takes up to a batch of queued sessions. It drops sessions already deleted or
		/// already marked in tag 2, gathers their shadows, and sends sessions and files in one
		/// transmitter call.
		/// </summary>
		private void TransmitEventsLoop_()
		{
			while (isRunning_)
			{
                // transmitLimit_ sets the batch size. A null or empty result, for example after
                // DisableWait, only logs and loops back to the isRunning_ check.
                ICollection<QueuedEventSession> sessions = transmissionQueue_.DequeueWait(transmitLimit_);
				if (sessions == null || sessions.Count == 0)
				{
					tracer_.Info("Event transmission queue has nothing to send");
				}
				else
				{
					tracer_.Debug("TransmitEventLoop - Read {0} objects from the transmission queue", sessions.Count);
					List<IFileRepositoryFile> relevantFiles = new List<IFileRepositoryFile>();
                    List<EventSession> relevantSessions = new List<EventSession>();

                    foreach (QueuedEventSession qSes in sessions)
                    {
                        // Memory-only sessions have no repository file, so these checks apply only
                        // to sessions that have one.
                        if ((qSes.Session.StoreOpt & EventSessionStores.Repository) > 0)
                        {
                            lock (eventSessionLock_)
                            {
                                IFileRepositoryFile file = qSes.Session.RepositoryFile;
                                if (!file.Exists)
                                {
                                    tracer_.Info("Session {0} has already been sent", qSes.Session.SessionId);
                                    continue;
                                }
                                // A non-empty tag 2 means the session is already in transmission
                                // under a uid or is waiting for its retry time, so it is not sent
                                // again here.
                                if (!string.IsNullOrEmpty(file[2]))
                                    continue;
                            }
                        }
                        // Sessions queued from the repository carry checkFiles true, so their
                        // shadows are found by session id and only those without a tag 2 mark are
                        // taken.
                        if (qSes.CheckFiles)
                            relevantFiles.AddRange(this.ObtainRelevantFiles_(qSes.Session, false));
                        
                        // Shadows handed over with an online alert are filtered by the same rule:
                        // only files with an empty tag 2 are sent.
                        if (qSes.FilesList != null)
                        {
                            foreach (IFileRepositoryFile file in qSes.FilesList)
                            {
                                if (string.IsNullOrEmpty(file[2]))
                                    relevantFiles.Add(file);
                            }
                        }
                        
                        relevantSessions.Add(qSes.Session);
                    }

					TransmitEvents_(relevantSessions, relevantFiles);

					tracer_.Debug("Finished current transmission iteration");
				}
			}

			tracer_.Debug("TransmitEventLoop exited");
		}

		#endregion

        /// <summary>
        /// Success and permanent failure both delete the shadow from the repository. RetryLater
        /// stamps the current time into tag 2 so that it is skipped until retransmissionInterval_
        /// passes or a later pass clears it.
        /// </summary>
        private void HandleTransmittedShadow_(RawBytes bytesObj, EventTransmitResult result)
        {
            this.UpdateLogSubmissionTime_(result);
            
            if (result == EventTransmitResult.Succeeded || result == EventTransmitResult.Failed)
			{
				if (bytesObj.State == RawBytes.RawState.File)
				{
					try
					{
						if( !shadowRepos_.IsRepositoryFile( bytesObj.FilePath ) )
							tracer_.Warning("Could not find id of file: {0}", bytesObj.FilePath);
						else
							shadowRepos_.GetFileByPath(bytesObj.FilePath).Delete();
					}
					catch ( Exception e )
					{
						tracer_.Error(e, "Failed to delete shadow from repository: {0}", bytesObj.FilePath);
					}
				}
			}
			else if (result == EventTransmitResult.RetryLater)
			{
				try
				{
                    IFileRepositoryFile file = shadowRepos_.GetFileByPath(bytesObj.FilePath);
                    file[2] = DateTime.Now.ToString();
                }
                catch (SOperationAbortedException e)
                {
                    // A shadow that has been removed locally raises a data-protection alert with
                    // the RemovedDependencies tampering code through the normal Dispatch path.
                    if (e.Error == Errors.ShadowRemovedLocally)
                    {
                        Event ev = new Event(Event.Ids.CaltavexDataProtectionErrors, Caltavex.Common.Events.Event.Scopes.SDPD);
                        ev[Event.Attributes.TamperingCode] = Event.SubIds.RemovedDependencies.ToString();
                        this.Dispatch(ev, null, EventActions.Alert);
                    }
                    this.tracer_.Error(e);
                }
				catch (Exception e)
				{
                  this.tracer_.Error(e);
				}
			}
		}

        /// <summary>
        /// Only success updates the stored time. IsToTreatEvents_ compares this time with
        /// transferTimeMaxDelay_.
        /// </summary>
        private void UpdateLogSubmissionTime_(EventTransmitResult result)
        {
            if (result == EventTransmitResult.Succeeded)
            {
                this.dataRepository_.StoreData(LAST_LOGS_DISPATCH_STORE_KEY, DateTime.Now.ToString(), true);
            }
        }

        /// <summary>
        /// The success time and the LogsSentSuccessfully notification are handled before the
        /// session lookup, so they happen even when the file is no longer in the repository.
        /// </summary>
        private void HandleTransmittedEvent_(FileInfo eventFile, EventTransmitResult result)
        {
			EventSession eveSes = eventsRepository_.GetSessionByPath(eventFile.FullName);

            this.UpdateLogSubmissionTime_(result);
            
            if (result == EventTransmitResult.Succeeded && this.logsSentSuccessfully_ != null)
            {
                this.logsSentSuccessfully_();
            }
            
            if (eveSes == null)
			{
				tracer_.Warning("The file {0} was not found in the repository", eventFile.FullName);
				return;
			}

			// Under eventSessionLock_, a sent or permanently failed session is deleted. RetryLater
			// instead stamps its repository file's tag 2 with the current time, which
			// IsToRetransmit_ later compares with retransmissionInterval_.
			lock (eventSessionLock_)
			{
				if ((result == EventTransmitResult.Failed) || (result == EventTransmitResult.Succeeded))
				{
					tracer_.Info("Deleting {0} event session {1}", result, eveSes.SessionId);
					eveSes.Delete();
				}
				else if (result == EventTransmitResult.RetryLater)
				{
					eveSes.RepositoryFile[2] = DateTime.Now.ToString();
				}
			}
		}
		
		/// <summary>
		/// Transmitter exceptions are only traced. The sessions stay as they are and are picked up
		/// again by a later pass.
		/// </summary>
		private void TransmitEvents_(ICollection<EventSession> sessions, ICollection<IFileRepositoryFile> relevantRawBytes)
		{
			tracer_.Debug("Before event sessions transmission");
			try
			{
				transmitter_.SendEvents(sessions, relevantRawBytes);
			}
			catch (Exception e)
			{
				tracer_.Error(e,"Failed to transmit event sessions");
			}
        }

        /// <summary>
        /// This finds shadows whose tag 0 equals the session id. With getFilesWithUid false it
        /// keeps files with an empty tag 2, with true only marked ones, and in both cases it skips
        /// files without a tag 1 raw data id. Lookup failures are collected into one
        /// data-protection alert.
        /// </summary>
        private IEnumerable<IFileRepositoryFile> ObtainRelevantFiles_(EventSession session, bool getFilesWithUid)
		{
			IFileRepository shadowRepos;
			// The repository reference is read under configLock_ because StartOffline can replace
			// it.
			lock (configLock_)
			{
				shadowRepos = shadowRepos_;
			}
			var sessionShadowIds = shadowRepos.GetFileIdsByTagValue(0, session.SessionId);
			var files = new List<IFileRepositoryFile>();
			var errorMessages = new List<string>();
			foreach (string fileId in sessionShadowIds)
			{
				try
				{
					IFileRepositoryFile file = shadowRepos_.GetFileById(fileId);
					if ((getFilesWithUid && !string.IsNullOrEmpty(file[2])) ||
					    (!getFilesWithUid && string.IsNullOrEmpty(file[2])))
					{
						if (!string.IsNullOrEmpty(file[1]))
						{
							files.Add(file);
						}
						else
						{
							tracer_.Error("Tag is null or empty for file {0}", file.Id);
						}
					}
				}
				catch (SOperationAbortedException e)
				{
					tracer_.Error(e);
					errorMessages.Add(e.ToString());
				}
				catch (Exception e)
				{
					errorMessages.Add(e.ToString());
				}
			}

		    if (errorMessages.Count > 0)
		    {
		        string startMessage = 
                    string.Format("Failed to retreive files for session id {0}", session.SessionId);
                
		        string errorMessage = CreateStringFromCollection_(startMessage, errorMessages);

		        // lockTransmissionQueue true makes the alert take the queue lock itself, since
		        // callers such as TransmitEventsLoop_ do not hold it.
		        EnqueueErrorAlert_(
                    Event.Ids.CaltavexDataProtectionErrors, 
                    Event.SubIds.RemovedDependencies, 
                    Event.Scopes.SDPD, 
                    errorMessage, 
                    currentUser_,
		            EffectivePolicies,
		            null, 
                    false, 
                    true);
		    }

		    return files;
		}

		#endregion

		#region Alerts from Event Dispatcher

        /// <summary>
        /// The first two overloads fill in the user, policies and event id from the queued event or
        /// pass no sub id, and all end in the full overload.
        /// </summary>
        private void EnqueueErrorAlert_(Event.Ids errorId, Event.Scopes scope, string errorMessage, QueuedEvent qEve, bool isIoError, bool lockTransmissionQueue)
        {
            this.EnqueueErrorAlert_(errorId, scope, errorMessage, qEve.User, qEve.EffectivePolicies, qEve.Id, isIoError, lockTransmissionQueue);
        }

        private void EnqueueErrorAlert_(Event.Ids errorId, Event.Scopes scope, string errorMessage, string user, string effectivePolicy, string eventId, bool isIoError, bool lockTransmissionQueue)
        {
            this.EnqueueErrorAlert_(errorId, null, scope, errorMessage, user, effectivePolicy, eventId, isIoError, lockTransmissionQueue);
        }

        /// <summary>
        /// This builds an alert describing an internal failure, applies the configured action
        /// (Ignore drops it), and picks a store by work mode and whether the failure was I/O. It
        /// then creates a single-event session. Online, it queues the session if it is an alert or
        /// memory-only.
        /// </summary>
        private void EnqueueErrorAlert_(Event.Ids errorId, Event.SubIds? subID, Event.Scopes scope, string errorMessage, string user, string effectivePolicy, string eventId, bool isIoError, bool lockTransmissionQueue)
		{
			tracer_.Info("Going to enqueue alert with message: {0}", errorMessage);
			 Event eve = new Event(errorId,Event.Types.Alert, scope, user);
            eve[Event.Attributes.EffectivePolicies] = effectivePolicy;
			if (eventId != null)
			{
				eve[Event.Attributes.SecurityIncidentIdentifier] = eventId;
			}
			eve[Event.Attributes.Details] = errorMessage;

			EventActions action = GetActionForEvent_(eve);
			if (action == EventActions.Ignore)
			{
				tracer_.Info("Event with id {0} will be ignored!", eve.Id);
				return;
			}
			if (action == EventActions.Alert)
			{
				eve.Type = Event.Types.Alert;
			}
			else if (action == EventActions.Log)
			{
				eve.Type = Event.Types.Log;
			}

            if (errorId == Event.Ids.CaltavexDataProtectionErrors && subID != null)
		    {
                eve[Event.Attributes.TamperingCode] = subID.ToString();
		    }

			// Offline without I/O error uses the repository only. Online without I/O error uses
			// repository plus memory. Online with I/O error uses memory only. Offline with an I/O
			// error has nowhere to go, so the alert is traced and dropped.
			EventSessionStores storeOpt;
			if ((workMode_ == EventDispatcherWorkModes.Offline) && !isIoError)
			{
				storeOpt = EventSessionStores.Repository;
			}
			else if ((workMode_ == EventDispatcherWorkModes.Online) && !isIoError)
			{
				storeOpt = EventSessionStores.Repository | EventSessionStores.Memory;
			}
			else if ((workMode_ == EventDispatcherWorkModes.Online) && (isIoError))
			{
				storeOpt = EventSessionStores.Memory;
			}
			else
			{
				tracer_.Error("Unable to trasmit or create error alert with data: " + errorMessage);
				return;
			}

			// The lock is entered only on request, because callers that already hold SyncRoot pass
			// false. The finally block releases it on every return path inside.
			if (lockTransmissionQueue)
				Monitor.Enter(transmissionQueue_.SyncRoot);
			try
			{
                EventSession eveSes = null;
				try
				{
					eveSes = CreateSLGForSingleAlert_(eve, storeOpt);
				}
				catch (SOperationAbortedException e)
				{
                  // A full disk is retried in memory only when the repository was part of the
                  // store. A failure in a memory-only store is final.
                  if (e.Error == Errors.NoSpaceLeft && (storeOpt & EventSessionStores.Repository) > 0)
					{
						storeOpt = EventSessionStores.Memory;
						try
						{
							eveSes = CreateSLGForSingleAlert_(eve, storeOpt);
							tracer_.Info("SLG was created for error");
						}
						catch (Exception except)
						{
							tracer_.Error(except, "Unable to trasmit or create error alert with data: " + errorMessage);
							return;
						}
					}
					else
					{
						tracer_.Error("Unable to trasmit or create error alert with data: " + errorMessage);
						return;
					}
				}
				catch (Exception e)
				{
					tracer_.Error(e, "Unable to trasmit or create error alert with data: " + errorMessage);
					return;
				}

				// A Log-mapped error stored in the repository is not queued. The timing thread
				// picks it up with the other stored sessions.
				if (workMode_ == EventDispatcherWorkModes.Online)
				{
					if (action == EventActions.Alert ||
						storeOpt == EventSessionStores.Memory)
					{
						transmissionQueue_.Enqueue(new QueuedEventSession(eveSes, null, false));
						tracer_.Info("Error was enqueued to transmission queue as an alert");
					}
					else
					{
						tracer_.Info("Error was persisted in the repository");
					}
				}
				else
				{
					tracer_.Info("Error was persisted in the repository");
				}
			}
			finally
			{
				if (lockTransmissionQueue)
					Monitor.Exit(transmissionQueue_.SyncRoot);
			}
		}

        private void SetSlgHeaderInfo_(Dictionary<string, object> infoDic)
        {
            slgHeaderLine_ = CreateSlgStringFromDictionary_(infoDic);
        }

        /// <summary>
        /// Because "&lt;H" is already in the builder, the length check is always true and each pair
        /// is preceded by a space. For example, {a=1, b=2} gives &lt;H a="1" b="2" /&gt;. Values
        /// are inserted as they are, without escaping.
        /// </summary>
        private static string CreateSlgStringFromDictionary_(Dictionary<string, object> infoDic)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<H");
            foreach (var kvp in infoDic)
            {
                if (sb.Length > 0)
                    sb.Append(' ');
                sb.AppendFormat("{0}=\"{1}\"", kvp.Key, kvp.Value);
            }

            sb.Append(" />");
            return sb.ToString();
        }

	    #endregion

		#region Static Creation Methods

		/// <summary>
		/// This parses the constant chain definition and returns its root element for
		/// ClientEventProcessor.Load.
		/// </summary>
		private static XmlElement GetProcessingChainXML_()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(EventDispatcherConsts.PROCESSING_CHAIN_XML);
			return doc["eventProcessors"];
		}

		/// <summary>
		/// Only the tracer is supplied at load time. The other keys named in the XML are filled per
		/// event by ProcessWithChain_.
		/// </summary>
		private IDictionary<string,object> GetProcessingChainInitArgs_()
		{
			return new Dictionary<string, object>
				{
					{"tracer", tracer_}
				};
		}

        /// <summary>
        /// This opens the events public key from the security layer and wraps the key id in the
        /// encryptor that FSEventSessionRepository uses for event sessions.
        /// </summary>
        private EventSessionEncryptor CreateEventSessionEncryptor_()
		{
			ISecurityLayer secLayer = SecurityLayerFactory.GetInstance();

			tracer_.Info("_FillDispatcherInfoFromPolicy - Calling OpenKey in Secure Storage for EventsPublicKey");
			int keyId = secLayer.OpenKey(EncryptionKeyIndexes.EventsPublicKey, ClientConstants.SSLEncryptionAlgorithms.AESRandom);
			tracer_.Info("_FillDispatcherInfoFromPolicy - Called OpenKey in Secure Storage successfully");

			return new EventSessionEncryptor(keyId, tracer_.Clone("EventSessionEncryptor"));
		}

		/// <summary>
		/// Shadows default to compressed and encrypted. Only in Service work mode can the
		/// configured encoding replace that default. The encoding decides how
		/// ShadowFileCryptor.EncodeShadow treats files, and EncodeShadow is the repository's
		/// file-modified handler.
		/// </summary>
		private IFileRepository CreateShadowRepository_()
		{
			Tracer tracer = tracer_.Clone(ShadowsRepositoryConsts.TRACER_NAME);

			IConfiguration mutableConfig = new ConfigurationAdapter(
				this.serviceConfig_,
				new string[] 
                { 
                    DBFSFileRepository.MutableConfigKeys.NumberOfShadowCopies.ToString(),
                    Caltavex.Common.Policy.SettingsPolicyProperties.FileShadowing.FileShadowingFileEncoding.ToString(),
                });

            Caltavex.Common.Policy.SettingsPolicyProperties.FileShadowingFileEncoding fileShadowingFileEncoding =
                Caltavex.Common.Policy.SettingsPolicyProperties.FileShadowingFileEncoding.Compressed |
                Caltavex.Common.Policy.SettingsPolicyProperties.FileShadowingFileEncoding.Encrypted;

            if ((Caltavex.Common.Agent.AgentWorkMode)this.serviceConfig_[ClientConstants.AgentWorkMode] == Caltavex.Common.Agent.AgentWorkMode.Service)
            {
                if (serviceConfig_.HasItem(SettingsPolicyProperties.FileShadowing.FileShadowingFileEncoding.ToString()))
			    {
                    fileShadowingFileEncoding = (Caltavex.Common.Policy.SettingsPolicyProperties.FileShadowingFileEncoding)this.serviceConfig_[SettingsPolicyProperties.FileShadowing.FileShadowingFileEncoding.ToString()];
			    }
            }

            // When the Encrypted flag is clear the cryptor gets SSLEncryptionAlgorithms.Invalid,
            // and otherwise None. Compression follows the Compressed flag.
            bool originalUnencrypted = (fileShadowingFileEncoding & Caltavex.Common.Policy.SettingsPolicyProperties.FileShadowingFileEncoding.Encrypted) == 0;
            bool compress = ((fileShadowingFileEncoding & Caltavex.Common.Policy.SettingsPolicyProperties.FileShadowingFileEncoding.Compressed) > 0);
            ShadowFileCryptor shadowCryptor = new ShadowFileCryptor(tracer, originalUnencrypted ? ClientConstants.SSLEncryptionAlgorithms.Invalid : ClientConstants.SSLEncryptionAlgorithms.None, compress);

			return CreateFileRepository_(tracer,
				ShadowsRepositoryConsts.METADATA_FILE_NAME,
				ShadowsRepositoryConsts.SHADOWS_FOLDER,
				mutableConfig,
				shadowCryptor.EncodeShadow);
		}

		private IFileRepository CreateEventRepository_()
		{
			Tracer tracer = tracer_.Clone(EventsRepositoryConsts.TRACER_NAME);

			IConfiguration mutableConfig = new ConfigurationAdapter(
				serviceConfig_,
				new string[] 
                { 
                    DBFSFileRepository.MutableConfigKeys.NumberOfShadowCopies.ToString(),
                    SettingsPolicyProperties.FileShadowing.FileShadowingFileEncoding.ToString(),
                });

			return CreateFileRepository_(tracer,
				EventsRepositoryConsts.METADATA_FILE_NAME,
				EventsRepositoryConsts.EVENTS_FOLDER,
				mutableConfig,
				null);
		}

		/// <summary>
		/// The metadata database lives in the application base directory and the files in a
		/// subfolder of it. When the database file does not exist yet, a new SQLite metadata schema
		/// is created before the repository opens it.
		/// </summary>
		private static IFileRepository CreateFileRepository_(Tracer tracer,string metadataFileName,string reposFolder, IConfiguration mutableConfig, DBFSFileRepository.FileModifiedHandler fileModifiedHandler)
		{
			bool generateMetadata = false;
			string agentDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
			string metadataFilePath = Path.Combine(agentDir, metadataFileName);
			if (!File.Exists(metadataFilePath))
			{
				generateMetadata = true;
			}

            IConnectionPoolFactory dbManagerFactoryObj = DIUtils.GetComponent<IConnectionPoolFactory>();
            IDBManagerFactory dbManager =
                dbManagerFactoryObj.GetDBManagerFactory(new DBInfo(string.Empty, metadataFilePath, DBProviders.SQLLite));

            dbManager.Tracer = tracer;
            if (generateMetadata)
            {
                DBFSFileRepository.CreateSQLiteMetadataDB(dbManager, tracer);
            }

			return new DBFSFileRepository(
				tracer, Path.Combine(agentDir, reposFolder), RepositoriesConsts.RAW_BYTES_TEMP_DIR, dbManager, fileModifiedHandler, mutableConfig);
		}
		#endregion

		#region Sending Events from Repository

		/// <summary>
		/// This is the timing thread's pass. It closes the open sessions so they become sendable,
		/// reads all stored sessions, and queues each one that is not already queued and is due for
		/// (re)transmission. Repository errors are reported through the once-a-day alert.
		/// </summary>
		private void TreatWaitingEvents_()
		{
			// If SendAllEvents_ or an earlier pass holds the flag, this pass is skipped rather
			// than queued.
			if (Interlocked.CompareExchange(ref transmissionInProgress_, 1, 0) == 1)
			{
				tracer_.Info("Transmission in progress, treat waiting events will do nothing");
				return;
			}
			try
			{
				// Closing first makes the partly filled log and alert sessions appear among the
				// stored sessions read just below.
				CloseActiveSessions_();
                ICollection<EventRepositoryException> sessionErrors = null;
				EventSession[] sessions = null;
				try
				{
					lock (eventSessionLock_)
					{
						sessions = eventsRepository_.GetSortedSessions(out sessionErrors);
					}
                }
				catch (Exception e)
				{
					tracer_.Error(e, "Failed to obtain the event sessions!");
					SendFailedToSendEvents_("Failed to obtain the event sessions from the repository!");
				}
		
				if (sessionErrors != null && sessionErrors.Count > 0)
				{
					SendFailedToSendEvents_(CreateEventRepositoryErrors_(sessionErrors));
				}

				if (sessions == null || sessions.Length <= 0)
				{
					tracer_.Debug("TreatWaitingEvents - No event sessions were retrieved from the repository");
					return;
				}
				tracer_.Debug("TreatWaitingEvents - Retrieved {0} event sessions from the repository", sessions.Length);

				int addedSessions = 0;
				// Holding SyncRoot stops the online alert path from enqueueing between the
				// Contains check and the Enqueue.
				lock (transmissionQueue_.SyncRoot)
				{
					foreach (EventSession session in sessions)
					{
						lock (eventSessionLock_)
						{
							if ((session.StoreOpt & EventSessionStores.Repository) > 0)
							{
								if (!IsToRetransmit_(session))
									continue;
							}

						    QueuedEventSession qSes = new QueuedEventSession(session, null, true);
						    // Contains uses QueuedEventSession.Equals, which compares session ids.
						    // A session that is still waiting in the queue is therefore not added
						    // twice.
						    if( !transmissionQueue_.Contains( qSes ) )
						    {
						        transmissionQueue_.Enqueue(qSes);
						        ++addedSessions;
						    }
						}
					}
					tracer_.Debug("TreatWaitingEvents added {0} event sessions from repository", addedSessions);
				}
			}
			finally
			{
				// The flag is released even after an exception or an early return, so later passes
				// can run.
				transmissionInProgress_ = 0;
			}
		}

		/// <summary>
		/// Returns true when a stored session should be queued. It returns false if its file is
		/// gone, if tag 2 holds a non-date uid, or if tag 2 holds a retry time newer than
		/// retransmissionInterval_. Otherwise it returns true and clears an expired stamp.
		/// </summary>
		private bool IsToRetransmit_(EventSession ses)
		{
			//Can happen on continue transmission of sessions that were deleted in other thread
			if (ses.RepositoryFile == null) 
				return true;

            if (!ses.RepositoryFile.Exists)
            {
                tracer_.Info("Session {0} has already been sent - no need to retransmit", ses.SessionId);
                return false;
            }

            string uid = ses.RepositoryFile[2];

            if (string.IsNullOrEmpty(uid))
                return true;

            DateTime ts;

            if (!DateTime.TryParse(uid, out ts))
            {
                //In case this is a Client Generated uid that was not marked as retransmitt
                return false;
            }

            // With the default 30-minute interval and a stamp of 10:00, a check at 10:20 returns
            // false, and one at 10:31 clears the tag and returns true.
            if ((DateTime.Now - ts) <= retransmissionInterval_)
            {
                //Not the time yet
                return false;
            }

			tracer_.Debug("Session {0} has previously failed at {1} - retransmit",
				ses.SessionId, uid );

            ses.RepositoryFile[2] = String.Empty;

			return true;
		}

		/// <summary>
		/// At most one EventsTransmissionError alert is raised per day. For example, with a stored
		/// time of yesterday 09:00, a failure today at 08:00 is suppressed, while one at 09:30
		/// sends the alert and stores the new time.
		/// </summary>
		private void SendFailedToSendEvents_(string errorMessage)
		{
			string lastSent = this.dataRepository_.GetData(LAST_FAILED_TO_SEND_EVENTS_LOG_DATE_TIME, false);

			if (lastSent == null || 
                (DateTime.Now - Convert.ToDateTime(lastSent)) > new TimeSpan(1, 0, 0, 0))
			{
				this.EnqueueErrorAlert_(Event.Ids.EventsTransmissionError, Event.Scopes.EventDispatcher,
					errorMessage, this.currentUser_, this.EffectivePolicies, null, false, true);
				this.dataRepository_.StoreData(LAST_FAILED_TO_SEND_EVENTS_LOG_DATE_TIME,
					DateTime.Now.ToString(), true);
			}
		}

		/// <summary>
		/// Each open session is closed under its own lock and the field is cleared even if Close
		/// fails. The next log or alert then starts a new session, and a failure is reported as an
		/// error alert.
		/// </summary>
		private void CloseActiveSessions_()
		{
			// Close active sessions
			lock (currentAlertSessionLock_)
			{
                if (this.currentAlertSession_ != null)
                {
                    try
                    {
                        this.currentAlertSession_.Close();
                        this.tracer_.Debug("Current alert session was closed with number of events {0} and size {1}", this.currentAlertSession_.EventsCount, this.currentAlertSession_.Size);
                    }
                    catch (Exception e)
                    {
                        this.tracer_.Error(e, "Failed to close the active alert session");
                        EnqueueErrorAlert_(Event.Ids.EventDispatcherError, Event.Scopes.EventDispatcher, "Failed to close the active alert session",
                            this.currentUser_, this.EffectivePolicies, null, false, true);
                    }
                    finally
                    {
                        this.currentAlertSession_ = null;
                    }
                }
			}

			lock (currentLogSessionLock_)
			{
                if (this.currentLogSession_ == null)
                {
                    return;
                }

                try
                {
                    this.currentLogSession_.Close();
                    this.tracer_.Info("Current log session was closed with number of events {0} and size {1}", this.currentLogSession_.EventsCount, this.currentLogSession_.Size);
                }
                catch (Exception e)
                {
                    this.tracer_.Error(e, "Failed to close the active logs session");
                    EnqueueErrorAlert_(Event.Ids.EventDispatcherError, Event.Scopes.EventDispatcher, "Failed to close the active logs session",
                        this.currentUser_, this.EffectivePolicies, null, false, true);
                }
                finally
                {
                    this.currentLogSession_ = null;
                }
			}
		}


		/// <summary>
		/// Each repository error becomes a line such as "1) message Error:inner".
		/// </summary>
		private static string CreateEventRepositoryErrors_(IEnumerable<EventRepositoryException> errors)
		{
			var sb = new StringBuilder();
			sb.AppendLine("Failed to obtain sessions, errors:");
			int i = 1;
			foreach (var error in errors)
			{
				sb.AppendFormat("{0}) {1} Error:{2}\n", i, error.Message, error.InnerException);
				i++;
			}

			return sb.ToString();
		}

		#endregion

		#region General private methods

		private static string CreateEventId_()
		{
			return Guid.NewGuid().ToString();
		}

		/// <summary>
		/// This writes the session id into tag 0 of each file. Files that fail are skipped, and one
		/// combined message is returned through errorMessage, which is null when every file
		/// succeeded.
		/// </summary>
		private void AttachFilesToEventSession_(EventSession session, QueuedEvent eve, IEnumerable<IFileRepositoryFile> filesArr, out string errorMessage)
		{
			var errorMessages = new List<string>();
			foreach (IFileRepositoryFile file in filesArr)
			{
				try
				{
					file[0] = session.SessionId;
				}
				catch (Exception e)
				{
					errorMessages.Add(e.ToString());
					tracer_.Error(e);
				}
			}
			if (errorMessages.Count == 0)
			{
				errorMessage = null;
				return;
			}

            string errorMessageStart;
            if (eve.Id != null)
            {
                errorMessageStart = string.Format("Failed to attach files to session, for event with type {0}, and id {1}",
                                                  eve.Event.Id, eve.Id);
            }
            else
            {
                errorMessageStart = string.Format("Failed to attach files to session, for event with type {0}",
                                                  eve.Event.Id);
            }

            errorMessage = CreateStringFromCollection_(errorMessageStart, errorMessages);
        }

		/// <summary>
		/// The property keys mirror the init attributes in PROCESSING_CHAIN_XML. The id key is
		/// added only when the event has one. Exceptions from the chain are traced here and not
		/// reported through errorMessage.
		/// </summary>
		private void ProcessWithChain_(QueuedEvent eve, out string errorMessage)
		{
			errorMessage = null;
			IDictionary props = new Hashtable();
			if (eve.Id != null)
			{
				props["id"] = eve.Id;
			}
			props["policy"] = eve.EffectivePolicies;
			props["username"] = eve.User;
			props["tracer"] = tracer_;

			try
			{
				processor_.ProcessEvents(new[] { eve.Event }, props);
			}
			catch (Exception e)
			{
				tracer_.Error(e, "Failed to process event {0} of type {1} in processing chain", 
                    eve.Id, eve.Event.Id);
			}
		}

		/// <summary>
		/// Copies each piece of attached data into the shadow repository, or reuses it if it is
		/// already a repository file. Tag 1 is set to the raw data id. It returns the files it
		/// obtained and collects per-item errors in errorList.
		/// </summary>
		private ICollection<IFileRepositoryFile> HandleEventData_(QueuedEvent eve, out List<string> errorList)
		{
			// This local copy of the field is taken under configLock_ so that the whole loop uses
			// one repository even if StartOffline replaces it.
			IFileRepository shadowRepos_;
			lock (configLock_)
			{
				shadowRepos_ = this.shadowRepos_;
			}
			errorList = new List<string>();
			var files = new List<IFileRepositoryFile>(eve.EventData.Count);
			foreach (RawBytes bytesObj in eve.EventData)
            {
                if (!shadowRepos_.IsRepositoryFile(bytesObj.FilePath))
				{
					if (bytesObj.State == RawBytes.RawState.File)
					{
						try
						{
							var file = shadowRepos_.CreateFile(Path.GetFileName(bytesObj.FilePath));
                            tracer_.Info("Going to shadow the file {0} for event {1} of type {2}", bytesObj.FilePath, eve.Id, eve.Event.Id);
                            file[1] = bytesObj.Id;
							FileUtils.Copy(bytesObj.FilePath, file);
                            tracer_.Info("Shadowed the file {0} successfully for event {1} of type {2}", bytesObj.FilePath, eve.Id, eve.Event.Id);
							files.Add(file);
						}
                        catch (OverflowException)
                        {
                            // An overflow is rethrown so that HandleEvent_ drops the whole event.
                            // Other copy errors only skip this item.
                            throw;
                        }
						catch (Exception e)
						{
							tracer_.Error(e);
							errorList.Add(e.ToString());
						}
					}
					else if (bytesObj.State == RawBytes.RawState.Bytes)
					{
						try
                        {
                            string fileName = null;
                            IFileRepositoryFile file;
                            // Data in memory without a source path becomes a file with an empty
                            // name and the memory extension. With a path, the file name is kept.
                            if (bytesObj.FilePath == null)
						    {
                                file = shadowRepos_.CreateFile(String.Empty, String.Empty, MEMORY_SHADOWED_EXTENSION);
                                tracer_.Info("Going to shadow data in memory for event {0} of type {1}",
                                    eve.Id, eve.Event.Id);
						    }
						    else
						    {
                                fileName = Path.GetFileName(bytesObj.FilePath);
                                file = shadowRepos_.CreateFile(Path.GetFileName(bytesObj.FilePath));
                                tracer_.Info("Going to shadow {0} in memory for event {1} of type {2}",
                                    fileName, eve.Id, eve.Event.Id);
						    }

                            file[1] = bytesObj.Id;
                            FileUtils.Copy(bytesObj.GetBytes(), file);
						    if (bytesObj.FilePath == null)
						    {
                                tracer_.Info("Successfully shadowed the data in memory for event {0} of type {1}",
                                    eve.Id, eve.Event.Id);
						    }
						    else
						    {
                                tracer_.Info("Successfully shadowed {0} in memory for event {1} of type {2}",
                                    fileName, eve.Id, eve.Event.Id);
						    }

						    files.Add(file);
						}
						catch (Exception e)
						{
							tracer_.Error(e);
							errorList.Add(e.ToString());
						}
					}
				}
				else
				{
					try
					{
						// Data that already lives in the shadow repository is reused as is. If it
						// was removed locally, a tampering alert is dispatched and the item is
						// skipped.
						var file = shadowRepos_.GetFileByPath(bytesObj.FilePath);
						files.Add(file);
					}
					catch (SOperationAbortedException ex)
					{
                        if (ex.Error == Errors.ShadowRemovedLocally)
                        {
                            Event ev = new Event(Event.Ids.CaltavexDataProtectionErrors, Caltavex.Common.Events.Event.Scopes.SDPD);
                            ev[Event.Attributes.TamperingCode] = Event.SubIds.RemovedDependencies.ToString();
                            this.Dispatch(ev, null, EventActions.Alert);
                        }
					    tracer_.Error(ex);
						errorList.Add(ex.ToString());
					}
					catch (Exception ex)
					{
						tracer_.Error(ex);
						errorList.Add(ex.ToString());
					}
				}
			}
			return files;
		}

		private EventSession CreateSLGForSingleAlert_(QueuedEvent qEve, EventSessionStores sessionStores)
		{
			return CreateSLGForSingleAlert_(qEve.Event, sessionStores, qEve.SlgHeader);
		}

		private EventSession CreateSLGForSingleAlert_(Event eve, EventSessionStores sessionStores)
		{
			return CreateSLGForSingleAlert_(eve, sessionStores, string.Empty);
		}

		/// <summary>
		/// This builds a complete single-event alert session: the given header or the default one,
		/// then the event, then Close. The session is ready to queue or leave stored.
		/// </summary>
		private EventSession CreateSLGForSingleAlert_(Event eve, EventSessionStores sessionStores, string slgHeader)
		{
			EventSession eveSession = eventsRepository_.CreateNewEventSession(sessionStores, Event.Types.Alert);
			if (string.IsNullOrEmpty(slgHeader))
			{
				slgHeader = GetHeaderLine_();
			}
			eveSession.Open();
			eveSession.Initialize();
			eveSession.WriteHeader(slgHeader);
			eveSession.Write(eve);
			eveSession.Close();
			return eveSession;
		}

		/// <summary>
		/// This reads the default header under configLock_. Before Init it is null.
		/// </summary>
		private string GetHeaderLine_()
		{
			string slgHeaderLine;
			lock (configLock_)
			{
				slgHeaderLine = slgHeaderLine_;
			}
			return slgHeaderLine;
		}

		/// <summary>
		/// Only events that are not Ignored or Error are queued for the handling thread. Any
		/// exception during preprocessing is traced and reported as Error.
		/// </summary>
		private DispatchResult Dispatch_(Event eve, ICollection<RawBytes> eventData, EventActions action, bool checkAction, string userName, PolicyTypes policyType, string slgHeader)
		{
			DispatchResult result = DispatchResult.Error;
			try
			{
                QueuedEvent qEve;
                result = EventPreprocess_(eve, eventData, action, checkAction, userName, policyType, slgHeader, out qEve);
				if (result != DispatchResult.Ignored && result != DispatchResult.Error)
				{
					eventsQueue_.Enqueue(qEve);
				}
			}
			catch (Exception e)
			{
				tracer_.Error(e);
			}

			return result;
		}

        /// <summary>
        /// This decides the effective action and the return value, sets the event type, policy
        /// type, IP and policy attributes, and packs everything into a QueuedEvent with no id yet.
        /// It runs under configLock_, so events are prepared one at a time.
        /// </summary>
        protected DispatchResult EventPreprocess_(Event eve, ICollection<RawBytes> eventData, EventActions action, bool checkAction, string userName, PolicyTypes policyType, string slgHeader, out QueuedEvent qEve)
		{
			DispatchResult result = DispatchResult.Store;
            qEve = null;
			if (action == EventActions.Ignore)
			{
				return DispatchResult.Ignored;
			}

			lock (configLock_)
			{
				EventActions effectiveAction = action;
				// The caller's action is replaced by the mapping or the default action when
				// checkAction is set or the action is Unknown.
				if (checkAction || action == EventActions.Unknown)
				{
					effectiveAction = GetActionForEvent_(eve);
				}

			    if (effectiveAction == EventActions.Ignore)
			    {
			        return DispatchResult.Ignored;
			    }

				// Offline always reports Store. Online, an effective Alert reports Sent, and a
				// caller-given Log reports Store. The Log test uses the caller's action, not the
				// mapped one.
				if (workMode_ == EventDispatcherWorkModes.Offline)
				{
					result = DispatchResult.Store;
				}
				else
				{
					if (effectiveAction == EventActions.Alert)
					{
						result = DispatchResult.Sent;
					}
					if (action == EventActions.Log)
					{
						result = DispatchResult.Store;
					}
				}

				if (effectiveAction == EventActions.Alert)
				{
					eve.Type = Event.Types.Alert;
				}
				else if (effectiveAction == EventActions.Log)
				{
					eve.Type = Event.Types.Log;
				}

                eve[Event.Attributes.PolicyType] = ((int)policyType).ToString();

				// The passed user name comes first, then the event's own User attribute, then the
				// configured current user.
				string effectiveUser = currentUser_;
				if (userName != null)
				{
					effectiveUser = userName;
				}
                else if (eve.Contains(Event.Attributes.User) && eve.User != null)
				{
                    effectiveUser = eve.User;
				}

				// Existing IP and policy attributes are kept. Only missing ones are filled, the IP
				// attribute by a host lookup on each call.
				if (!eve.Contains(Event.Attributes.IP4Address))
                    eve[Event.Attributes.IP4Address] = GenerateIP4Address_();

				if (!eve.Contains(Event.Attributes.EffectivePolicies))
					eve[Event.Attributes.EffectivePolicies] = EffectivePolicies;

				// The queued event's policy text comes from the effectivePolicies_ field. The
				// event attribute above uses the EffectivePolicies property, which is built from
				// the state manager.
				qEve = new QueuedEvent(eve, effectiveAction, eventData, null, effectiveUser, effectivePolicies_, slgHeader);
			}
			return result;
        }

        /// <summary>
        /// This joins every non-loopback IPv4 address of the host with MultivalueDelimiter and cuts
        /// the trailing delimiter. For example, two addresses A and B give "A" + delimiter + "B".
        /// It returns an empty string on failure.
        /// </summary>
        private string GenerateIP4Address_()
        {
            string ip4Address = string.Empty;

            try
            {
                StringBuilder all = new StringBuilder();
                IEnumerable<IPAddress> addresses = this.GetAddressList_();
                foreach (IPAddress address in addresses)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address))
                    {
                        all.Append(address);
                        all.Append(ClientConstants.MultivalueDelimiter);
                    }
                }

                if (all.Length > 0)
                    ip4Address = all.ToString(0, all.Length - ClientConstants.MultivalueDelimiter.Length);
            }
            catch (Exception e)
            {
                this.tracer_.Warning(e, "Failed to retrieve ip addresses");
            }

            return ip4Address;
        }

        /// <summary>
        /// This looks up the local host's entry by empty name first and falls back to the explicit
        /// host name. An exception from the fallback propagates to GenerateIP4Address_.
        /// </summary>
        private IEnumerable<IPAddress> GetAddressList_()
        {
            try
            {
                return Dns.GetHostEntry(string.Empty).AddressList;
            }
            catch (Exception e)
            {
                this.tracer_.Warning(e,
                    "Failed getting default host name, trying with host name {0}", Dns.GetHostName());

                return Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            }
        }

        /// <summary>
        /// This looks up the mapping by the event id's int value and falls back to defaultAction_,
        /// which is Log after StartOffline.
        /// </summary>
        private EventActions GetActionForEvent_(Event eve)
        {
			if (eventActionsMapping_.Contains((int) eve.Id))
			{
				return (EventActions) eventActionsMapping_[(int) eve.Id];
			}
        	return defaultAction_;
        }

		/// <summary>
		/// This throws the "not running" error when running was expected, and the "already running"
		/// error in the opposite case.
		/// </summary>
		protected void CheckIsRunning_(bool expectedValue)
		{
			if (expectedValue == isRunning_)
				return;

		    if (expectedValue)
		    {
		        throw new SOperationAbortedException(Errors.EventDispatcherIsNotRunning,
                                                     "The EventDispatcher Start method wasn't called!");
		    }
		    throw new SOperationAbortedException(Errors.EventDispatcherIsRunning, "The EventDispatcher is already running!");
		}

		/// <summary>
		/// Unlike the timing pass, this sends stored sessions directly to the transmitter in
		/// batches of transmitLimit_, clearing expired retry stamps first. Repository errors are
		/// sent as one error alert.
		/// </summary>
		private void SendAllEvents_()
		{
			if (Interlocked.CompareExchange(ref transmissionInProgress_, 1, 0) == 1)
			{
				tracer_.Info("Transmission in progress, send all events will do nothing");
				return;
			}
			try
			{
                tracer_.Info("Send all events method was called");
				CloseActiveSessions_();
				ICollection<EventRepositoryException> sessionErrors = null;
				EventSession[] sessions = null;
				string eventRepositoryErrors = null;
				try
				{
					lock (eventSessionLock_)
					{
						sessions = eventsRepository_.GetSortedSessions(out sessionErrors);
					}
				}
				catch (Exception e)
				{
                    eventRepositoryErrors = "Failed to obtain the event sessions from the repository!";
					tracer_.Error(e, eventRepositoryErrors);
				}

				if (sessionErrors != null && sessionErrors.Count > 0)
				{
					eventRepositoryErrors = CreateEventRepositoryErrors_(sessionErrors);
					tracer_.Error("Error occurred while retrieving all sessions: {0}", eventRepositoryErrors);
				}

				if ((sessions == null || sessions.Length <= 0) && eventRepositoryErrors == null)
				{
					return;
				}

				int sessionsCount = 0;
				if (sessions != null)
				{
					sessionsCount = sessions.Length;
				}
				int maxSessionsToSend;
				lock (configLock_)
				{
					maxSessionsToSend = transmitLimit_;
				}

				var relevantFiles = new List<IFileRepositoryFile>();
                var relevantSessions = new List<EventSession>();
                // The extra condition allows one more pass after the last session when repository
                // errors exist. For example, with 4 sessions, a limit of 2 and errors, the batches
                // are [0,1] and [2,3], and then the error alert alone.
                for (int j = 0; j < sessionsCount || (eventRepositoryErrors != null && j == sessionsCount); )
				{
					if (relevantFiles.Count > 0)
						relevantFiles.Clear();

					if (relevantSessions.Count > 0)
						relevantSessions.Clear();

					int sessionsFound;
					// Sessions whose tag 2 still holds a non-date uid are skipped without counting
					// toward the batch, so a batch is filled from the next eligible sessions.
					for (sessionsFound = 0; sessionsFound < maxSessionsToSend && j < sessionsCount; )
					{
						EventSession session = sessions[j];

                        lock (eventSessionLock_)
						{
                            //Can happen if session was already deleted in another transmission
							if (session.RepositoryFile == null)
							{
								j++;
								continue;
							}

                            // An expired retry stamp is cleared first, which lets this forced send
                            // include sessions still inside retransmissionInterval_.
                            ClearUidIfDelayed_(session);

							if(string.IsNullOrEmpty(session.RepositoryFile[2]))
							{
								IEnumerable<IFileRepositoryFile> sesFiles = ObtainRelevantFiles_(session, false);
								if (sesFiles != null)
									relevantFiles.AddRange(sesFiles);
								relevantSessions.Add(session);
								sessionsFound++;
							}

							j++;            
						}
					}

					// When the repository reported errors, one error alert is added to the final
					// partial batch, or sent alone after a full one. The j++ moves j past
					// sessionsCount so the outer loop ends.
					// When there are no sessions at all, it becomes the single item sent.
					if (eventRepositoryErrors != null && sessionsFound != maxSessionsToSend && j == sessionsCount)
					{
						Event eve = new Event(Event.Ids.EventDispatcherError, Event.Types.Alert, Event.Scopes.EventDispatcher, currentUser_);
                        eve[Event.Attributes.EffectivePolicies] = EffectivePolicies;
						eve[Event.Attributes.Details] = eventRepositoryErrors;
						EventSession errorSession = CreateSLGForSingleAlert_(eve, EventSessionStores.Repository | EventSessionStores.Memory);
						relevantSessions.Add(errorSession);
						j++;
					}

					// An empty batch is still handed to the transmitter when the last sessions
					// were all skipped.
					TransmitEvents_(relevantSessions, relevantFiles);
				}
            }
            catch (Exception e)
			{
				tracer_.Error(e);
			}
			finally
			{
				transmissionInProgress_ = 0;
			}
		}

        /// <summary>
        /// This clears a session's tag 2 when it holds a parseable retry time, and also clears date
        /// stamps on its marked shadows. Non-date uids are left alone. Any exception is swallowed.
        /// </summary>
        private void ClearUidIfDelayed_(EventSession ses)
        {
            string uid = ses.RepositoryFile[2];

            if (uid == null)
                return;
            
            try
            {
                DateTime ts;

                if (!DateTime.TryParse(uid, out ts))
                {
                    //Uid was created by the client 
                    return;
                }

                ses.RepositoryFile[2] = String.Empty;

                DateTime dt;
                foreach (var file in ObtainRelevantFiles_(ses, true))
                {
                    if (DateTime.TryParse(file[2], out dt))
                        file[2] = null;
                }
            }
            catch ( Exception )
            {
            }
        }

		/// <summary>
		/// On startup a persistent transmitter resumes transfers by uid. Otherwise every uid and
		/// retry stamp on sessions and shadows is cleared so that everything stored becomes
		/// eligible again.
		/// </summary>
		private void continueTransmission_()
		{
			if (transmitter_.Persistant)
			{
				ResendPersistentEvents_();
                return;
			}
		    
            RemoveUidFromEvents_();

            RemoveUidFromShadows_();
		}

        /// <summary>
        /// This clears tag 2 on every stored session that still has a repository file. A failed
        /// read leaves everything unchanged.
        /// </summary>
        private void RemoveUidFromEvents_()
        {
            EventSession[] sessions = null;
            try
            {
                ICollection<EventRepositoryException> sessionErrors;
                lock (eventSessionLock_)
                    sessions = eventsRepository_.GetSortedSessions(out sessionErrors);
            }
            catch (Exception e)
            {
                this.tracer_.Error(e, "Failed to obtain the event sessions from the repository!");
            }

            if (sessions == null)
                return;

            foreach (EventSession session in sessions)
            {
                lock (this.eventSessionLock_)
                {
                    if (session.RepositoryFile != null)
                    {
                        if (!string.IsNullOrEmpty(session.RepositoryFile[2]))
                            session.RepositoryFile[2] = String.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// This clears tag 2 on every shadow. An exception from GetFileById here propagates to
        /// Init.
        /// </summary>
        private void RemoveUidFromShadows_()
        {
            ICollection<string> shadowsIds = null;

            try
            {
                shadowsIds = shadowRepos_.GetFileIds();
            }
            catch (Exception e)
            {
                this.tracer_.Error(e, "Failed To obtain shadow list");
            }

            if (shadowsIds == null)
                return;

            foreach (string id in shadowsIds)
            {
                IFileRepositoryFile file = shadowRepos_.GetFileById(id);
                if (!string.IsNullOrEmpty(file[2]))
                    file[2] = String.Empty;
            }
        }

		/// <summary>
		/// This gathers the uids of sessions and shadows that were mid-transfer, asks the
		/// transmitter to resume them, and then sends orphaned or unmarked shadows with no
		/// sessions.
		/// </summary>
		private void ResendPersistentEvents_()
		{
			var unsentShadows = new List<IFileRepositoryFile>();
			ICollection<string> sessionsUids = GetEventsInTransmission_(unsentShadows);
			ICollection<string> shadowUids = GetShadowsInTransmission_(unsentShadows);

			tracer_.Info("Trying to continue sending {0} events and {1} shadows",sessionsUids.Count, shadowUids.Count);
			transmitter_.SendPersistantEvents(sessionsUids, shadowUids);

			transmitter_.SendEvents(null, unsentShadows);
		}

		/// <summary>
		/// This returns the distinct non-date uids found on stored sessions, skipping empty tags
		/// and retry stamps. The unmarked shadows of each such session are added to unsentShadows
		/// so that they go out with the resumed transfer.
		/// </summary>
		private ICollection<string> GetEventsInTransmission_(List<IFileRepositoryFile> unsentShadows)
		{
			EventSession[] sessions;
			ICollection<EventRepositoryException> sessionErrors;
			var sessionsToRetransmit = new List<string>();
			try
			{
				lock (eventSessionLock_)
				{
					sessions = eventsRepository_.GetSortedSessions(out sessionErrors);
				}
			}
			catch (Exception e)
			{
				string eventRepositoryErrors = "Failed to obtain the event sessions from the repository!";
				tracer_.Error(e, eventRepositoryErrors);
				return sessionsToRetransmit;
			}

			if (sessionErrors.Count > 0)
			{
				string eventRepositoryErrors = CreateEventRepositoryErrors_(sessionErrors);
				tracer_.Error("Error occured while retreiving all sessions: {0}", eventRepositoryErrors);
			}

			if (sessions == null)
			{
				return sessionsToRetransmit;
			}

			foreach (EventSession session in sessions)
			{
				lock (eventSessionLock_)
				{
					//can happen in a very small window of retransmission and deletion
					if (session.RepositoryFile == null || !session.RepositoryFile.Exists)
						continue;

					string uid = session.RepositoryFile[2];
					if (string.IsNullOrEmpty(uid))
						continue;

					//Indicates a generated uid
					DateTime ts;
					if (DateTime.TryParse(uid, out ts))
						continue;

					// Sessions sharing a uid are resumed once, and only the first session's
					// shadows are collected.
					if (sessionsToRetransmit.Contains(uid))
						continue;

					sessionsToRetransmit.Add(uid);

					IEnumerable<IFileRepositoryFile> shadows = ObtainRelevantFiles_(session, false);
					if (shadows != null)
						unsentShadows.AddRange(shadows);
				}
			}
			return sessionsToRetransmit;
		}

		/// <summary>
		/// Shadows with a non-date uid are resumed by that uid, and those with a retry stamp are
		/// skipped. Unmarked shadows whose tag 0 session no longer exists are added to
		/// unsentShadows.
		/// </summary>
		private ICollection<string> GetShadowsInTransmission_(ICollection<IFileRepositoryFile> unsentShadows)
		{
			var shadowsToRetransmit = new List<string>();
			ICollection<string> ids = null;

			try
			{
				ids = shadowRepos_.GetFileIds();
			}
			catch (Exception e)
			{
				tracer_.Error(e, "Failed To obtain shadow list");
			}

			if (ids == null)
				return shadowsToRetransmit;

			foreach (string id in ids)
			{
				try
				{
					IFileRepositoryFile file = shadowRepos_.GetFileById(id);

					string uid = file[2];
					if (!string.IsNullOrEmpty(uid))
					{
						//If generated uid, this is the result of a delayed session - should not retransmit
						DateTime ts;
						if (DateTime.TryParse(uid, out ts))
							continue;

						if (!shadowsToRetransmit.Contains(uid))
							shadowsToRetransmit.Add(uid);

						continue;
					}

					string sesId = file[0];
					if (eventsRepository_.IsSessionExists(sesId))
						continue;

					//send shadows that do not have a parent logs session and never were sent
					unsentShadows.Add(file);
				}
				catch (Exception e)
				{
					tracer_.Error(e, "Cannot find shodow file, continuing...");
				}
			}

			return shadowsToRetransmit;
		}
		#endregion
		#endregion

        /// <summary>
        /// This carries one event from Dispatch to the handling thread, together with its resolved
        /// action, attachments, user, policy text and optional header. Id starts null and is set
        /// only when an error alert needs to refer to the event.
        /// </summary>
        protected class QueuedEvent : IDisposable
		{
			public QueuedEvent(Event eve, EventActions action, ICollection<RawBytes> eventData, string id, string user, string effectivePolicies, string slgHeader)
			{
				Event = eve;
				Id = id;
				Action = action;
				EventData = eventData;
				User = user;
				EffectivePolicies = effectivePolicies;
				SlgHeader = slgHeader;
			}

			public Event Event { get; set; }

			public ICollection<RawBytes> EventData { get; set; }

			public EventActions Action { get; set; }

			public string Id { get; set; }

			public string User { get; set; }

			public string EffectivePolicies { get; set; }

			public string SlgHeader { get; set; }

			/// <summary>
			/// DeleteFileOnDisposal is cleared before each RawBytes is disposed, so the caller's
			/// source files survive. The copies already live in the shadow repository.
			/// </summary>
			public void Dispose()
			{
				if (EventData == null) 
                    return;

                foreach (RawBytes bytes in EventData)
				{
					bytes.DeleteFileOnDisposal = false;
					bytes.Dispose();
				}
			}
		}

        /// <summary>
        /// This is a transmission queue entry. CheckFiles true means the session's shadows are
        /// looked up by session id at send time, and FilesList carries an explicit shadow list
        /// handed over with an online alert.
        /// </summary>
        private class QueuedEventSession
        {
            private readonly EventSession session_;
            private readonly IEnumerable<IFileRepositoryFile> filesList_;
            private readonly bool checkFiles_;

            public QueuedEventSession(EventSession session, IEnumerable<IFileRepositoryFile> filesList, bool checkForFiles)
            {
                session_ = session;
                filesList_ = filesList;
                checkFiles_ = checkForFiles;
            }

            /// <summary>
            /// Equality is by SessionId, and an entry also equals a bare EventSession with the same
            /// id. An entry with a null session equals nothing. This is what lets
            /// TreatWaitingEvents_ skip sessions already queued.
            /// </summary>
            public override bool Equals(object obj)
            {
                EventSession session = obj as EventSession;
                if (session != null)
                {
                    return
                        session_ != null && 
                        session_.SessionId.Equals( session.SessionId );
                }

                QueuedEventSession qes = obj as QueuedEventSession;
                if (qes != null)
                {
                    if (qes.Session == null || session_ == null)
                        return false;

                    return session_.SessionId.Equals(qes.Session.SessionId);
                }

                return false;
            }

            /// <summary>
            /// The hash follows SessionId so that it agrees with Equals for entries that have a
            /// session.
            /// </summary>
            public override int GetHashCode()
            {
                if (session_ != null)
                    return session_.SessionId.GetHashCode();

                return base.GetHashCode();
            }

            public IEnumerable<IFileRepositoryFile> FilesList
            {
                get { return filesList_; }
            }

            public EventSession Session
            {
                get { return session_; }
            }

            public bool CheckFiles
            {
                get { return checkFiles_; }
            }
        }
    }
}
