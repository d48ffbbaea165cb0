using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Caltavex.Common.Domain;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.DB;

namespace Caltavex
{
    /// <summary>
    /// Raised to invalidate cached policies for the listed feature names.
    /// </summary>
    public delegate void InvalidateAllPoliciesByFeatureHandler(string[] features);
    /// <summary>
    /// Raised to invalidate every cached policy.
    /// </summary>
    public delegate void InvalidateAllPoliciesHandler();
    /// <summary>
    /// Raised when cached policy associations must be rebuilt.
    /// </summary>
    public delegate void InvalidateAllPolicyAssociationsHandler();
    /// <summary>
    /// Raised for a single policy id.
    /// </summary>
    public delegate void InvalidatePolicyHandler(uint policyId);
    /// <summary>
    /// Raised when cached policy metadata is stale.
    /// </summary>
    public delegate void InvalidatePolicyMetadataHandler();

    /// <summary>
    /// This interface defines the minimum set of services required for data access to be used by parts of the PDM library. 
    /// </summary>
    public interface IDomainDataSource : IDisposable
    {
        /// <summary>
        /// Check if a client exists.
        /// </summary>
        /// <param name="clientID">Client ID.</param>
        /// <returns>True if the client exist. False otherwise.</returns>
        bool ClientExists(string clientID);

        /// <summary>
        /// The underlying directory object type. Returns ObjectType.None if using db domain management.
        /// </summary>
        Caltavex.Common.Domain.DirectoryObject.ObjectType DirectoryObjectType
        {
            // The value is None when clients are managed in the database instead of a directory.
            get;
        }
        
        /// <summary>
        /// Returns the number of currently served clients in the database.
        /// </summary>
        /// <returns>The number of clients being currently served.</returns>
        int GetServedClientsCount();

        /// <summary>
        /// Removes the address of the oldest clients in ClientToMachineServer table.
        /// </summary>
        /// <param name="count">
        /// The max number of clients to unserve. 
        /// Performs cleanup if this parameter is 0 or less.
        /// </param>
        /// <param name="feature">The feture for which the to unserve oldest clients.</param>
        /// <returns>The number of rows that were updated in ClientToMachineServer table.</returns>
		int UnserveOldClients(Caltavex.Common.ApplicationFeatures feature, int count);

        /// <summary>
        /// Rows are capped by limit.
        /// </summary>
        DataTable GetAllExtendedHostsInfo(DnPkHostInfoSearchOptions options, int limit);

        /// <summary>
        /// Limits the results to objects under the given container keys and to the types in filter.
        /// </summary>
        DataTable GetAllDirectoryObjectsByPaths(uint[] dnPks, 
            DirectoryObject.ObjectType filter, int limit);

        /// <summary>
        /// When exactMatch is false, names match loosely. The results can be further narrowed to
        /// the containers in dnPks.
        /// </summary>
        DataTable GetAllDirectoryObjectsByNames(IList names, bool exactMatch, 
            DirectoryObject.ObjectType filter, uint[] dnPks, int limit);

        /// <summary>
        /// Maps a host name to its client id.
        /// </summary>
        string GetClientId(string hostName);

        /// <summary>
        /// Get the column info specified from the clients info table.
        /// </summary>
        /// <param name="columnName">Name of the info value to get from the the client info table.</param>
        /// <param name="clientId">Client ID.</param>		
        /// <returns>A single value from the client info table.</returns>
        object GetClientInformation(string columnName, string clientId);

		/// <summary>
		/// Gets last sequence number from the domain and then sets the given number.
		/// </summary>
		/// <param name="clientId">client id of the client to update (within the domain logic the client id is one-of-a-kind for every client)</param>
		/// <param name="sequenceNumber">new sequence number</param>
		/// <param name="expectedSequenceNumber">expected bounds for the new sequence number. if outside expectation then it doesn't set the number and returns the last sequence number instead</param>
		/// <returns>the last sequence number</returns>
        [Throws(Errors.InvalidArgument, "Input client id is invalid")]
		uint GetAndSetLastSequenceNumber(string clientId, uint sequenceNumber, uint expectedSequenceNumber);

