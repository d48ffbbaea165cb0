using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Controls.XP
{
	/// <summary>
	/// Push button drawn in the XP style: a rounded frame over a light gradient, which turns warm
	/// while the mouse is over the button, darker while it is pressed, and grey while disabled.
	/// </summary>
	public class XpButton : Button
	{
		private static readonly Size CornerIndent = new Size(3, 3);
		private static readonly Color FrameColor = Color.FromArgb(0, 60, 116);
		private static readonly Color DisabledFrameColor = Color.FromArgb(201, 199, 186);

		private bool hover_;
		private bool pressed_;

		public XpButton()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
		}

		/// <summary>
		/// The state the button is drawn in.
		/// </summary>
		protected ControlState State
		{
			get
			{
				if (!Enabled)
					return ControlState.Disabled;
				if (pressed_ && hover_)
					return ControlState.Pressed;
				if (hover_)
					return ControlState.Hover;
				return IsDefault ? ControlState.Default : ControlState.Normal;
			}
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			hover_ = true;
			Invalidate();
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			hover_ = false;
			Invalidate();
			base.OnMouseLeave(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				pressed_ = true;
				Invalidate();
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			pressed_ = false;
			Invalidate();
			base.OnMouseUp(e);
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			Invalidate();
			base.OnEnabledChanged(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			using (SolidBrush back = new SolidBrush(Parent != null ? Parent.BackColor : BackColor))
			{
				g.FillRectangle(back, ClientRectangle);
			}
			Rectangle frame = new Rectangle(0, 0, Width - 1, Height - 1);
			if (frame.Width <= 0 || frame.Height <= 0)
				return;

			ControlState state = State;
			Color top, bottom;
			switch (state)
			{
				case ControlState.Pressed:
					top = Color.FromArgb(229, 228, 221);
					bottom = Color.FromArgb(226, 226, 218);
					break;
				case ControlState.Hover:
					top = Color.FromArgb(255, 240, 207);
					bottom = Color.FromArgb(248, 179, 48);
					break;
				case ControlState.Disabled:
					top = bottom = Color.FromArgb(245, 244, 234);
					break;
				default:
					top = Color.White;
					bottom = Color.FromArgb(214, 208, 197);
					break;
			}
			using (GraphicsPath path = ControlPaint.RoundedRectanglePath(frame, CornerIndent))
			using (LinearGradientBrush fill = new LinearGradientBrush(frame, top, bottom, LinearGradientMode.Vertical))
			{
				g.FillPath(fill, path);
			}
			using (Pen pen = new Pen(state == ControlState.Disabled ? DisabledFrameColor : FrameColor))
			{
				ControlPaint.DrawRoundedRectangle(g, pen, frame, CornerIndent);
				if (state == ControlState.Default)
				{
					// The default button carries a second, inner frame.
					Rectangle inner = Rectangle.Inflate(frame, -1, -1);
					pen.Color = Color.FromArgb(105, 130, 238);
					ControlPaint.DrawRoundedRectangle(g, pen, inner, CornerIndent);
				}
			}

			Color textColor = state == ControlState.Disabled ? ControlPaint.DisabledForeColor : ForeColor;
			TextRenderer.DrawText(g, Text, Font, ClientRectangle, textColor,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
			if (Focused && ShowFocusCues)
			{
				System.Windows.Forms.ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(ClientRectangle, -3, -3));
			}
		}
	}
}
