namespace Caltavex.UI.Common.Controls.Basic
{
    /// <summary>
    /// Handles the event for selecting an option in the navigation panel
    /// </summary>
    /// <param name="sender">the sender of the event (the options control)</param>
    /// <param name="e">contains the item tag and name </param>
    public delegate void NavigationItemSelectedHandler(object sender, NavigationPanelEventArgs e);
}
