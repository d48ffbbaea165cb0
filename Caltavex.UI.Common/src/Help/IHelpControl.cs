using System.Windows.Forms;

namespace Caltavex.UI.Common.Help
{
    /// <summary>
    /// Interface for control that have help.
    /// </summary>
    public interface IHelpControl
    {
        /// <summary>
        /// Gets or sets the window's help topic location.
        /// </summary>
        string HelpTopic { get; set;}

        /// <summary>
        /// Show the control's help.
        /// </summary>
        void ShowHelp();

    }
}
