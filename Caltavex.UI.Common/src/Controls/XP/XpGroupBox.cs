/*
 * Draws a group box by hand: a rounded border offset down by half the caption height, then a
 * back-color patch and the caption text at x=7 so the border line breaks behind the caption.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Controls.XP
{
	public class XpGroupBox : GroupBox
	{
		static Color clrBorder = Color.FromArgb(208, 208, 191);
		Size szIndent;
		
		public XpGroupBox()
		{
			// UserPaint lets OnPaint below do all the drawing.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			szIndent = new Size(8, 8);
		}
		
		// Always turn off XP styles
		public FlatStyle FlatStyle
		{
			get{ return base.FlatStyle; }
			set{ base.FlatStyle = FlatStyle.Standard;	}
		}
		
		// Paints against colored background
		protected override void OnPaint(PaintEventArgs ea)
		{
			Graphics grfx = ea.Graphics;
			Size sizeText = grfx.MeasureString(Text, Font).ToSize();
			
			// Half the text height puts the border's top edge through the caption's middle; for
			// text 14 pixels high, the border starts at y=7.
			int iHeight = sizeText.Height / 2;
			Rectangle rect = new Rectangle(0, iHeight,
			Width - 1, Height - iHeight - 1);
			
			ControlPaint.DrawRoundedRectangle(grfx, new Pen(clrBorder, 0),
			                                  rect, szIndent);
			grfx.FillRectangle(new SolidBrush(BackColor),
			                   7, 0, sizeText.Width - 1, sizeText.Height);
			
			Color color = ForeColor;
			
			if (Enabled)
			{
				// Only the default ControlText color becomes blue; a custom ForeColor is kept as
				// set.
				if (color == SystemColors.ControlText)
					color = Color.FromArgb(0, 70, 213);
			}
			else
				color = ControlPaint.DisabledForeColor;
			
			grfx.DrawString(Text, Font, new SolidBrush(color), 7, 0);
		}
	}
}
