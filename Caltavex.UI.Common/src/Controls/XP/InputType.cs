namespace Caltavex.UI.Common.Controls.XP
{
    /// <summary>
    /// Kind of input accepted by a text control.
    /// </summary>
    public enum InputType
    {
        /// <summary>
        /// Zero is Normal, so an unset input type accepts any text.
        /// </summary>
        Normal = 0,
        Number = 1,
        Amount = 2,
        PhoneNumber = 3,
    }
}
