/*
 * Translates user names between directory name formats through three tiers: an in-memory cache, a
 * persistent database cache, and a live directory lookup. A hit in a lower tier is copied into the
 * tiers above it. The in-memory cache is bounded by two configured sizes. When it grows past the
 * maximum, the entries with the oldest last-use times are removed until the optimal size remains.
 * A lookup that throws returns the input name unchanged.
 */
using System;
using System.Collections.Generic;

using Caltavex.Common.Policy;
using static Caltavex.Common.Domain.DirectoryObject;
using Caltavex.Utils.Config;
using Caltavex.Utils.DB;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Trace;
using Caltavex.Utils.WinOS;

namespace Caltavex
{
    public class UserNameTranslator : IUserNameTranslator
    {
        private Tracer tracer_;
        private Dictionary<string, CacheItem> translationCache_;
        private Object lock_;
        private IDomainManagerDataSource domainManagerDS_;
        private UInt32 optimalSize_;
        private UInt32 maximalSize_;
        private IConfiguration serviceConfig_;

        public UserNameTranslator(IConfiguration config)
        {
            tracer_ = TracerFactory.GetTracer(typeof(UserNameTranslator));
            translationCache_ = new Dictionary<string, CacheItem>();
            lock_ = new Object();
            
            IDBManagerFactory factory = DIUtils.GetComponent<IDBManagerFactory>("ServerDBManagerFactory");
            domainManagerDS_ = new DBDomainManagerDataSource(factory, null);
            
            serviceConfig_ = config;
            serviceConfig_.OnConfigurationChange += ConfigurationChanged_;
            ConfigurationChanged_();
        }

        /// <summary>
        /// Defaults to translating a simple domain name into the NT4 domain format.
        /// </summary>
        public string Translate(string name)
        {
            return Translate(ActiveDirectoryNameType.Domain_SimpleName, name, ActiveDirectoryNameType.NT4_DOMAIN);
        }

        /// <summary>
        /// An in-memory hit refreshes the entry's timestamp, which keeps often-used names from
        /// being trimmed. The database and directory steps run outside the lock, so two threads
        /// translating one name both write, and the later write wins. Caches are keyed by the name
        /// alone.
        /// </summary>
        public string Translate(ActiveDirectoryNameType sourceType, string name, ActiveDirectoryNameType targetType)
        {
            CacheItem item;
            string adUtilsTranslatedName, translatedName;

            try
            {
                lock (lock_)
                    if (translationCache_.TryGetValue(name, out item))
                    {
                        tracer_.Info("Translated name {0} to {1} by Non persistent cache.", name, item.Name);
                        item.TimeStamp = DateTime.Now;
                        return item.Name;
                    }

                adUtilsTranslatedName = domainManagerDS_.GetCachedTranslatedName(name, ObjectType.User);
                // An empty or null stored translation counts as a miss and falls through to the
                // directory lookup.
                if (!String.IsNullOrEmpty(adUtilsTranslatedName))
                {
                    tracer_.Info("Translated name {0} to {1} by persistent cache.", name, adUtilsTranslatedName);
                    AddToCache_(name, adUtilsTranslatedName);
                    return adUtilsTranslatedName;
                }

                adUtilsTranslatedName = ActiveDirectoryUtils.TranslateName(sourceType, name, targetType);
                tracer_.Info("Translated name {0} to {1} by AD Utils.", name, adUtilsTranslatedName);
                AddToCache_(name, adUtilsTranslatedName);
                domainManagerDS_.AddTranslationToCache(new TranslationCacheEntry(name, adUtilsTranslatedName, ObjectType.User));
                return adUtilsTranslatedName;
            }
            catch (Exception ex)
            {
                tracer_.Warning(ex, "Could not translate user {0}", name);
            }

            return name;
        }
        
        /// <summary>
        /// Runs at construction and on every configuration change; new sizes take effect at the
        /// next insertion.
        /// </summary>
        private void ConfigurationChanged_()
        {
            maximalSize_ = Convert.ToUInt32(serviceConfig_[SettingsPolicyProperties.CacheSizes.UserNameTranslatorMaxCacheSize.ToString()]);
            optimalSize_ = Convert.ToUInt32(serviceConfig_[SettingsPolicyProperties.CacheSizes.UserNameTranslatorOptimalCacheSize.ToString()]);
        }

