/*
 * Tracks the per-session client proxies that register with this agent and relays messages,
 * actions, configuration and object requests to one session or to all of them. Registered proxies
 * live in a map keyed by user session id and guarded by one lock. Broadcast methods copy the keys
 * under the lock and then call the per-session overloads outside it. A failing proxy call
 * unregisters that proxy, but only if the map still holds the same proxy id. Policy updates and
 * successful log dispatch push fresh configuration to every registered proxy. Protection, password
 * and volume operations go to the legacy helper set by Init.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
    /// <summary>
    /// Init must run before any method that uses legacyHelper_ (PerformOta, SuspendProtection,
    /// ResumeProtection, ValidateAdministrativeRights, ResetKeyboards, OpenEncryptedVolume), since
    /// those dereference it without a null check. SendLogs is the only one that checks for null.
    /// </summary>
    public class SecurityAgent : ISecurityAgent, IEndUserMessageHandler, ILegacyAgentInitializer
    {
        private readonly IReadOnlyPolicyRepository policyRepository_;
        private readonly Caltavex.Utils.Trace.Tracer tracer_;
        /// <summary>
        /// Maps each registered user session id to its proxy holder. Every read and write of the
        /// map happens under lock_. Calls to a proxy are made outside the lock.
        /// </summary>
        private readonly Dictionary<uint, MessageCenterProxyHolder> messageCenterProxyMap_;
        private readonly object lock_;
        private readonly IStateManager stateManager_;
        private readonly AdminMessageManager adminMessageManager_;
        
        /// <summary>
        /// Not readonly and not set in the constructor; the PolicyManager_ property fills it on
        /// first use.
        /// </summary>
        private IPublishedPolicyManager policyManager_;
        private readonly IEventsDispatcherControl eventDispatcher_;
        private readonly IUserManagementHelper userManager_;
        
        private ILegacyHelper legacyHelper_;
        private readonly Utils.Config.IConfiguration serviceConfig_;

        public SecurityAgent(Utils.Config.IConfiguration config)
        {
            policyRepository_ = Utils.DependencyInjection.DIUtils.GetComponent<IReadOnlyPolicyRepository>();
            // After each policy update, PostPolicyUpdated_ rebuilds the templates and pushes them
            // to every registered session.
            policyRepository_.PostPolicyUpdated += PostPolicyUpdated_;

            tracer_ = Utils.Trace.TracerFactory.GetTracer(typeof (SecurityAgent));
            messageCenterProxyMap_ = new Dictionary<uint, MessageCenterProxyHolder>();
            lock_ = new object();
            adminMessageManager_ = new AdminMessageManager(DisplayMessage, SendMessage, tracer_);
            stateManager_ = Utils.DependencyInjection.DIUtils.GetComponent<IStateManager>();
            
            eventDispatcher_ = Utils.DependencyInjection.DIUtils.GetComponent<IEventsDispatcherControl>();
            // After logs are sent successfully, the configuration is pushed again with null
            // templates (UpdateConfiguration(false)).
            eventDispatcher_.LogsSentSuccessfully += dispatcher_LogsSentSuccessfully_;
            userManager_ = Utils.DependencyInjection.DIUtils.GetComponent<IUserManagementHelper>();
            
            serviceConfig_ = config;
        }
         
        public void Init(ILegacyHelper legacyHelper)
        {
            legacyHelper_ = legacyHelper;
            
            // Needs legacyHelper_ set first, because InitProtectionStatus_ reads its backup
            // configuration from the helper.
            InitProtectionStatus_();
        }

        public MessageContext SendMessage(uint userSessionId, MessageContext msgContext)
        {
            tracer_.Info("SendMessage called for a specific user session");
            // Throws for an unregistered session before any proxy call is made. The holder is
            // looked up under the lock, but ShowMessage runs outside it, so a slow proxy does not
            // block other sessions.
            MessageCenterProxyHolder holder = GetProxyHolderForSession_(userSessionId);
            MessageContext resultContext;
            try
            {
                if (msgContext.ContainsKey(MessageContextItems.ParentWindowHandle_Int))
                {
                    tracer_.Debug("{{SendMessage}} parent window handle: {0}", msgContext[MessageContextItems.ParentWindowHandle_Int]);
                }
                else
                {
                    tracer_.Debug("{{SendMessage}} parent window handle is not specified.");
                }
                // IsLocked stays true only while the proxy call runs. The finally block resets it
                // on every path, including the failure path below.
                holder.IsLocked = true;
                resultContext = holder.MessageCenterProxy.ShowMessage(msgContext);
                holder.LastCommunicationTime = DateTime.Now;
            }
            catch (Exception e)
            {
                // Unregisters only if the map still holds this same proxy id. A newer proxy
                // registered for this session meanwhile is therefore kept. The original exception
                // is then wrapped and rethrown.
                UnRegisterFromServer(userSessionId, holder.ProxyId);
                throw Utils.Exceptions.SOperationAbortedException.WithFormat(e, Utils.Exceptions.Errors.ERROR_INTERNAL_SEND_MESSAGE_TO_MC_PROXY, "Failed to send message to message center proxy");
            }
            finally
            {
                holder.IsLocked = false;
            }
            return resultContext;
        }

        public MessageContext SendMessage(MessageContext msgContext)
        {
            tracer_.Info("SendMessage called for all users");
            List<uint> userSessionIds;
            lock (lock_)
            {
                // Copying the keys lets the broadcast run without holding the lock while proxies
                // are called.
                userSessionIds = new List<uint>(messageCenterProxyMap_.Keys);
            }

            // This may narrow the list to the single Windows session named in the context.
            AdjustSessions_(msgContext, userSessionIds);

            // Hands the per-session SendMessage overload to the synchronizer as the delegate it
            // calls for each session id.
            return
                new UserSessionSynchronizer<MessageContext, MessageContext>(SendMessage, tracer_).
                    SendRequestToUsers(userSessionIds, msgContext);
        }
         
        public void DisplayMessage(uint userSessionId, MessageContext msgContext)
        {
            MessageCenterProxyHolder holder = GetProxyHolderForSession_(userSessionId);
            try
            {
                holder.IsLocked = true;
                // Same locking, timestamp and unregister-on-failure pattern as the per-session
                // SendMessage, but there is no reply to return.
                holder.MessageCenterProxy.DisplayMessage(msgContext);
                holder.LastCommunicationTime = DateTime.Now;
            }
            catch (Exception e)
            {
                UnRegisterFromServer(userSessionId, holder.ProxyId);
                throw Utils.Exceptions.SOperationAbortedException.WithFormat(e, Utils.Exceptions.Errors.ERROR_INTERNAL_SEND_MESSAGE_TO_MC_PROXY, "Failed to display message to message center proxy");
            }
            finally
            {
                holder.IsLocked = false;
            }
        }

        public void DisplayMessage(MessageContext msgContext)
        {
            List<uint> userSessionIds;
            lock (lock_)
            {
                userSessionIds = new List<uint>(messageCenterProxyMap_.Keys);
            }

            // Example: registered sessions {1, 3} and a context naming Windows session 3 leave the
            // list as {3}. A context with no session id leaves {1, 3}.
            AdjustSessions_(msgContext, userSessionIds);

            foreach (uint userSessionId in userSessionIds)
            {
                try
                {
                    // A failure for one session is logged and does not stop delivery to the rest.
                    // The failing proxy has already been unregistered by the per-session overload.
                    DisplayMessage(userSessionId, msgContext);
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Failed to display message for session id {0}", userSessionId);
                }
            }
        }

        public void DisplayAdminMessage(AdminMessageTypes messageType, params object[] messageParameters)
        {
            // The admin message manager was built with this class's DisplayMessage and SendMessage
            // delegates, so admin messages go out through the same session routing.
            adminMessageManager_.DisplayAdminMessage(messageType, messageParameters);
        }

        public MessageContext SendAdminMessage(AdminMessageTypes messageType, params object[] messageParameters)
        {
            return adminMessageManager_.SendAdminMessage(messageType, messageParameters);
        }

        public void PerformAction(uint userSessionId, SimonUserActions actionType, object[] actionParameters)
        {
            MessageCenterProxyHolder holder = GetProxyHolderForSession_(userSessionId);
            try
            {
                holder.IsLocked = true;
                // On failure the proxy is unregistered and the exception is wrapped, as in
                // DisplayMessage.
                holder.MessageCenterProxy.PerformAction(actionType, actionParameters);
                holder.LastCommunicationTime = DateTime.Now;
            }
            catch (Exception e)
            {
                UnRegisterFromServer(userSessionId, holder.ProxyId);
                throw Utils.Exceptions.SOperationAbortedException.WithFormat(e, Utils.Exceptions.Errors.ERROR_INTERNAL_SEND_MESSAGE_TO_MC_PROXY, "Failed to perform action request to message center proxy");
            }
            finally
            {
                holder.IsLocked = false;
            }
        }

        public void PerformAction(SimonUserActions actionType, params object[] actionParameters)
        {
            List<uint> userSessionIds;
            lock (lock_)
            {
                // Unlike the message broadcasts, this does not call AdjustSessions_. The action
                // goes to every registered session whatever the parameters contain.
                userSessionIds = new List<uint>(messageCenterProxyMap_.Keys);
            }

            foreach (uint userSessionId in userSessionIds)
            {
                try
                {
                    PerformAction(userSessionId, actionType, actionParameters);
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Failed to perform action for session id {0}", userSessionId);
                }
            }
        }
        
        public Utils.SecuredObject GetUserSessionHostedObject(Utils.ReflectionUtils.TypeDetails type)
        {
            tracer_.Info("GetUserSessionHostedObject called for all users");
            List<uint> userSessionIds;
            lock (lock_)
            {
                // The keys are copied under the lock. Each session is then queried through the
                // per-session overload passed to the synchronizer.
                userSessionIds = new List<uint>(messageCenterProxyMap_.Keys);
            }

            return
                new UserSessionSynchronizer<Utils.SecuredObject, Utils.ReflectionUtils.TypeDetails>(GetUserSessionHostedObject, tracer_).
                    SendRequestToUsers(userSessionIds, type);
        }

        public Utils.SecuredObject GetUserSessionHostedObject(uint userSessionId, Utils.ReflectionUtils.TypeDetails type)
        {
            tracer_.Info("GetUserSessionHostedObject called for a specific user session");
            MessageCenterProxyHolder holder = GetProxyHolderForSession_(userSessionId);
            Utils.SecuredObject resultContext;
            try
            {
                holder.IsLocked = true;
                resultContext = holder.MessageCenterProxy.GetUserSessionHostedObject(type);
                holder.LastCommunicationTime = DateTime.Now;
            }
            catch (Exception e)
            {
                // Unlike the other per-session methods, this rethrows the original exception
                // unwrapped, after logging it and unregistering the proxy.
                tracer_.Error(e);
                UnRegisterFromServer(userSessionId, holder.ProxyId);
                throw;
            }
            finally
            {
                holder.IsLocked = false;
            }

            return resultContext;
        }
        
        /// <summary>
        /// Templates are built for each session from that session's user name. When
        /// updateTemplates is false, null is sent in place of templates.
        /// </summary>
        public void UpdateConfiguration(bool updateTemplates)
        {
            try
            {
                string config = null;
                uint[] keys;
                lock (lock_)
                {
                    // The keys are copied to an array because UpdateMessageCenterConfiguration_
                    // can remove a failing session from the map inside this loop. Iterating the
                    // live key collection would then throw.
                    keys = new uint[messageCenterProxyMap_.Count];
                    messageCenterProxyMap_.Keys.CopyTo(keys, 0);

                    foreach (uint key in keys)
                    {
                        // config is declared outside the loop. With updateTemplates false it stays
                        // null for every session. With true it is rebuilt from each session's own
                        // user name before that session's push.
                        if (updateTemplates)
                        {
                            config = GetMessageCenterTemplates_(messageCenterProxyMap_[key].UserName);
                        }
                        // This runs while lock_ is held, which is why the callee unregisters
                        // through the NoLock variant. An exception from template building escapes
                        // to the outer catch, which ends the loop for the sessions still left.
                        UpdateMessageCenterConfiguration_(key, messageCenterProxyMap_[key], config);
                    }
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e);
            }
        }

        public void RegisterInServer(uint userSessionId,
                                     ISecurityAgentClient proxy,
                                     string proxyId,
                                     string userSid,
                                     string userName)
        {
            lock (lock_)
            {
                MessageCenterProxyHolder holder = new MessageCenterProxyHolder(proxy, proxyId, userSid, userName);
                // A registration for a session id already in the map replaces the old holder,
                // whatever its proxy id.
                messageCenterProxyMap_[userSessionId] = holder;
                // The new proxy gets its templates immediately. If this push fails, the holder
                // just added is removed again, because its proxy id matches.
                UpdateMessageCenterConfiguration_(userSessionId, holder);
                tracer_.Info("SecurityAgentClient registered with session id {0}", userSessionId);
            }
        }

        public bool SendKeepAlive(uint userSessionId, string proxyId)
        {
            bool result;
            
            lock (lock_)
            {
                if (messageCenterProxyMap_.ContainsKey(userSessionId))
                {
                    // Returns true only when the session is registered under this exact proxy id.
                    // Only then is its communication time refreshed. A stale proxy for a reused
                    // session id gets false.
                    if (messageCenterProxyMap_[userSessionId].ProxyId == proxyId)
                    {
                        messageCenterProxyMap_[userSessionId].LastCommunicationTime = DateTime.Now;
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
            }
            
            return result;
        }
        
        public void UnRegisterFromServer(uint userSessionId, string proxyId)
        {
            lock (lock_)
            {
                // Unregistration requires the proxy id to match the stored one. A mismatch or an
                // unknown session is only logged as a warning.
                UnregisterFromServerNoLock_(userSessionId, proxyId);
            }
        }
         
        public bool PerformOta(string challenge, string response)
        {
            // Returns true only when the legacy helper reports Success. Any other error code
            // collapses to false.
            return legacyHelper_.PerformOTA(challenge, response) == SimonErrors.Success;
        }
        
        public AgentState GetConfiguration(uint userSessionId)
        {
            // The session id is not used; the state manager is always asked with true.
            return stateManager_.GetConfiguration(true);
        }

        public void UpdatePolicy(uint userSessionId)
        {
            tracer_.Info("SecurityAgent.UpdatePolicy(sessionID={0})", userSessionId);
            // The admin message is shown before the session check. An unknown session therefore
            // still sees the message, but no policy update starts.
            adminMessageManager_.DisplayAdminMessage(AdminMessageTypes.UpdatePolicy);
            // uint.MaxValue skips the session lookup, so the update starts without touching any
            // session's timestamp.
            if (userSessionId != uint.MaxValue)
            {
                lock (lock_)
                {
                    if (!messageCenterProxyMap_.ContainsKey(userSessionId))
                    {
                        return;
                    }
                    messageCenterProxyMap_[userSessionId].LastCommunicationTime = DateTime.Now;
                }
            }
            // Passes false here, while ForceUpdatePolicy passes true.
            PolicyManager_.BeginUpdatePolicy(false);
        }

        public void ForceUpdatePolicy()
        {
            tracer_.Info("SecurityAgent.ForceUpdatePolicy()");
            adminMessageManager_.DisplayAdminMessage(AdminMessageTypes.UpdatePolicy);
            PolicyManager_.BeginUpdatePolicy(true);
        }

        public SecurityAgentErrors SuspendProtection(uint userSessionId,
                                                     string password,
                                                     bool administratorSuspend,
                                                     out long duration)
        {
            // The legacy helper's error code is cast straight to SecurityAgentErrors. Both must
            // use the same numbering for this comparison to hold.
            SecurityAgentErrors retVal = (SecurityAgentErrors)legacyHelper_.SuspendProtection(password, administratorSuspend, out duration);

            if (retVal != SecurityAgentErrors.SYSTEM_OK)
            {
                return retVal;
            }

            try
            {
                // This is reached only after the legacy helper succeeded, and it uses the duration
                // that call produced. If the state manager throws, the legacy suspension has
                // already been done, yet the caller receives ERROR_GENERIC.
                stateManager_.SuspendAgent(duration);
                
                return SecurityAgentErrors.SYSTEM_OK;
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Error while suspending agent");
                
                return SecurityAgentErrors.ERROR_GENERIC;
            }
        }
        
        public SecurityAgentErrors ResumeProtection(uint userSessionId)
        {
            SecurityAgentErrors retVal = (SecurityAgentErrors)legacyHelper_.ResumeProtection();

            if (retVal != SecurityAgentErrors.SYSTEM_OK)
            {
                return retVal;
            }

            try
            {
                // As with suspend, the state manager is updated only after the legacy resume
                // reports SYSTEM_OK.
                stateManager_.ResumeAgent();
                
                return SecurityAgentErrors.SYSTEM_OK;
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Error while resuming agent");
                
                return SecurityAgentErrors.ERROR_GENERIC;
            }
        }

        public void SendLogs(uint userSessionId)
        {
            // Sends the pending events first. Their successful dispatch fires
            // LogsSentSuccessfully, which pushes configuration with null templates.
            eventDispatcher_.SendEvents();
            if (legacyHelper_ != null)
                legacyHelper_.SendLogs();
        }
        
        public SecurityAgentErrors ValidateAdministrativeRights(uint userSessionId, string password)
        {
            return (SecurityAgentErrors)legacyHelper_.VerifyAdminPassword(password);
        }

        public SecurityAgentErrors ResetKeyboards(uint userSessionId, string password)
        {
            return (SecurityAgentErrors)legacyHelper_.ResetKeyboards(password);
        }

        public bool OpenEncryptedVolume(string volumePath, string password, uint sessionId, uint threadId, out long errorCode)
        {
            return legacyHelper_.OpenEncryptedVolume(volumePath, password, sessionId, threadId, out errorCode);
        }

        /// <summary>
        /// This method is for handling user name change - we update the agent's user name according to the new value (if this session is the active one)
        /// </summary>
        /// <param name="userSessionId">the session ID of the user interface that sent this command</param>
        /// <param name="userName">the new user name, or null in case it needs to be resolved</param>
        public void UpdateUserName(uint userSessionId, string userName)
        {
            MessageCenterProxyHolder proxyHolder;
            lock (lock_)
            {
                if (!messageCenterProxyMap_.TryGetValue(userSessionId, out proxyHolder))
                {
                    tracer_.Error("Got UpdateUserName command from an unknown session ID");
                    return;
                }

                // The update applies only when the session's user SID equals the active
                // credentials' SID. A session belonging to another logged-on user is not updated.
                if (userManager_.Credentials.UserNameSID == proxyHolder.UserSid)
                {
                    string newUserName = userManager_.Credentials.UserName;

                    // A non-empty name from the caller overrides the name from the credentials. A
                    // null or empty name keeps the credentials' name.
                    if (!String.IsNullOrEmpty(userName))
                        newUserName = userName;

                    // Example: if the configuration's UserName is already "alice" and newUserName
                    // is "alice", the method returns without touching the policy manager.
                    if (serviceConfig_.HasItem("UserName") &&
                        Convert.ToString(serviceConfig_["UserName"]) == newUserName)
                    {
                        return; // user name update isn't needed
                    }

                    tracer_.Info("Updating current user name to {0}", newUserName);
                    PolicyManager_.SetCurrentUser(newUserName, userManager_.Credentials.UserNameSID);
                }
                else if (!String.IsNullOrEmpty(userManager_.Credentials.UserNameSID))
                {
                    tracer_.Info("Skipping user name update of session {0} to '{1}' because the associated session's user id {2} does not match the active user id {3}.",
                                 userSessionId, userName, proxyHolder.UserSid, userManager_.Credentials.UserNameSID);
                }
            }
        }

        IPublishedPolicyManager PolicyManager_
        {
            // Resolved from the dependency container on first access and cached in policyManager_
            // for later calls.
            get { return policyManager_ ?? (policyManager_ = Utils.DependencyInjection.DIUtils.GetComponent<IPublishedPolicyManager>()); }
        }

        /// <summary>
        /// Set the stateManager agent state according to the backup configuration
        /// </summary>
        private void InitProtectionStatus_()
        {
            // In dev mode the backup configuration is not read, and the state manager keeps its
            // initial state.
            if (Common.Agent.AgentEnvironmentUtils.DevMode)
                return;

            Utils.Config.IConfiguration config;
            legacyHelper_.GetInfo(out config);
            if (config.HasItem(Caltavex.Common.InspectorEntities.SecurityAgentConfigKeys.ProtectionStatus.ToString()))
            {
                // The stored value must unbox to ProtectionStatus, or the cast throws.
                var status = (Common.InspectorEntities.ProtectionStatus) config[Caltavex.Common.InspectorEntities.SecurityAgentConfigKeys.ProtectionStatus.ToString()];
                if (status == Common.InspectorEntities.ProtectionStatus.Suspended)
                {
                    // A suspended status with no SuspensionLeft entry, or a null one, does not
                    // suspend the agent. The (long) cast needs a boxed long.
                    if (config.HasItem(Caltavex.Common.InspectorEntities.SecurityAgentConfigKeys.SuspensionLeft.ToString()) &&
                        (config[Caltavex.Common.InspectorEntities.SecurityAgentConfigKeys.SuspensionLeft.ToString()] != null))
                    {
                        stateManager_.SuspendAgent((long) config[Caltavex.Common.InspectorEntities.SecurityAgentConfigKeys.SuspensionLeft.ToString()]);
                    }
                }
            }
        }

        private MessageCenterProxyHolder GetProxyHolderForSession_(uint userSessionId)
        {
            MessageCenterProxyHolder holder;
            lock (lock_)
            {
                if (!messageCenterProxyMap_.TryGetValue(userSessionId, out holder))
                {
                    // Every per-session method relies on this throw to reject sessions that are
                    // not registered, before any IsLocked change or proxy call.
                    throw new Utils.Exceptions.SOperationAbortedException(Utils.Exceptions.Errors.ERROR_INTERNAL_UNKNOWN_USER_SESSION, "user session id: {0}", userSessionId);
                }
            }
            return holder;
        }

        /// <summary>
        /// Callers must already hold lock_. It is used directly from
        /// UpdateMessageCenterConfiguration_, which runs inside the locked blocks of
        /// RegisterInServer and UpdateConfiguration.
        /// </summary>
        private void UnregisterFromServerNoLock_(uint userSessionId, string proxyId)
        {
            if (messageCenterProxyMap_.ContainsKey(userSessionId))
            {
                // Comparing proxy ids keeps a late unregister from an old proxy from removing a
                // newer registration for the same session id.
                if (messageCenterProxyMap_[userSessionId].ProxyId == proxyId)
                {
                    messageCenterProxyMap_.Remove(userSessionId);
                    tracer_.Info("SecurityAgentClient unregistered with session id {0}", userSessionId);
                }
                else
                {
                    tracer_.Warning("SecurityAgentClient (session id {0}) did not unregister. Proxy Id {1}, differs from {2}",
                                    userSessionId, messageCenterProxyMap_[userSessionId].ProxyId, proxyId);
                }
            }
            else
            {
                tracer_.Warning("SecurityAgentClient (session id {0}) did not unregister. Session does not exist.", userSessionId);
            }
        }

        private void PostPolicyUpdated_()
        {
            UpdateConfiguration(true);
        }

        private void dispatcher_LogsSentSuccessfully_()
        {
            UpdateConfiguration(false);
        }
        
        private string GetMessageCenterTemplates_(string userName)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("<{0}>\n", WindowTemplate.Xml.WindowTemplates);
            Dictionary<string, DefItem> templates = new Dictionary<string, DefItem>();
            // The user-specific layouts are added before the shared ones, and later additions skip
            // ids already present. Example: the user has layout A and shared storage has A and B.
            // The result is the user's A plus the shared B.
            AddEndUserLayoutsDefItems_(templates, StorageType.Specific, userName);
            AddEndUserLayoutsDefItems_(templates, StorageType.Shared, null);

            foreach (DefItem template in templates.Values)
            {
                Common.Messaging.MessageCenterLayout layout = new Common.Messaging.MessageCenterLayout(template);
                // Only layouts whose IsMessageShown returns true are written between the opening
                // and closing elements. The rest are logged and left out.
                if (layout.IsMessageShown())
                {
                    builder.AppendFormat("{0}\n", template.PublicInfo);
                }
                else
                {
                    tracer_.Warning("Template {0} not sent to UI", template.Name);
                }
            }

            builder.AppendFormat("</{0}>\n", WindowTemplate.Xml.WindowTemplates);
            return builder.ToString();
        }

        private void AddEndUserLayoutsDefItems_(Dictionary<string, DefItem> templates, StorageType storageType, string principal)
        {
            List<object> eumIds = new List<object>();
            // Layout ids are gathered from the inline definitions of every definition-related
            // feature. The list can hold duplicates; they are removed later by template id.
            foreach (var featureName in SecurityFeatures.GetAllDefinitionRelatedFeatures())
            {
                GetLayoutIdsForFeature_(storageType, principal, eumIds, featureName);
            }

            // A null result adds nothing. Duplicate template ids keep the first item seen.
            IList<DefItem> defItems = policyRepository_.GetDefItems(storageType, principal, ReservedDefinitions.EndUserMessagesLayouts, eumIds);
            if (defItems == null)
                return;
            foreach (DefItem defItem in defItems)
            {
                WindowTemplate template = new WindowTemplate(defItem.PublicInfo);
                if (!templates.ContainsKey(template.Id))
                {
                    templates.Add(template.Id, defItem);
                }
            }
        }

        private void GetLayoutIdsForFeature_(StorageType storageType, string principal, List<object> eumIds, string featureName)
        {
            IList<DlpPolicy> policies = policyRepository_.GetPolicies(storageType, principal, featureName, true);
            foreach (DlpPolicy policy in policies)
            {
                // Policies with no body for this feature, or with no inline definitions,
                // contribute no layout ids.
                BasePolicyBody body = policy.GetBody(featureName);
                if (body == null)
                {
                    tracer_.Warning("Policy {0} doesn't have body for {1} - skipping", policy.Name, featureName);
                    continue;
                }

                if (body.InlineDefinitions.Count == 0)
                {
                    tracer_.Info("Policy {0} doesn't have inline defs - skipping", policy.Name);
                    continue;
                }

                tracer_.Info("Policy {0} has inline definitions - read the EUM directly", policy.Name);
                GetInlineLayoutIds_(eumIds, body);
            }
        }

        private static void GetInlineLayoutIds_(ICollection<object> eumIds, BasePolicyBody body)
        {
            foreach (PolicyDefinition def in body.InlineDefinitions)
            {
                // Only the first inline definition whose id converts to the reserved
                // end-user-message layouts value is read. Its added items supply the ids, and the
                // method returns right after it.
                if ((ulong) ReservedDefinitions.EndUserMessagesLayouts == Convert.ToUInt64(def.Id))
                {
                    foreach (DefItem defItem in def.ModificationsDescriptor.AddedItems)
                    {
                        eumIds.Add(defItem.Id);
                    }
                    return;
                }
            }
        }

        private void UpdateMessageCenterConfiguration_(uint userSessionId, MessageCenterProxyHolder proxyHolder, string config)
        {
            tracer_.Debug("Message center config:\n {0}", config);
            try
            {
                // Called with lock_ held. A proxy failure is logged and the proxy is removed from
                // the map, but the exception is not rethrown, so callers carry on.
                proxyHolder.IsLocked = true;
                proxyHolder.MessageCenterProxy.ConfigurationUpdated(config);
                proxyHolder.LastCommunicationTime = DateTime.Now;
            }
            catch (Exception e)
            {
                UnregisterFromServerNoLock_(userSessionId, proxyHolder.ProxyId);
                tracer_.Error(e, "Failed to initialize message center proxy.");
            }
            finally
            {
                proxyHolder.IsLocked = false;
            }
        }

        private void UpdateMessageCenterConfiguration_(uint userSessionId, MessageCenterProxyHolder proxyHolder)
        {
            // Builds the templates from the holder's own user name; used when a proxy first
            // registers.
            UpdateMessageCenterConfiguration_(userSessionId, proxyHolder, GetMessageCenterTemplates_(proxyHolder.UserName));
        }

        private static void AdjustSessions_(MessageContext msgContext, ICollection<uint> sessionsIds)
        {
            // A missing id is treated like zero, so a context without a Windows session id goes to
            // every registered session.
            uint sessionId = 0;
            if (msgContext.ContainsKey(MessageContextItems.WindowsSessionId_Uint))
            {
                sessionId = Convert.ToUInt32(msgContext[MessageContextItems.WindowsSessionId_Uint]);
            }

            // Example: a context with Windows session 5 turns the list into {5}. The call is then
            // made for session 5 even if it is not registered, and the per-session lookup throws.
            if (sessionId > 0)
            {
                // Remove all session id to send the message only once
                sessionsIds.Clear();
                sessionsIds.Add(sessionId);
                return;
            }

            // For zero or missing ids, the list is left unchanged and any zero-valued entry is
            // taken out of the context before it is sent.
            msgContext.Remove(MessageContextItems.WindowsSessionId_Uint);
        }
    }
}
