using System.Resources;

namespace Caltavex.Utils.Platform.Menus
{
    /// <summary>A menu item driven by its configuration: its feature, contexts and licence.</summary>
    public interface IMenuItem
    {
        /// <summary>The menu control's own item.</summary>
        object Item { get; }

        bool Enabled { get; }

        bool Visible { get; }

        /// <summary>Runs the item's feature when it is clicked; by default the feature is executed.</summary>
        MenuItemClickHandler ClickHandler { set; }

        void Localize(ResourceManager resourceManager);

        /// <summary>Re-reads the item's state from its feature and the contexts.</summary>
        void Update();
    }
}
