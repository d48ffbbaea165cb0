using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Caltavex.Common;
using Caltavex.Common.Domain;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.DB;

namespace Caltavex
{
    /// <summary>
    /// Keeps the database copy of the directory up to date. Most writes take an ILock, so the
    /// caller must hold SynchronizationLock or an equivalent lock while they run.
    /// </summary>
    public interface IDomainManagerDataSource : IDisposable
    {
        /// <summary>
        /// The lock to guard the containers table.
        /// </summary>
        ILock SynchronizationLock { get; }

		/// <summary>
		/// Gets all the containers with their values.
		/// </summary>
		/// <param name="syncLock">An explicit lock for the containers table</param>
		/// <returns>A list of all the containers with info about them.</returns>
        DataTable GetAllContainers(ILock syncLock);

        /// <summary>
        /// Updates all the received containers. Add new ones, mark ones which are in the db and not in the ds updatas the other ones.
        /// </summary>
        /// <param name="containers">The received containers.</param>
        /// <param name="markUnused">If true mark containers that should be removed as not in use anymore.</param>
        /// <param name="clearCache">If true clear cache before marking unused.</param>
        bool UpdateContainers(IEnumerable<DirectoryObject> containers, ILock syncLock, bool markUnused, bool clearCache);


        /// <summary>
        /// Updates or inserts the single container.
        /// </summary>
        void UpdateContainer(uint containerID, string containerName, string dnName);

        /// <summary>
        /// Updates all the received groups. Add new ones, mark ones which are in the db and not in the ds and updatas the other ones.
        /// </summary>
        /// <param name="groups">The received groups.</param>
        /// <param name="containers">All the containers in the db.</param>
        /// <param name="markUnused">If true mark objects that should be removed as not in use anymore.</param>
        bool UpdateGroups(IEnumerable<DirectoryObject> groups, DataTable containers, ILock syncLock, bool markUnused);

        /// <summary>
        /// Updates all the received users. Add new ones, mark ones which are in the db and not in the ds updatas the other ones.
        /// </summary>
        /// <param name="users">The received users.</param>
        /// <param name="containers">All the containers in the db.</param>
        /// <param name="markUnused">If true mark objects that should be removed as not in use anymore.</param>
        /// <param name="totalUsersNumber">The total number of users received in the scan, including users that have been marked unused or are not in the domain.</param>
		bool UpdateUsers(IEnumerable<DirectoryObject> users, DataTable containers, ILock syncLock, bool markUnused, out int totalUsersNumber);

        /// <summary>
        /// Updates all the received computers. Add new ones, mark ones which are in the db and not in the ds updatas the other ones.
        /// </summary>
        /// <param name="computers">The received users.</param>
        /// <param name="containers">All the containers in the db.</param>
        /// <param name="markUnused">If true mark objects that should be removed as not in use anymore.</param>
        /// <param name="totalComputersNumber">The total number of computers received in the scan, including computers that have been marked unused or are not in the domain.</param>
		bool UpdateComputers(IEnumerable<DirectoryObject> computers, DataTable containers, ILock syncLock, bool markUnused, out int totalComputersNumber);

        /// <summary>
        /// Updates notindomain entities(everything but containers).
        /// </summary>
        int UpdateNotInDomainNames(ILock syncLock);

        /// <summary>
        /// Cleans dead objects
        /// </summary>
        void CleanDeadObjects(ILock syncLock, DirectoryObject.ObjectType keepDeadObjectsTypes, bool doNotArchiveDeleted);

        /// <summary>
        /// Invalidates the cache of group membership and groups set for objects' paths.
        /// </summary>
		void InvalidateGroupCache(ILock syncLock);

        /// <summary>
        /// Gets the direct children of a container.
        /// </summary>
        /// <param name="pk">The primary key of the container.</param>
        /// <param name="paths">Array of the children's paths.</param>
        void GetContainerChildren(uint pk, out uint[] paths);
		
        /// <summary>
        /// Returns the user's key. Paths, types and groups come back as strings, and groupsValid
        /// reports whether the group cache may be used.
        /// </summary>
        uint GetInfoForUser(string name, out string fullDn, out string dn, out uint dnPk, out string paths,
                            out string types, out string groups, out bool groupsValid);

