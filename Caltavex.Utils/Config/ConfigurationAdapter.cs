using System;
using System.Collections.Generic;

namespace Caltavex.Utils.Config
{
    /// <summary>
    /// A view of another configuration that shows only the named items; reads and writes of
    /// those items go to the configuration behind it.
    /// </summary>
    public class ConfigurationAdapter : IConfiguration
    {
        private readonly IConfiguration inner_;
        private readonly HashSet<string> keys_;

        public ConfigurationAdapter(IConfiguration inner, string[] keys)
        {
            inner_ = inner;
            keys_ = new HashSet<string>(keys);
        }

        public object this[string key]
        {
            get
            {
                CheckKey_(key);
                return inner_[key];
            }
            set
            {
                CheckKey_(key);
                inner_[key] = value;
            }
        }

        public bool HasItem(string key)
        {
            return keys_.Contains(key) && inner_.HasItem(key);
        }

        public int ItemCount
        {
            get { return ItemNames.Count; }
        }

        public ICollection<string> ItemNames
        {
            get
            {
                List<string> names = new List<string>();
                foreach (string key in keys_)
                {
                    if (inner_.HasItem(key))
                    {
                        names.Add(key);
                    }
                }
                return names;
            }
        }

        public void AcquireModificationLock()
        {
            inner_.AcquireModificationLock();
        }

        public void ReleaseModificationLock()
        {
            inner_.ReleaseModificationLock();
        }

        public event ActionHandler OnConfigurationChange
        {
            add { inner_.OnConfigurationChange += value; }
            remove { inner_.OnConfigurationChange -= value; }
        }

        private void CheckKey_(string key)
        {
            if (!keys_.Contains(key))
            {
                throw new KeyNotFoundException(string.Format("The configuration item '{0}' is not in this view", key));
            }
        }
    }
}
