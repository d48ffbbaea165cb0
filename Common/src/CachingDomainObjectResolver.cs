using System;
using System.Collections;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;

namespace Caltavex
{
	/// <summary>A DomainObjectResolverBase implementation that uses member caches to improve performance.</summary>
	public class CachingDomainObjectResolver : DomainObjectResolverBase
	{
		/// <summary>A tracer instance.</summary>
		private readonly Tracer tracer_;
		/// <summary>The user cache.</summary>
		private readonly Hashtable userCache_ = new Hashtable();
		/// <summary>The computer cache.</summary>
		private readonly Hashtable computerCache_ = new Hashtable();
		/// <summary>The container cache.</summary>
		private readonly Hashtable containerCache_ = new Hashtable();
		/// <summary>Lock object for the user cache.</summary>
		private readonly object userLock_ = new object();
		/// <summary>Lock object for the computer cache.</summary>
		private readonly object computerLock_ = new object();
		/// <summary>Lock object for the container cache.</summary>
		private readonly object containerLock_ = new object();

		/// <summary>Initializes a new instance of the <see cref="CachingDomainObjectResolver"/> class.</summary>
		/// <param name="dataSource">The data source.</param>
		public CachingDomainObjectResolver(IDomainManagerDataSource dataSource) : base(dataSource)
		{
			// Each cache has its own lock, so user, computer and container lookups never block one
			// another.
			tracer_ = TracerFactory.GetTracer(typeof(CachingDomainObjectResolver));
		}

		/// <summary>Clears all caches.</summary>
		public void ClearAllCaches()
		{
			// The three caches are cleared one after another, not atomically; a lookup in between
			// can see users cached while their containers are already gone, which
			// GetUserComputerInfo_ handles.
			ClearUserCache();
			ClearComputerCache();
			ClearContainerCache();
		}
		
		/// <summary>Clears the user cache.</summary>
		public void ClearUserCache()
		{
			lock (userLock_)
			{
				userCache_.Clear();
			}
		}

		/// <summary>Clears the computer cache.</summary>
		public void ClearComputerCache()
		{
			lock (computerLock_)
			{
				computerCache_.Clear();
			}
		}
		
		/// <summary>Clears the container cache.</summary>
		public void ClearContainerCache()
		{
			lock (containerLock_)
			{
				containerCache_.Clear();
			}
		}

		#region Internal Fields and Classes

		/// <summary>A convenience class which is an entry in the user and computer caches.</summary>
		private class UserComputerCacheEntry
		{
			public string Name;
			public uint Pk;
			public uint DnPk;
			public uint[] Groups;
		}

		/// <summary>A convenience class which is an entry in the container cache.</summary>
		private class ContainerCacheEntry
		{
			public uint Pk;
			public uint[] Paths;
			public uint[] PathTypes;
		}

		#endregion

		/// <summary>Finds the matching DomainObjectResolverBase method depending on the query type, and calls it.</summary>
		/// <param name="name">The search term.</param>
		/// <param name="queryType">The query type.</param>
		/// <returns>The PK of the user, according to the query type.</returns>
		/// <remarks>Allows calls to base class private methods.</remarks>
		protected override uint GetDomainId_(string name, QueryType queryType)
		{
			Hashtable cache;
			object lockObj;
			GetCacheForQueryType_(queryType, out cache, out lockObj);
			// This path reads the cache but never fills it; only GetDomainInfo_ with a name adds
			// entries.
			UserComputerCacheEntry cacheEntry = GetCacheEntry_(name, cache, lockObj);
			if (cacheEntry == null)
			{
				tracer_.Debug("{0} is not cached. Retrieving from data source", name);
				return GetDomainIdHelper_(name, queryType);
			}
			tracer_.Debug("{0} is cached.", name);
			return cacheEntry.Pk;
		}

		/// <summary>Finds the matching DomainObjectResolverBase method depending on the query type, and calls it.</summary>
		/// <param name="name">The search term.</param>
		/// <param name="queryType">The query type.</param>
		/// <param name="paths">The paths.</param>
		/// <param name="types">The types.</param>
		/// <param name="groups">The groups.</param>
		/// <returns></returns>
		/// <remarks>Allows calls to base class private methods.</remarks>
		protected override uint GetDomainInfo_(string name, QueryType queryType, out uint[] paths, out uint[] types, out uint[] groups)
		{
			Hashtable cache;
			object lockObj;
			GetCacheForQueryType_(queryType, out cache, out lockObj);
			return GetUserComputerInfo_(name, queryType, cache, lockObj, out paths, out types, out groups);
		}

		/// <summary>Gets the cache and its lock object for the query type.</summary>
		/// <param name="queryType">The query type.</param>
		/// <param name="cache">The cache.</param>
		/// <param name="lockObj">The lock object.</param>
		private void GetCacheForQueryType_(QueryType queryType, out Hashtable cache, out object lockObj)
		{
			switch (queryType)
			{
				case QueryType.User:
				// Users looked up by name and by SID share one cache keyed by the search term, so
				// the same user can be cached under two keys.
				case QueryType.UserBySID:
					cache = userCache_;
					lockObj = userLock_;
					return;
				case QueryType.Computer:
					cache = computerCache_;
					lockObj = computerLock_;
					return;
				default:
					// Container queries have no user or computer cache, so they are rejected here.
					throw new ArgumentOutOfRangeException("queryType", queryType, "Query type should be either computer or user");
			}
		}