        /// <summary>
        /// Same as GetInfoForUser, but for computers.
        /// </summary>
        uint GetInfoForComputer(string name, out string fullDn, out string dn, out uint dnPk, out string paths,
                                out string types, out string groups, out bool groupsValid);


        /// <summary>
        /// Container lookup, which returns no key.
        /// </summary>
        void GetInfoForContainer(uint objectID, out string dn, out string paths);

        /// <summary>
        /// A single name can match several containers, so the result is an array.
        /// </summary>
        uint[] GetContainerPKs(string containerName);

		/// <summary>
		/// When virtualOuOnly is true, only virtual OUs are returned.
		/// </summary>
		uint[] GetContainerPKs(string containerName, bool virtualOuOnly);

        /// <summary>
        /// Takes the same outputs as GetInfoForUser, but name is matched as a SID.
        /// </summary>
        uint GetInfoForUserBySID(string name, out string fullDn, out string dn, out uint dnPk, out string pathsString, out string typesString, out string groupsString, out bool groupsValid);

        /// <summary>
        /// Recalculates the object's paths and stores them in the database.
        /// </summary>
        /// <param name="dnPk">The object's DN Primary Key.</param>
        /// <param name="paths">The object's paths.</param>
        /// <param name="types">The types of the paths.</param>
        void CalculateAndUpdatePaths(uint dnPk, IList elements, out uint[] paths, out uint[] types);

        /// <summary>
        /// Calculates the group SIDs for the given user and saves it in the DB
        /// </summary>
        /// <param name="pk">User's pk.</param>
        /// <param name="names">SIDs of groups that the given user belongs to.</param>
        /// <returns>An array of the groups' PKs that the user belongs to.</returns>
        uint[] CalculateAndUpdateGroupsForUser(uint pk, string[] sids);

        /// <summary>
        /// Calculates the group SIDs for the given computer and saves it in the DB
        /// </summary>
        /// <param name="pk">Computer's pk.</param>
		/// <param name="names">SIDs of groups that the given computer belongs to.</param>
        /// <returns>An array of the groups' PKs that the computer belongs to.</returns>
        uint[] CalculateAndUpdateGroupsForComputer(uint pk, string[] sids);

        /// <summary>
        /// Get cached information and calculate group memberships for objects.
        /// </summary>
        /// <param name="types">Object types.</param>
        /// <param name="pks">Objects' PKs.</param>
        /// <param name="names">Objects' names.</param>
        /// <returns>Array of DirectoryObject with cached info per object.</returns>
        DirectoryObject[] GetDirectoryObjects(DirectoryObject.ObjectType[] types, uint[] pks, string[] names);

        /// <summary>
        /// Returns the key of the container that holds the entity.
        /// </summary>
        uint GetObjectContainer(uint entityID, DirectoryObject.ObjectType type);

        /// <summary>
        /// When includeRoot is true, containerDnPk itself is included in the list.
        /// </summary>
        IList<uint> GetContainerChildren(uint containerDnPk, bool includeRoot);

        #region Client functions

        /// <summary>
        /// Gets the number of currently served clients in the database.
        /// </summary>
        /// <returns>The number of clients that are being currently served.</returns>
        int GetServedClientsCount();

        /// <summary>
        /// Gets the number of clients currently served for a feature.
        /// </summary>
        /// <param name="feature">A feature.</param>
        /// <returns>he number of clients that are being currently served for a feature.</returns>
        int GetServedClientsCount(ApplicationFeatures feature);

        /// <summary>
        /// Inserts a new client (if needed) and starts serving it (inserts a new row to ClientToMachineServer).
        /// If the client already exists then no action is taken other than merely incrementing the serve
        /// count for the client.
        /// </summary>
        /// <param name="feature">An application feature.</param>
        /// <param name="clientId">ID of a client to insert.</param>
        /// <param name="hardwareType">Hardware type of a client. If 0, the <paramref name="clientId"/> is treated
        /// as a GUID. Otherwise it's a 6-byte MAC address padded to 8 bytes with 4 most significant
        /// bytes set to 0xFFFFFFFF.</param>
        /// <param name="limit">Maximal number of Host Object DN attributes to enumerate.</param>
        /// <param name="callback">Callback to process Host/DN pairs.</param>
        /// <returns>True if all the client information was inserted. False if it needs to be inserted.</returns>
        [Throws(Errors.DatabaseInternalError, "Could not insert client")]
        bool ServeClient(ApplicationFeatures feature, string clientId, AgentTypes agentType, HardwareTypes hardwareType,
            string hostName, int limit, GetClientDirectoryObjectHandler callback);

