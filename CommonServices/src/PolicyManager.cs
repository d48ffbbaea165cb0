/*
 * Drives periodic policy refresh. The constructor ties the refresh timer to the configured
 * interval and repeats that setup on every configuration change. Init must then build the data
 * tunnel client and the policy updater, because BeginUpdatePolicy does nothing while no updater
 * exists. Each update that is begun is kept as a session under lock_ until the updater reports an
 * outcome. On completion the stored policies are announced and an event is dispatched; on failure
 * the timer moves between the retry and refresh intervals. A change of logged-on user aborts all
 * sessions, stores the new user and starts a new update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using Caltavex.Common.Events;
using Caltavex.Common.Policy;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.Crypto;
using Caltavex.Utils.DataTunnel;
using Caltavex.Utils.DB;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Proxy;
using Caltavex.Utils.Scheduler;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    public class PolicyManager : IPublishedPolicyManager
    {
        public const string CLUSTER_IDENTIFIER_KEY = "clusterIdentifier";        

		/// <summary>
		/// Folder names are combined with the application base directory. The timeout of 120000
		/// milliseconds (two minutes) is passed to the HTTP provider.
		/// </summary>
		public static class DataTunnelConsts
		{
			public const string EventsTempFolderName = "dt\\ev_temp";
			public const string EventsLargeFilesFolderName = "dt\\ev_large";
			public const string PoliciesTempFolderName = "dt\\pl_temp";
			public const string PoliciesLargeFilesFolderName = "dt\\pl_large";

			public const int RequestTimeoutMilliseconds = 120000; 
		}

		/// <summary>
		/// Bounds that ApplyConfiguration_ clamps the configured refresh interval to; anything
		/// shorter than five minutes becomes five minutes.
		/// </summary>
		private static readonly TimeSpan MINIMUM_TIME_SPAN = TimeSpan.FromMinutes(5);

        private static readonly TimeSpan MAX_TIME_SPAN = new TimeSpan(42949672940000);

		private readonly Tracer tracer_;
		private readonly IReadWritePolicyRepository policyDataSource_;
		private readonly IDataRepository dataRepository_;

		private IPolicyUpdater policyUpdater_;

		private readonly IConfiguration config_;
		private readonly Dictionary<string, PolicyUpdaterSessionContext> sessions_;
		private readonly Object lock_;

		private readonly Timer timer_;
        private readonly IUserManagementHelper userManagementHelper_;
        private IEventsDispatcher eventDispatcher_;
		private readonly AgentConfigurationExporter configExporter_;

        private DataTunnelClientManager datatunnelClientManager_;
		/// <summary>
		/// True while the timer runs at the refresh interval rather than the retry interval;
		/// SetTimerInterval_ uses it to skip re-arming when the mode is unchanged.
		/// </summary>
		private bool isNormalInterval_;

		/// <summary>
		/// The parameterless-state Timer is created unarmed and ApplyConfiguration_ arms it. A tick
		/// can therefore arrive before Init, and BeginUpdatePolicy then only logs a warning.
		/// </summary>
		public PolicyManager(IConfiguration config)
		{
			lock_ = new Object();
			isNormalInterval_ = true;
			tracer_ = TracerFactory.GetTracer(typeof(PoliciesManager));
			policyDataSource_ = DIUtils.GetComponent<IReadWritePolicyRepository>();
			dataRepository_ = DIUtils.GetComponent<IDataRepository>();
			config_ = config;
			sessions_ = new Dictionary<string, PolicyUpdaterSessionContext>();
            userManagementHelper_ = DIUtils.GetComponent<IUserManagementHelper>();
            userManagementHelper_.CurrentUserChanged += SetCurrentUser;
			timer_ = new Timer(timer_CallBack_);
			ApplyConfiguration_();
			config_.OnConfigurationChange += ApplyConfiguration_;
			configExporter_ = new AgentConfigurationExporter(config_);
		}

        public void Init(HandleDefinitionsDispatcherUrls handleDefinitionsDispatcherURLs, string[] features)
		{
			// The tunnel client is created and started before the updater, which receives it.
			// Tampering reports from it become local events through
			// CertificateStoreTamperedDelegate_.
			datatunnelClientManager_ = CreatePolicyDataTunnelClientManager(tracer_, CertificateStoreTamperedDelegate_, config_);
			datatunnelClientManager_.Init();

            policyUpdater_ = new PolicyUpdater(tracer_.Clone(typeof(PolicyUpdater).Name), config_, dataRepository_, datatunnelClientManager_, policyDataSource_, handleDefinitionsDispatcherURLs, features);
			policyUpdater_.UpdateCompleted += UpdateCompleted_;
			policyUpdater_.UpdateFailed += UpdateFailed_;
		}
		
		/// <summary>
		/// Reads the user name, id and token from configuration at call time, so the update runs
		/// for the user SetCurrentUser last stored. Adding under lock_ keeps SetCurrentUser from
		/// clearing the list mid-add. Add throws if the session id is already present.
		/// </summary>
		public void BeginUpdatePolicy(bool purgeStoredData)
		{
            tracer_.Info("BeginUpdatePolicy called with Purge = {0}", purgeStoredData);
			if (policyUpdater_ == null)
			{
				tracer_.Warning("BeginUpdatePolicy did not perform any action because no Policy Updater was provided");
				return;
			}
           
			lock (lock_)
			{
                var sessionContext = policyUpdater_.BeginUpdatePolicy(config_["UserName"] as string, config_["UserId"] as string, config_["UserToken"] as string, purgeStoredData);
				sessions_.Add(sessionContext.SessionId, sessionContext);
                
				tracer_.Info("The request to begin policy update was handled - started a session");
			}
		}

		/// <summary>
		/// The comparison runs twice. The first run, without the lock, is a cheap exit; the second
		/// runs under lock_ because another thread may have applied the same change in between.
		/// Only a confirmed change aborts and drops every session, informs the data source and
		/// writes the new name and id under the configuration's modification lock. An empty new
		/// name still clears state, but it starts no update.
		/// </summary>
		public void SetCurrentUser(string currentUserName, string currentUserSid)
		{
			tracer_.Info("Applying user {0} with ID {1}", currentUserName, currentUserSid);

			bool userChanged;
			CheckUserChange_(currentUserName, currentUserSid, out userChanged);
			if (!userChanged)
				return;

			tracer_.Info("Detected that the logged on user was changed - checking again protected");
			lock (lock_)
			{
				CheckUserChange_(currentUserName, currentUserSid, out userChanged);
				if (!userChanged)
					return;
				tracer_.Info("Verified that the logged on user was changed - aborting policy update sessions and clearing all sessions");
				foreach (var session in sessions_.Values)
					policyUpdater_.Abort(session);
				sessions_.Clear();
				tracer_.Info("Notifying the local Data Source that the current user was changed");
				policyDataSource_.SetCurrentUser(currentUserSid, currentUserName);
				tracer_.Info("Applying new user details to service config");
                config_.AcquireModificationLock();
				config_["UserName"] = currentUserName;
				config_["UserId"] = currentUserSid;
                config_.ReleaseModificationLock();
			}
			// This runs outside lock_ and after configuration holds the new user, so both the
			// notification and the new update see that user.
			tracer_.Info("Calling the data source in order for it to call policy updated event");
			policyDataSource_.CallPolicyUpdated();
            if (!string.IsNullOrEmpty(currentUserName))
            {
                BeginUpdatePolicy(false);
            }
		}
		
		/// <summary>
		/// Resolved from the container on first use and cached after that.
		/// </summary>
		private IEventsDispatcher EventDispatcher_
		{
            get { return eventDispatcher_ ?? (eventDispatcher_ = DIUtils.GetComponent<IEventsDispatcher>()); }
		}

        /// <summary>
        /// Either field differing sets userChanged, and the comparison is case-sensitive. Example:
        /// with no stored UserId, Convert.ToString yields an empty string. string.Compare of that
        /// against a null current SID is nonzero, so it counts as a change.
        /// </summary>
        private void CheckUserChange_(string currentUserName, string currentUserSid, out bool userChanged)
		{
			userChanged = false;

			var configUserSid = Convert.ToString(config_["UserId"]);
			userChanged |= (string.Compare(configUserSid, currentUserSid) != 0);

			var configUserName = Convert.ToString(config_["UserName"]);
			userChanged |= (string.Compare(configUserName, currentUserName) != 0);

			if (!userChanged)
				tracer_.Info("User details are the same - no action is taken.");
		}

		/// <summary>
		/// Nothing is dispatched when no bodies were updated. Otherwise proxy credentials are
		/// reapplied from configuration before the event goes out. The event carries the bit mask
		/// of updated parts and the effective and machine policy strings.
		/// </summary>
		private void SendPolicyUpdatedEvent_(ICollection<string> updatedBodies)
		{
			var effectivePolicies = AgentUtils.GetEffectivePoliciesString(policyDataSource_, Convert.ToString(config_["UserName"]));

			if ((updatedBodies == null) || (updatedBodies.Count <= 0))
                return;
            
            ConfigureProxy_(config_);
		    var evt = new Event(Event.Ids.PolicyUpdated, Event.Scopes.AccessPoint);
            evt[Event.Attributes.PolicyBodies] = Convert.ToString(UpdatedApplicationFeatures_(updatedBodies));
            evt[Event.Attributes.EffectivePolicies] = effectivePolicies;
            evt[Event.Attributes.MachinePolicies] = AgentUtils.GetMachinePoliciesString(policyDataSource_);
            tracer_.Info(string.Format("Effective policies: {0}", effectivePolicies));
        						
			EventDispatcher_.Dispatch(evt);
		}
        
        /// <summary>
        /// Credentials are cleared first, so a missing, empty or unparsable proxy setting leaves
        /// none from an earlier call in place.
        /// </summary>
        public void ConfigureProxy_(IConfiguration config)
        {
            WebRequest.DefaultWebProxy.Credentials = null;
            
            var item = SettingsPolicyProperties.Connection.ClientProxyConfiguration.ToString();
            
            if (!config.HasItem(item)) 
                return;
            
            var proxyConfigStr = Convert.ToString(config[item]);

			if (string.IsNullOrEmpty(proxyConfigStr))
                return;
            
            tracer_.Info("Setting proxy configuration");
            tracer_.Debug("Proxy configuration received");

            IProxyConfiguration proxyConfig = ProxyUtils.ParseConfiguration(proxyConfigStr);
            if (proxyConfig == null)
            {
                tracer_.Warning("No proxy configuration object returned");
                return;
            }
            WebRequest.DefaultWebProxy.Credentials = proxyConfig.GetCredential();            
        }
        
		/// <summary>
		/// ORs the flag of each known body name and ignores unknown names. Example: the protector
		/// and discovery names yield FileProtectionPart | DiscoveryPart, and an empty collection
		/// yields 0.
		/// </summary>
		private static int UpdatedApplicationFeatures_(ICollection<string> updatedBodies)
		{
			if ((updatedBodies == null) || (updatedBodies.Count == 0)) return 0;
			var updatedApplicationParts = 0;
			foreach (var updatedBody in updatedBodies)
                switch (updatedBody)
                {
                    case "$$$protector": updatedApplicationParts |= (int) Event.PolicyBodies.FileProtectionPart; break;
                    case "$$$encryptor": updatedApplicationParts |= (int) Event.PolicyBodies.EncryptionPart; break;
                    case "$$$inspector": updatedApplicationParts |= (int) Event.PolicyBodies.InspectionPart; break;
                    case "$$$discovery": updatedApplicationParts |= (int)Event.PolicyBodies.DiscoveryPart; break;
                }
			return updatedApplicationParts;
		}

        private void UpdateTimer_(TimeSpan newTime)
		{				
			timer_.Change(newTime,newTime);
		}
		
		/// <summary>
		/// Re-arms the timer only on a switch between refresh and retry mode, so repeated retries
		/// keep the running countdown. The value is read as ticks and is not clamped here.
		/// </summary>
		private void SetTimerInterval_(string configItem, bool normalInterval)
		{
			if (isNormalInterval_ == normalInterval) return;

			isNormalInterval_ = normalInterval;
			var newTime = new TimeSpan((long)config_[configItem]);
			tracer_.Info("Change update policy interval to {0} minutes", newTime.TotalMinutes.ToString());
			UpdateTimer_(newTime);
		}

		private void UpdateFailed_(bool retryUpdate)
		{
			// A retry switches the timer to the retry interval. When no retry is wanted, the timer
			// goes back to the refresh interval.
			SetTimerInterval_((retryUpdate ? SettingsPolicyProperties.Policy.PolicyRefreshRetryInterval : SettingsPolicyProperties.Policy.PolicyRefreshInterval).ToString(), !retryUpdate);
		}

		/// <summary>
		/// The session is removed first. Then the data source raises its own notification and the
		/// event is sent. Last, the timer returns to the refresh interval in case a failure had
		/// switched it to retry.
		/// </summary>
		private void UpdateCompleted_(PolicyUpdaterSessionContext sessionContext, ICollection<string> updatedBodies)
		{
			tracer_.Info("Update was completed - policies are stored in the Data source");
			lock(lock_)
			{
				tracer_.Info("Clearing the completed policy update session from the session list");
				sessions_.Remove(sessionContext.SessionId);
			}

			if (sessionContext.PurgeStoredData)
			{
				tracer_.Info("Completed recovery attempt from invalid stored data");			
			}

			tracer_.Info("Calling the data source in order for it to call policy updated event");
			policyDataSource_.CallPolicyUpdated();
			SendPolicyUpdatedEvent_(updatedBodies);
			SetTimerInterval_(SettingsPolicyProperties.Policy.PolicyRefreshInterval.ToString(), true);
		}

		private void timer_CallBack_(object obj)
		{
			tracer_.Info("Beginning scheduled policy update");
			BeginUpdatePolicy(false);
		}
		
		/// <summary>
		/// Runs at construction and on each configuration change. The interval is stored in ticks,
		/// and a missing entry disables the timer. Example: 600000000 ticks is one minute, which is
		/// below the minimum, so due time and period both become five minutes. Each call restarts
		/// the countdown.
		/// </summary>
		private void ApplyConfiguration_()
		{
			if (config_.HasItem(SettingsPolicyProperties.Policy.PolicyRefreshInterval.ToString()))
			{
				var newTime = new TimeSpan((long)config_[SettingsPolicyProperties.Policy.PolicyRefreshInterval.ToString()]);

				if (TimeSpan.Compare(MINIMUM_TIME_SPAN, newTime) > 0)
				{
					newTime = MINIMUM_TIME_SPAN;
					tracer_.Warning("Policy refresh interval {0} is too short - applying the minimal interval", newTime.ToString());
				}
				else if (TimeSpan.Compare(newTime, MAX_TIME_SPAN) > 0)
				{
					newTime = MAX_TIME_SPAN;
					tracer_.Warning("Policy refresh interval {0} is too long - applying the maximal interval", newTime.ToString());
				}

				timer_.Change(newTime, newTime);
			}
			else
			{
				timer_.Change(Timeout.Infinite, Timeout.Infinite);
			}
		}

		/// <summary>
		/// Resolves the dispatcher on every call instead of using EventDispatcher_. The event sends
		/// only whether a certificate was added.
		/// </summary>
		private static void CertificateStoreTamperedDelegate_(bool certificateAdded)
		{
			var evt = new Event(Event.Ids.CertificateStoreTamperingDetected, Event.Scopes.LocalAccessPoint);
			evt[Event.Attributes.CertificateStoreTamperingCertificateAdded] = certificateAdded.ToString();
			DIUtils.GetComponent<IEventsDispatcher>().Dispatch(evt);
		}

		/// <summary>
		/// Temporary and large policy payloads go to separate folders under the application base,
		/// and the client gets its own cloned tracer.
		/// </summary>
		public static DataTunnelClientManager CreatePolicyDataTunnelClientManager(Tracer tracer, CertificateStoreTamperedDelegate tamperedCallback, IConfiguration serviceConfig)
		{
			var appDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

			var rawTempRepository = new RawBytesFSRepository(Path.Combine(appDir, DataTunnelConsts.PoliciesTempFolderName));
			var rawLargeRepository = new RawBytesFSRepository(Path.Combine(appDir, DataTunnelConsts.PoliciesLargeFilesFolderName));

			var httpProvider = new HttpProvider(DataTunnelConsts.RequestTimeoutMilliseconds);

			return new DataTunnelClientManager(rawTempRepository, rawLargeRepository, httpProvider, serviceConfig, tracer.Clone("PolicyDataTunnelClient")) { CertificateStoreTamperedCallback = tamperedCallback };
		}

		/// <summary>
		/// Each step has its own try block, so a failure stopping the tunnel client still lets the
		/// exporter be disposed. Errors are logged and not rethrown.
		/// </summary>
		public void Stop()
		{
			try
			{
				datatunnelClientManager_.Stop();
			}
			catch (Exception ex)
			{
				tracer_.Error(ex, "Failed to stop data tunnel client manager.");
			}
			try
			{
				configExporter_.Dispose();
			}
			catch (Exception ex)
			{
				tracer_.Error(ex, "Failed to stop configuration exporter.");
			}
		}
	}
}