		/// <summary>Gets the domain info of the object from the data source.</summary>
		/// <param name="objectID">The object ID.</param>
		/// <param name="queryType">The query type.</param>
		/// <param name="paths">The paths.</param>
		/// <param name="dn">The dn.</param>
		/// <returns></returns>
		protected override uint GetDomainInfo_(uint objectID, QueryType queryType, out uint[] paths, out string dn)
		{
			uint dnPk;
			// The lookup by object id always goes to the data source and is never cached.
			return GetDomainInfoHelper_(objectID, queryType, out dnPk, out paths, out dn);
		}
		
		/// <summary>Gets the cached user or computer info.</summary>
		/// <param name="name">The search term.</param>
		/// <param name="queryType">The query type.</param>
		/// <param name="cache">The cache.</param>
		/// <param name="lockObj">The lock object.</param>
		/// <param name="paths">The paths.</param>
		/// <param name="types">The types.</param>
		/// <param name="groups">The groups.</param>
		/// <returns></returns>
		/// <remarks>Allows calls to base class private methods.</remarks>
		private uint GetUserComputerInfo_(string name, QueryType queryType, IDictionary cache, object lockObj, out uint[] paths, out uint[] types, out uint[] groups)
		{
			UserComputerCacheEntry cacheEntry = GetCacheEntry_(name, cache, lockObj);
			if (cacheEntry == null)
			{
				tracer_.Debug("{0} is not cached. Retrieving from data source", name);
				cacheEntry = new UserComputerCacheEntry();
				cacheEntry.Name = name;
				// The data source call runs outside every lock, so two threads can both miss and
				// fetch the same name. The later write simply overwrites the earlier one.
				cacheEntry.Pk = GetDomainInfoHelper_(name, queryType, out cacheEntry.DnPk, out paths, out types, out groups);
				cacheEntry.Groups = groups;
 				lock (containerLock_)
				{
					// Containers are keyed by DnPk and shared by all users and computers in that
					// container. The first paths stored for a container win.
					ContainerCacheEntry containerCacheEntry = containerCache_[cacheEntry.DnPk] as ContainerCacheEntry;
					if (containerCacheEntry == null)
					{
						containerCacheEntry = new ContainerCacheEntry();
						containerCacheEntry.Pk = cacheEntry.DnPk;
						containerCacheEntry.Paths = paths;
						containerCacheEntry.PathTypes = types;
						containerCache_.Add(containerCacheEntry.Pk, containerCacheEntry);
					}
				}
				lock (lockObj)
				{
					// Indexer assignment instead of Add, so a concurrent duplicate fetch does not
					// throw.
					cache[cacheEntry.Name] = cacheEntry;
				}
			}
			else
			{
				tracer_.Debug("{0} is cached.", name);
				groups = cacheEntry.Groups;
				// The container cache can be cleared on its own. The stale user entry is then
				// dropped so that the next call refetches both entries.
				if (!GetPaths_(cacheEntry.DnPk, out paths, out types))
				{
					RemoveCacheEntry_(name, cache, lockObj);
					throw new SOperationAbortedException (Errors.ResolverError, "Container {0} is not cached", cacheEntry.DnPk);
				}
			}
			return cacheEntry.Pk;
		}

		/// <summary>Removes the cache entry.</summary>
		/// <param name="name">The name.</param>
		/// <param name="cache">The cache.</param>
		/// <param name="lockObj">The lock object.</param>
		private static void RemoveCacheEntry_(string name, IDictionary cache, object lockObj)
		{
			lock (lockObj)
			{
				cache.Remove(name);
			}
		}

		/// <summary>Gets the cache entry.</summary>
		/// <param name="name">The name.</param>
		/// <param name="cache">The cache.</param>
		/// <param name="lockObj">The lock object.</param>
		/// <returns></returns>
		private static UserComputerCacheEntry GetCacheEntry_(string name, IDictionary cache, object lockObj)
		{
			UserComputerCacheEntry cacheEntry;
			lock (lockObj)
			{
				// A missing key yields null from Hashtable, which callers treat as a cache miss.
				cacheEntry = cache[name] as UserComputerCacheEntry;
			}
			return cacheEntry;
		}

		/// <summary>Gets the paths from the container cache.</summary>
		/// <param name="dnPk">The dn pk of the container.</param>
		/// <param name="paths">The paths.</param>
		/// <param name="types">The types.</param>
		/// <returns><c>true</c> if the container is cached.</returns>
		private bool GetPaths_(uint dnPk, out uint[] paths, out uint[] types)
		{
			lock (containerLock_)
			{
				ContainerCacheEntry containerEntry = containerCache_[dnPk] as ContainerCacheEntry;
				if (containerEntry == null)
				{
					paths = null;
					types = null;
					return false;
				}
				paths = containerEntry.Paths;
				types = containerEntry.PathTypes;
				return true;
			}
		}
	}
}
