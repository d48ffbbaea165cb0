/*
 * A time-of-day editor: a text box shows a DateTime as HH:mm, or as HH:mm:ss when ShowSeconds is
 * on, with an up/down button strip and a Copy/Paste context menu. KeyDown overwrites digits in
 * place and parses the edited text back into _value. The up/down buttons add or subtract an hour,
 * minute or second, picked by the caret position. A single click steps once, and a held button
 * repeats through a pair of timers. Any change to the text box text raises OnValueChanged, so the
 * text must be rewritten whenever _value changes.
 */
using System;
using System.ComponentModel;

using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Text;
using Caltavex.UI.Common.Utils;
using Syncfusion.Windows.Forms.Tools;
using Caltavex.UI.Common.Controls.Layout;
using Xceed.UI;

namespace Caltavex.UI.Common.Controls.Layout
{
	public class LayoutTimeControl : 
			System.Windows.Forms.UserControl, IProvideLayoutInformation
	{
		#region Constants

		private const string SHORT_FORMAT = "HH:mm";
		private const string LONG_FORMAT = "HH:mm:ss";

		#endregion

		private System.ComponentModel.Container components = null;
		private Xceed.Editors.WinTextBox tbTime;
		/// <summary>
		/// The held time. Setters and edits update it and then rewrite the text, and that rewrite
		/// is what triggers OnValueChanged.
		/// </summary>
		private DateTime _value;
		private LayoutUpDownControl upDownControl;
		/// <summary>
		/// Each direction uses a delay timer, which starts the matching repeat timer when it ticks.
		/// Mouse up or focus loss stops all four.
		/// </summary>
		private Timer _timerUp;
		private Timer _timerDown;
		private Timer _timerUpDelay;
		private Timer _timerDownDelay;
		private bool _showSeconds;
		private ContextMenu _menu;
		private MenuItem _menuItemCopy;
		private MenuItem _menuItemPaste;
		/// <summary>
		/// Set in KeyDown and read by the KeyPress that follows it. A character whose effect
		/// KeyDown already applied to the text is then not inserted again by the text box.
		/// </summary>
		private bool _charHandled;
		private bool _autoSize;

		public LayoutTimeControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			Init();
		}

		public delegate void ValueChangedEventHandler (object sender, EventArgs e);

		public event ValueChangedEventHandler OnValueChanged;

		public bool ShowSeconds
		{
			get 
			{
				return _showSeconds;
			}
			// SetSize runs before the reformat because with AutoSize on, the width depends on
			// which format is active.
			set 
			{
				_showSeconds = value;
				SetSize();
				RefreshContent();
			}
		}

