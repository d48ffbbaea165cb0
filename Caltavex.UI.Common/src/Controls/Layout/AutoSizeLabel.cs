/*
 * Keeps a label's height fitted to its word-wrapped text. Whenever the text, font or size changes,
 * it measures the text wrapped to the current width and sets Height to the rounded-up result. It
 * also offers a write-only tooltip and reports its current size as both its minimum and preferred
 * layout size.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

namespace Caltavex.UI.Common.Controls.Layout
{
	public class AutoSizeLabel : Label, IProvideLayoutInformation
	{
		protected override void OnTextChanged(EventArgs e)
		{
			AdaptVerticalSize();
			base.OnTextChanged(e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			AdaptVerticalSize();
			base.OnFontChanged (e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			// Setting Height below raises SizeChanged again. That second pass measures the same
			// height, so the inequality check stops the recursion.
			AdaptVerticalSize();
			base.OnSizeChanged (e);
		}

		private void AdaptVerticalSize()
		{
			SuspendLayout();
			using (Graphics g = CreateGraphics())
			{
				// adapt height of control for multi-line text
				int newHeight = (int)Math.Ceiling(g.MeasureString(this.Text, this.Font, this.Width).Height);
				if (this.Height != newHeight)
					this.Height = newHeight;
			}
			ResumeLayout();
		}

		private ToolTip _toolTip = new ToolTip();

		public string TooltipText
		{
			set { _toolTip.SetToolTip(this, value); }
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);

			if (disposing)
				_toolTip.Dispose();
		}

		#region IProvideLayoutInformation Members

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public System.Drawing.Size MinimumSize
		{
			// Minimum and preferred size both equal the size just fitted, so a layout cannot
			// shrink the label below its measured text.
			get { return this.Size; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public System.Drawing.Size PreferredSize
		{
			get { return this.Size; }
		}

		#endregion
	}
}
