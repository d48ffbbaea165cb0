/*
 * Reads DLP policies and policy definitions straight from the database for an agent, and keeps the
 * related caches current from broadcast messages. The constructor builds a caching domain-object
 * resolver and a database policy data source and opens a broadcast client. It then hands those
 * objects, a cache invalidator and a publish chain provider to the static PolicyRequestHandler as
 * its configuration. Policy reads go through PolicyRequestHandler.GetPolicyData, while definition
 * reads call the data source directly. Broadcast messages become invalidations on the shared
 * invalidator, and updates from PolicyRequestHandler or from some messages are passed on through
 * PolicyUpdated and then PostPolicyUpdated.
 */
using System;
using System.Collections.Generic;

using Caltavex.Common;
using Caltavex.Common.Domain;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Utils.Broadcast;
using Caltavex.Utils.Config;
using Caltavex.Utils.DB;
using Caltavex.Utils.Files;
using Caltavex.Utils.Remoting;
using Caltavex.Utils.Trace;

using PolicyUpdatedEventArgs=Caltavex.PolicyRequestHandler.PolicyUpdatedEventArgs;

namespace Caltavex {

  public class DirectDBPolicyReader : IReadOnlyPolicyRepository, IDisposable {

    /// <summary>
    /// Together with agentType_, passed unchanged to PolicyRequestHandler.GetPolicyData on every
    /// GetPolicies call.
    /// </summary>
    private readonly AgentVersion agentVersion_;
    private readonly AgentTypes agentType_;
    private readonly Tracer tracer_;

    private MessageBroadcasterClient broadcastClient_;
    /// <summary>
    /// Created in ConfigurePolicyRequestHandler_ and put into PolicyRequestHandler's configuration,
    /// so invalidations fired here from broadcast messages reach the handler.
    /// </summary>
    private ExplicitCacheInvalidator cacheInvalidator_;
    /// <summary>
    /// Also given to PolicyRequestHandler; its caches are cleared when a domainSyncDone message
    /// arrives.
    /// </summary>
    private readonly CachingDomainObjectResolver domainObjectResolver_;
    private readonly DBPolicyDataSource policyDataSource_;
    private readonly string machineName_;

    public event EventHandler<PolicyUpdatedEventArgs> PolicyUpdated;
    public event Utils.ActionHandler PostPolicyUpdated;

    #region Init

    /// <summary>
    /// The order of steps matters: the resolver and the policy data source must exist before
    /// ConfigurePolicyRequestHandler_ runs, because it places both into the handler's
    /// configuration. A null tracer fails at once, since Clone is called on it.
    /// </summary>
    public DirectDBPolicyReader(IDBManagerFactory managerFactory, IBroadcastService broadcastService,
        AgentVersion agentVersion, AgentTypes agentType, string machineName, Tracer tracer) {

      this.agentType_ = agentType;
      this.agentVersion_ = agentVersion;
      this.tracer_ = tracer.Clone(this.GetType());
      this.machineName_ = machineName;

      IDomainManagerDataSource domainManagerDataSource = new DBDomainManagerDataSource(managerFactory, null);
      this.domainObjectResolver_ = new CachingDomainObjectResolver(domainManagerDataSource);

      this.SetMessageBroadcastClient_(broadcastService);

      // Formats to "<exportImportPlugIns/>", the default metadata given to the data source.
      string defaultMetadata = string.Format("<{0}/>", "exportImportPlugIns");
      this.policyDataSource_ = new DBPolicyDataSource(this.tracer_.CloneForSubComponent(typeof(DBPolicyDataSource)), managerFactory, defaultMetadata);

      this.ConfigurePolicyRequestHandler_(managerFactory);

      this.tracer_.Info("Initialized {0}", this.GetType().Name);
    }
    #endregion // Init

    #region IReadOnlyPolicyRepository members

    /// <summary>
    /// Goes to the database data source directly and not through PolicyRequestHandler.
    /// </summary>
    public IList<PolicyDefinition> GetDefsMetadata(StorageType fromStorage, string principal, params object[] defIds) {
      return this.policyDataSource_.GetDefsMetadata(defIds);
    }

    public IList<DefItem> GetDefItems(StorageType fromStorage, string principal, object defId, IList<object> itemIds) {
      return this.policyDataSource_.GetDefItems(defId, itemIds, null, false, true, false);
    }

