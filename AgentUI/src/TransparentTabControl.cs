using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

namespace Agent.UI
{
    /// <summary>
    /// This class is redefined to make tab control transparent.
    /// </summary>
    public class TransparentTabControl : TabControlAdv
    {
        /// <summary>
        /// Without this style, Windows Forms rejects a transparent BackColor with an exception, so
        /// transparent tab backgrounds need it.
        /// </summary>
        public TransparentTabControl()
            : base()
        {
            //supports transparency for tab page.
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }


    }

}
