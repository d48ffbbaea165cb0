using System.Resources;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Controls.Basic
{
    /// <summary>
    /// Interface to be implemented by Tab panels for use with TabMaker
    /// </summary>
    public interface ITab
    {
        /// <summary>
        /// A name to be shown on the tabs
        /// </summary>
        string TabName { get;}

        /// <summary>
        /// The panel to be used as the TabPage object
        /// </summary>
        Control TabObject { get;}

        /// <summary>
        /// Specific help relevant for the tab
        /// </summary>
        string HelpTopic { get;}

        /// <summary>
        /// The initialization index of the tab in its tab control
        /// </summary>
        int TabControlIndex { get; }

        /// <summary>
        /// Initialize the Tab 
        /// </summary>
        void Init();

        /// <summary>
        /// Localize the Tab
        /// </summary>
        /// <param name="mgr"></param>
        void Localize(ResourceManager mgr);
    }

}
