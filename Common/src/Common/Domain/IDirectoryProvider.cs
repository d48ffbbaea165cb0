using System.Collections.Generic;
using System.Xml;
using Caltavex.Utils.Exceptions;
using Caltavex.Common.Policy;

namespace Caltavex.Common.Domain
{
    /// <summary>
    /// Validate is called at the start of each sync, before BeginSynchronization.
    /// </summary>
    public interface IDirectoryProvider
    {
        void Init(DirectoryProviderConfig config);

        /// <summary>
        /// Call this method at the beginning of each synchronization process. The result of the sync method is required in
        /// order to know if an 'Init' is required
        /// </summary>
        [Throws(Errors.DirectoryProviderError, "Failed to connect to directory provider")]
        void Validate();

        /// <summary>
        /// Returns whether the sync could start, and reports through dcPath the controller path
        /// used.
        /// </summary>
        bool BeginSynchronization(bool tryIncremental, XmlElement config, out string dcPath);
        void EndSynchronization(XmlElement config);

        IEnumerable<DirectoryObject> GetAllDomainsAndOUs();

        IEnumerable<DirectoryObject> GetAllGroups();

        IEnumerable<DirectoryObject> GetAllUsers();

        IEnumerable<DirectoryObject> GetAllComputers();

        bool AuthenticateUser(string userID, string password, out string username);

        string GetUsername(string userId);

        string GetMachineGuid(string machineName);

        DirectoryObject GetMachineObject(string machineName);

        string[] GetGroupsMemberships(string dn);

        /// <summary>
        /// Page size applied to directory queries that return many entries.
        /// </summary>
        int PageSize { get; set; }
    }
}
