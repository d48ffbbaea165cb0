using System;
using System.Windows.Forms;

using Caltavex.UI.Common.Utils;
using Syncfusion.Windows.Forms.Tools;


namespace Caltavex.UI.Common.Controls.Layout
{
	/// <summary>
	/// A radio button that provides layout information and sizes itself to fit its text.
	/// </summary>
	public class LayoutRadioButton : Caltavex.UI.Common.Controls.XP.XpRadioButton, IProvideLayoutInformation
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private bool			_autoSize	= true;

		public LayoutRadioButton()
		{
			InitializeComponent();
    }


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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


		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();

			this.Name				= "LayoutRadioButton";
			this.Size				= new System.Drawing.Size( 96, 56 );
		}
		#endregion

		/// <summary>
		/// Called when the TextChanged method is called.
		/// </summary>
		/// <param name="e"></param>
        protected override void OnTextChanged(System.EventArgs e)
		{
			base.OnTextChanged(e);
			_SetSize();
		}

		/// <summary>
		/// Called when the OnResize method is called.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize(e);
			// Refitting on resize replaces any width set from outside while AutoSize is on. The
			// nested resize caused by setting Width computes the same value and stops there.
			_SetSize();
		}

		/// <summary>
		/// Called when the FontChanged method is called.
		/// </summary>
		/// <param name="e"></param>
        protected override void OnFontChanged(System.EventArgs e)
		{
			base.OnFontChanged(e);
			_SetSize();
		}

		/// <summary>
        /// Set the width of the control according to the text
		/// </summary>
		private void _SetSize()
		{
			// The width is the text plus BoxRectangle's width plus a fixed 15 pixels, e.g. 40 + 13
			// + 15 = 68. Empty text keeps the current width. Only Width changes, so the height of
			// 56 from InitializeComponent stays unless set elsewhere.
			if (Text != "" && _autoSize)
			{
				// AutoSize the button...
				int width;
				using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(Handle))
					width = (int) Caltavex.UI.Common.Utils.ControlUtils.MeasureDisplayStringWidth(graphics, Text, Font).Width
						+ BoxRectangle.Width + 15;
				Width = width;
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
			// The current size is reported as both minimum and preferred size, so the layout
			// manager is given the fitted size for both.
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
		/// Indicates whether the control is sized to fit its text.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DesignerSerializationVisibility(
			 System.ComponentModel.DesignerSerializationVisibility.Visible)]
		public bool AutoSize
		{
			get				{ return _autoSize;		}

			set
			{
				// Turning this off keeps the current width and does not restore an earlier one.
				_autoSize	= value;	
				_SetSize();
			}
		}
	}
}
