/*
 * Resolves users, computers and containers to numeric IDs, together with their directory path and
 * group-membership IDs, using cached data from an IDomainManagerDataSource. Each public method
 * traces entry and exit around one protected abstract hook, selected by a QueryType. The helpers
 * behind those hooks read the cached strings and recompute paths or group memberships when the
 * cache lacks them, using the data source and directory provider. They then convert
 * comma-separated ID lists to arrays. The resolver disposes the data source it was given.
 */
using System;
using System.Collections;
using Caltavex.Utils;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Exceptions;

namespace Caltavex
{
    public abstract class DomainObjectResolverBase : Caltavex.Common.Domain.IDomainObjectResolver, IDisposable
    {
        /// <summary>
        /// The ID-based helper accepts only Container; the name-based helpers accept the other
        /// three values.
        /// </summary>
        protected enum QueryType { User=0, UserBySID = 1, Computer=2, Container=3 };

        private readonly Tracer tracer_;
        private readonly IDomainManagerDataSource dataSource_;

        protected abstract uint GetDomainInfo_(string name, QueryType queryType, out uint[] paths, out uint[] types, out uint[] groups);

        protected abstract uint GetDomainInfo_(uint objectID, QueryType queryType, out uint[] paths, out string dn);

        protected abstract uint GetDomainId_(string name, QueryType queryType);

        protected DomainObjectResolverBase(IDomainManagerDataSource dataSource)
        {
            tracer_ = TracerFactory.GetTracer(typeof(DomainObjectResolverBase));
            dataSource_ = dataSource;
        }

        /// <summary>
        /// The computer name goes through LdapUtils.ExtractEDirectoryTypeLessName before lookup,
        /// while user names go through DataUtils.GetSafeName further down.
        /// </summary>
        public uint GetDomainInfoForComputer(string name, out uint[] paths, out uint[] pathTypes, out uint[] groups)
        {
            tracer_.Debug(">>> GetDomainInfoForComputer {0}", name);
            // The finally block writes the exit trace even when the lookup throws, so each entry
            // line has a matching exit line.
            try
            {
                return GetDomainInfo_(LdapUtils.ExtractEDirectoryTypeLessName(name), QueryType.Computer, out paths, out pathTypes, out groups);
            }
            finally
            {
                tracer_.Debug("<<< GetDomainInfoForComputer {0}", name);
            }
        }

        public uint GetDomainInfoForUser(string name, out uint[] paths, out uint[] pathTypes, out uint[] groups)
        {
            tracer_.Debug(">>> GetDomainInfoForUser {0}", name);
            try
            {
                return GetDomainInfo_(name, QueryType.User, out paths, out pathTypes, out groups);
            }
            finally
            {
                tracer_.Debug("<<< GetDomainInfoForUser {0}", name);
            }
        }

        public uint GetDomainInfoForUserBySID(string name, out uint[] paths, out uint[] pathTypes, out uint[] groups) 
        {
            tracer_.Debug(">>> GetDomainInfoForUserBySID {0}", name);
            try
            {
                return GetDomainInfo_(name, QueryType.UserBySID, out paths, out pathTypes, out groups);
            }
            finally
            {
                tracer_.Debug("<<< GetDomainInfoForUserBySID {0}", name);
            }
        }

        /// <summary>
        /// Returns only the ID; the paths and groups from the same data source read are dropped, so
        /// no group or path recalculation happens.
        /// </summary>
        public uint GetUserIdByName(string userName)
        {
            tracer_.Debug(">>> GetUserIdByName {0}", userName);
            try
            {
                return GetDomainId_(userName, QueryType.User);
            }
            finally
            {
                tracer_.Debug("<<< GetUserIdByName {0}", userName);
            }
        }

        /// <summary>
        /// Takes the UserBySID branch, so the SID reaches GetInfoForUserBySID unchanged.
        /// </summary>
        public uint GetUserIdBySID(string userSID)
        {
            tracer_.Debug(">>> GetUserIdBySID {0}", userSID);
            try
            {
                return GetDomainId_(userSID, QueryType.UserBySID);
            }
            finally
            {
                tracer_.Debug("<<< GetUserIdBySID {0}", userSID);
            }
        }

        public uint GetComputerId(string name)
        {
            tracer_.Debug(">>> GetComputerId {0}", name);
            try
            {
                return GetDomainId_(name, QueryType.Computer);
            }
            finally
            {
                tracer_.Debug("<<< GetComputerId {0}", name);
            }
        }