		public DateTime Value
		{
			get {return _value;}
			set
			{
				_value = value;
				RefreshContent();
			}
		}


		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public bool AutoSize
		{
			get { return _autoSize; }
			set 
			{ 
				_autoSize = value; 
				SetSize();
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public Size MinimumSize
		{
			// Reports the current size rather than a separate stored minimum.
			get { return this.Size; }
		}

		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Size PreferredSize
		{
			get { return this.Size; }
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tbTime = new Xceed.Editors.WinTextBox();
			this.upDownControl = new LayoutUpDownControl();
			((System.ComponentModel.ISupportInitialize)(this.tbTime)).BeginInit();
			this.tbTime.SuspendLayout();
			this.SuspendLayout();
			// 
			// tbTime
			// 
			this.tbTime.Controls.Add(this.upDownControl);
			this.tbTime.DropDownButton = null;
			this.tbTime.Location = new System.Drawing.Point(0, 0);
			this.tbTime.Name = "tbTime";
			this.tbTime.Size = new System.Drawing.Size(150, 20);
			this.tbTime.TabIndex = 2;
			this.tbTime.TextBoxArea.MaskPromptChar = '\0';
			this.tbTime.TextBoxArea.Name = "";
			this.tbTime.TextBoxArea.TabIndex = 0;
			this.tbTime.TextBoxArea.TextChanged += new System.EventHandler(this.tbTime_TextBoxArea_TextChanged);
			this.tbTime.TextBoxArea.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbTime_TextBoxArea_KeyDown);
			this.tbTime.TextBoxArea.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbTime_TextBoxArea_KeyPress);
			this.tbTime.UIStyle = Xceed.UI.UIStyle.System;
			// 
			// upDownControl
			// 
			this.upDownControl.Dock = System.Windows.Forms.DockStyle.Right;
			this.upDownControl.Location = new System.Drawing.Point(132, 0);
			this.upDownControl.Name = "upDownControl";
			this.upDownControl.Size = new System.Drawing.Size(16, 18);
			this.upDownControl.TabIndex = 1;
			this.upDownControl.DownMouseDown += new System.EventHandler(this.upDownControl_DownMouseDown);
			this.upDownControl.DownDblClicked += new System.EventHandler(this.upDownControl_DownDblClicked);
			this.upDownControl.DownClicked += new System.EventHandler(this.upDownControl_DownClicked);
			this.upDownControl.UpDblClicked += new System.EventHandler(this.upDownControl_UpDblClicked);
			this.upDownControl.UpMouseUp += new System.EventHandler(this.upDownControl_UpMouseUp);
			this.upDownControl.DownMouseUp += new System.EventHandler(this.upDownControl_DownMouseUp);
			this.upDownControl.UpClicked += new System.EventHandler(this.upDownControl_UpClicked);
			this.upDownControl.UpMouseDown += new System.EventHandler(this.upDownControl_UpMouseDown);
			// 
			// LayoutTimeControl
			// 
			this.Controls.Add(this.tbTime);
			this.Name = "LayoutTimeControl";
			this.Size = new System.Drawing.Size(150, 20);
			this.Resize += new System.EventHandler(this.LayoutTimeControl_Resize);
			((System.ComponentModel.ISupportInitialize)(this.tbTime)).EndInit();
			this.tbTime.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Init

		private void Init()
		{
			_autoSize = false;
			BackColor = Color.White;
			_menu = new ContextMenu();
			_menuItemCopy = new MenuItem();
			_menuItemPaste = new MenuItem();
			_menu.Popup += new System.EventHandler(this._menu_Popup);

			_menu.MenuItems.AddRange(
						new System.Windows.Forms.MenuItem[] { _menuItemCopy,
															  _menuItemPaste});
			// 
			// _menuItemCopy
			// 
			_menuItemCopy.Index = 0;
			_menuItemCopy.Text = "Copy";
			_menuItemCopy.Click += new System.EventHandler(this._menuItemCopy_Click);
			// 
			// _menuItemPaste
			// 
			_menuItemPaste.Index = 1;
			_menuItemPaste.Text = "Paste";
			_menuItemPaste.Click += new System.EventHandler(this._menuItemPaste_Click);

			tbTime.TextBoxArea.ContextMenu = _menu;

			// Holding a button waits 500 ms, then steps every 100 ms.
			_timerDownDelay = new Timer();
			_timerDownDelay.Interval = 500;
			_timerDownDelay.Tick += new EventHandler(this._timerDownDelay_Tick);

			_timerDown = new Timer();
			_timerDown.Interval = 100;
			_timerDown.Tick += new EventHandler(this._timerDown_Tick);

			_timerUpDelay = new Timer();
			_timerUpDelay.Interval = 500;
			_timerUpDelay.Tick += new EventHandler(this._timerUpDelay_Tick);

			_timerUp = new Timer();
			_timerUp.Interval = 100;
			_timerUp.Tick += new EventHandler(this._timerUp_Tick);

			_showSeconds = false;
			_value = DateTime.Now;
			SetSize();
			RefreshContent();
			ResizeContent();
			// Losing focus stops any running auto-repeat.
			LostFocus +=new EventHandler(LayoutTimeControl_LostFocus);
		}

		#endregion
		
		#region Position & Size

		private void ResizeContent()
		{
			tbTime.Location = new Point(0, 0);
			tbTime.Size = new Size(this.Size.Width, this.Size.Height);
		}
		#endregion

		#region Time Parsing & Display

		private void RefreshContent()
		{
			// The text uses the same format string that SetSize measured and that KeyDown's caret
			// limits assume.
			tbTime.TextBoxArea.Text = _value.ToString(_showSeconds? LONG_FORMAT : SHORT_FORMAT);
		}

		private void LayoutTimeControl_Resize(object sender, System.EventArgs e)
		{
			SetSize();
			ResizeContent();
		}

		private void tbTime_TextBoxArea_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			e.Handled = _charHandled;
		}
		/// <summary>
		/// Handles keys against fixed positions: hours sit at 0–1, minutes at 3–4 and seconds at
		/// 6–7, with colons at 2 and 5. Accepted keys edit the StringBuilder copy, not the live
		/// text.
		/// </summary>
		private void tbTime_TextBoxArea_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			StringBuilder str = new StringBuilder(tbTime.TextBoxArea.Text);
			int selectionIndex = tbTime.TextBoxArea.SelectionStart;
			int seperationIndex = _showSeconds? LONG_FORMAT.Length : SHORT_FORMAT.Length;

			_charHandled = false;

