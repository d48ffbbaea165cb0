namespace Caltavex.UI.Common.Controls.XP
{
    /// <summary>
    /// How a skin image is sized.
    /// </summary>
    public enum SkinSizeMode
    {
        /// <summary>
        /// Zero is Normal, so an unset mode does not stretch the image.
        /// </summary>
        Normal = 0,
        StretchImage = 1,
    }
}
