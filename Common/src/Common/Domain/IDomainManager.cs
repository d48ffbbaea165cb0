using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;


using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Async;
using Caltavex.Common.Policy;
using Caltavex.Utils;

namespace Caltavex.Common.Domain
{
    /// <summary>
    /// Extends object resolution with client notification, OTP, virtual OU and synchronization
    /// operations.
    /// </summary>
    public interface IDomainManager : IDomainObjectResolver
    {
        IClientNotification ClientNotifier
        {
            get;
        }

        /// <param name="dnPks">DN paths of the hosts to notify</param>            
        void NotifyClients(ClientNotifications message, uint[] dnPks);

        void ValidateClients(string[] hostNames);

        /// <param name="hostNames">Host names of the hosts to notify</param>            
        void NotifyClients(ClientNotifications message, string[] hostNames);

        /// <summary>
        /// Deletes hosts that are marked as being in another domain
        /// </summary>
        /// <param name="containerId">The container to look in - if 0 the all database is searched (all managed domains)</param>
        /// <returns>Returns the number of hosts affected</returns>
        int DeleteNotInDomainClients(uint containerId);

        /// <summary>
        /// Overloads select the hosts by container, by host keys, by host names, or by whether to
        /// recurse from the selected OU.
        /// </summary>
        int DeleteNotInDomainClients(uint[] hostPKeys);

        int DeleteNotInDomainClients(string[] hostNames);

        /// <summary>
        /// Delete not in domain hosts from server database
        /// </summary>
        /// <param name="recursive">sepicify if to delete not in domain hosts from all organization or from current selected ou only </param>
        /// <returns>Returns number of hosts deleted</returns>
        int DeleteNotInDomainClients(bool recursive);

        void UpdateDeviceStatus(string deviceId, AuthenticationStatus status);

        /// <summary>
        /// Get a new OTP for current client 
        /// </summary>
        /// <param name="hostName">The ID of the client to init</param>
        [Throws(Errors.ClientIdInv, "Input client ID is invalid")]
        void GetNextOTP(string hostName, string note, OTPTimePeriods timePeriodIndex,
            int expirationDurationInDays, out byte[] pwdHash, out int sequenceIndex);


        /// <summary>
        /// Retrieves the compartmentalization status of a directory object.
        /// </summary>
        /// <param name="entityID">Object's id</param>
        /// <param name="entityType">Object's type</param>
        /// <returns>Compartmentalization status</returns>
        CompartmentalizationStatus GetCompartmentalizationStatus(
            uint entityID, DirectoryObject.ObjectType entityType);
        /// <summary>
        /// Retrieves necessary organization details to create a UI hierarchy
        /// </summary>
        /// <returns>Returns the organization hierarchy</returns>
        /// <remarks>
        /// The items that are checked for compartmentalization return the entity that prevents compartmentalization.
        /// </remarks>
        DirectoryObject[] GetOrganizationHierarchy(bool filter, out uint[] disableContainers);

        IAsyncOperation BeginSynchronization();

        IAsyncOperation BeginIncrementalSynchronization();


        /// <param name="searchOptions">Specify what kind of information to retrieve in addition
        /// to the basic domain objects information.</param>    
        DataTable GetAllExtendedHosts(DnPkHostInfoSearchOptions searchOptions, out int limitCount);

        DataTable GetAllDirectoryObjectsByPaths(uint[] dnPks, DirectoryObject.ObjectType filter, out int limitCount);
        DataTable GetAllDirectoryObjectsByNames(IList names, bool exactMatch, DirectoryObject.ObjectType filter, out int limitCount);

        /// <summary>
        /// Returns the number of clients moved into the virtual OU.
        /// </summary>
        int MoveClientsIntoVirtualOU(uint[] pks, uint dnPk);

        void DeleteVirtualOUs(uint[] dnPks);

        void RenameVirtualOU(uint dnPk, string newName);

        DirectoryObject CreateVirtualOU(string name);

        /// <summary>
        /// foundErrors is set when the folder sync hit errors, which are written to logFile.
        /// </summary>
        void SynchronizeVirtualOUsFromFolder(string folderPath, string logFile, out bool foundErrors);
        
        int UnserveClientsByDN(uint[] dnPks);

        int UnserveClientsByHostNames(IList names);
    }
}
