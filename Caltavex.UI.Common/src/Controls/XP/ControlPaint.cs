using System.Drawing;
using System.Drawing.Drawing2D;

namespace Caltavex.UI.Common.Controls.XP
{
	/// <summary>
	/// Drawing helpers of the XP controls: the rounded frames, the flat border and the colour of
	/// disabled text. Inside this namespace the name stands for this class rather than
	/// System.Windows.Forms.ControlPaint.
	/// </summary>
	public sealed class ControlPaint
	{
		/// <summary>
		/// The colour of the flat XP border around lists and buttons.
		/// </summary>
		private static readonly Color BorderColor = Color.FromArgb(127, 157, 185);

		private ControlPaint()
		{
		}

		/// <summary>
		/// The colour of the text of a disabled control.
		/// </summary>
		public static Color DisabledForeColor
		{
			get { return SystemColors.GrayText; }
		}

		/// <summary>
		/// Draws the outline of the rectangle with its corners rounded; indent is the width and
		/// height of each corner's arc. An empty indent draws square corners.
		/// </summary>
		public static void DrawRoundedRectangle(Graphics graphics, Pen pen, Rectangle rect, Size indent)
		{
			using (GraphicsPath path = RoundedRectanglePath(rect, indent))
			{
				graphics.DrawPath(pen, path);
			}
		}

		/// <summary>
		/// Draws a one-pixel flat border in the XP border colour around the given area.
		/// </summary>
		public static void DrawBorder(Graphics graphics, int x, int y, int width, int height)
		{
			using (Pen pen = new Pen(BorderColor, 0))
			{
				graphics.DrawRectangle(pen, x, y, width, height);
			}
		}

		/// <summary>
		/// The outline of a rectangle whose corners are arcs of the indent's size; the arcs shrink to
		/// fit a rectangle smaller than two indents.
		/// </summary>
		internal static GraphicsPath RoundedRectanglePath(Rectangle rect, Size indent)
		{
			int arcWidth = System.Math.Min(indent.Width * 2, rect.Width);
			int arcHeight = System.Math.Min(indent.Height * 2, rect.Height);
			GraphicsPath path = new GraphicsPath();
			if (arcWidth <= 0 || arcHeight <= 0)
			{
				path.AddRectangle(rect);
				return path;
			}
			path.AddArc(rect.Left, rect.Top, arcWidth, arcHeight, 180, 90);
			path.AddArc(rect.Right - arcWidth, rect.Top, arcWidth, arcHeight, 270, 90);
			path.AddArc(rect.Right - arcWidth, rect.Bottom - arcHeight, arcWidth, arcHeight, 0, 90);
			path.AddArc(rect.Left, rect.Bottom - arcHeight, arcWidth, arcHeight, 90, 90);
			path.CloseFigure();
			return path;
		}
	}
}
