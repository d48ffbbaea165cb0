/*
 * Wraps a date picker so that a layout manager can size it. When AutoSize is on, SetSize measures
 * a sample date in the current font and makes the control just big enough for it. With LimitWidth,
 * the width is also capped by a width measured once for a fixed dd/MM/yyyy pattern. The
 * constructor runs Init, which sets short date formats, aligns the drop-down's weekday header with
 * the culture's first day of the week, and hooks up the Today button and font changes. SetSize
 * runs again on layout, on font change and when AutoSize is set. MinimumSize and PreferredSize
 * both report the current Size.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using Xceed.Editors;

namespace Caltavex.UI.Common.Controls.Layout
{
	public class LayoutDatePicker : Xceed.Editors.WinDatePicker, Syncfusion.Windows.Forms.Tools.IProvideLayoutInformation
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private bool _autoSize;
		private bool _limitWidth;
		/// <summary>
		/// Cached width cap for LimitWidth. Zero means it has not been measured yet, and a font
		/// change resets it to zero so that it is measured again.
		/// </summary>
		private int _maxWidth;

		public LayoutDatePicker()
		{
			InitializeComponent();
			Init();
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)] 
		public bool AutoSize
		{
			get{return _autoSize;}
			set{_autoSize = value; SetSize();}
		}

		public bool LimitWidth
		{
			get{return _limitWidth;}
			// Setting this does not resize the control; it takes effect the next time SetSize
			// runs.
			set{_limitWidth = value;}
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
		#endregion

		private void Init()
		{
			// The culture's abbreviated day names start with Sunday. This rotates them so the list
			// starts on the culture's first day of the week, matching the header.
			ArrayList arrayList = new ArrayList(CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames.Length);
			int firstDay = (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			for (int item = 0; item < CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames.Length; item++)
			{
				// For example, with FirstDayOfWeek Monday (1) and seven names, item 0 picks
				// names[1] (Mon) and item 6 picks names[(1+6)%7] = names[0] (Sun).
				arrayList.Add(CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[(firstDay + item) % CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames.Length]);
			}

			base.DisplayFormatSpecifier = "d";
			base.EditFormatSpecifier = "d";
			base.DropDownControl.WeekDaysHeader.DayNames = (string[])arrayList.ToArray(typeof(string));
			base.DropDownControl.WeekDaysHeader.FirstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			base.DropDownControl.TodayButton.Click += new System.EventHandler(this.TodayButton_Click);
			this.FontChanged += new System.EventHandler(LayoutDatePicker_FontChanged);
			_autoSize = false;
			this.BackColor = System.Drawing.Color.White;
			SetSize();
		}

		private void LayoutDatePicker_FontChanged(object sender, EventArgs e)
		{
			// This handler is raised from base.OnFontChanged, so the reset happens before the
			// override's own SetSize call.
			_maxWidth = 0;
			SetSize();
		}


		private void TodayButton_Click(object sender, EventArgs  e)
		{
			base.Value = DateTime.Today;
			base.DroppedDown = false;
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout (levent);
			SetSize();
		}
		
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged (e);
			SetSize();
		}

		private void SetSize()
		{
			if(_autoSize)
			{
				using(Graphics graphics = this.CreateGraphics() )
				{
					// 30 December 9999 has a two-digit day, a two-digit month and a four-digit
					// year, so it gives a full-length sample of the short date pattern.
					String temp = new DateTime(9999, 12,30).ToString("d");
					RectangleF textMeasure = Caltavex.UI.Common.Utils.ControlUtils.MeasureDisplayStringWidth(graphics, temp, this.Font);
					// The padding adds 18 and 6 pixels, so a 62 by 13 measurement gives an 80 by
					// 19 control.
					Size newSize = new Size((int)textMeasure.Width + 18, (int)textMeasure.Height + 6);
					if(_limitWidth)
					{
						if(_maxWidth==0)
						{
							temp = new DateTime(9999, 12,30).ToString("dd/MM/yyyy");
							textMeasure = Caltavex.UI.Common.Utils.ControlUtils.MeasureDisplayStringWidth(graphics, temp, this.Font);
							_maxWidth = (int)textMeasure.Width + 18;
						}
						// Only the width is capped; the height keeps the measured value.
						newSize.Width = Math.Min(newSize.Width, _maxWidth); 
					}
					this.Size = newSize;
				}
			}
		}


		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)] 
		[Browsable(true)]
		public System.Drawing.Size MinimumSize
		{ 
			get 
			{ 
				return this.Size; 
			}		
			
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)] 
		[Browsable(true)]
		public System.Drawing.Size PreferredSize
		{ 
			get 
			{ 
				return this.Size; 
			}	
		}
	}
}