    /// <summary>
    /// Passes the chunk size and chunk number through to the data source and returns its moreItems
    /// flag; the item count header it also gives back is dropped.
    /// </summary>
    public IList<DefItem> GetAllDictionaryItems(object defId, uint chunkNumber, ulong chunkSize, out bool moreItems) {
      uint itemsCountHeaderValue;
      return this.policyDataSource_.GetAllDefItems(defId, chunkSize, chunkNumber, null, false, true, false, null, out moreItems, out itemsCountHeaderValue);
    }

    public IList<object> CheckValueExistsInDictionary(object defId, string value, CompareModes compareMod) {
      uint itemsCountHeaderValue;
      return this.policyDataSource_.CheckValueExistsInDef(defId, value, compareMod, out itemsCountHeaderValue);
    }

    /// <summary>
    /// Defaults loadBody to true, so policy bodies are left as fetched.
    /// </summary>
    public IList<DlpPolicy> GetPolicies(StorageType fromStorage, string principal, string securityFeature) {
      return this.GetPolicies(fromStorage, principal, securityFeature, true);
    }

    /// <summary>
    /// Works in three steps: choose the principal and whether machine policies are wanted, fetch
    /// the published policies and their distances from PolicyRequestHandler, then keep the policies
    /// that carry the requested feature.
    /// </summary>
    public IList<DlpPolicy> GetPolicies(StorageType fromStorage, string principal, string securityFeature, bool loadBody) {
      this.tracer_.Debug("GetPolicies called for storage: {0}, with principal: {1} and security feature: {2}", fromStorage.ToString(), principal, securityFeature);

      // Only Shared storage asks for machine policies. Static storage still asks for user
      // policies, but under this machine's name as principal, as does a call that names none.
      bool machinePolicies = (StorageType.Shared == fromStorage);
      if (StorageType.Static == fromStorage || principal == null) {
        principal = this.machineName_;
      }

      byte[] sharedPoliciesSignature;
      ApplicationFeatures appFeatures;
      IList<byte[]> policiesSignatures;
      IList<byte[]> policyDataByteArrays;
      IList<PublishedPolicy> publishedPolicies;
      IDictionary<uint, int> distances;

      // A null or empty securityFeature asks for every name from SecurityFeatures.GetAllNames();
      // any other value asks for just that one feature.
      string[] securityFeatures = string.IsNullOrEmpty(securityFeature) ? SecurityFeatures.GetAllNames() : new string[] { securityFeature };

      // Static call into the handler that was given this reader's data sources, resolver and
      // invalidator in ConfigurePolicyRequestHandler_.
      PolicyRequestHandler.GetPolicyData(principal, machinePolicies, this.agentType_, this.agentVersion_, securityFeatures,
        out sharedPoliciesSignature, out appFeatures, out policiesSignatures, out policyDataByteArrays, out publishedPolicies,
        out distances);

      List<DlpPolicy> policies = new List<DlpPolicy>(publishedPolicies.Count);
      foreach (PublishedPolicy publishedPolicy in publishedPolicies) {
        // Example: with securityFeature "x", a published policy with no "x" body is skipped; with
        // no feature given, every published policy is kept.
        if (string.IsNullOrEmpty(securityFeature) || publishedPolicy.Policy.HasBody(securityFeature)) {
          DlpPolicy policy = publishedPolicy.Policy.Copy(publishedPolicy.Policy.Id);
          policies.Add(policy);
          // Distances are keyed by the policy id converted to uint; a kept policy with no entry
          // makes the dictionary indexer throw KeyNotFoundException.
          policy.Distance = distances[Convert.ToUInt32(policy.Id)];
          // Without loadBody, the body of the copy is replaced by a new ParameterizedPolicyBody
          // for the requested feature.
          if (!loadBody) {
            policy.SetBody(new ParameterizedPolicyBody(securityFeature), (ushort)1);
          }
        }
      }

      this.tracer_.Info("Successfully received policies for {0} {1}", machinePolicies ? "machine" : "user", principal);
      return policies;
    }
    #endregion // IReadOnlyPolicyRepository members

    #region IDisposable members

