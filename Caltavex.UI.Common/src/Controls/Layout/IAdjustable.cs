namespace Caltavex.UI.Common.Controls.Layout
{
    /// <summary>
    /// Interface to be implemented by controls capable of getting and setting their sizes
    /// </summary>
    public interface IAdjustable : Syncfusion.Windows.Forms.Tools.IProvideLayoutInformation
    {
        /// <summary>
        /// Hides the Size member of the base layout interface with a settable one.
        /// </summary>
        new System.Drawing.Size Size { get; set;}
    }
}