        /// <summary>
        /// Removes the address of the oldest clients in ClientToMachineServer table.
        /// </summary>
        /// <param name="count">
        /// The max number of clients to unserve. 
        /// Performs cleanup if this parameter is 0 or less.
        /// </param>
        /// <param name="feature">The feture for which the to unserve oldest clients.</param>
        /// <returns>The number of rows that were updated in ClientToMachineServer table.</returns>
        int UnserveOldClients(ApplicationFeatures feature, int count);

		/// <summary>
		/// Resets the clients with the given pk 
		/// </summary>
		/// <param name="dnPks"> pk's of the containers whose clients should be unserved.</param>
		int UnserveClientsByDN(uint[] dnPks);

		/// <summary>
		/// Resets the client with the given host names and the given DNPks
		/// </summary>
		/// <param name="objectNameList">Table of object name, will reset all names in the table</param>
		/// <param name="dnPks">pks of the parent containers to unserve</param>
		int UnserveClientsByHostNames(IList names, uint[] dnPks);
        #endregion

        #region One Time Password functionality

        /// <summary>
        /// Returns the One-Time-Password lock.
        /// </summary>
        /// <param name="clientId">Client id.</param>
        /// <param name="timeout">Maximum time to gain the lock in miliseconds.</param>
        /// <returns>One-Time-Password lock.</returns>
        ILock GetOTPLock(string clientId, int timeout);

        /// <summary>
        /// Reads the OTP data for a single time period. It must be called with the lock from
        /// GetOTPLock held.
        /// </summary>
        void GetOTPData(string clientId, int timePeriodIndex, out int sequenceLength, out string seed, out DateTime initDate, ILock optLock);

        /// <summary>
        /// Writes the data for one time period. It must be called while holding the OTP lock.
        /// </summary>
        void UpdateOTPData(string clientId, int timePeriodIndex, int sequenceLength, string seed, string note, ILock optLock);

        /// <summary>
        /// Replaces all periods at once. sequenceLengths and seeds are parallel arrays, with one
        /// entry for each period.
        /// </summary>
        void SetOTPData(string clientId, DateTime initDate, int[] sequenceLengths, string[] seeds, ILock optLock);

        #endregion

        /// <summary>
        /// Lists the known domains.
        /// </summary>
        IEnumerable<DirectoryObject> GetDomains();

        /// <summary>
        /// Reads the translation cache and does not query the directory.
        /// </summary>
        string GetCachedTranslatedName(string name, DirectoryObject.ObjectType objectType);

        /// <summary>
        /// Adds a single entry to the translation cache.
        /// </summary>
        void AddTranslationToCache(DirectoryObject.TranslationCacheEntry entry);

        /// <summary>
        /// Clears the translation cache. The containers lock must be held while doing so.
        /// </summary>
        void ClearTranslationCache(ILock syncLock);

		/// <summary>
		/// Returns an array of parent OU ids of the given object ids. "Parent OU" is the closest ou that is not a "hole" in the OU hierarchy. <br></br>
		/// (If the given object is an OU then the id of the next non-hole parent OU is returned.)
		/// </summary>
		/// <param name="dnPks">array of pks to find parents for</param>
		/// <returns>array of found container pks the size of the input array</returns>
        uint[] ExtendOUs(uint[] dnPks);

		/// <summary>
		/// Returns an array of parent OU ids of the given object ids. "Parent OU" is the closest ou that is not a "hole" in the OU hierarchy. <br></br>
		/// (If the given object is an OU then the id of the next non-hole parent OU is returned.)
		/// </summary>
		/// <param name="dnPks">array of pks to find parents for</param>
		/// <returns>array of found container pks the size of the input array</returns>
		/// <remarks>Used by "Extened Hosts"</remarks>
		uint[] GetContainersParents(uint[] dnPks);