        [Throws(Errors.E_DIRECTORY_PROVIDER_FAILED_OPERATION, "Error communicating with the directory provider")]
        [Throws(Errors.E_INTERNAL_ERROR, "An internal error occurred while getting information")]
        public uint GetDomainInfoForContainer(uint containerID, out uint[] paths, out string dn) 
        {
            tracer_.Debug(">>> GetDomainInfoForContainer {0}", containerID.ToString());
            try
            {
                // Uses the ID-based hook, which returns a DN instead of path types and groups.
                return GetDomainInfo_(containerID, QueryType.Container, out paths, out dn);
            }
            finally
            {
                tracer_.Debug("<<< GetDomainInfoForContainer {0}", containerID.ToString());
            }
        }

        /// <summary>
        /// Passes the arguments straight to the data source, with no caching or checks.
        /// </summary>
        public Common.Domain.DirectoryObject[] GetDirectoryObjects(Common.Domain.DirectoryObject.ObjectType[] types, uint[] pks, string[] names)
        {
            tracer_.Debug(">>> GetDirectoryObjects");
            try
            {
                return dataSource_.GetDirectoryObjects(types, pks, names);
            }
            finally
            {
                tracer_.Debug("<<< GetDirectoryObjects");
            }
        }

        #region IDomainRelationships methods

        /// <summary>
        /// Disposes the data source passed to the constructor, so no caller should keep using it
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            dataSource_.Dispose();
        }

        /// <summary>
        /// Returns 2 for every input; none of the arguments are read.
        /// </summary>
        public int CalculateDistanceFromOU(uint entityPk, Common.Domain.DirectoryObject.ObjectType userOrComputer, uint ouPk) 
        {
            return 2;
        }

        #endregion

        /// <summary>
        /// Accepts only Container, and any other type throws before the data source is touched.
        /// dnPk is always 0, and the container ID itself is passed as the DN key when paths are
        /// recomputed.
        /// </summary>
        protected uint GetDomainInfoHelper_(uint objectID, QueryType queryType, out uint dnPk, out uint[] paths, out string dn)
        {
            dnPk = 0;
            string pathsString;
            if (queryType == QueryType.Container)
                dataSource_.GetInfoForContainer(objectID, out dn, out pathsString);
            else
                throw new ArgumentOutOfRangeException("queryType", queryType, "Query type should be either computer or user");

            GetPaths_(dn, objectID, pathsString, out paths);
            return objectID;
        }

        /// <summary>
        /// Does the same data source read as the name-based GetDomainInfoHelper_, but returns only
        /// the primary key.
        /// </summary>
        protected uint GetDomainIdHelper_(string name, QueryType queryType)
        {
            uint dnPk;
            string pathsString, typesString, groupsString, dn, fullDn;
            bool groupsValid;
            return GetDomainInfoFromDataSource_(name, queryType, out dnPk, out pathsString, out typesString, out groupsString, out dn, out fullDn, out groupsValid);
        }

        protected uint GetDomainInfoHelper_(string name, QueryType queryType, out uint dnPk, out uint[] paths, out uint[] types, out uint[] groups)
        {
            string pathsString, typesString, groupsString, dn, fullDn;
            bool groupsValid;
            // One data source read feeds both steps: groups are resolved from pk and fullDn, then
            // paths from dn and dnPk.
            uint pk = GetDomainInfoFromDataSource_(name, queryType, out dnPk, out pathsString, out typesString, out groupsString, out dn, out fullDn, out groupsValid);
            groups = GetGroupMemberships_(pk, fullDn, groupsValid, groupsString, queryType);
            GetPaths_(dn, dnPk, pathsString, typesString, out paths, out types);
            return pk;
        }

        private uint GetDomainInfoFromDataSource_(string name, QueryType queryType, out uint dnPk, out string pathsString, out string typesString, out string groupsString, out string dn, out string fullDn, out bool groupsValid)
        {
            switch (queryType)
            {
                case QueryType.User:
                    // Only user names go through DataUtils.GetSafeName; computer names and SIDs
                    // are passed as given.
                    return dataSource_.GetInfoForUser(DataUtils.GetSafeName(name), out fullDn, out dn, out dnPk, out pathsString, out typesString, out groupsString, out groupsValid);
                case QueryType.Computer:
                    return dataSource_.GetInfoForComputer(name, out fullDn, out dn, out dnPk, out pathsString, out typesString, out groupsString, out groupsValid);
                case QueryType.UserBySID:
                    return dataSource_.GetInfoForUserBySID(name, out fullDn, out dn, out dnPk, out pathsString, out typesString, out groupsString, out groupsValid);
                default:
                    throw new ArgumentOutOfRangeException("queryType", queryType, "Query type should be either computer or user");
            }
        }

