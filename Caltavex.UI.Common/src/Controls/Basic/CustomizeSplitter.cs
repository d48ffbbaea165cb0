using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// Splitter that draws an image centred for its orientation and collapses or restores on
	/// double-click.
	/// </summary>
	public class CustomizeSplitter : System.Windows.Forms.Splitter
	{
		#region Members
		// the properties category on the properties window
		private const String PROPERTIES_CATEGORY = "Layout Info";
		private System.ComponentModel.Container components = null;
		private Image _horizontalImage, _verticalImage, _currentImage;
		/// <summary>
		/// -1 means no position has been saved yet.
		/// </summary>
		private int _originalPosition = -1;
		private bool _allowdoubleclick=true;
		#endregion

		#region Constructors And Dispose
		public CustomizeSplitter()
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
		#endregion

		#region Properties
	
		[Category(PROPERTIES_CATEGORY)]
		[Description("Horizontal bitmap. Should be display in case the splitter is horizontal")]
		[Browsable(true)]
		public Image HorizontalImage 
		{
			get
			{
				return _horizontalImage;
			}
			set
			{
				_horizontalImage = value;
				// Re-selects the image, since the matching one depends on the current dock side.
				_SetCurrentImage();
			}
		}

		[Category(PROPERTIES_CATEGORY)]
		[Browsable(true)]
		[Description("Vertical bitmap. Should be display in case the splitter is Vertical")]
		public Image VerticalImage 
		{
			get
			{
				return _verticalImage;
			}
			set
			{
				_verticalImage = value;
				_SetCurrentImage();
			}
		}

		[Description("AllowDoubleClick, True by default, determines rather the double click feature is enabled")]
		[Category(PROPERTIES_CATEGORY)]
		[Browsable(true)]
		public bool AllowDoubleClick
		{
			get
			{
				return _allowdoubleclick;
			}
			set
			{
				_allowdoubleclick=value;
			}
		}


		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion

		#region Overriden abstract Methods

		protected override void OnPaint(PaintEventArgs e)
		{
			// Errors while painting are swallowed so a bad image or designer state leaves a blank
			// splitter instead of an exception.
			try
			{
				// clear the region
				e.Graphics.Clear(BackColor);

				// if the image is available - paint it
				if(_currentImage != null)
				{
					// for centering the image into the middle of the splitter
					Point point = new Point((Width-_currentImage.Width)/2,(Height-_currentImage.Height)/2);

					// draw the image
					e.Graphics.DrawImageUnscaled(_currentImage, point);
				}
				// the base method - most important !!!
				base.OnPaint(e);
			}
				// it might be the designer - in that case we ignore the exception
			//lint -e{1775}
			catch
			{
			}
		}
		/// <summary>
		/// Button Double Clicked event handler
		/// Shows the control based on the docking position
		/// </summary>
		protected override void OnDoubleClick(EventArgs e)
		{
			if(_allowdoubleclick)
			{
				// The first double-click saves the position and collapses to MinSize; the next one
				// restores it. If the splitter already sits at MinSize before any collapse, the
				// restore sets -1.
				if( SplitPosition!=MinSize)
				{
					_originalPosition = SplitPosition;
					SplitPosition = MinSize;
				}
				else
				{
					SplitPosition = _originalPosition;
				}
			}
			base.OnDoubleClick(e);
		}
		/// <summary>
		/// Docking has been chaged handler
		/// Changes the image accordingly
		/// </summary>
		protected override void OnDockChanged(EventArgs e)
		{
			_SetCurrentImage();
			base.OnDockChanged(e);
		}
	  
		protected override void OnResize(EventArgs e)
		{
			// Redraws at once because the centring offset depends on the new size.
			base.OnResize (e);
			// after size has been changed, we should refresh
			Refresh();

		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Sets the current image based on the dock property and refresh it
		/// </summary>
		private void _SetCurrentImage()
		{
			// Fill and None match no case and keep the previous image.
			switch(Dock)
			{
				case DockStyle.Bottom:
				case DockStyle.Top:
					_currentImage = _horizontalImage;
					break;

				case DockStyle.Left:
				case DockStyle.Right:
					_currentImage = _verticalImage;
					break;
			}
			Refresh();
		}	
		#endregion
	}
}
