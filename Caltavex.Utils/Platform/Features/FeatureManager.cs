using System;
using System.Collections.Generic;

namespace Caltavex.Utils.Platform.Features
{
    /// <summary>
    /// The program's features by name: the parts that implement a feature add it here, the menus
    /// and invokers look it up by name.
    /// </summary>
    public static class FeatureManager
    {
        private static readonly Dictionary<string, Feature> features_ = new Dictionary<string, Feature>();

        /// <summary>Raised when a feature is added, so menus re-read what they may offer.</summary>
        public static event EventHandler ManagerChanged;

        /// <summary>Adds the feature, replacing one of the same name.</summary>
        public static void AddFeature(Feature feature)
        {
            ArgumentGuard.NotNull(feature, "feature");
            lock (features_)
            {
                features_[feature.Name] = feature;
            }
            EventHandler handler = ManagerChanged;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }

        /// <summary>The feature of that name, or null when none was added.</summary>
        public static Feature GetFeature(string name)
        {
            ArgumentGuard.NotNullOrEmpty(name);
            lock (features_)
            {
                Feature feature;
                return features_.TryGetValue(name, out feature) ? feature : null;
            }
        }
    }
}