        /// <summary>
        /// With a valid cache, groupsString is parsed. With an invalid cache, the directory
        /// provider is asked and fresh results are stored; if that fails, the old cached string is
        /// used, and E_DIRECTORY_PROVIDER_FAILED_OPERATION is thrown only when no cached string
        /// exists.
        /// </summary>
        private uint[] GetGroupMemberships_(uint pk, string fullDn, bool groupsValid, string groupsString, QueryType queryType)
        {
            uint[] groups;
            if (!groupsValid)
            {
                tracer_.Debug("Cached group memberships for {0} {1} are invalid. Recalculating", queryType, pk);
                groups = CalculateAndUpdateGroupsMemberships_(pk, fullDn, queryType);
                if (groups == null)
                {
                    tracer_.Warning("Directory provider could not calculate group memberships for {0} {1}", queryType, pk);
                    // A null cached string leaves nothing to fall back to; an empty string is
                    // still used and yields no groups.
                    if (groupsString == null)
                        throw new SOperationAbortedException(Errors.E_DIRECTORY_PROVIDER_FAILED_OPERATION, "Could not calculate group memberships for {0} {1}", queryType, pk);

                    tracer_.Warning("Using existing data  for {0} {1}", queryType, pk);
                    groups = ConvertStringToUInts_(groupsString);
                }
            }
            else
            {
                tracer_.Debug("Using cached group memberships for {0} {1}", queryType, pk);
                groups = ConvertStringToUInts_(groupsString);
            }
            return groups;
        }

        private void GetPaths_(string dn, uint dnPk, string pathsString, string typesString, out uint[] paths, out uint[] types)
        {
            // A null paths string means the paths are built from the DN and saved; an empty string
            // counts as zero paths here, while the container overload below recomputes on empty as
            // well.
            if (pathsString == null)
            {
                CalculateAndUpdatePaths_(dn, dnPk, out paths, out types);
                return;
            }
            paths = ConvertStringToUInts_(pathsString);
            types = ConvertStringToUInts_(typesString);
        }

        private void GetPaths_(string dn, uint dnPk, string pathsString, out uint[] paths)
        {
            if (string.IsNullOrEmpty(pathsString))
            {
                uint[] types;
                CalculateAndUpdatePaths_(dn, dnPk, out paths, out types);
                return;
            }
            paths = ConvertStringToUInts_(pathsString);
        }

        private uint[] CalculateAndUpdateGroupsMemberships_(uint pk, string fullDn, QueryType queryType)
        {
            // An empty full DN yields no group DNs without calling the provider; a null result
            // from the provider means failure and is passed on as null for the caller's fallback.
            string[] groupDns = fullDn.Length < 1 ? new string[0] : DirectoryProviderFactory.Provider.GetGroupsMemberships(fullDn);
            if (groupDns == null)
                return null;

            // User and UserBySID share the user update; Container is rejected.
            switch (queryType)
            {
                case QueryType.User:
                case QueryType.UserBySID:
                    return dataSource_.CalculateAndUpdateGroupsForUser(pk, groupDns);
                case QueryType.Computer:
                    return dataSource_.CalculateAndUpdateGroupsForComputer(pk, groupDns);
                default:
                    throw new ArgumentOutOfRangeException("queryType", queryType, "Query type should be either computer or user");
            }
        }

        /// <summary>
        /// Collects the DN and each ancestor by dropping components up to each comma. Example:
        /// "CN=u,OU=s,DC=x" gives ["CN=u,OU=s,DC=x", "OU=s,DC=x", "DC=x"]. An empty DN gives an
        /// empty list.
        /// </summary>
        private void CalculateAndUpdatePaths_(string dn, uint dnPk, out uint[] paths, out uint[] types)
        {
            ArrayList parentDns = new ArrayList();
            string current = dn;
            while (current.Length > 0)
            {
                parentDns.Add(current);
                int commaIndex = current.IndexOf(',');
                if (commaIndex == -1)
                    break;
                current = current.Substring(commaIndex + 1);
            }
            // The data source computes and stores path IDs and types for this ancestor chain, and
            // returns them through paths and types.
            dataSource_.CalculateAndUpdatePaths(dnPk, parentDns, out paths, out types);
        }

        /// <summary>
        /// Parses a comma-separated list. An empty string gives an empty array, and empty items
        /// become 0, e.g. "4,,7" gives [4, 0, 7]; non-numeric items make Convert.ToUInt32 throw
        /// FormatException.
        /// </summary>
        private static uint[] ConvertStringToUInts_(string str)
        {
            if (str.Length == 0)
                return new uint[0];

            string[] parts = str.Split(',');
            uint[] result = new uint[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].Length >= 1)
                    result[i] = Convert.ToUInt32(parts[i]);
            }
            return result;
        }
    }
}
