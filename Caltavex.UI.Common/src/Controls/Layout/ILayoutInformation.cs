namespace Caltavex.UI.Common.Controls.Layout
{
    /// <summary>
    /// Interface for Controls capable of setting and getting layout information 
    /// </summary>
    public interface ILayoutInformation : Syncfusion.Windows.Forms.Tools.IProvideLayoutInformation
    {
        /// <summary>
        /// Both members hide the base layout interface members so they can be set as well as read.
        /// </summary>
        new System.Drawing.Size MinimumSize { get; set;}

        new System.Drawing.Size PreferredSize { get; set;}
    }
}