			switch (e.KeyValue)
			{
				case 8 : //Back Space
					// At caret 0, 3 or 6 the character before the caret is a colon or nothing, so
					// Backspace is swallowed.
					if ((selectionIndex == 0) || (selectionIndex == 3) || (selectionIndex == 6))
					{
						_charHandled = true;
						e.Handled = true;
						return;
					}
					
					// Backspace zeroes the digit before the caret instead of deleting it, which
					// keeps the layout fixed. For example, "12:34" with the caret at 2 becomes
					// "10:34" with the caret at 1.
					str[tbTime.TextBoxArea.SelectionStart - 1] = '0';
					_SetValueAccordingToText(str.ToString());
					tbTime.TextBoxArea.Text = str.ToString();
					tbTime.TextBoxArea.SelectionStart = selectionIndex -1;

					_charHandled = true;
					e.Handled = true;
					return;

				case 37:	// Left
					if (selectionIndex != 0)
						tbTime.TextBoxArea.SelectionStart--;
					e.Handled = true;
					return;
				case 39:	// Right
					// The caret stops at the end of the text, whose length is the format length.
					if (selectionIndex != seperationIndex)
						tbTime.TextBoxArea.SelectionStart++;
					e.Handled = true;
					return;

				case 46:    // Delete
					e.Handled = true;
					return;
			}

			int charValue = e.KeyValue;
			// Top-row key codes 48–57 are the digits. A digit is accepted only before the end and
			// never on a colon position.
			if ((e.KeyValue >= 48 && e.KeyValue <= 57) &&
				 (selectionIndex < seperationIndex) && (!(selectionIndex == 2 || selectionIndex == 5 || selectionIndex == 8)) )
			{
				charValue = e.KeyValue;
			}
			else if ((e.KeyValue >= 96 && e.KeyValue <= 105) &&
				      (selectionIndex < seperationIndex) && (!(selectionIndex == 2 || selectionIndex == 5 || selectionIndex == 8)) )
			{
				// Numpad key codes 96–105 are shifted down by 48 onto the top-row digit codes.
				charValue = e.KeyValue - 48;
			}
			else
			{
				_charHandled = true;
				e.Handled = true;
				return;
			}
			
			// Overwrites the digit at the caret. For example, "12:34" with the caret at 3 and key
			// 5 becomes "12:54".
			str[tbTime.TextBoxArea.SelectionStart] = (char)charValue;

			_charHandled = true;
			e.Handled = true;

			// Text that does not parse, such as "29:00", restores the display from the unchanged
			// _value and leaves the caret where it was.
			try
			{
				_SetValueAccordingToText(str.ToString());
			}
			catch
			{
				RefreshContent();
				return;
			}
			tbTime.TextBoxArea.Text = str.ToString();

