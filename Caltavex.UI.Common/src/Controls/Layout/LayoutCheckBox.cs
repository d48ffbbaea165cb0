/*
 * Provides a check box that can size itself to its text and exposes that size as layout
 * information. When AutoSize is on, SetSize measures the text with
 * ControlUtils.MeasureDisplayStringWidth, optionally as bold, and resizes the control. It reruns
 * whenever AutoSize, HGap, the text or the font changes, and on every layout pass. MinimumSize and
 * PreferredSize both read and write the control's Size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Syncfusion.Windows.Forms.Tools;
using Qios.DevSuite.Components;
using Xceed.Editors;

using Caltavex.UI.Common.Utils;

namespace Caltavex.UI.Common.Controls.Layout
{	
	/// <summary>
	/// A check box that provides layout information.
	/// </summary>
	public class LayoutCheckBox : WinCheckBox, IProvideLayoutInformation
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		//Properties
		private bool _autoSize;
		private bool _calculateSizeUsingBoldFont;
		/// <summary>
		/// When auto sizing, this is added to the measured text height, not the width.
		/// </summary>
		private int _hGap = 6; //extra space

		/// <summary>
		/// Construct the control
		/// </summary>
		public LayoutCheckBox()
		{
			InitializeComponent();
			Init();
		}

		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool AutoSize
		{
			get{ return this._autoSize; }
			set
			{
				this._autoSize = value;
				this.SetSize();
			}
		}
		public int HGap
		{
			get{ return this._hGap; }
			set
			{
				this._hGap = value;
				this.SetSize();
			}
		}
		public bool CalculateSizeUsingBoldFont
		{
			get{ return this._calculateSizeUsingBoldFont; }
			// Unlike AutoSize and HGap, changing this does not resize at once; it applies at the
			// next text, font, layout or gap change.
			set{ this._calculateSizeUsingBoldFont = value; }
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
		
		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion Component Designer generated code

		private void Init()
		{
			this._autoSize = false;
			this._calculateSizeUsingBoldFont = true;
			// AutoSize has just been set false, so this call changes nothing at construction.
			SetSize();
		}

		protected override void OnLayout(System.Windows.Forms.LayoutEventArgs levent)
		{
			base.OnLayout (levent);
			SetSize();
		}
	
		protected override void OnTextChanged(System.EventArgs e)
		{
			base.OnTextChanged(e);
			this.SetSize();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged (e);
			this.SetSize();
		}

		private void SetSize()
		{
			if(this._autoSize)
			{
				RectangleF size;
				// Reading Handle creates the window handle if it does not exist yet.
				using (Graphics graphics = Graphics.FromHwnd(this.Handle))
					size = ControlUtils.MeasureDisplayStringWidth(graphics, this.Text, this.Font, this._calculateSizeUsingBoldFont);
				// The measured width gets 30 extra pixels and the height gets HGap, after
				// truncation: text of 50.7 by 13.2 with HGap 6 gives 80 by 19.
				this.Size = new Size((int)size.Width + 30, (int)size.Height + this.HGap);
			}
		}

		#region IProvideLayoutInformation Members

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true) ]
		public System.Drawing.Size MinimumSize
		{
			// Both layout sizes are the current Size, so setting either one resizes the control.
			get { return this.Size; }
			set { this.Size = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true) ]
		public System.Drawing.Size PreferredSize
		{
			get { return this.Size; }
			set { this.Size = value; }
		}

		#endregion
	}
}
