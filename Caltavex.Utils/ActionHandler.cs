namespace Caltavex.Utils
{
    /// <summary>A notification that something happened, with no arguments.</summary>
    public delegate void ActionHandler();
}
