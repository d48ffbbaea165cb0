using System;
using System.Collections.Generic;

namespace Caltavex.Utils.Config
{
    /// <summary>
    /// A read-only view of several configurations: an item is read from the first layer that has
    /// it, so earlier layers hide the same items of later ones.
    /// </summary>
    public class ReadOnlyLayeredConfiguration : IConfiguration
    {
        private readonly IConfiguration[] layers_;

        public ReadOnlyLayeredConfiguration(IConfiguration[] layers)
        {
            ArgumentGuard.NotNull(layers);
            layers_ = (IConfiguration[])layers.Clone();
        }

        public object this[string key]
        {
            get
            {
                foreach (IConfiguration layer in layers_)
                {
                    if (layer.HasItem(key))
                    {
                        return layer[key];
                    }
                }
                throw new KeyNotFoundException(string.Format("No configuration item '{0}'", key));
            }
            set { throw new NotSupportedException("The configuration is read-only"); }
        }

        public bool HasItem(string key)
        {
            return Array.Exists(layers_, layer => layer.HasItem(key));
        }

        public int ItemCount
        {
            get { return ItemNames.Count; }
        }

        public ICollection<string> ItemNames
        {
            get
            {
                HashSet<string> names = new HashSet<string>();
                foreach (IConfiguration layer in layers_)
                {
                    names.UnionWith(layer.ItemNames);
                }
                return names;
            }
        }

        public void AcquireModificationLock()
        {
            throw new NotSupportedException("The configuration is read-only");
        }

        public void ReleaseModificationLock()
        {
            throw new NotSupportedException("The configuration is read-only");
        }

        /// <summary>A read-only configuration never changes.</summary>
        public event ActionHandler OnConfigurationChange
        {
            add { }
            remove { }
        }
    }
}
