/*
 * Exposes one parameterless method per name in the nested Features constants. Each method forwards
 * to the inherited ExecuteFeature with that name, the "clients" target and a required right. Only
 * GetAllClusterNodes uses what ExecuteFeature returns. Adding a feature takes a new constant plus
 * a method that passes it on.
 */
using Caltavex.Common.Cluster;

namespace Caltavex.UI.Common.Features
{
    /// <summary>
    /// Each command runs a named feature on "clients" and needs a given access right. The two key
    /// grants need Write; all the others need Read.
    /// </summary>
    public class ClientsWorldFeaturesInvoker : BaseFeaturesInvoker
    {
        /// <summary>
        /// These are the names passed as the first argument to ExecuteFeature. Each constant's
        /// value equals its own identifier, and each is used by exactly one method below.
        /// </summary>
        public class Features
        {
            public const string ActivateClientWorld = "ActivateClientWorld";
            public const string GrantOneTimeAccessKey = "GrantOneTimeAccessKey";
            public const string GetSuspendPassword = "GetSuspendPassword";
            public const string CollectLogs = "CollectLogs";
            public const string UpdatePolicy = "UpdatePolicy";
            public const string AuditDevices = "AuditDevices";
            public const string ShowClientTasks = "ShowClientTasks";
            public const string GrantDataRecoveryKey = "GrantDataRecoveryKey";
            public const string RefreshClientWorld = "RefreshClientWorld";
            public const string ExportClients = "ExportClients";
            public const string SynchronizeVirtualOU = "SynchronizeVirtualOU";
            public const string GetAllClusterNodes = "GetAllClusterNodes";
        }

        public void ExportClients()
        {
            ExecuteFeature(Features.ExportClients, "clients", Caltavex.Common.Login.AccessRights.Rights.Read);
        }

        public void RefreshClientWorld()
        {
            ExecuteFeature(Features.RefreshClientWorld, "clients", Caltavex.Common.Login.AccessRights.Rights.Read);
        }

        public void GrantDataRecoveryKey()
        {
            ExecuteFeature(Features.GrantDataRecoveryKey, "clients", Caltavex.Common.Login.AccessRights.Rights.Write);
        }

        public void GrantOneTimeAccessKey()
        {
            ExecuteFeature(Features.GrantOneTimeAccessKey, "clients", Caltavex.Common.Login.AccessRights.Rights.Write);
        }

        public void ActivateClientWorld()
        {
            ExecuteFeature(Features.ActivateClientWorld, "clients", Caltavex.Common.Login.AccessRights.Rights.Read);
        }

        public void GetSuspendPassword()
        {
            // Despite the method's name, any value ExecuteFeature returns is discarded here, as in
            // every other void method of this class.
            ExecuteFeature(Features.GetSuspendPassword, "clients", Caltavex.Common.Login.AccessRights.Rights.Read);
        }

        public void CollectLogs()
        {
            ExecuteFeature(Features.CollectLogs, "clients", Caltavex.Common.Login.AccessRights.Rights.Read);
        }

        public void UpdatePolicy()
        {
            ExecuteFeature(Features.UpdatePolicy, "clients", Caltavex.Common.Login.AccessRights.Rights.Read);
        }

        public void AuditDevices()
        {
            ExecuteFeature(Features.AuditDevices, "clients", Caltavex.Common.Login.AccessRights.Rights.Read);
        }

        public void ShowClientTasks()
        {
            ExecuteFeature(Features.ShowClientTasks, "clients", Caltavex.Common.Login.AccessRights.Rights.Read);
        }

        public void SynchronizeVirtualOU()
        {
            ExecuteFeature(Features.SynchronizeVirtualOU, "clients", Caltavex.Common.Login.AccessRights.Rights.Read);
        }

        public ClusterNode[] GetAllClusterNodes()
        {
            // The direct cast throws InvalidCastException if the feature yields anything other
            // than a ClusterNode array. A null result passes through as null.
            return (ClusterNode[])ExecuteFeature(Features.GetAllClusterNodes, "clients", Caltavex.Common.Login.AccessRights.Rights.Read);
        }
    }
}
