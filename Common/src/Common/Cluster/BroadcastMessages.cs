using System;

using Microsoft.Win32;

namespace Caltavex.Common.Cluster
{
  /// <summary>
  /// The cluster matches these values as plain strings, so changing a value breaks senders and
  /// receivers that disagree on it.
  /// </summary>
  public static class BroadcastMessages
  {
    /// <summary>
    /// Event fired by a DAL object commit when the service should reload it's configurations.
    /// </summary>
    public const string DB_CONFIG_UPDATED = "dbConfigUpdated";

    /// <summary>
    /// Event fired by a DAL object commit when the service should reload it's configurations.
    /// </summary>
    public const string DB_ADMIN_CONFIG_UPDATED = "dbAdminConfigUpdated";
    
    /// <summary>
    /// Event fired by a Policy DAL object commit when the service should reload its configurations.
    /// </summary>
    public const string POLICY_CONFIG_UPDATED = "policyConfigUpdated";

    /// <summary>
    /// Event fired by a ScheduledTasksState DAL object commit when the service should reload its configurations.
    /// </summary>
    public const string SCHEDULED_TASKS_STATE_CONFIG_UPDATED = "scheduledTasksStateConfigUpdated";

    /// <summary>
    /// Event fired by a ScheduledReports DAL object commit when the service should reload its configurations.
    /// </summary>
    public const string SCHEDULED_REPORTS_CONFIG_UPDATED = "scheduledReportsConfigUpdated";

    /// <summary>
    /// Fired when the local service has started.
    /// </summary>
    public const string LOCAL_SERVICE_STARTED = "localServiceStarted";

    /// <summary>
    /// Fired when a new license has been entered into the system.
    /// </summary>
    public const string LICENSE_CHANGED = "licenseChanged";

    /// <summary>
    /// Fired on client logout so that the user count from the license data is updated.
    /// </summary>
    public const string SEAT_LICENSE_FREED = "seatLicenseFreed";
    
    /// <summary>
    /// When fired, the cluster service will flush all served clients from the serviced
    /// clients table.
    /// </summary>
    public const string CLIENTS_UNSERVED = "servedClientsFlushed";

    /// <summary>
    /// Event fired by a DAL to notify that the domain syncronization was completed and
    /// the service needs to reload the domain policies.
    /// </summary>
    public const string DOMAIN_SYNC_DONE = "domainSyncDone";

    /// <summary>
    /// Event fired by a DAL when a certain policy has been changed.
    /// string parameter indicates the setting that has been changed.
    /// </summary>
    public const string POLICY_CHANGED = "policyChanged";

    /// <summary>
    /// Event by a DAL when a certain policy is about to be deleted.
    /// string parameter indicates the setting that is being deleted.
    /// </summary>
    public const string POLICY_DELETED = "policyDeleted";

    /// <summary>
    /// Event by a DAL when a new policy has been created.
    /// The string parameter indicates the setting that has been created.
    /// </summary>
    public const string POLICY_CREATED = "policyCreated";

    /// <summary>
    /// Event fired when one of the definition have changed.
    /// </summary>
    public const string DEFINITION_CONTENTS_CHANGED = "definitionContentsChanged";

    /// <summary>
    /// Event fired when the global policy has changed.
    /// </summary>
    public const string GLOBAL_POLICY_CHANGED = "globalPolicyChanged";

    /// <summary>
    /// Event fired when the Restart service command is passed
    /// On every listernin agent - cause them to reload the configuration from the registry
    /// </summary>
    public const string RESTART_SERVER = "restartServer";

    /// <summary>
    /// Fired when one of cluster nodes has changed its mind about itself.
    /// </summary>
    public const string CLUSTER_NODES_UPDATED = "clusterNodesUpdated";

    /// <summary>
    /// Event name only; any argument carried with it is set by the sender.
    /// </summary>
    public const string REMOVE_PRINCIPAL_ACCESS_RIGHT = "removePrincipalAccessRight";

    /// <summary>
    /// Event to invalidate a specific policy encoding.
    /// The identifier of the policy (PolicyID or PolicyName) is passed as a ClusterMessage argument.
    /// </summary>
    public const string INVALIDATE_SPECIFIC_POLICY_ENCODING = "invalidateSpecificPolicyEncoding";

    /// <summary>
    /// Event to invalidate the encoding for EACH and EVERY policy.
    /// </summary>
    public const string INVALIDATE_ALL_POLICIES_ENCODINGS = "invalidateAllPoliciesEncodings";

    /// <summary>
    /// Event to invalidate the policies metadata.
    /// </summary>
    public const string INVALIDATE_POLICIES_METADATA = "invalidatePoliciesMetadata";

    /// <summary>
    /// Event to invalidate the policies associations (of unlicensed installs).
    /// </summary>
    public const string INVALIDATE_POLICIES_ASSOCIATIONS = "invalidatePoliciesAssociations";

    /// <summary>
    /// When fired, the cluster service will flush all registered clients from the clients
    /// table.
    /// </summary>
    public const string CLIENTS_UNREGISTERED = "registeredClientsFlushed";

    /// <summary>
    /// Fired when the internal ID of the service has been changed for any of reasons:
    /// * DB installation
    /// * Duplicate ID entries in the DB
    /// </summary>
    public const string INTERNAL_ID_CHANGED = "internalIdChanged";

    /// <summary>
    /// Event fired by a DAL to notify that the definitions cache is possibly inconsistant, and needs maintenance.
    /// </summary>
    public const string DEFINITION_CACHE_MAINTENANCE_NEEDED = "invalidateNonConsecutiveDeltas";

    /// <summary>
    /// Fired when a client authentication status changes.
    /// Object argument will be of type AuthenticationArgs.
    /// Use <see cref="ClusterMessage.Data"/> to retrieve the object if force-cast is required.
    /// </summary>
    public const string CLIENT_AUTHENTICATION_STATUS_CHANGED = "authenticationStatusChanged";

    /// <summary>
    /// Used to pass arguments for clients' authentication status changed events.
    /// </summary>
    [Serializable]
    public class AuthenticationArgs
    {
      public string ClientId;
      public string UserName;

      /// <summary>
      /// Neither value is checked, so either may be null.
      /// </summary>
      public AuthenticationArgs(string clientId, string userName)
      {
        ClientId = clientId;
        UserName = userName;
      }
    }
  } // BroadcastMessages
}
