// Part of the Xceed editors stand-in (Xceed.Editors; paid library): the borderless window that
// shows an editor's drop-down control under (or above) the editor and closes when it loses focus.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Xceed.Editors
{
    internal class DropDownForm : Form
    {
        public DropDownForm(Control content)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            content.Dock = DockStyle.Fill;
            Controls.Add(content);
        }

        /// <summary>Shows the window with its top left corner at a point of the owner.</summary>
        public void Show(Control owner, Point location, Size size)
        {
            Bounds = new Rectangle(owner.PointToScreen(location), size);
            Owner = owner.FindForm();
            Show();
            Activate();
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            Hide();
        }
    }
}
