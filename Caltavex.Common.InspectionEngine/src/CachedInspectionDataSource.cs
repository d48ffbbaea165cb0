/*
 * Caches processed inspection data for each combination of principal, storage type and security
 * feature, building entries from a policy repository resolved through dependency injection. A
 * public lookup tries principal-specific storage first and falls back to shared storage when no
 * principal is given or no policy exists. If building an entry throws, the source marks itself
 * corrupted, reports the error and rebuilds from an empty repository, which later misses also use.
 * A policy update clears the corrupted flag and the whole cache. One lock guards the cache and the
 * flag, but new entries are built outside it.
 */
using System;
using System.Collections.Generic;
using Caltavex.Utils.Trace;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils;

namespace Caltavex
{
    public class CachedInspectionDataSource : IInspectionDataSource
    {
        /// <summary>
        /// Cache key. A null principal is stored as an empty string, so shared-storage lookups,
        /// which pass null, all compare equal to each other.
        /// </summary>
        private struct PrincipalKey
        {
            private readonly StorageType storage_;
            private readonly string principalName_;
            private readonly string securityFeature_;

            public PrincipalKey(string principalName, StorageType storage, string securityFeature)
            {
                // The feature is required. A missing principal is allowed and is normalised below.
                ArgumentGuard.NotNullOrEmpty( securityFeature );

                this.securityFeature_ = securityFeature;
                this.principalName_   = principalName ?? string.Empty;
                this.storage_         = storage;
            }

            public override int GetHashCode()
            {
                // Combines the three field hashes with XOR, with storage hashed through its name
                // string. Equal keys have equal fields, so they always hash alike, as the
                // dictionary requires.
                return principalName_.GetHashCode() ^
                    storage_.ToString().GetHashCode() ^
                    securityFeature_.GetHashCode();
            }

            /// <summary>
            /// Delegates to the == operator so dictionary equality and operator equality agree. An
            /// object that is not a PrincipalKey is never equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is PrincipalKey &&
                    this == (PrincipalKey)obj;
            }

            public static bool operator ==(PrincipalKey x, PrincipalKey y)
            {
                return
                    x.principalName_ == y.principalName_ &&
                    x.storage_ == y.storage_ &&
                    x.securityFeature_ == y.securityFeature_;
            }

            public static bool operator !=(PrincipalKey x, PrincipalKey y)
            {
                return !(x == y);
            }
        }

        private readonly object lock_ = new object();
        private readonly Tracer tracer_;
        private readonly IReadOnlyPolicyRepository repository_;
        private readonly Dictionary<PrincipalKey, ProcessedInspectionData> cache_;

        /// <summary>
        /// Set when building an entry fails. It makes Repository_ return the empty repository and
        /// is cleared only by a policy update.
        /// </summary>
        private bool corrupted_;
        private readonly EmptyPolicyRepository emptyRepos_ = new EmptyPolicyRepository();
        public CachedInspectionDataSource()
        {
            tracer_ = TracerFactory.GetTracer( typeof( CachedInspectionDataSource ) );

            cache_      = new Dictionary<PrincipalKey, ProcessedInspectionData>();
            repository_ = DIUtils.GetComponent<IReadOnlyPolicyRepository>();    
        
            // Without this subscription, cached entries would stay in place after policies change.
            repository_.PolicyUpdated += PolicyUpdated_;

            // The fetcher is initialised again with the repository on every policy update.
            TokenDictionaryFetcher.Initialize( repository_, tracer_.Clone( typeof( TokenDictionaryFetcher ) ) );
        }

        /// <summary>
        /// Example: for a non-empty principal whose specific-storage data has no policy, the result
        /// is the shared-storage entry looked up with a null principal. An empty or null principal
        /// goes straight to shared storage.
        /// </summary>
        public ProcessedInspectionData GetInspectionData(string principal, string securityFeature)
        {
            tracer_.Debug( "Getting inspection data for feature {0}", securityFeature );
            ProcessedInspectionData data = null;

            if( !string.IsNullOrEmpty( principal ) )
            {
                tracer_.Debug( "Getting inspection data for principal: {0}", principal );
                data = GetInspectionData( StorageType.Specific, principal, securityFeature );
            }
            
            // The data is still null here only when no principal was given.
            if( data == null || !data.IsPolicyExist() )
            {
                tracer_.Debug( "Defaulting to machine inspection data" );
                data = GetInspectionData( StorageType.Shared, null, securityFeature );
            }

            return data;
        }

