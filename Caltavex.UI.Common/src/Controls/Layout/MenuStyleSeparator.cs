/*
 * Draws a horizontal separator line, optionally preceded by a left-aligned caption, and reports a
 * computed size to layout code. OnPaint clears to BackColor and draws the caption in ForeColor,
 * centered vertically. It then draws the line from just past the caption, or from the left edge,
 * to the right edge. Changing LineColor, LineWidth, ForeColor or BackColor invalidates the control
 * so that it repaints. MinimumSize and PreferredSize both come from GetRequiredSize, which
 * measures the caption with a Graphics made from the control's window handle.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

namespace Caltavex.UI.Common.Controls.Layout
{
	/// <summary>
	/// A separator bar that looks just like the Syncfusion MenuBar's items separators :)
	/// </summary>
	public class MenuStyleSeparator : System.Windows.Forms.UserControl, IProvideLayoutInformation
	{
		private System.ComponentModel.Container components = null;
		private string text_;
		private Color lineColor_ = Color.Black;
		private int lineWidth_ = 2;
		/// <summary>
		/// Also the whole width that GetRequiredSize reports.
		/// </summary>
		private const int TextSpacing = 10;				// space between string and line 

		#region Constructions
		/// <summary>
		/// Ctor
		/// </summary>
		public MenuStyleSeparator(string text)
			: base()
		{
			// The caption is fixed at construction; null means no caption, and the line then
			// starts at x = 0.
			text_ = text;
			InitializeComponent();
		}

		/// <summary>
		/// Ctor
		/// </summary>
		public MenuStyleSeparator()
			: this(null)
		{
		}
		#endregion

		#region Properties
		public Color LineColor
		{
			get
			{
				return lineColor_;
			}
			set
			{
				lineColor_ = value;
				Invalidate();
			}
		}

		public int LineWidth
		{
			get
			{
				return lineWidth_;
			}
			set
			{
				lineWidth_ = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Declared with new, so it shadows Control.MinimumSize: code holding a MenuStyleSeparator
		/// reference gets the computed size, while code holding a Control reference still reads and
		/// sets the base value.
		/// </summary>
		[System.ComponentModel.Browsable(true),
		System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
		public new Size MinimumSize
		{
			get
			{
				return GetRequiredSize();
			}
		}

		/// <summary>
		/// Returns the same size as MinimumSize and likewise shadows the base property only for
		/// references typed as this class.
		/// </summary>
		[System.ComponentModel.Browsable(true),
		System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
		public new Size PreferredSize
		{
			get
			{
				return GetRequiredSize();
			}
		}
		#endregion // Properties

		#region Overrides...
		protected override void OnForeColorChanged(EventArgs e)
		{
			base.OnForeColorChanged(e);
			Invalidate();
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(BackColor);
			
			Pen linePen = new Pen(lineColor_, lineWidth_);

			// 0 is from left
			int lineStartX = 0;
			
			// vertical line position in the middle
			int startY = 0;

			if(text_ != null)
			{
				// print the string, left-aligned
				RectangleF stringRect = Caltavex.UI.Common.Utils.ControlUtils.MeasureDisplayStringWidth(e.Graphics, text_, this.Font);
				// Centers the caption vertically, e.g. Height 20 and a caption height of 13 give
				// startY = (20 - 13) / 2 = 3 with integer division.
				startY = (Height-((int)stringRect.Height))/2;
				e.Graphics.DrawString(text_, this.Font, new SolidBrush(ForeColor), lineStartX, startY);

				// set the spot at which the line will start
				lineStartX = ((int)stringRect.Width)+TextSpacing;
			}

			// Recomputed for the line whether or not a caption exists, e.g. Height 4 and LineWidth
			// 2 give (4 - 2) / 2 + 1 = 2; when Height is at most LineWidth, the line goes at y =
			// 0.
			startY = (Height <= lineWidth_) ? 0 : ((Height-lineWidth_)/2+1);

			e.Graphics.DrawLine(linePen, 
				new Point(lineStartX, startY), 
				new Point(Width, startY));
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if( components != null )
					components.Dispose();
			}
			
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            // 
            // MenuStyleSeparator
            // 
            this.Name = "MenuStyleSeparator";
            this.Size = new System.Drawing.Size(20, 4);
		}
		#endregion

		#region Implementation
		private Size GetRequiredSize()
		{
			// The width stays TextSpacing (10) with or without a caption. The height starts as
			// LineWidth and is replaced by the caption's measured height when a caption is set,
			// e.g. a 13-pixel caption with LineWidth 2 gives 10 x 13.
			Size sizeFromString = new Size(TextSpacing, lineWidth_);
			// Reading Handle creates the window handle if it does not exist yet, so asking for
			// MinimumSize or PreferredSize on a captioned separator can create its window.
			if(text_ != null)
				using (Graphics g = Graphics.FromHwnd(Handle))
					sizeFromString.Height = (int)Caltavex.UI.Common.Utils.ControlUtils.MeasureDisplayStringWidth(g, text_, this.Font).Height;
			
			return sizeFromString;
		}
		#endregion
	}
}
