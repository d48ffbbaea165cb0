using System;
using Caltavex.Common.Policy;
using Caltavex.Utils.Exceptions;

namespace Caltavex.Common.Domain
{
    /// <summary>
    /// Explicit values, with zero meaning unset.
    /// </summary>
    public enum LevelType
    {
        /// <summary>
        /// Level isn't set
        /// </summary>
        None = 0,
        /// <summary>
        /// Indicated the managed OU\domain container.
        /// </summary>
        Root = 1,
        /// <summary>
        /// Indicates an unmangead OU\domain container.
        /// </summary>
        NotInDomain = 2,
        /// <summary>
        /// Indicates a mobile devices container
        /// </summary>
        MobileDevices = 3
    }


    /// <summary>
    /// Turns directory names and SIDs into database key ids and container paths.
    /// </summary>
    public interface IDomainObjectResolver : IDisposable
    {
        /// <summary>
        /// Resolves the paths that this user can apply the policy to.
        /// </summary>
        /// <param name="name">Directory file name</param>
        /// <param name="paths">PK ids of paths (containers and relevant groups this computer belongs to)</param>
        /// <param name="pathTypes">Path types for the ids above</param>
        /// <param name="groups">Group Ids that user is member of</param>
        /// <returns>The host dn</returns>
        [Throws(Errors.ReadConfigFailure, "An internal error occurred while getting information")]
        [Throws(Errors.DirectoryProviderError, "Error communicating with the directory provider")]
        uint GetDomainInfoForUser(string name, out uint[] paths, out uint[] pathTypes, out uint[] groups);

        /// <summary>
        /// Same as GetDomainInfoForUser, but looks the user up by SID.
        /// </summary>
        [Throws(Errors.DirectoryProviderError, "Error communicating with the directory provider")]
        [Throws(Errors.ReadConfigFailure, "An internal error occurred while getting information")]
        uint GetDomainInfoForUserBySID(string name, out uint[] paths, out uint[] pathTypes, out uint[] groups);

        /// <param name="name">Directory file name</param>
        /// <param name="paths">PK ids of paths (containers and relevant groups this computer belongs to)</param>
        /// <param name="pathTypes">Path types for the ids above</param>
        /// <param name="groups">Group IDs the computer is a member of</param>
        /// <returns>The host dn</returns>
        [Throws(Errors.DirectoryProviderError, "Error communicating with the directory provider")]
        [Throws(Errors.ReadConfigFailure, "An internal error occurred while getting information")]
        uint GetDomainInfoForComputer(string name, out uint[] paths, out uint[] pathTypes, out uint[] groups);

        /// <summary>
        /// Gets the PK id of an existing user entity
        /// </summary>
        /// <param name="userName">user name</param>
        /// <returns>PK id of user</returns>	
        [Throws(Errors.ReadConfigFailure, "An internal error occurred while getting information")]
        [Throws(Errors.DirectoryProviderError, "Error communicating with the directory provider")]
        uint GetUserIdByName(string userName);

        /// <summary>
        /// Same lookup as GetUserIdByName, keyed by SID.
        /// </summary>
        [Throws(Errors.ReadConfigFailure, "An internal error occurred while getting information")]
        [Throws(Errors.DirectoryProviderError, "Error communicating with the directory provider")]
        uint GetUserIdBySID(string userSID);

        /// <summary>
        /// Gets the PK id of an existing computer entity
        /// </summary>
        /// <param name="name">Computer's netbios name</param>
        /// <returns>Gets the PK id of an existing computer entity</returns>	
        [Throws(Errors.ReadConfigFailure, "An internal error occurred while getting information")]
        [Throws(Errors.DirectoryProviderError, "Error communicating with the directory provider")]
        uint GetComputerId(string name);

        /// <summary>
        /// Gets the distinguished name of a container 
        /// </summary>
        /// <param name="containerID">Container's PK</param>
        /// <param name="paths">Container's location (PK ids of containers, house all the path to determine organization hierarchy)</param>
        /// <param name="dn">Container's distiguished name (DN)</param>
        [Throws(Errors.DirectoryProviderError, "Error communicating with the directory provider")]
        [Throws(Errors.ReadConfigFailure, "An internal error occurred while getting information")]
        uint GetDomainInfoForContainer(uint containerID, out uint[] paths, out string dn);

        /// <summary>
        /// Retrieves directory objects from the database.
        /// </summary>
        /// <param name="types">
        /// Object types (allocation size has to be same as pks and names). When null is specified
        /// all types will be used.</param>
        /// <param name="pks">Database IDs</param>
        /// <param name="names">Directory file names</param>
        /// <returns>Directory objects</returns>
        DirectoryObject[] GetDirectoryObjects(
            DirectoryObject.ObjectType[] types, uint[] pks, string[] names);

        /// <summary>
        /// Returns the distance from the user OU\Domain to the directory object OU.
        /// </summary>
        /// <param name="entityPk">The user's\computer's to look at.</param>
        /// <param name="userOrComputer">The entity type (pass on Types.Users or Types.Computers)</param>
        /// <param name="ouPk">The OU to search.</param>
        /// <returns>Returns the distance from the directory object to the passed in OU.</returns>
        int CalculateDistanceFromOU(uint entityPk, DirectoryObject.ObjectType userOrComputer, uint ouPk);
    }
}
