namespace Caltavex.Utils.Platform.Menus
{
    /// <summary>Where a menu's configuration comes from.</summary>
    public interface IMenuConfigurationSource
    {
        /// <summary>The root of the menu: its children are the menu's items.</summary>
        MenuItemConfig GetMenuConfig();
    }
}
