namespace Caltavex.UI.Common.Controls.XP
{
    /// <summary>
    /// Direction of an arrow.
    /// </summary>
    internal enum ArrowDirection
    {
        /// <summary>
        /// Values run clockwise from left, zero to three.
        /// </summary>
        Left = 0,
        Up = 1,
        Right = 2,
        Down = 3,
    }
}
