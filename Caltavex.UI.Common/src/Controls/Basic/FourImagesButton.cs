using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// Use this control to create a toggle button with 4 discrete states (Normal, MousOver, Selected, Disabled) using a different image for each state.
	/// The size of the control will be dependent on the size of the <b>Normal</b> image.
	/// </summary>
	public class FourImagesButton : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Each state maps to one of the four images in SwitchState.
		/// </summary>
		public enum States 
		{
			Normal,
			MouseOver,
			Selected,
			Disabled
		}
		
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.PictureBox _PictureBox;
		
		
		private System.Drawing.Image _NormalModeImage;
		private System.Drawing.Image _MouseOverImage;
		private System.Drawing.Image _SelectedImage;
		private System.Drawing.Image _DisabledImage;

		private bool _Pressed = false;

		/// <summary>
		/// Initialize a new instance of <see cref="FourImagesButton"/> with no images.
		/// </summary>
		public FourImagesButton() : this(null, null, null, null)
		{
		}

		/// <summary>
		/// Initialize a new instance of <see cref="FourImagesButton"/> using the specified images.
		/// </summary>
		/// <param name="normal"><see cref="System.Drawing.Image"/> to be displayed when the button is in Normal state.</param>
		/// <param name="mouseOver"><see cref="System.Drawing.Image"/> to be displayed when the button is in <b>MouseOver</b> state.</param>
		/// <param name="selected"><see cref="System.Drawing.Image"/> to be displayed when the button is in <b>Selected</b> state.</param>
		/// <param name="disabled"><see cref="System.Drawing.Image"/> to be displayed when the button is in <b>Disabled</b> state.</param>
		public FourImagesButton(Image normal, Image mouseOver, Image selected, Image disabled)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			_NormalModeImage	= normal;
			_MouseOverImage		= mouseOver;
			_SelectedImage		= selected;
			_DisabledImage		= disabled;

			// With no normal image, the control keeps the size from InitializeComponent.
			if (_NormalModeImage != null)
			{
				this.Size = _NormalModeImage.Size;
			}

			// The picture box fills the control, so all mouse input arrives through its events,
			// not the control's.
			_PictureBox.Dock = DockStyle.Fill;
				
			_PictureBox.MouseEnter	+= new EventHandler(FourImagesButton_MouseEnter);
			_PictureBox.MouseLeave	+= new EventHandler(FourImagesButton_MouseLeave);
			_PictureBox.Click		+= new EventHandler(FourImagesButton_Click);
			_PictureBox.MouseDown	+= new MouseEventHandler(FourImagesButton_MouseDown);
			// Shows the normal image even when it is null, which leaves the picture empty.
			SwitchState(States.Normal);

			this.EnabledChanged += new EventHandler(FourImagesButton_EnabledChanged);
		}
		/// <summary>
		/// Image to be displayed when the button is in <b>Normal</b> state.
		/// </summary>
		public Image Normal
		{
			get { return _NormalModeImage; }
			set 
			{ 
				_NormalModeImage = value;
				// Assigning null keeps the current picture and size.
				if (_NormalModeImage != null)
				{
					SwitchState(States.Normal);
					this.Size = _NormalModeImage.Size;
				}
			}
		}

		/// <summary>
		/// Image to be displayed when the button is in <b>MouseOver</b> state.
		/// </summary>
		public Image MouseOver
		{
			get { return _MouseOverImage; }
			set
			{
				_MouseOverImage = value;
			}
		}

		/// <summary>
		/// Image to be displayed when the button is in <b>Selected</b> state.
		/// </summary>
		public Image Selected
		{
			get { return _SelectedImage; }
			set
			{
				_SelectedImage = value;
			}
		}
		/// <summary>
		/// Image to be displayed when the button is in <b>Disabled</b> state.
		/// </summary>
		public Image Disable
		{
			get { return _DisabledImage; }
			set
			{
				_DisabledImage = value;
			}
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
			this._PictureBox = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// _PictureBox
			// 
			this._PictureBox.Location = new System.Drawing.Point(8, 8);
			this._PictureBox.Name = "_PictureBox";
			this._PictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this._PictureBox.TabIndex = 0;
			this._PictureBox.TabStop = false;
			// 
			// FourImagesButton
			// 
			this.Controls.Add(this._PictureBox);
			this.Name = "FourImagesButton";
			this.Size = new System.Drawing.Size(232, 136);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// A null image for the chosen state shows an empty picture rather than falling back to the
		/// normal image.
		/// </summary>
		private void SwitchState(States newState)
		{
			switch (newState)
			{
				case States.Normal:
					_PictureBox.Image = _NormalModeImage;
					break;
				case States.MouseOver:
					_PictureBox.Image = _MouseOverImage;
					break;
				case States.Selected:
					_PictureBox.Image = _SelectedImage;
					break;
				case States.Disabled:
					_PictureBox.Image = _DisabledImage;
					break;
			}
		}

		private void FourImagesButton_MouseEnter(object sender, System.EventArgs e)
		{
			// While pressed, hovering keeps the selected image.
			if (!Pressed)
			{
				SwitchState(States.MouseOver);
			}
		}
		private void FourImagesButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (_Pressed)
				return;
			SwitchState(States.Selected);
		}

		private void FourImagesButton_MouseLeave(object sender, System.EventArgs e)
		{
			// On leave the image returns to selected when pressed, else normal.
			SwitchState(_Pressed ? States.Selected : States.Normal);
		}

		private void FourImagesButton_Click(object sender, System.EventArgs e)
		{
			// A pressed button ignores clicks and never raises StateChanged; only setting Pressed
			// to false re-arms it.
			if (_Pressed)
				return; // not toggling anything, just keep this state
			// _Pressed is always false here, so this always shows the mouse-over image.
			SwitchState(_Pressed ? States.Selected : States.MouseOver);
			if (StateChanged != null)
			{
				StateChanged(this,new EventArgs());
			}
		}

		/// <summary>
		/// Event fired when the control is clicked while it is not pressed.
		/// </summary>
		[Browsable(true)]
		public event EventHandler StateChanged;

		/// <summary>
		/// Set/Get whether the <see cref="FourImagesButton"/> is being pressed.
		/// </summary>
		public bool Pressed
		{
			get
			{
				return _Pressed;
			}
			set
			{
				_Pressed = value;
				// Setting the flag also switches the image at once: selected when true, normal
				// when false.
				SwitchState(_Pressed ? States.Selected : States.Normal);
			}
		}
		
		private void FourImagesButton_EnabledChanged(object sender, EventArgs e)
		{
			// Re-enabling returns to normal even when the button is pressed.
			SwitchState(this.Enabled ? States.Normal : States.Disabled);
		}
	}
}
