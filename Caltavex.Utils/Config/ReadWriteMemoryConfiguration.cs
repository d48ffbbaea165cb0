using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Caltavex.Utils.Config
{
    /// <summary>
    /// Configuration items kept in memory. Items are written only by the thread that holds the
    /// modification lock; reads wait while another thread holds it.
    /// </summary>
    [Serializable]
    public class ReadWriteMemoryConfiguration : IConfiguration
    {
        // The items also serve as the lock, so the object stays serializable.
        private readonly Hashtable items_;

        public ReadWriteMemoryConfiguration()
        {
            items_ = new Hashtable();
        }

        public ReadWriteMemoryConfiguration(int capacity)
        {
            items_ = new Hashtable(capacity);
        }

        /// <summary>A configuration holding a copy of the items.</summary>
        public ReadWriteMemoryConfiguration(IDictionary items)
        {
            items_ = new Hashtable(items);
        }

        /// <summary>A configuration holding a copy of the other configuration's items.</summary>
        public ReadWriteMemoryConfiguration(IConfiguration other)
        {
            items_ = new Hashtable();
            CopyItems_(other);
        }

        public object this[string key]
        {
            get
            {
                lock (items_)
                {
                    if (!items_.ContainsKey(key))
                    {
                        throw new KeyNotFoundException(string.Format("No configuration item '{0}'", key));
                    }
                    return items_[key];
                }
            }
            set
            {
                CheckModificationLock_();
                items_[key] = value;
                changed_ = true;
            }
        }

        public bool HasItem(string key)
        {
            lock (items_)
            {
                return items_.ContainsKey(key);
            }
        }

        public int ItemCount
        {
            get
            {
                lock (items_)
                {
                    return items_.Count;
                }
            }
        }

        /// <summary>A copy of the item names, taken when called.</summary>
        public ICollection<string> ItemNames
        {
            get
            {
                lock (items_)
                {
                    List<string> names = new List<string>(items_.Count);
                    foreach (object key in items_.Keys)
                    {
                        names.Add((string)key);
                    }
                    return names;
                }
            }
        }

        public void AcquireModificationLock()
        {
            Monitor.Enter(items_);
            lockDepth_++;
        }

        public void ReleaseModificationLock()
        {
            bool notify = --lockDepth_ == 0 && changed_;
            if (notify)
            {
                changed_ = false;
            }
            Monitor.Exit(items_);
            ActionHandler handler = OnConfigurationChange;
            if (notify && handler != null)
            {
                handler();
            }
        }

        [field: NonSerialized]
        public event ActionHandler OnConfigurationChange;

        // Written only by the thread that holds the modification lock.
        [NonSerialized]
        private bool changed_;
        [NonSerialized]
        private int lockDepth_;

        /// <summary>Adds the other configuration's items, replacing those of the same name.</summary>
        public void AddAllItems(IConfiguration other)
        {
            CheckModificationLock_();
            CopyItems_(other);
            changed_ = true;
        }

        public void RemoveItem(string key)
        {
            CheckModificationLock_();
            items_.Remove(key);
            changed_ = true;
        }

        private void CopyItems_(IConfiguration other)
        {
            foreach (string name in other.ItemNames)
            {
                items_[name] = other[name];
            }
        }

        private void CheckModificationLock_()
        {
            if (!Monitor.IsEntered(items_))
            {
                throw new InvalidOperationException("The configuration is written without holding its modification lock");
            }
        }
    }
}