    /// <summary>
    /// Each step has its own try/catch, so a failure while disposing the broadcast client still
    /// lets the unsubscribe run; errors are only logged. The unsubscribe matters because
    /// PolicyRequestHandler.PolicyUpdated is static, and its delegate would otherwise keep this
    /// reader alive and keep calling it.
    /// </summary>
    public void Dispose() {
      try {
        if (null != this.broadcastClient_) {
          this.broadcastClient_.Dispose();
          this.broadcastClient_ = null;
        }
      } catch (Exception e) {
        this.tracer_.Error(e, "Failed to stop broadcast client.");
      }

      try {
        PolicyRequestHandler.PolicyUpdated -= this.PolicyRequestHandler_PolicyUpdated_;
      } catch (Exception e1) {
        this.tracer_.Error(e1, "Failed to unsubscribe from PolicyRequestHandler.PolicyUpdated");
      }
    }
    #endregion // IDisposable members

    #region Helper methods
    /// <summary>
    /// Disposes any earlier client before replacing it. Each of the ten names registered below has
    /// a case in MessageBroadcastHandler_, and the client's sponsor holds only a weak reference to
    /// this reader.
    /// </summary>
    private void SetMessageBroadcastClient_(IBroadcastService broadcastService) {
      if (null != this.broadcastClient_) {
        this.broadcastClient_.Dispose();
      }
      this.broadcastClient_ = new MessageBroadcasterClient(this.tracer_.Clone(typeof(MessageBroadcasterClient)), broadcastService, this.GetType().Name, new ReferenceBoundSponsor(this.tracer_, new WeakReference(this)));

      string[] messageNames = new string[] { "policyCreated", "policyChanged", "policyDeleted",
          "definitionContentsChanged", "globalPolicyChanged", "domainSyncDone",
          "clusterNodesUpdated", "dbConfigUpdated", "internalIdChanged",
          "licenseChanged"};
      foreach (string messageName in messageNames) {
        this.broadcastClient_.Register(messageName);
      }

      this.broadcastClient_.AddMessageBroadcastHandler(this.MessageBroadcastHandler_, false);
      this.tracer_.Info("Successfully created message broadcaster client");
    }

    /// <summary>
    /// The configuration is filled under its modification lock, and the finally releases the lock
    /// even if one assignment throws. This reader subscribes to PolicyUpdated before
    /// UpdateConfiguration is called.
    /// </summary>
    private void ConfigurePolicyRequestHandler_(IDBManagerFactory managerFactory) {
      this.cacheInvalidator_ = new ExplicitCacheInvalidator();

      DBPolicyServerDataSource dataSource = new DBPolicyServerDataSource(this.tracer_.CloneForSubComponent(typeof(DBPolicyServerDataSource)), managerFactory);
      PublishChainProvider publishChainProvider = CreatePublishChainProvider_();

      IConfiguration polReqHandlerConfig = new ReadWriteMemoryConfiguration();
      polReqHandlerConfig.AcquireModificationLock();
      try {
        polReqHandlerConfig["policyDataSource"] = this.policyDataSource_;
        polReqHandlerConfig["policyAssocDataSource"] = dataSource;
        polReqHandlerConfig["cacheInvalidator"] = this.cacheInvalidator_;
        polReqHandlerConfig["domainObjectResolver"] = this.domainObjectResolver_;
        polReqHandlerConfig["policyPublishChainProvider"] = publishChainProvider;
      } finally {
        polReqHandlerConfig.ReleaseModificationLock();
      }

      PolicyRequestHandler.PolicyUpdated += this.PolicyRequestHandler_PolicyUpdated_;
      PolicyRequestHandler.UpdateConfiguration(polReqHandlerConfig, this.tracer_.CloneForSubComponent(typeof(PolicyRequestHandler)));
    }

    private void PolicyRequestHandler_PolicyUpdated_(object sender, PolicyUpdatedEventArgs e) {
      this.FirePolicyUpdated_(e);
    }

    /// <summary>
    /// All PolicyUpdated subscribers run before any PostPolicyUpdated subscriber; an exception from
    /// a PolicyUpdated handler skips PostPolicyUpdated and propagates to the caller.
    /// </summary>
    private void FirePolicyUpdated_(PolicyUpdatedEventArgs e) {
      if (null != this.PolicyUpdated) {
        this.PolicyUpdated(this, e);
      }
      if (null != this.PostPolicyUpdated) {
        this.PostPolicyUpdated();
      }
    }

