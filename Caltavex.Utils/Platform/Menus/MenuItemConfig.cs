using System.Collections.Generic;

namespace Caltavex.Utils.Platform.Menus
{
    /// <summary>
    /// One item of a menu configuration: its name, text key and feature; the contexts that show or
    /// enable it (including) or keep it out (excluding); the licensed features it needs (any one);
    /// and its child items.
    /// </summary>
    public class MenuItemConfig
    {
        private readonly List<MenuItemConfig> children_ = new List<MenuItemConfig>();

        public MenuItemConfig(MenuItemConfig parent, string name)
        {
            ArgumentGuard.NotNullOrEmpty(name);
            Parent = parent;
            Name = name;
            IncludingContexts = new List<string>();
            ExcludingContexts = new List<string>();
            LicensedFeatures = new List<string>();
            if (parent != null)
            {
                parent.children_.Add(this);
            }
        }

        public MenuItemConfig Parent { get; private set; }

        public string Name { get; private set; }

        public bool IsSeperator { get; set; }

        /// <summary>The resource key of the item's text.</summary>
        public string LocalizationKey { get; set; }

        /// <summary>The feature the item runs; empty for an item that only holds others.</summary>
        public string FeatureName { get; set; }

        public IList<string> IncludingContexts { get; private set; }

        public IList<string> ExcludingContexts { get; private set; }

        public IList<string> LicensedFeatures { get; private set; }

        public OutOfContextBehavior BehaviorOutOfContext { get; set; }

        public IList<MenuItemConfig> Children
        {
            get { return children_; }
        }

        public bool HasChildren()
        {
            return children_.Count > 0;
        }
    }
}
