namespace Caltavex.Utils.Platform.Menus
{
    /// <summary>A menu built from a menu configuration: the menu control, its items by name, and their texts.</summary>
    public interface IMenuManager
    {
        /// <summary>The menu control that was built.</summary>
        object GetMenu();

        /// <summary>The item of that name, or null.</summary>
        IMenuItem GetItem(string itemName);

        /// <summary>Sets the items' texts from the resources of the menu's base name.</summary>
        void LocalizeMenu();
    }
}