        /// <summary>
        /// A cache hit is returned while the lock is held. On a miss the entry is built outside the
        /// lock and then stored, so two threads may both build the same key; the last one to store
        /// it wins.
        /// </summary>
        public ProcessedInspectionData GetInspectionData( StorageType fromStorage, string principal, string securityFeature )
        {
            tracer_.Debug( "Getting inspection data for {0} {1} {2}", principal, fromStorage.ToString(), securityFeature );
            var key = new PrincipalKey( principal, fromStorage, securityFeature );
            
            ProcessedInspectionData value;
            lock( lock_ )
            {
                if( cache_.TryGetValue( key, out value ) )
                {
                    tracer_.Debug( "Inspection data found for {0} {1} {2}. Policy exist? {3}", principal, fromStorage.ToString(), securityFeature, value.IsPolicyExist() );
                    return value;
                }
            }
            
            try
            {
                tracer_.Info( "The data is not cached - creating new" );
                // Once the corrupted flag is set, this builds from the empty repository rather
                // than the real one.
                value = new ProcessedInspectionData( Repository_, securityFeature, fromStorage, principal, tracer_ );
            }
            catch( Exception e )
            {
                /* Unfortunetly for the time being, we might load invalid policies */
                tracer_.Error( e, "Failed to get inspection data - suspecting invalid data stored" );

                lock( lock_ )
                {
                    // From here on Repository_ yields the empty repository, both for the retry
                    // below and for later misses, until the policy is updated.
                    corrupted_ = true;
                }

                var reportingService = DIUtils.GetComponent<IErrorReportingService<string>>();
                reportingService.ReportError(
                    new ErrorReportingArgs<string>(
                    "POLICY_FORMAT_ERROR_ID",
                    e,
                    "CachedInspectionDataSource cannot get the inspection data" ) );

                // This retry uses the empty repository. If it throws as well, the exception
                // reaches the caller and nothing is cached.
                value = new ProcessedInspectionData( Repository_, securityFeature, fromStorage, principal, tracer_ );
            }

            lock( lock_ )
            {
                // The indexer overwrites any entry another thread stored after the lookup, instead
                // of throwing on a duplicate key.
                cache_[key] = value;
            }

            tracer_.Info( "Inspection data fetched for {0} {1} {2}. Policy exist? {3}", principal, fromStorage.ToString(), securityFeature, value.IsPolicyExist() );
            return value;
        }

        IReadOnlyPolicyRepository Repository_
        {
            get
            {
                lock( lock_ )
                {
                    // The flag is read under the same lock that writes it.
                    return corrupted_ ? emptyRepos_ : repository_;
                }
            }
        }

        void PolicyUpdated_(object sender, PolicyRequestHandler.PolicyUpdatedEventArgs e)
        {
            tracer_.Info( "Policy was updated - invalidating caches" );

            lock( lock_ )
            {
                // Clearing the flag and the cache together under the lock means the next misses
                // rebuild from the real repository.
                corrupted_ = false;
                cache_.Clear();
                TokenDictionaryFetcher.Initialize( repository_, tracer_ );
            }
        }

        /// <summary>
        /// A repository in which every query returns a new empty list, and dictionary paging
        /// reports no more items.
        /// </summary>
        class EmptyPolicyRepository : IReadOnlyPolicyRepository, IDisposable
        {
        #region Unused events
            /// <summary>
            /// These events are declared to satisfy the interface and are never raised here.
            /// </summary>
            public event EventHandler<PolicyRequestHandler.PolicyUpdatedEventArgs> PolicyUpdated;
            public event ActionHandler PostPolicyUpdated;
        #endregion Unused events

            public System.Collections.Generic.IList<Common.Policy.Inspector.PolicyDefinition> GetDefsMetadata( StorageType fromStorage, string principal, params object[] defIds )
            {
                return new List<Common.Policy.Inspector.PolicyDefinition>();
            }

            public System.Collections.Generic.IList<Common.Policy.Inspector.DefItem> GetDefItems( StorageType fromStorage, string principal, object defId, System.Collections.Generic.IList<object> itemIds )
            {
                return new List<Common.Policy.Inspector.DefItem>();
            }

            public IList<Common.Policy.Inspector.DefItem> GetAllDictionaryItems( object defId, uint chunkNumber, ulong chunkSize, out bool moreItems )
            {
                moreItems = false;
                return new List<Common.Policy.Inspector.DefItem>();
            }

            public IList<object> CheckValueExistsInDictionary( object defId, string value, Common.Policy.Inspector.CompareModes compareMod )
            {
                return new List<object>();
            }

            public System.Collections.Generic.IList<Common.Policy.DlpPolicy> GetPolicies( StorageType fromStorage, string principal, string securityFeature )
            {
                return new List<Common.Policy.DlpPolicy>();
            }

            public System.Collections.Generic.IList<Common.Policy.DlpPolicy> GetPolicies( StorageType fromStorage, string principal, string securityFeature, bool loadBody )
            {
                return new List<Common.Policy.DlpPolicy>();
            }

            public void Dispose()
            {
            }
        }
    }
}