			tbTime.TextBoxArea.SelectionStart = selectionIndex + 1;
		}
		private void _SetValueAccordingToText(string text)
		{

			try
			{
				// A time-only string parses to the current date with that time, so editing also
				// resets the date part to today.
				DateTime returnTime = Convert.ToDateTime(text);
				_value = returnTime;
			}
			catch (System.FormatException)
			{
				throw;				
			}
		}
		#endregion

		#region UpDown Control
		private void upDownControl_DownClicked(object sender, System.EventArgs e)
		{
			if (!IsControlFocused())
			{
				return;
			}

			UpdateSectionValue(false);
		}

		private void upDownControl_UpClicked(object sender, System.EventArgs e)
		{
			if (!IsControlFocused())
			{
				return;
			}

			UpdateSectionValue(true);
		}

		private void upDownControl_DownDblClicked(object sender, System.EventArgs e)
		{
			if (!IsControlFocused())
			{
				return;
			}

			UpdateSectionValue(false);
		}

		private void upDownControl_DownMouseDown(object sender, System.EventArgs e)
		{
			if (!IsControlFocused())
			{
				return;
			}

			// Starts the 500 ms wait. The click itself steps once through DownClicked.
			_timerDownDelay.Start();
		}

		private void upDownControl_DownMouseUp(object sender, System.EventArgs e)
		{
			_timerDownDelay.Stop();
			_timerDown.Stop();

		}

		private void upDownControl_UpDblClicked(object sender, System.EventArgs e)
		{
			if (!IsControlFocused())
			{
				return;
			}

			UpdateSectionValue(true);

		}

		private void upDownControl_UpMouseDown(object sender, System.EventArgs e)
		{
			if (!IsControlFocused())
			{
				return;
			}

			_timerUpDelay.Start();
		}

		private void upDownControl_UpMouseUp(object sender, System.EventArgs e)
		{
			_timerUpDelay.Stop();

			_timerUp.Stop();
		}

		/// <summary>
		/// The caret divided by 3 picks the field. Positions 0–2 map to hours, 3–5 to minutes and
		/// 6–8 to seconds, so a caret at 4 steps one minute.
		/// </summary>
		private void UpdateSectionValue(bool increase)
		{
			int selectionIndex = tbTime.TextBoxArea.SelectionStart / 3;

			TimeSpan addSpan = new TimeSpan(0,0,0);
			switch (selectionIndex)
			{
				case 0 : 
					addSpan = new TimeSpan(1,0,0);
					break;
				case 1 :
					addSpan = new TimeSpan(0,1,0);
					break;
				case 2 :
					addSpan = new TimeSpan(0,0,1);
					break;
			}
			try
			{
				// Stepping crosses midnight into the date part, so 23:30 plus one hour gives 00:30
				// on the next day. An add past DateTime's range throws, and the catch leaves the
				// value unchanged.
				_value = increase ?_value.Add(addSpan) :_value.Subtract(addSpan);
			}
			catch
			{
				return;
			}

			tbTime.TextBoxArea.Focus();
			tbTime.TextBoxArea.Text = _value.ToString(_showSeconds? LONG_FORMAT : SHORT_FORMAT);
			// Reselects both digits of the stepped field so repeated steps stay on it.
			tbTime.TextBoxArea.SelectionStart = selectionIndex * 3;
			tbTime.TextBoxArea.SelectionLength = 2;

		}

		private void _timerUp_Tick(object sender, EventArgs e)
		{
			UpdateSectionValue(true);
		}

		private void _timerDown_Tick(object sender, EventArgs e)
		{
			UpdateSectionValue(false);
		}

		private void _timerDownDelay_Tick(object sender, EventArgs e)
		{
			// Runs on every delay tick until mouse up; starting an already running repeat timer
			// has no further effect.
			_timerDown.Start();
		}

		private void _timerUpDelay_Tick(object sender, EventArgs e)
		{
			_timerUp.Start();
		}

		#endregion

		#region Context Menu

		private void _menuItemCopy_Click(object sender, EventArgs e)
		{
			Clipboard.SetDataObject(tbTime.TextBoxArea.Text);
		}


		private void _menuItemPaste_Click(object sender, EventArgs e)
		{
			// Copy puts the displayed text on the clipboard, and Paste replaces the whole value.
			// Paste is enabled only when _menu_Popup found parsable clipboard text as the menu
			// opened.
			String clipboardString = (String)(Clipboard.GetDataObject().GetData(DataFormats.Text));
			if (clipboardString != null)
			{
				//If string is illegal, changed to exception.
				_value = Convert.ToDateTime(clipboardString);
				RefreshContent();
			}
		}

		private void _menu_Popup(object sender, System.EventArgs e)
		{
			// Test-parses the clipboard text each time the menu opens and enables Paste only if it
			// parses.
			String clipboardString = (String)(Clipboard.GetDataObject().GetData(DataFormats.Text));
			if (clipboardString == null)
			{
				_menuItemPaste.Enabled = false;
				return;
			}
			
			try
			{
				Convert.ToDateTime(clipboardString);
				_menuItemPaste.Enabled = true;
			} 
			catch (System.FormatException)
			{
				_menuItemPaste.Enabled = false;;
			}

		}
		#endregion

		/// <summary>
		/// Only with AutoSize on: it measures the format string in the text box font, not the
		/// current text, and pads it by 20 px in width and 6 px in height. With AutoSize off, the
		/// size is left alone.
		/// </summary>
		private void SetSize()
		{
			if (_autoSize)
			{
				RectangleF textSize;
				using (Graphics graphics = Graphics.FromHwnd(tbTime.Handle))
					textSize = ControlUtils.MeasureDisplayStringWidth(graphics, (_showSeconds? LONG_FORMAT : SHORT_FORMAT), tbTime.Font);    
				Size = new Size((int)textSize.Width+20, (int)textSize.Height+6);
			}
		}


		private void FireOnValueChanged()
		{
			if (OnValueChanged != null)
			{
				// Sends null rather than EventArgs.Empty as the event arguments.
				OnValueChanged(this, null);
			}
		}

		private void tbTime_TextBoxArea_TextChanged(object sender, System.EventArgs e)
		{
			FireOnValueChanged();
		}


		protected override void OnBackColorChanged(EventArgs e)
		{
			// Colors are forwarded because the inner text box covers the whole control.
			tbTime.BackColor = BackColor;
			base.OnBackColorChanged (e);
		}

		protected override void OnForeColorChanged(EventArgs e)
		{
			tbTime.ForeColor = ForeColor;
			base.OnForeColorChanged (e);
		}

		private void LayoutTimeControl_LostFocus(object sender, System.EventArgs e)
		{
			_timerUpDelay.Stop();
			_timerUp.Stop();

			_timerDownDelay.Stop();
			_timerDown.Stop();
		}

		private Boolean IsControlFocused()
		{
			// The up/down handlers act only when the control, the text box, its text area or the
			// button strip has focus.
			return this.Focused ||
				   tbTime.Focused ||
				   tbTime.TextBoxArea.Focused ||
				   upDownControl.IsControlFocused();
		}

		
	}
}
