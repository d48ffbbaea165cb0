/*
 * Grid cell viewer and editor that shows an integer cell value as a picture from an ImageList and,
 * in string mode, also as a caption taken from a parallel list of strings. The editor side only
 * keeps an index: SetControlValue converts the cell value to Index, Index picks the picture, and
 * GetControlValue hands Index back to the grid. The viewer side ignores the picture box and paints
 * straight into the cell's graphics in PaintCellValue. Both sides size themselves from
 * PreferredSize, which in string mode measures every caption through MaxStringSize_.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Xceed.Grid;

using Caltavex.UI.Common.Utils;

namespace Caltavex.UI.Common.Controls.Gridable
{
	public class GridableImageList : System.Windows.Forms.PictureBox, ICellEditor, ICellViewer
	{
		#region +++ Data +++
		const int RIGHT_INSET = 5;
		const int LEFT_INSET = 5;
		const int MIDDLE_INSET = 5;
		
		/// <summary>
		/// Position in both Images and Strings, so picture and caption for one value share an
		/// index.
		/// </summary>
		private int index_;
		private ImageList _images;
		/// <summary>
		/// Captions matched by position to the images; used only when containsStrings_ is set.
		/// </summary>
		private System.Collections.ArrayList strings_;
		/// <summary>
		/// Selects image-only painting or painting an image followed by a caption.
		/// </summary>
		private bool containsStrings_;
		#endregion	
		
		#region +++ Component-Designer Fields +++
		// Required designer variable.
		private System.ComponentModel.Container components = null;
		#endregion
			
		public GridableImageList(bool containsStrings) : base()
		{			
			this.containsStrings_ = containsStrings;
			strings_ = new ArrayList();
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();
		}
		#region +++ Public Properties +++
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
		public System.Drawing.Size PreferredSize
		{
			get
			{
				if (containsStrings_)
				{
					int iHeight = Math.Max(Images.ImageSize.Height, MaxStringSize_().Height);				 				
					// With 16x16 images and a longest caption measured at 40 by 14, MaxStringSize_
					// gives 60 by 14, so the size is 16 + 60 + 15 = 91 wide by 16 high.
					int iWidth = Images.ImageSize.Width + MaxStringSize_().Width + RIGHT_INSET + LEFT_INSET + MIDDLE_INSET;

					return new Size(iWidth, iHeight);
				}

				return Images.ImageSize;
			}
		}

		public System.Windows.Forms.ImageList Images
		{
			get
			{
				return this._images;
			}

			set
			{
				this._images = value;
			}
		}

		public int Index
		{
			get
			{
				return index_;
			}

			set
			{				
				index_ = value;
				// An index at or past the image count, or -1, clears the picture instead of
				// failing.
				if (index_ < Images.Images.Count && index_ != -1)
					Image = Images.Images[index_];
				else
					Image = null;
			}
		}

		public ArrayList Strings
		{
			get
			{
				return this.strings_;
			}
			set
			{
				this.strings_ = value;
			}
		}

		public bool ContainsStrings
		{
			get
			{
				return this.containsStrings_;
			}

			set
			{
				this.containsStrings_ = value;
			}
		}

		public System.Drawing.Font TextFont
		{
			get
			{
				return this.Font;
			}
			set
			{
				this.Font = value;
			}
		}
		#endregion

		#region +++ ICellEditor Interface methods and properties +++
		
		/// <summary>
		/// All input and activation checks answer false, so the control never takes keys or clicks
		/// and its value changes only through SetControlValue.
		/// </summary>
		public bool IsInputChar(char charCode)
		{						
			return false;
		}

		public void ActivateControl(Cell cell)
		{			
		}

		public Control Control
		{
			get
			{
				return this;
			}
		}

		public bool IsActivationKey(Keys keyData)
		{
			return false;
		}

		public bool InPlace
		{
			get
			{
				// Return true if the control is visible and
				// at the same position as the cell.
				return true;
			}
		}

		public int GetFittedHeight(AutoHeightMode mode)
		{
			//Return the preferred height of the control.						
			return this.Height;
		}

		public bool HandleActivationClick
		{
			get
			{
				return false;
			}
		}

		public void SetControlValue(object value, System.IFormatProvider customFormatProvider)
		{
			// An empty or database-null cell shows the first image, index 0.
			if (value == null || value is System.DBNull)
				Index = 0;
			else
				Index = (int)Convert.ChangeType(value, typeof(int), customFormatProvider);
		}

		public bool IsActivationChar(char charCode)
		{
			return false;
		}

		public bool IsInputKey(Keys keyData)
		{
			return false;
		}

		public int GetFittedWidth()
		{
			return this.Width;
		}

		public object GetControlValue()
		{
			return Index;
		}
		#endregion
	
		#region +++ ICellViewer Interface methods and properties +++
		
		/// <summary>
		/// Viewer sizing uses PreferredSize, unlike the editor's GetFittedHeight, which returns the
		/// control's current Height.
		/// </summary>
		int ICellViewer.GetFittedHeight(Cell cell, AutoHeightMode mode)
		{
			return this.PreferredSize.Height;
		}

		int ICellViewer.GetFittedWidth(Cell cell)
		{
			return this.PreferredSize.Width;
		}

		public bool PaintCellValue(Xceed.Grid.GridPaintEventArgs e, Cell cell)
		{
			// Returning false for a database-null value leaves the cell unpainted by this viewer.
			if (cell.Value is System.DBNull)
				return false;			
			
			int iValue = Convert.ToInt32(cell.Value);
			
			// Paint cell content
			// --------------------
			// The cell draws its cell parts and he delegates to the
			// viewer the painting of the remaining part. 
			if (!this.containsStrings_)
			{
				if (iValue < Images.Images.Count && iValue != -1)
				{
					// The image is centred in the display rectangle: a 40x20 rectangle and 16x16
					// images put it at 12, 2.
					int x = (e.DisplayRectangle.Width - Images.ImageSize.Width) / 2;
					int y = (e.DisplayRectangle.Height - Images.ImageSize.Height) / 2;
					e.Graphics.DrawImage(Images.Images[iValue], x, y);
				}
			}
			else
			{
				// In string mode nothing is drawn, not even the image, unless a caption exists for
				// the value.
				if (iValue < Strings.Count && iValue != -1)
				{
					Color foreColor;
						
					// The caption colour comes from the cell's normal-state visual style when
					// visual styles are on, otherwise from the cell's own ForeColor.
					if (Application.RenderWithVisualStyles)
						foreColor = ((Xceed.Grid.GridElementStyle)(((VisualGridElement)cell).GetDisplayVisualStyle(VisualGridElementState.Normal))).ForeColor;
					else
						foreColor = ((Xceed.Grid.GridElement)cell).ForeColor;

					int top = (e.DisplayRectangle.Height - MaxStringSize_().Height)/ 2;
					// The caption starts after the image slot, at RIGHT_INSET + image width +
					// MIDDLE_INSET, which is 26 with 16-pixel images, and is centred vertically on
					// the tallest caption.
					e.Graphics.DrawString((string)Strings[iValue], cell.Font, new SolidBrush(foreColor), RIGHT_INSET + Images.ImageSize.Width + MIDDLE_INSET, top);

					if (iValue < Images.Images.Count && iValue != -1)
					{
						top = (e.DisplayRectangle.Height- Images.ImageSize.Height) / 2;
						// The image is drawn only when the list also has an image at that index,
						// at the left inset and centred vertically.
						e.Graphics.DrawImage(Images.Images[iValue], RIGHT_INSET, top);
					}
				}
			}

			return true;
		}

		#endregion
		
		#region +++ Dispose +++
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}		
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this._images = new ImageList(this.components);
			this._images.ImageSize = new System.Drawing.Size(16, 16);
			this._images.TransparentColor = System.Drawing.Color.Transparent;
		}
		#endregion	
		
		#region +++ Private methods +++
		/// <summary>
		/// Returns the widest and tallest caption size; with no captions it returns 0 by 0.
		/// </summary>
		private Size MaxStringSize_()
		{
			int iWidth = 0;
			int iHeight = 0;
						
			for(int i=0; i< strings_.Count; ++i)
			{								
				RectangleF size;
				// A Graphics is made from the control's window handle for each caption, so
				// measuring needs the handle.
				using (Graphics g = Graphics.FromHwnd(this.Handle))
					size = ControlUtils.MeasureDisplayStringWidth(g, (string)strings_[i], this.Font);
				// Each measured width gets 20 pixels of padding.
				iWidth = Math.Max(iWidth, (int)size.Width + 20);
				iHeight = Math.Max(iHeight, (int)size.Height);
			}

			return new Size(iWidth, iHeight);
		}
				
		#endregion				
	
	}
}
