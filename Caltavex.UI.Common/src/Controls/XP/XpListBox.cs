/*
 * Repaints the list box's non-client area after the default handling of WM_NCPAINT. It draws a
 * standard border at the outer edge and a rectangle in the back colour just inside it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

namespace Caltavex.UI.Common.Controls.XP
{
    public class XpListBox : ListBox
    {
        public XpListBox()
        {
            ResizeRedraw = true;
        }

        [ DllImport("user32.dll") ]
        private static extern IntPtr GetWindowDC(IntPtr hWnd);

        [ DllImport("user32.dll") ]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
		
        protected  override void WndProc(ref Message m)
        {
            // The base paints first, so the border drawn below ends up on top.
            base.WndProc(ref m);
			if (m.Msg == 0x85 /*WM_NCPAINT*/)
			{
				IntPtr hdc = GetWindowDC(m.HWnd);
				Graphics g = Graphics.FromHdc(hdc);
				ControlPaint.DrawBorder(g, 0, 0, Width - 1, Height - 1);
				DrawInnerBorder(g);
				g.Dispose();
				ReleaseDC(m.HWnd, hdc);
			}
        }
		
		private void DrawInnerBorder(Graphics g)
		{
			g.DrawRectangle(new Pen(BackColor, 0), 1, 1, Width - 3, Height - 3);
		}
    }
}
