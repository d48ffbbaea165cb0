namespace Caltavex.Utils.Platform.Menus
{
    /// <summary>What a menu item does while none of its contexts is entered.</summary>
    public enum OutOfContextBehavior
    {
        Disable,
        Hide
    }
}
