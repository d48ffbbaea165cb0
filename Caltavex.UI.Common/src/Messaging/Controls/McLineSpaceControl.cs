/*
 * A placeholder control, 10 by 10 pixels, that paints itself double-buffered over a transparent
 * background.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Messaging.Controls
{
    internal class McLineSpaceControl : Control
    {
        private readonly Size DefaultCtlSize = new Size(10, 10);
        public McLineSpaceControl()
        {
            Size = DefaultCtlSize;
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            UpdateStyles();
            // Must come after SetStyle, because Windows Forms rejects a transparent BackColor
            // unless SupportsTransparentBackColor is enabled.
            BackColor = Color.Transparent;
        }
    }
}