    #endregion // Helper methods

    #region Publishing

    /// <summary>
    /// Adds a Broadcast chain for each of seven fixed names, and all seven share the one empty sink
    /// list instance.
    /// </summary>
    private static PublishChainProvider CreatePublishChainProvider_() {
      IList<IPublishSink> emptySinks = new List<IPublishSink>();
      PublishChainProvider chainProvider = new PublishChainProvider();
      chainProvider.AddChain(PolicyPublishTypes.Broadcast, "$$$protector", emptySinks);
      chainProvider.AddChain(PolicyPublishTypes.Broadcast, "$$$encryptor", emptySinks);
      chainProvider.AddChain(PolicyPublishTypes.Broadcast, "$$$settings", emptySinks);
      chainProvider.AddChain(PolicyPublishTypes.Broadcast, "$$$inspector", emptySinks);
      chainProvider.AddChain(PolicyPublishTypes.Broadcast, "$$$discovery", emptySinks);
      chainProvider.AddChain(PolicyPublishTypes.Broadcast, "$$$agentprotector", emptySinks);
      chainProvider.AddChain(PolicyPublishTypes.Broadcast, "$$$mobile", emptySinks);

      return chainProvider;
    }
    #endregion // Publishing

    #region broadcast message handling

    /// <summary>
    /// Runs for each registered message. A name with no case below does nothing, and any exception
    /// is logged and not rethrown.
    /// </summary>
    private void MessageBroadcastHandler_(IMessageBroadcaster broadcaster, string sourceName, string messageName, object args) {
      this.tracer_.Info("Handling broadcast message: {0}", messageName);

      try {
        switch (messageName) {

          case "definitionContentsChanged":
            this.tracer_.Info("Invalidate all definition related policies.");
            this.cacheInvalidator_.FireInvalidateAllPoliciesByFeature(SecurityFeatures.GetAllDefinitionRelatedFeatures());
            break;

          case "globalPolicyChanged":
          case "dbConfigUpdated":
          case "clusterNodesUpdated":
            this.tracer_.Info("Invalidate global policy encodings.");
            // All three messages invalidate the one fixed policy id 2147482647.
            this.cacheInvalidator_.FireInvalidatePolicy(2147482647u);
            break;

          case "policyChanged":
          case "policyDeleted":
            this.tracer_.Info("Policy [{0}] has been changed or deleted.", args);
            // args must convert to a uint policy id; if it does not, Convert throws, the catch
            // logs the error, and the association and metadata invalidations below are skipped.
            this.cacheInvalidator_.FireInvalidatePolicy(Convert.ToUInt32(args));
            // Falls into policyCreated, so a change or a delete also invalidates associations and
            // metadata; the name check below limits the creation log line to real creations.
            goto case "policyCreated";

          case "policyCreated":
            if (messageName == "policyCreated") {
              this.tracer_.Info("A new policy [{0}] has been created.", args);
            }
            this.tracer_.Info("Invalidating all policies associations.");
            this.cacheInvalidator_.FireInvalidateAllPolicyAssociations();

            this.tracer_.Info("Invalidate policy metadata cache.");
            this.cacheInvalidator_.FireInvalidatePolicyMetadata();
            break;

          case "domainSyncDone":
            // After a domain sync the resolver caches are cleared and PolicyUpdated fires with an
            // empty id array.
            if (null != this.domainObjectResolver_) {
              this.tracer_.Info("Clearing Domain Object Resolver caches.");
              this.domainObjectResolver_.ClearAllCaches();

              this.tracer_.Info("Firing Policy Updated following sync - in case a policy should no longer apply to a user.");
              this.FirePolicyUpdated_(new PolicyUpdatedEventArgs(new uint[0]));
            }
            break;

          case "internalIdChanged":
            this.tracer_.Info("Invalidating all policies associations.");
            this.cacheInvalidator_.FireInvalidateAllPolicyAssociations();
            break;

          case "licenseChanged":
            this.tracer_.Info("Firing Policy Updated following license change.");
            this.FirePolicyUpdated_(new PolicyUpdatedEventArgs(new uint[0]));
            break;
        }
      } catch (Exception ex) {
        this.tracer_.Error(ex, "Failed to handle broadcast message '{0}'", messageName);
      }
    }

    #endregion // broadcast message handling
  }
}
