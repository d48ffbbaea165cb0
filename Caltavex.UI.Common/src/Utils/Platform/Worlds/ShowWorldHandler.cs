namespace Caltavex.UI.Common.Utils.Platform.Worlds
{
    /// <summary>
    /// Handles a request to show a world by its name
    /// </summary>
    /// <param name="worldName">the name of the world to show</param>
    public delegate void ShowWorldHandler(string worldName);
}
