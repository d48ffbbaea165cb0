/*
 * Keeps a process-wide, lock-guarded cache of token dictionaries keyed by dictionary id.
 * Initialize must run first to set the repository and tracer and to reset the cache.
 * AddFromTokenPredicate then registers an empty dictionary for each dictionary that a predicate's
 * rule references. GetDictionary fills a registered dictionary from the repository on first use
 * and returns the cached one afterwards.
 */
using System;
using System.Collections.Generic;

using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    public class TokenDictionaryFetcher
    {
        private const ulong MAX_CHUNK_SIZE = 100000ul;  // the builtin data has about 73500 records

        public static void Initialize( IReadOnlyPolicyRepository repository, Tracer tracer )
        {
            lock( lock_ )
            {
                tracer.Info( "initializing/invalidating TokenDictionaryFetcher" );
                // Replaces the whole cache, so dictionaries registered or fetched earlier are
                // dropped and must be added again.
                dictionaries_ = new Dictionary<long, TokenDictionary>();
                repository_ = repository;
                tracer_ = tracer;
            }
        }

        public static void AddFromTokenPredicate(TokenPredicate pred)
        {
            lock( lock_ )
            {
                for (int i = 0; i < pred.TokenRule.DictionaryCount; i++)
                {
                    long dictId = Convert.ToInt64( pred.TokenRule.GetDictionary( i ).Id );

                    // The first predicate to register an id wins: its predicate id and case
                    // sensitivity stay with the dictionary, and later predicates sharing that id
                    // are skipped.
                    if( dictionaries_.ContainsKey( dictId ) )
                    {
                        continue;
                    }

                    dictionaries_.Add(dictId, new TokenDictionary(
                                                                    dictId,
                                                                    Convert.ToInt64( pred.Id ),
                                                                    IsCaseSensitive_( pred.TokenRule )
                                                                  ) );
                }
            }

            return;
        }

        public static TokenDictionary GetDictionary( object dictionaryId, object tokenRuleId )
        {
            // Uses the static tracer before taking any lock, so Initialize must already have run.
            tracer_.Debug( "Getting dictionary {0} for inspection", dictionaryId );
            
            long dictId = Convert.ToInt64( dictionaryId );
            long tokenId = Convert.ToInt64( tokenRuleId );


            lock( lock_ )
            {
                TokenDictionary retVal = InternalGetDictionary_( dictId );

                // A dictionary counts as fetched once it holds items; one whose repository fetch
                // returned nothing stays at zero and is fetched again on the next call.
                if( retVal.Count > 0 )	// already fetched
                {
                    return retVal;
                }
            }

            tracer_.Info( "Dictionary {0} is not populated - fetching.", dictionaryId );
            // not yet fetched and must be done outside the lock
            List<DefItem> fetchedItems = new List<DefItem>();
            
            bool moreItems = true;
            uint iOffSet = 0;
            
            // Pulls items in chunks, passing MAX_CHUNK_SIZE as the size and 0, 1, 2 and so on as
            // the offset, until the repository reports no more items; this runs outside the lock
            // so slow repository reads do not block other callers.
            while( moreItems )
            {
                fetchedItems.AddRange( repository_.GetAllDictionaryItems( dictId, iOffSet++, MAX_CHUNK_SIZE, out moreItems ) );
            }
            
            lock( lock_ )
            {
                // Checks again because another thread may have filled the same dictionary while
                // this one was fetching; in that case the items fetched here are discarded.
                TokenDictionary retVal = InternalGetDictionary_( dictId );

                if( retVal.Count > 0 )	// already fetched
                {
                    return retVal;
                }

                foreach( DefItem di in fetchedItems )
                {
                    // Each pattern carries the caller's token rule id and the dictionary's own
                    // predicate id.
                    retVal.Add( new TokenPatternData(
                                                        di.Value, 
                                                        Convert.ToInt64( di.Id ), 
                                                        di.PublicInfo, 
                                                        tokenId, 
                                                        retVal.TokenPredicateId
                                                    ) );
                }
                return retVal;
            }
        }

        private static TokenDictionary InternalGetDictionary_(long lDefId)
        {
            // Throws ArgumentException for an id not registered through AddFromTokenPredicate
            // since the last Initialize.
            if( !(dictionaries_.ContainsKey( lDefId )) )
            {
                throw new ArgumentException( "dictionaryId does not map to a dictionary. GetDictionary is supposed to be called after the dictionary was added" );
            }

            TokenDictionary retVal = dictionaries_[lDefId];

            return retVal;
        }

        private static bool IsCaseSensitive_( TokenizationRule tokenizationRule )
        {
            // Case sensitivity is on only when the rule's search provider arguments contain
            // CaseSensetive=Y, spelled exactly that way.
            return tokenizationRule.SearchProviderArgs.Contains( "CaseSensetive" + '=' + "Y" );
        }

        private static Dictionary<long, TokenDictionary> dictionaries_;
        private static IReadOnlyPolicyRepository repository_;
        private static Tracer tracer_;

        private static readonly object lock_ = new object();

    }
}
