/*
 * Carries an authenticated identity together with its access rights, the container ids it may
 * reach and their parents, and a role name.
 */
using System;
using System.Security.Principal;
using System.Collections.Generic;

namespace Caltavex.Common.Login
{
    [Serializable()]
    public class PrivilegedPrincipal : IPrincipal
    {
        /// <summary>
        /// Null container lists become empty lists and a null role name becomes empty, so those
        /// properties are never null. Non-null lists are kept by reference, not copied.
        /// </summary>
        public PrivilegedPrincipal(System.Security.Principal.IIdentity identity, AccessRights accessRights, List<UInt32> allowedContainers, List<UInt32> allowedContainersParents, string roleName)
        {
            AllowedContainersParents = new List<UInt32>();
            AllowedContainers = new List<UInt32>();

            Identity = identity;
            AccessRights = accessRights;

            if (allowedContainers != null)
            {
                AllowedContainers = allowedContainers;
            }

            if(allowedContainersParents != null)
            {
                AllowedContainersParents = allowedContainersParents;
            }

            RoleName = roleName ?? string.Empty;
        }

        public AccessRights AccessRights { get; private set; }
        public List<UInt32> AllowedContainers { get; private set; }
        public List<UInt32> AllowedContainersParents { get; private set; }
        public string RoleName { get; private set; }
        public System.Security.Principal.IIdentity Identity { get; private set; }

        #region IPrincipal Members

        /// <summary>
        /// Returns false for every role name, including RoleName, so IPrincipal role checks never
        /// succeed for this principal.
        /// </summary>
        public bool IsInRole(string role)
        {
            return false;
        }

        #endregion
    }
}