        /// <summary>
        /// Resets the clients with the given pk 
        /// </summary>
        /// <param name="dnPks"> pk's of the containers whose clients should be unserved.</param>
        void ResetClientIDs(uint[] dnPks);

        /// <summary>
        /// Resets the client names with the given IDs 
        /// </summary>
        /// <param name="objectNameList">Table of object name, will reset all names in the table</param>
        void ResetClientIDs(IList clientIDs);

        /// <summary>
        /// Resets the client named with the given list
        /// </summary>
        /// <param name="objectNameList">Table of object name, will reset all names in the table</param>
        void ResetClientNames(IList objectNameList);

        /// <summary>
        /// Resets the client IDs of the given users. That would cause those users to get new client IDs upon next login.
        /// </summary>
        /// <param name="userNames">A list of user IDs to reset.</param>
        void ResetUserIDs(IList userIDs);

        /// <summary>
        /// Returns the row for a single object key.
        /// </summary>
        DataTable SelectObject(uint pk);

		/// <summary>
		/// Updates all the client information given in the client info object.
		/// </summary>
		/// <param name="client">Client information.</param>
		[Throws(Errors.InvalidArgument, "Input client id is invalid")]
        int UpdateClient(ClientInformation client);

        /// <summary>
        /// Inserts the given client information to the DB.
        /// </summary>
        /// <param name="client">Client info to insert</param>
        int InsertClient(ClientInformation client);

        /// <summary>
        /// Lists every object that is currently being served.
        /// </summary>
        DataTable GetAllServedObjects();

        /// <summary>
        /// Stops serving a single client by its id.
        /// </summary>
        void UnserveClient(string clientId);

        /// <summary>
        /// Stops serving every client under the given containers and returns how many were
        /// affected.
        /// </summary>
        int UnserveClientsByDN(uint[] dnPks);

        /// <summary>
        /// Stops serving only the named hosts that lie under the given containers.
        /// </summary>
        int UnserveClientsByHostNames(IList names, uint[] dnPks);


		/// <summary>
		/// Deletes all the clients that are in the sql for the container but are not in the domain. 
		/// Uses the cache to figure out what is the domain.
		/// </summary>
		/// <param name="containerId">Id of the container whose clients should be cleaned.</param>
		/// <param name="doNotArchiveDeleted">If true, entities will not be trackable after deletion.</param>
		/// <remarks>
		/// For a seconded domain that does not have calendar hole support we cannot really know which domain a sql client came
		/// from and therefore have to delete it every time.
		/// </remarks>
        int DeleteNotInDomainClients(uint containerId, bool doNotArchiveDeleted);

        /// <summary>
        /// Works on host keys rather than on a single container.
        /// </summary>
        int DeleteNotInDomainClients(uint[] hostPKeys, bool doNotArchiveDeleted);

		/// <summary>
		/// <see cref="IDomainDataSource.DeleteNotInDomainClients(string[],bool)"/>
		/// </summary>
        int DeleteNotInDomainClients(string[] hostNames, bool doNotArchiveDeleted);

        /// <summary>
        /// When recursive is true, child containers are included.
        /// </summary>
        int DeleteNotInDomainClients(bool recursive, bool doNotArchiveDeleted);

        /// <summary>
        /// Moves the given clients into the virtual OU with key dnPk and returns the number moved.
        /// </summary>
        int MoveClientsIntoVirtualOU(uint[] pks, uint dnPk);
    }

    /// <summary>
    /// Adds mobile device lookup on top of the domain data source.
    /// </summary>
    public interface IMobileDevicesDataSource : IDomainDataSource, IDisposable
    {
        /// <summary>
        /// Returns a collection of client infos of mobile devices of a user.
        /// </summary>
        /// <param name="userName">The name of the user.</param>
        /// <returns>A collection of client info of the mobile devices of given user name.</returns>
        ICollection<ClientInformation> GetAllMobileDevicesForUser(string userName);

        /// <summary>
        /// Returns client information of a mobile device of a user.
        /// </summary>
        /// <param name="deviceId">The mobile device id.</param>
        /// <returns>Returns the client info of the mobile device of given device id.</returns>
        ClientInformation GetMobileDevice(string deviceId);
    }
}