		/// <summary>
		/// Gets parents of the given objects from the given SQL OU Table.
		/// </summary>
		/// <param name="tableName">Name of the OU Table.</param>
		/// <param name="where">The WHERE object for the SQL Predicate</param>
		/// <returns>- The requested parents of the given objects.</returns>
		/// <remarks>
		/// <para>
		/// THIS METHOD MIGHT RETURN INCONSISTANT DATA (DUPLICATED RECORDS) DUE TO THE FACT THAT
		/// A HOST CAN BELONG TO SEVERAL PATHS WIT. WHEN USING THIS METHOD FOR HOSTS -
		/// THE CLIENT MUST KEEP CALLING THIS FUNCTION UNTIL API.SCAN IS RUNNED AND
		/// FIX THE DUPLICATION PROBLEM (MAKING IT CONCEPTUALLY INVALID)
		/// </para>
		/// <para>
		/// Because it's participated in the calc of the PDM table (PolicyAssociations) - it MUST work using
		/// the real domain view (be UNAWARE to the use of Virtual OU)
		/// </para> 
		/// </remarks>
        DataTable GetObjectParents(string tableName, IPredicate where);

		/// <summary>
		/// Gets Organization Hierarchy for specific Organization Container
		/// </summary>
		/// <param name="filter">An array of primary key values to filter objects by</param>
		/// <param name="levelTypes"> Container level types. ie. Domain,Org Unit, </param>
		/// <returns>Container hierarchy</returns>
		DirectoryObject[] GetOrganizationHierarchy(uint[] filter, IDictionary<LevelType, bool> levelTypes);

        /// <summary>
        /// Moves computer data from the old client id to the new one.
        /// </summary>
        void UpdateComputerFromClientData(string oldClientID, string newClientID);

        /// <summary>
        /// Lists host names under the given containers.
        /// </summary>
        IList GetAllAccessibleHostNames(uint[] dnPks);
        /// <summary>
        /// Filters the given host names.
        /// </summary>
        IList GetAllAccessibleHostNames(string[] hostNames);

        /// <summary>
        /// Rows are capped by limit.
        /// </summary>
        DataTable GetAllExtendedHostsInfo(DnPkHostInfoSearchOptions options, int limit);

        /// <summary>
        /// Limits the results to objects under the given containers and to the types in filter.
        /// </summary>
        DataTable GetAllDirectoryObjectsByPaths(uint[] dnPks,
            DirectoryObject.ObjectType filter, int limit);

        /// <summary>
        /// When exactMatch is false, names match loosely.
        /// </summary>
        DataTable GetAllDirectoryObjectsByNames(IList names, bool exactMatch,
            DirectoryObject.ObjectType filter, uint[] dnPks, int limit);

		/// <summary>
		/// Insert a new client into MCM domain domain.
		/// </summary>
		/// <param name="clientId">Client ID.</param>
		/// <param name="agentId">Agent ID.</param>
		/// <param name="guid">Client GUID in MCM domain.</param>
		/// <returns>True if the insert succeded, false if not.</returns>
        [Throws(Errors.DatabaseInternalError, "Could not insert client")]
        bool InsertClient(string clientId, AgentTypes agentType, string hostName, ref string guid);

		/// <summary>
		/// Insert a new client into MCM domain domain.
		/// </summary>
		/// <param name="clientId">Client ID.</param>
		/// <param name="agentId">Agent ID.</param>
		/// <param name="guid">Client GUID in MCM domain.</param>
		/// <returns>True if the insert succeded, false if not.</returns>
        [Throws(Errors.DatabaseInternalError, "Could not insert client")]
        bool InsertClient(string clientId, AgentTypes agentType, string hostName, uint dnPk, ref string guid);

