/*
 * Shows a button as a picture box that fills the control, swapping among five state images as the
 * mouse enters, leaves, presses and clicks, with optional text painted on top. Every state change
 * goes through SwitchState, which picks the state image, stretches it to the control size when
 * stretch borders are set, and stores it for later resizes. Layout computes one text position that
 * fits both the normal and the bold font, and Paint draws the text there in the control's current
 * Font. Clicks toggle a selected flag and raise StateChanged, while the externally set Pressed
 * flag blocks mouse-down and click handling.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Caltavex.UI.Common.Utils;

namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// Button drawn from five state images, with optional text on top
	/// </summary>
	public class FiveImagesButton : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Raised after each accepted click, once the selected flag has been toggled; no click is
		/// accepted while Pressed is true.
		/// </summary>
		public System.EventHandler StateChanged;
		#region Private Enums
		/// <summary>
		/// Each state maps to one of the five images in SwitchState; Selected serves both a
		/// toggled-on selectable button and a Pressed button.
		/// </summary>
		private enum States
		{
			Normal,
			MouseOver,
			PressedMouseOver,
			Selected,
			Disabled,
		}; // enum States
		#endregion // Private Enums
		/// <summary>
		/// Horizontal text offset in pixels; zero means the text is centred instead.
		/// </summary>
		private int _leftTextMargin;
		#region Private Constant Data
		#endregion // Private Constant Data

		#region Private  Data
		//---------------------------------
		// Variables 
		#region Visual Design Vars
		//---------------------------------
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Docked to fill the control, so it receives the mouse events and the text painting.
		/// </summary>
		private System.Windows.Forms.PictureBox _pictureBox;
		//---------------------------------
		#endregion // Visual Design Vars
		#region Design Data
		//---------------------------------
		#endregion // Design Data

		//---------------------------------
		private Image _NormalModeImage;
		private Image _MouseOverImage;
		private Image _PressedMouseOverImage;
		private Image _SelectedImage;		
		private Image _DisabledImage;
		private StretchBorders _stretchBorders;
		/// <summary>
		/// Last image put into the picture box, kept so that a resize can stretch it to the new
		/// size.
		/// </summary>
		private Image _currentImage;

		/// <summary>
		/// Changed only through the Pressed property.
		/// </summary>
		private bool _Pressed;

		private string _text;
		private Font _textFont;
		/// <summary>
		/// Bold copy of the text font, used for the Selected look and in the text measurement.
		/// </summary>
		private Font _pressedFont;
		private SolidBrush _textBrush;
		private bool _canBeSelected;

		/// <summary>
		/// Flipped on every accepted click, whether or not the button can be selected.
		/// </summary>
		private bool _selected;
		#endregion // Private  Data

		#region Constructors
		/// <summary>
		/// With no images, the initial SwitchState gets a null image and leaves the picture box
		/// empty until Normal is set.
		/// </summary>
		public FiveImagesButton() : this(null, null, null, null, null)
		{
		}
		//---------------------------------------
		private Point _textPosition = Point.Empty;
		public FiveImagesButton(Image normal, Image mouseOver, Image pressedMouseOver, Image selected, Image disabled)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this._NormalModeImage = normal;
			this._MouseOverImage = mouseOver;
			this._PressedMouseOverImage = pressedMouseOver;
			this._SelectedImage = selected;
			this._DisabledImage = disabled;
			
			this._pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this._pictureBox.MouseEnter += new EventHandler(this.FourImagesButton_MouseEnter);
			this._pictureBox.MouseLeave += new EventHandler(this.FourImagesButton_MouseLeave);
			this._pictureBox.Click += new EventHandler(this.FourImagesButton_Click);
			this._pictureBox.MouseDown+=new MouseEventHandler(this.FourImagesButton_MouseDown);
			this._pictureBox.Paint += new PaintEventHandler(this._pictureBox_Paint);
			this._pictureBox.Layout += new LayoutEventHandler(this._pictureBox_Layout);
			// The handler is hooked after the first switch and then shows the disabled image
			// whenever Enabled turns false.
			this.SwitchState(States.Normal);
			this.EnabledChanged += new EventHandler(this.FourImagesButton_EnabledChanged);

		}
		#endregion //Constructors
		#region Public Methods

		//---------------------------------
		#region Design support code
		//---------------------------------


		public StretchBorders StretchBorders 
		{
			get { return this._stretchBorders; }
			set { this._stretchBorders = value; }
		}

		public Image Normal
		{
			get { return this._NormalModeImage; }
			set 
			{ 
				this._NormalModeImage = value;
				if (this._NormalModeImage != null)
				{
					// The switch runs at the old size; setting Size then resizes the docked
					// picture box, whose Resize handler stretches the current image to the new
					// size.
					this.SwitchState(States.Normal);
					this.Size = this._NormalModeImage.Size;
				}
			}

		}
		public Image MouseOver
		{
			get { return this._MouseOverImage; }
			set { this._MouseOverImage = value; }
		}
		public Image Selected
		{
			get { return this._SelectedImage; }
			set { this._SelectedImage = value; }
		}
		public Image PressedMouseOver
		{
			get { return this._PressedMouseOverImage; }
			set { this._PressedMouseOverImage = value; }
		}
		public Image Disable
		{
			get { return this._DisabledImage; }
			set { this._DisabledImage = value; }
		}

		public string ButtonText
		{
			get
			{
				return this._text;
			}

			set
			{
				this._text = value;
				// Repaints so the new text is drawn at the last computed position.
				this._pictureBox.Invalidate();
			}
		}

		public void SetTextProperties(string text, Font font, SolidBrush brush, Point position)
		{
			this._text = text;
			this._textFont = font;
			if (this._textFont != null)
			{
				// Paint draws with the control Font, so that Font has to follow the text font.
				this.Font = this._textFont;
			}
			
			// Keeps the family, size and unit, so the Selected look changes only the weight.
			this._pressedFont = new Font(font.FontFamily, font.Size, FontStyle.Bold, font.Unit, 0);
			this._textBrush = brush;
		}

		public void PerformClick()
		{
			// InvokeOnClick raises the picture box's Click event, so the call runs the same
			// handler as a mouse click, with the Pressed check, the toggle and StateChanged.
			this.InvokeOnClick(this._pictureBox, EventArgs.Empty);
		}

 //---------------------------------
		#endregion // Design support code
		#endregion // Public Methods
		#region Private Methods
		//---------------------------------
		#region Misc Methods
		//---------------------------------
		#region Design support methods
		//---------------------------------
		/// <summary> Required designer methods.</summary>
		private void InitializeComponent()
		{
			this._pictureBox = new PictureBox();
			this.SuspendLayout();

			this._pictureBox.Location = new System.Drawing.Point(8, 8);
			this._pictureBox.Name = "_pictureBox";
			this._pictureBox.SizeMode = PictureBoxSizeMode.Normal;
			this._pictureBox.TabIndex = 0;
			this._pictureBox.TabStop = false;
			this._pictureBox.Resize +=new EventHandler(this._pictureBox_Resize);
			this.Controls.Add(this._pictureBox);
			//--------------------------------------------
			this.Name = "FiveImagesButton";
			this.Size = new System.Drawing.Size(232, 136);

			this.ResumeLayout(false);

		}
		#endregion // Design support methods
		//---------------------------------

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
		}

		//---------------------------------
		#endregion // Misc Methods
		//---------------------------------
		#region Internal Methods
		//---------------------------------

		private void SwitchState(States newState)
		{
			// Gets either the raw state image or a stretched copy at the control's current Size.
			Image imageToSet = null;

			// Restores the normal text font first, undoing any bold font a previous Selected
			// switch set.
			if (this._textFont != null)
			{
				this.Font = this._textFont;
			}
			switch (newState)
			{
				case States.Normal:
					if (this._stretchBorders != null)
					{
						imageToSet = ImageStretcher.GetStretchedImage(this._NormalModeImage, this.Size, this._stretchBorders);
					}
					else
					{
						imageToSet = this._NormalModeImage;
					}
					break;
				case States.MouseOver:
					if (this._stretchBorders != null)
					{
						imageToSet = ImageStretcher.GetStretchedImage(this._MouseOverImage, this.Size, this._stretchBorders);
					}
					else
					{
						imageToSet = this._MouseOverImage;
					}
					break;
				case States.PressedMouseOver:
					if (this._stretchBorders != null)
					{
						imageToSet = ImageStretcher.GetStretchedImage(this._PressedMouseOverImage, this.Size, this._stretchBorders);
					}
					else
					{
						imageToSet = this._PressedMouseOverImage;
					}
					break;
				case States.Selected:
					// Only when stretch borders are set does Selected also switch Font to the bold
					// font.
					if (this._stretchBorders != null)
					{
						this.Font = this._pressedFont;
						imageToSet = ImageStretcher.GetStretchedImage(this._SelectedImage, this.Size, this._stretchBorders);
					}
					else
					{
						imageToSet = this._SelectedImage;
					}
					break;
				case States.Disabled:
					if (this._stretchBorders != null)
					{
						imageToSet = ImageStretcher.GetStretchedImage(this._DisabledImage, this.Size, this._stretchBorders);
					}
					else
					{
						imageToSet = this._DisabledImage;
					}
					break;
			}
			// A null state image leaves the previous picture and _currentImage in place.
			if (imageToSet != null)
			{
				this._pictureBox.Image = imageToSet;
				this._currentImage = imageToSet;
				this.Invalidate();
			}
		}
		//---------------------------------------
		private void FourImagesButton_MouseEnter(object sender, EventArgs e)
		{
			// Selectable buttons hover even while Pressed: a toggled-on button shows
			// PressedMouseOver, any other shows MouseOver.
			if (this.CanBeSelected == true) 
			{
				SwitchState(this._selected ? States.PressedMouseOver:States.MouseOver);
				return;
			}

			// A non-selectable Pressed button keeps its Selected look on hover.
			if (!this._Pressed)
			{
				SwitchState(States.MouseOver);
			}

		}

		private void FourImagesButton_MouseDown(object sender, MouseEventArgs e)
		{
			if (this._Pressed) return;

			// Non-selectable buttons show the pressed image while the mouse is down; selectable
			// ones already show the state that the following click toggles to.
			if (this.CanBeSelected == false)
			{
				SwitchState(States.PressedMouseOver);
			}
			else
			{
				//Pressed
				SwitchState(this._selected ? States.Normal : States.Selected);
			}
		}
	
		private void FourImagesButton_MouseLeave(object sender, EventArgs e)
		{
			if (this.CanBeSelected == true)
			{
				// Returns to the resting look for the flag: Selected when toggled on, Normal
				// otherwise.
				SwitchState(this._selected ? States.Selected : States.Normal);
				return;
			}
			else
			{
				// Non-selectable buttons rest on Selected only while Pressed.
				SwitchState(this._Pressed ? States.Selected : States.Normal);
			}
		}

		private void FourImagesButton_Click(object sender, EventArgs e)
		{
			if (this._Pressed) return;

			// Click follows MouseDown, so for a selectable button this repeats the image MouseDown
			// already set.
			if (this.CanBeSelected == true)
			{
				SwitchState(this._selected?States.Normal:States.Selected);
			}
			else
			{
				// _Pressed is false after the check above, so this branch shows MouseOver.
				SwitchState(this._Pressed?States.Selected:States.MouseOver);
			}

			// The flag flips after the switch, which read the old value; e.g. an unselected button
			// shows Selected, then _selected becomes true.
			this._selected = !this._selected;
			if (StateChanged != null)
			{
				StateChanged(this, new EventArgs());
			}
		}
		
		private void FourImagesButton_EnabledChanged(object sender, EventArgs e)
		{
			SwitchState(this.Enabled? States.Normal: States.Disabled);
		}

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

		//---------------------------------
		#endregion // Internal Methods
		//---------------------------------
		#region Event Handlers
		//---------------------------------
		#endregion // Event Handlers

		//---------------------------------

		#endregion // Private Methods
		#region Properties
		//-----------------------------
		public bool Pressed
		{	
			get
			{
				return _Pressed;
			}
			set
			{
				_Pressed = value;
				// Forces Selected or Normal regardless of CanBeSelected, and leaves the selected
				// flag unchanged.
				SwitchState(value?States.Selected:States.Normal);
			}
		}

		/// <summary>
		/// When true, each accepted click alternates the button between the Normal and Selected
		/// images.
		/// </summary>
		public bool CanBeSelected
		{
			get
			{
				return this._canBeSelected;
			}
			set
			{
				this._canBeSelected = value;
			}
		}

		public int LeftTextMargin
		{
			get
			{
				return this._leftTextMargin;
			}

			set
			{
				this._leftTextMargin = value;
				
			}
		}

		#endregion // Properties

		private void _pictureBox_Layout(object sender, LayoutEventArgs e)
		{
			// Measures the text in both fonts, so the position suits whichever one Paint uses and
			// the text does not move when Selected turns it bold.
			using (Graphics g = Graphics.FromHwnd(this.Handle))
			{

				Font font = this._textFont != null ? this._textFont : this.Font;
				RectangleF normalFontSize = Caltavex.UI.Common.Utils.ControlUtils.MeasureDisplayStringWidth(g, this._text, font);
	
				font = this._pressedFont != null ? this._pressedFont : this.Font;
				RectangleF pressedFontSize = Caltavex.UI.Common.Utils.ControlUtils.MeasureDisplayStringWidth(g, this._text, font);

				float height = Math.Max(normalFontSize.Height,pressedFontSize.Height);
				float width = Math.Max(normalFontSize.Width, pressedFontSize.Width);

				// The cast applies to the difference before the integer division; e.g. Height 30
				// and a text height of 13.6 give (int)16.4 = 16, then 8.
				int yPos = (int) (this.Height - height) / 2;
				// e.g. Width 100 and a text width of 41.5 give (int)58.5 = 58, halved to x 29; a
				// nonzero margin is used as x unchanged.
				int xPos = this._leftTextMargin == 0 ? (int)(this.Width - width) / 2 : this._leftTextMargin;

				this._textPosition = new Point(xPos, yPos);
			}
		}

		private void _pictureBox_Paint(object sender, PaintEventArgs e)
		{
			// Text is drawn only once SetTextProperties has supplied a font and a brush and some
			// text is set.
			if (this._text != null && this._textFont != null && this._textBrush != null)
			{
				// Uses this.Font, not _textFont, so the bold font set for Selected takes effect.
				e.Graphics.DrawString(this._text, this.Font, this._textBrush, this._textPosition);
			}
		}

		private void _pictureBox_Resize(object sender, EventArgs e)
		{
			// Without stretch borders the picture box already holds the raw image, so nothing
			// needs redoing.
			if (this._stretchBorders != null && this._currentImage != null)
			{
				// Skips stretching to an empty width or height.
				if (this.Size.Width > 0 && this.Size.Height > 0)
				{
					this._pictureBox.Image = ImageStretcher.GetStretchedImage(this._currentImage, this.Size, this._stretchBorders);
				}
			}
		}

	}
}
