namespace Caltavex.UI.Common.Controls.XP
{
    /// <summary>
    /// Visual state of a control.
    /// </summary>
    public enum ControlState
    {
        /// <summary>
        /// Zero is Normal, so an unset state draws as normal.
        /// </summary>
        Normal = 0,
        Hover = 1,
        Pressed = 2,
        Default = 3,
        Disabled = 4,
    }
}
