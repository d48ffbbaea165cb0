/*
 * Numeric up/down box built from a masked text box with a spin-button child. Value is kept within
 * Min..Max, with an optional marker value, UnlimitedValue, shown as a configurable text in an
 * unmasked, read-only field. Typed text goes through the TextChanged handler, which parses and
 * clamps it. Button clicks and held buttons go through UpdateValue: a press starts a 500 ms delay
 * timer, which starts a 100 ms repeat timer that runs until mouse-up or focus loss. Programmatic
 * text writes set _internalValueChange so the TextChanged handler does not parse them back.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Caltavex.UI.Common.Utils;
using Syncfusion.Windows.Forms.Tools;
using Xceed.Editors;

namespace Caltavex.UI.Common.Controls.Layout
{
	public class LayoutUpDownBox : System.Windows.Forms.UserControl, IProvideLayoutInformation
	{
        private const long MIN_VALUE = 0;
        private const long MAX_VALUE = 9999999;
        /// <summary>
        /// Seven digit places, matching the seven digits of MAX_VALUE.
        /// </summary>
        private const string INPUT_MASK = "#######";
        private const string UNLIMITED_TEXT = "unlimited";
        /// <summary>
        /// Equals long.MaxValue, far above MAX_VALUE, so it passes the range checks only in the
        /// places that test EnableUnlimited.
        /// </summary>
        public const long UnlimitedValue = 9223372036854775807;

        private System.ComponentModel.Container components = null;
		private WinTextBox tbNumber;
		private LayoutUpDownControl upDownControl;
		private Timer _timerUp;
		private Timer _timerDown;
		private Timer _timerUpDelay;
		private Timer _timerDownDelay;

		private long _value;
		private long _min;
		private long _max;
		private bool _autoSize;

        private string _unlimitedText;
        private bool _enableUnlimited;

        /// <summary>
        /// True while the control writes the text itself; the TextChanged handler returns early so
        /// those writes are not parsed back into Value.
        /// </summary>
        private bool _internalValueChange;

        public event EventHandler OnValueChange;

		public LayoutUpDownBox()
		{
			InitializeComponent();

			Init();
		}

		public long Value
		{
			get
			{
                if (_value < Min)
				    return Min;
                else
				    return _value;
			}
			set
			{
                // Out-of-range values are ignored silently, with no exception and no text update.
                // For example, with Min 0 and Max 100, setting 150 leaves Value as it was. With
                // EnableUnlimited, UnlimitedValue is accepted even though it is above Max.
                if (EnableUnlimited)
                {
                    if ((value < _min || value > _max) && value != LayoutUpDownBox.UnlimitedValue)
                        return;
                }
                else
                {
                    if (value < _min || value > _max)
                        return;
                }
                
                _value = value;
                UpdateTextBoxValue();
			}
		}

		public long Min
		{
			get{return _min;}
			set
			{
                // The new Min must lie between 0 and the current Max, so when raising both bounds
                // set Max first. For example, with Max 10, setting Min to 20 is ignored.
                if (value < MIN_VALUE  || value > _max) 
					return;

				_min = value;
 
                // Raises _value directly, without refreshing the text or firing OnValueChange.
                if (_value < _min) 
					_value = _min;
			}
		}

		public long Max
		{
			get{return _max;}
			set
			{
                if (value > MAX_VALUE || value < _min)
					return;
          
				_max = value;

				// Lowers _value to the new Max unless it holds the unlimited marker while
				// unlimited is enabled; like Min, this does not refresh the text.
				if (_value > _max && !(_enableUnlimited && _value == UnlimitedValue))
					_value = _max;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public new bool AutoSize 
		{
			get{return _autoSize;}
			// Hides the base AutoSize; SetSize resizes only while this flag is true.
			set {_autoSize = value; SetSize();}
		}

        public string UnlimitedText
        {
            get { return _unlimitedText; }
            set { _unlimitedText = value; SetSize(); }
        }

        public bool EnableUnlimited
        {
            get { return _enableUnlimited; }
            set { _enableUnlimited = value; SetSize(); }
        }


		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public System.Drawing.Size MinimumSize
		{
			get {return this.Size;}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public System.Drawing.Size PreferredSize
		{
			get{return this.Size;}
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

		private void InitializeComponent()
		{
			this.tbNumber = new WinTextBox();
			this.upDownControl = new LayoutUpDownControl();
			((System.ComponentModel.ISupportInitialize)(this.tbNumber)).BeginInit();
			this.tbNumber.SuspendLayout();
			this.SuspendLayout();
			// 
			// tbNumber
			// 
			this.tbNumber.Controls.Add(this.tbNumber.TextBoxArea);
			this.tbNumber.Controls.Add(this.upDownControl);
			this.tbNumber.DropDownButton = null;
			this.tbNumber.Location = new System.Drawing.Point(0, 0);
			this.tbNumber.Name = "tbNumber";
			this.tbNumber.Size = new System.Drawing.Size(136, 20);
			this.tbNumber.TabIndex = 0;
			// 
			// tbNumber.TextBoxArea
			// 
			this.tbNumber.TextBoxArea.Mask = "##########";
			this.tbNumber.TextBoxArea.MaskPromptChar = '\0';
			this.tbNumber.TextBoxArea.Name = "";
			this.tbNumber.TextBoxArea.TabIndex = 0;
			this.tbNumber.TextBoxArea.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbNumber_TextBoxArea_KeyDown);
			this.tbNumber.TextBoxArea.TextChanged += new System.EventHandler(this.tbNumber_TextBoxArea_TextChanged);
			this.tbNumber.UIStyle = Xceed.UI.UIStyle.Office2007;
			// 
			// upDownControl
			// 
			this.upDownControl.Dock = System.Windows.Forms.DockStyle.Right;
			this.upDownControl.Location = new System.Drawing.Point(118, 0);
			this.upDownControl.Name = "upDownControl";
			this.upDownControl.Size = new System.Drawing.Size(16, 18);
			this.upDownControl.TabIndex = 1;
			this.upDownControl.TabStop = false;
			this.upDownControl.DownDblClicked += new System.EventHandler(this.upDownControl_DownDblClicked);
			this.upDownControl.UpMouseDown += new System.EventHandler(this.upDownControl_UpMouseDown);
			this.upDownControl.UpMouseUp += new System.EventHandler(this.upDownControl_UpMouseUp);
			this.upDownControl.UpClicked += new System.EventHandler(this.upDownControl_UpClicked);
			this.upDownControl.DownClicked += new System.EventHandler(this.upDownControl_DownClicked);
			this.upDownControl.UpDblClicked += new System.EventHandler(this.upDownControl_UpDblClicked);
			this.upDownControl.DownMouseUp += new System.EventHandler(this.upDownControl_DownMouseUp);
			this.upDownControl.DownMouseDown += new System.EventHandler(this.upDownControl_DownMouseDown);
			// 
			// LayoutUpDownBox
			// 
			this.Controls.Add(this.tbNumber);
			this.Name = "LayoutUpDownBox";
			this.Size = new System.Drawing.Size(136, 20);
			this.Resize += new System.EventHandler(this.LayoutUpDownBox_Resize);
			((System.ComponentModel.ISupportInitialize)(this.tbNumber)).EndInit();
			this.tbNumber.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion Component Designer generated code

		private void Init()
		{
            AutoSize = false;
            EnableUnlimited = false;
            UnlimitedText = UNLIMITED_TEXT;

            BackColor = Color.White;

			// Min is set while _max is still 0, so only 0 is accepted at that point. Max is
			// accepted next because it is at least _min. Value then writes the initial text.
			Min = MIN_VALUE;
			Max = MAX_VALUE;
			Value = _min;

			//Timer for the mouse down
            _timerDownDelay = new Timer();
            _timerDownDelay.Interval = 500;
            _timerDownDelay.Tick += new System.EventHandler(this._timerDownDelay_Tick);

            _timerDown = new Timer();
            _timerDown.Interval = 100;
            _timerDown.Tick += new System.EventHandler(this._timerDown_Tick);

            //Timer for the mouse up
            _timerUpDelay = new Timer();
            _timerUpDelay.Interval = 500;
            _timerUpDelay.Tick += new System.EventHandler(this._timerUpDelay_Tick);

            _timerUp = new Timer();
            _timerUp.Interval = 100;
            _timerUp.Tick += new System.EventHandler(this._timerUp_Tick);

            SetSize();

            // Stops every timer on focus loss, so an auto-repeat does not keep running after focus
            // moves elsewhere.
            LostFocus += new EventHandler(LayoutUpDownBox_LostFocus);
		}

        private void _FireOnValueChange()
        {
            if (OnValueChange != null)
            {
                OnValueChange(this, EventArgs.Empty);
            }
        }

		private void tbNumber_TextBoxArea_TextChanged(object sender, System.EventArgs e)
		{
            if (_internalValueChange)
                return;

		    // The value before parsing is kept so the finally block fires OnValueChange only when
		    // the number actually changed.
		    long oldValue = _value;
		    
            try
		    {
		        // Empty text throws FormatException and resets Value to Min. Out-of-range numbers
		        // are clamped: with Min 5 and Max 100, typing 200 sets Value to 100, which
		        // rewrites the text to 100.
		        long val = Convert.ToInt64(tbNumber.TextBoxArea.Text);

				if (val >= Min && val <= Max)
				{
					Value = val;
				}
				else if (val < Min)
				{
					Value = Min;
				}
				else if (val > Max)
				{
					Value = Max;
				}
			}
			catch (FormatException)
			{
				Value = Min;
			}
		    finally
		    {
                if (oldValue != _value)
		            _FireOnValueChange();
		    }
		}

		private void LayoutUpDownBox_Resize(object sender, System.EventArgs e)
		{
			SetSize();
			// The text box always fills the whole control after a resize.
			tbNumber.Location = new System.Drawing.Point(0,0);
			tbNumber.Size = new System.Drawing.Size(this.Width, this.Height);
		}

		private void upDownControl_DownClicked(object sender, System.EventArgs e)
		{
            // Spin buttons act only while some part of this control has focus.
            if (!IsControlFocused())
                return;

            UpdateValue(false);          
		}

		private void upDownControl_DownDblClicked(object sender, System.EventArgs e)
		{
            if (!IsControlFocused())
                return;

            UpdateValue(false);          
		}

		private void upDownControl_UpClicked(object sender, System.EventArgs e)
		{
            if (!IsControlFocused())
                return;

            UpdateValue(true);          
		}

		private void upDownControl_UpDblClicked(object sender, System.EventArgs e)
		{
            if (!IsControlFocused())
                return;

            UpdateValue(true);
		}

		private void _timerUp_Tick(object sender, System.EventArgs e)
		{
			UpdateValue(true);
		}

		private void _timerDown_Tick(object sender, System.EventArgs e)
		{
			UpdateValue(false);
		}

		private void _timerDownDelay_Tick(object sender, System.EventArgs e)
		{
			_timerDown.Start();
		}

		private void _timerUpDelay_Tick(object sender, System.EventArgs e)
		{
			_timerUp.Start();
		}

		/// <summary>
		/// Writes _value directly, bypassing the Value setter's checks, then refreshes the text,
		/// which also fires OnValueChange. Steps stop at Min and Max. With unlimited enabled, 0
		/// stepped down becomes UnlimitedValue, and UnlimitedValue stepped up becomes 0, not Min.
		/// </summary>
		private void UpdateValue(bool increase)
		{
		    if (increase)
		    {
                if (_enableUnlimited && _value == UnlimitedValue)
		            _value = 0;
                else if (_value < _max)
		            _value = _value + 1;
		    }
		    else
		    {
		        if (_enableUnlimited && _value == 0)
		            _value = UnlimitedValue;
                else if (_value > _min && _value != UnlimitedValue)
		            _value = _value - 1;		    
		    }

            UpdateTextBoxValue();
		}

		private void upDownControl_DownMouseUp(object sender, System.EventArgs e)
		{
            _timerDownDelay.Stop();
            _timerDown.Stop();
        }

		private void upDownControl_DownMouseDown(object sender, System.EventArgs e)
		{
            if (!IsControlFocused())
                return;

            // Mouse-down only starts the delay; the first single step comes from the Clicked
            // event.
            _timerDownDelay.Start();
        }

		private void upDownControl_UpMouseUp(object sender, System.EventArgs e)
		{
            _timerUpDelay.Stop();
            _timerUp.Stop();
        }

		private void upDownControl_UpMouseDown(object sender, System.EventArgs e)
		{
            if (!IsControlFocused())
                return;

            _timerUpDelay.Start();             
		}


        protected override void OnBackColorChanged(EventArgs e)
        {
            tbNumber.BackColor = this.BackColor;
            base.OnBackColorChanged(e);
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            tbNumber.ForeColor = this.ForeColor;
            base.OnForeColorChanged(e);
        }

        private void tbNumber_TextBoxArea_KeyDown(object sender, KeyEventArgs e)
        {
            //Switch to input mode if current value is unlimited
            if (tbNumber.TextBoxArea.Mask.Length == 0 && char.IsDigit((char)e.KeyValue))
            {
                // The guard stops the cleared text from being parsed, which would otherwise reset
                // Value to Min.
                _internalValueChange = true;
                tbNumber.TextBoxArea.Text = string.Empty;
                tbNumber.TextBoxArea.Mask = INPUT_MASK;
                tbNumber.TextBoxArea.ReadOnly = false;
                _internalValueChange = false;
                e.Handled = true;
            }
        }

        private void UpdateTextBoxValue()
        {
            string txt = (_value == UnlimitedValue) ? this._unlimitedText : _value.ToString();

            // Rewrites only when the shown text differs, so an unchanged value causes no
            // TextChanged round trip and no event.
            if (tbNumber.TextBoxArea.Text != txt)
            {
                _internalValueChange = true;

                tbNumber.TextBoxArea.Text = string.Empty;

                // The unlimited text is shown unmasked and read-only. Any number gets the digit
                // mask back and becomes editable.
                if (_enableUnlimited && _value == UnlimitedValue)
                {
                    tbNumber.TextBoxArea.Mask = string.Empty;
                    tbNumber.TextBoxArea.ReadOnly = true;
                }
                else
                {
                    tbNumber.TextBoxArea.Mask = INPUT_MASK;
                    tbNumber.TextBoxArea.ReadOnly = false;
                }

                tbNumber.TextBoxArea.Text = txt;
                // Fires for every programmatic text change, including Value sets made from code.
                _FireOnValueChange();

                _internalValueChange = false;
            }
        }

        private void SetSize()
        {
            if (_autoSize)
            {
                RectangleF stringSize, stringSize2;
                // Width fits the wider of the mask string and the unlimited text, plus 20 px;
                // height is the taller of the two plus 6 px. Reading tbNumber.Handle creates the
                // handle if it does not exist yet.
                using (Graphics graphics = Graphics.FromHwnd(tbNumber.Handle))
                {
                    stringSize = ControlUtils.MeasureDisplayStringWidth(graphics, tbNumber.TextBoxArea.Mask, tbNumber.Font);
                    stringSize2 = ControlUtils.MeasureDisplayStringWidth(graphics, _unlimitedText, tbNumber.Font);
                }
                Size = new Size((int)Math.Max(stringSize.Width, stringSize2.Width) + 20, (int)Math.Max(stringSize.Height,stringSize2.Height) + 6);
            }
        }

        private void LayoutUpDownBox_LostFocus(object sender, EventArgs e)
        {
            _timerUpDelay.Stop();
            _timerUp.Stop();
            _timerDownDelay.Stop();
            _timerDown.Stop();
        }

        private bool IsControlFocused()
        {
            // Counts as focused if the user control, the text box, its inner text area or the
            // spin-button control has focus.
            return Focused || tbNumber.Focused || tbNumber.TextBoxArea.Focused || upDownControl.IsControlFocused();
        }
	}
}
