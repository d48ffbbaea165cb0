using Caltavex.Utils.Platform.Features;

namespace Caltavex.Utils.Platform.Menus
{
    /// <summary>Runs the feature of a clicked menu item.</summary>
    public delegate void MenuItemClickHandler(Feature feature);
}
