/*
 * Provides two Panel subclasses. MinSizePanel grows itself to at least a given minimum size
 * whenever its size changes or the minimum is set. DottedPanel draws a horizontal row of dots
 * through its vertical middle.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Controls.Basic
{
	public class MinSizePanel : System.Windows.Forms.Panel
	{
		private System.ComponentModel.Container components;
		/// <summary>
		/// Size.Empty (0x0) means no minimum, and OnSizeChanged skips the clamp in that case.
		/// </summary>
		private System.Drawing.Size _minSize = Size.Empty;

		public MinSizePanel()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		public Size MinSize
		{
			get
			{
				return _minSize;
			}
			set
			{
				_minSize = value;
				// Passing null applies the new minimum at once without raising SizeChanged,
				// because OnSizeChanged only forwards non-null args to the base.
				OnSizeChanged(null);
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			// Each dimension grows to at least the minimum, so a size of 80x60 with a minimum of
			// 100x50 becomes 100x60.
			if (!_minSize.Equals(Size.Empty))
			{
				this.Size = new Size(
					Math.Max(this.Size.Width, _minSize.Width),
					Math.Max(this.Size.Height, _minSize.Height));
			}

			if (null != e)
			{
				base.OnSizeChanged (e);
			}
		}
	}

	public class DottedPanel : System.Windows.Forms.Panel
	{
		private System.ComponentModel.Container components;

		public DottedPanel()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();			
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear( this.BackColor );
			int centerY = this.Height / 2;
			// Dots are single pixels four apart, offset one pixel left of x; a width of 10 gives x
			// = 0, 4, 8 and dots at -1, 3, 7, so the first falls outside the panel.
			for (int x = 0; x < this.Width; x += 4)
			{
				e.Graphics.FillRectangle(
					new SolidBrush(this.ForeColor),
					x-1, centerY-1, 1, 1);
			}
		}
	}
}