        private void AddToCache_(string name, string translatedName)
        {
            lock (lock_)
                translationCache_[name] = new CacheItem(translatedName);

            // A trim starts only when an insertion pushes the count above maximalSize_. Example:
            // with a maximum of 100 and an optimum of 80, the 101st entry starts a trim that
            // removes 21 entries.
            if (translationCache_.Count > maximalSize_)
                trimCache_();
        }

        /// <summary>
        /// Trim the current cache down to the configured optimal size. 
        /// Cache trimming is done by removing the oldest elements.
        /// </summary>
        private void trimCache_()
        {
            long deleteCount;
            SortedDictionary<DateTime, string> itemsToDelete;
            DateTime maxTimeStamp;
            DateTime stamp;
            CacheItem item;

            lock (lock_)
            {
                // Keeps deleteCount candidates ordered newest first, with maxTimeStamp as the
                // newest of them; a later, older item replaces that newest candidate. Example:
                // with deleteCount 2 and stamps 5, 3, 1, the first two fill the set with max 5.
                // Then 1 enters, 5 leaves and max becomes 3, leaving {3, 1}.
                deleteCount = translationCache_.Count - optimalSize_;
                itemsToDelete = new SortedDictionary<DateTime, string>(new ReverseDateComparer());
                maxTimeStamp = DateTime.MinValue;

                foreach (string key in translationCache_.Keys)
                {
                    item = translationCache_[key];
                    if (itemsToDelete.Count < deleteCount)
                    {
                        // The dictionary is keyed by timestamp, so an equal timestamp is moved
                        // forward by a tick to keep the keys distinct.
                        stamp = UniqueStamp_(itemsToDelete, item.TimeStamp);
                        itemsToDelete.Add(stamp, key);
                        if (stamp > maxTimeStamp)
                            maxTimeStamp = stamp;
                    }
                    else if (item.TimeStamp < maxTimeStamp)
                    {
                        itemsToDelete.Add(UniqueStamp_(itemsToDelete, item.TimeStamp), key);
                        maxTimeStamp = DeleteLastItem_(itemsToDelete);
                    }
                 }

                tracer_.Info("Removing {0} items from authentication cache because the cache is too big.", itemsToDelete.Count);
                foreach (string keyValue in itemsToDelete.Values)
                    translationCache_.Remove(keyValue);
            }
        }

        /// <summary>
        /// Bumps the stamp one tick at a time until it is not already a key, so entries with equal
        /// last-use times all fit. Only the sort key changes; the cache entry keeps its own
        /// timestamp.
        /// </summary>
        private static DateTime UniqueStamp_(SortedDictionary<DateTime, string> itemsToDelete, DateTime stamp)
        {
            while (itemsToDelete.ContainsKey(stamp))
                stamp = stamp.AddTicks(1);
            return stamp;
        }

        /// <summary>
        /// Under the reverse comparer the first key is the newest. It is removed, and the second
        /// key becomes the new maximum. The caller adds an item first, so at least two keys are
        /// present here.
        /// </summary>
        private static DateTime DeleteLastItem_(SortedDictionary<DateTime, string> itemsToDelete)
        {
            DateTime key;
            DateTime nextkey;
            var e = itemsToDelete.GetEnumerator();
            e.MoveNext();
            key = e.Current.Key;
            e.MoveNext();
            nextkey = e.Current.Key;
            itemsToDelete.Remove(key);
            return nextkey;
        }

        private class ReverseDateComparer : IComparer<DateTime>
        {
            public int Compare(DateTime a, DateTime b)
            {
                return b.CompareTo(a);
            }
        }

        /// <summary>
        /// TimeStamp is set at creation and refreshed on each in-memory hit; trimming sorts on it.
        /// </summary>
        private class CacheItem
        {
            public string Name;
            public DateTime TimeStamp;

            public CacheItem(string name)
            {
                Name = name;
                TimeStamp = DateTime.Now;
            }
        }
    }
}