		/// <summary>
		/// Insert a new user into MCM domain domain.
		/// </summary>
		/// <param name="userId">User ID.</param>
		/// <param name="username">User's name.</param>
		/// <param name="guid">User GUID in MCM domain.</param>
		/// <returns>True if the insert succeded, false if not.</returns>
        [Throws(Errors.DatabaseInternalError, "Could not insert user")]
        bool InsertUser(string userId, string username, ref string guid);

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
		/// Gets last sequence number from the domain and then sets the given number.
		/// </summary>
		/// <param name="clientId">client id of the client to update (within the domain logic the client id is one-of-a-kind for every client)</param>
		/// <param name="sequenceNumber">new sequence number</param>
		/// <param name="expectedSequenceNumber">expected bounds for the new sequence number. if outside expectation then it doesn't set the number and returns the last sequence number instead</param>
		/// <returns>the last sequence number</returns>
        [Throws(Errors.InvalidArgument, "Input client id is invalid")]
        uint GetAndSetLastSequenceNumber(string clientId, uint sequenceNumber, uint expectedSequenceNumber);

		/// <summary>
		/// Unserves a client.
		/// </summary>
		/// <param name="clientId">Client ID.</param>
        void UnserveClient(string clientId);

		/// <summary>
		/// Updates all the client information given in the client info object.
		/// </summary>
		/// <param name="client">Client information.</param>
        [Throws(Errors.InvalidArgument, "Input client id is invalid")]
        void UpdateClient(ClientInformation client);

        /// <summary>
        /// Get the column info specified from the clients info table.
        /// </summary>
        /// <param name="columnName">Name of the info value to get from the the client info table.</param>
        /// <param name="clientId">Client ID.</param>		
        /// <returns>A single value from the client info table.</returns>
        object GetClientInformation(string columnName, string clientId);

        /// <summary>
        /// Get the column info specified from the clients info table.
        /// </summary>
        /// <param name="columnName">Name of the info value to get from the the client info table.</param>
        /// <param name="clientId">Client ID.</param>		
        /// <returns>A single value from the client info table.</returns>
        object GetClientInformationByName(string columnName, string clientName);

        /// <summary>
        /// Maps a host name to its client id.
        /// </summary>
        string GetClientId(string hostName);

		/// <summary>
		/// Looks up encryption material by host name.
		/// </summary>
		string GetEncryptionMachineKey(string hostName);

		/// <summary>
		/// The first stored secret for the host.
		/// </summary>
		string GetEncryptionSecret1(string hostName);

		/// <summary>
		/// The second stored secret for the host.
		/// </summary>
		string GetEncryptionSecret2(string hostName);

		/// <summary>
		/// Deletes all the clients that are in the sql for the container but are not in the domain. 
		/// Uses the cache to figure out what is the domain.
		/// <param name="doNotArchiveDeleted">If true, entities will not be trackable after deletion.</param>
		/// </summary>
		/// <remarks>
		/// For a seconded domain that does not have calendar hole support we cannot really know which domain a sql client came
		/// from and therefore have to delete it every time.
		/// </remarks> 
        int DeleteNotInDomainClients(uint containerId, bool doNotArchiveDeleted);

        /// <summary>
        /// Works on host keys rather than on a container.
        /// </summary>
        int DeleteNotInDomainClients(uint[] hostPKeys, bool doNotArchiveDeleted);

		/// <summary>
		/// <see cref="IDomainManagerDataSource.DeleteNotInDomainClients(string[],bool)"/>
		/// </summary>
        int DeleteNotInDomainClients(string[] hostNames, bool doNotArchiveDeleted);
        

        /// <summary>
        /// When recursive is true, child containers are included.
        /// </summary>
        int DeleteNotInDomainClients(bool recursive, bool doNotArchiveDeleted);

        /// <summary>
        /// Take this lock before any create, rename, move or delete of a virtual OU.
        /// </summary>
        ILock GetVirtualOULock();

        /// <summary>
        /// Returns the number of clients moved.
        /// </summary>
        int MoveClientsIntoVirtualOU(uint[] pks, uint dnPk);
        /// <summary>
        /// Deletes the virtual OUs with the given keys.
        /// </summary>
        void DeleteVirtualOUs(uint[] dnPks);

        /// <summary>
        /// Renames the virtual OU.
        /// </summary>
        void RenameVirtualOU(uint dnPk, string newName);

        /// <summary>
        /// Returns the new virtual OU.
        /// </summary>
        DirectoryObject CreateVirtualOU(string name);
    }

}
