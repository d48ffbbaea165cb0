using Caltavex.UI.Common.Utils;
using Syncfusion.Windows.Forms.Tools;
using System;

namespace Caltavex.UI.Common.Controls.Layout
{
	/// <summary>
	/// A class that inherits from WinButton and also implements the IProvideLayoutInformation interface
	/// </summary>
	public class LayoutXPButton : Xceed.Editors.WinButton, IProvideLayoutInformation
	{
		private const string PROPERTIES_CATEGORY = "Layout Info";
		/// <summary>
		/// By 15 pixel horizontal gap.
		/// </summary>
		private const int DEFAULT_HORIZONTAL_GAP	= 15;

		/// <summary>
		///	private member variables			</summary>
		private System.ComponentModel.Container components	= null;
		/// <summary>
		/// No range check is made. The fitted width is the text width plus twice this gap, so text
		/// measuring 50 pixels with the default 15 gives 80.
		/// </summary>
		private int			hGap_			= DEFAULT_HORIZONTAL_GAP; 
		private bool		autoSize_		= true;

		public LayoutXPButton()
		{
			InitializeComponent();

			// Define the button's color style...
			this.UIStyle	= Xceed.UI.UIStyle.Office2007Blue;
		}

		/// <summary>
		/// The horizontal gap between the text and the border.
		/// </summary>
		[System.ComponentModel.Category(PROPERTIES_CATEGORY)]
		[System.ComponentModel.Description("Specifies the horizontal gap between the text and border")]
		[System.ComponentModel.Browsable(true)]
		public int HGap
		{
			get				{ return hGap_;			}

			set
			{
				hGap_ = value;
				SetSize_();
			}
		}

		/// <summary>
        /// Enables automatic resizing of the control based on its text.
		/// </summary>
		[System.ComponentModel.Category(PROPERTIES_CATEGORY)]
		[System.ComponentModel.Description("Enables automatic resizing based on font size")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DesignerSerializationVisibility(
			 System.ComponentModel.DesignerSerializationVisibility.Visible)]
		public bool AutoSize
		{
			get				{ return autoSize_;		}

			set
			{
				autoSize_ = value;	
				SetSize_();
			}
		}

		/// <summary>
		/// Returns the minimal size of the control.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DesignerSerializationVisibility(
			System.ComponentModel.DesignerSerializationVisibility.Visible)]
		public System.Drawing.Size MinimumSize
		{
			// Minimum and preferred size both report the current size, so the layout manager is
			// given the fitted size for both.
			get{ return Size; }
		}

		/// <summary>
		/// Returns the preferred size of the control.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DesignerSerializationVisibility(
			 System.ComponentModel.DesignerSerializationVisibility.Visible)]
		public System.Drawing.Size PreferredSize
		{
			get{ return Size; }
		}

		/// <summary>
		/// Checks which button is the widest, and sets all the rest of buttons width to that one
		/// </summary>
		/// <param name="btns"></param>
		public static void SetButtonsWidthToMax(params LayoutXPButton[] btns)
		{
			// Find the widest button in order to know how wide to set the controls...
			int width = 0;
			foreach (LayoutXPButton btn in btns)
			{
				// An empty array leaves width at 0 and changes no button.
				if (btn.Width > width)
				{	
					width = btn.Width;
				}
				// This must be turned off before the second loop assigns widths. While AutoSize is
				// on, OnResize refits each button to its text and would undo the shared width.
				// Widths are read before this, so the maximum comes from the fitted widths.
				btn.AutoSize = false;
			}

			// Now that we have the widest button, set all buttons widths...
			foreach (LayoutXPButton btn in btns)
			{
				btn.Width	= width;
			}
		}

		/// <summary>
		/// Returns the widest caption plus the default gap on each side, the same sum a
		/// LayoutXPButton with the default HGap uses. An empty array returns 0. Every element must
		/// be a string, or the loop throws InvalidCastException.
		/// </summary>
		public static int SetStringsWidthToMax(IntPtr hwnd, System.Array strings, System.Drawing.Font font)
		{
			// Measure the widest string in order to know how wide to set the controls...
			int horizontalGap	= DEFAULT_HORIZONTAL_GAP;
			int width			= 0;

			using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(hwnd))
			{
				int stringWidth;

				foreach (string str in strings)
				{
					// The cast drops the fraction, so 59.7 pixels counts as 59.
					stringWidth	= (int)Caltavex.UI.Common.Utils.ControlUtils.MeasureDisplayStringWidth(graphics, str, font).Width;
					// A caption measuring 60 pixels yields 90.
					stringWidth	+= 2 * horizontalGap;
					if (stringWidth > width)
						width	= stringWidth;
				}
			}

			return width;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Resizes the button if needed after the text has changed.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			SetSize_();
		}

		/// <summary>
		/// Resizes the button if needed after the control size has been changed.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Setting Width in SetSize_ raises OnResize again. The nested call computes the same
			// width, so the size stays unchanged and the recursion ends. While AutoSize is on, any
			// width set from outside is replaced.
			SetSize_();
		}

		/// <summary>
		/// Resizes the button if needed after the font has changed.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			SetSize_();
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion 
		
		/// <summary>
        /// Set the width of the control according to the text length.
		/// </summary>
		private void SetSize_()
		{
			// Empty text keeps the current width. Only Width changes and the height is left as it
			// is.
			if (Text != "" && autoSize_)
			{
				// AutoSize the button...
				int width;
				using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(Handle))
				{
					width = (int)Caltavex.UI.Common.Utils.ControlUtils.MeasureDisplayStringWidth(graphics, Text, Font).Width + 2 * HGap;
				}
				Width = width;
			}
		}

	}
}
