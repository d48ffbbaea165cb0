/*
 * Shows an integer cell value from an Xceed grid as an image from an image list, optionally
 * followed by a caption from a parallel string list. As an in-place editor the control itself is
 * shown, and setting Index swaps the PictureBox image; as a viewer, PaintCellValue draws directly
 * onto the grid's graphics. The constructor calls InitializeComponent last, and that call creates
 * the image list, so Index, PreferredSize and painting can only be used once construction is
 * complete.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Xceed.Grid;
using Caltavex.UI.Common.Utils;

namespace Caltavex.UI.Common.Controls.Gridable
{
	public partial class GridableImageListWithText : PictureBox, ICellEditor, ICellViewer
	{
	    private const int RIGHT_INSET = 5;
        private const int LEFT_INSET = 5;
        private const int MIDDLE_INSET = 5;

		private readonly string addedText_;

		public GridableImageListWithText(bool containsStrings, string textColumn, string addedText)
		{
		    TextColumn = textColumn;
			addedText_ = addedText;
            ContainsStrings = containsStrings;
		    Strings = new ArrayList();

			InitializeComponent();
		}

        /// <summary>
        /// Measures every entry of Strings with the control's font and returns the largest width,
        /// padded by 20 pixels, together with the largest height. An empty list gives 0 by 0.
        /// Reading Handle creates the window handle if it does not exist yet.
        /// </summary>
        private Size MaxStringSize_() 
        { 
            int maxWidth = 0 , maxHeight = 0 ; 

            // Find the widest and highest string to determine the size of the  ImageListWithText each time we display something. 
            for(int i = 0 ; i < Strings.Count ; i++) 
            { 
                RectangleF messureSize;
                using (Graphics graphics = Graphics.FromHwnd(Handle))
                    messureSize = ControlUtils.MeasureDisplayStringWidth(graphics , (string)Strings[i], Font) ; 
                maxWidth = Math.Max(maxWidth , (int) messureSize.Width + 20); 
                maxHeight = Math.Max(maxHeight , (int)messureSize.Height); 
            } 
            return new Size(maxWidth , maxHeight); 

        } 

        public string TextColumn {
            get;set;
        }

        /// <summary>
        /// With strings, the width adds the image width, the padded widest caption and three
        /// 5-pixel insets. For 16 by 16 images and a caption measuring 60 pixels, that is 16 + 80 +
        /// 15 = 111. The height is the taller of the image and the caption.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public new Size PreferredSize {
            get { 
                Size prefferedSize;
                if (ContainsStrings)
                { 
                    int width,height;
                    height = Math.Max(Images.ImageSize.Height ,MaxStringSize_().Height);
                    width = Images.ImageSize.Width + MaxStringSize_().Width + MIDDLE_INSET + LEFT_INSET + RIGHT_INSET;
                    prefferedSize = new Size(width, height);
                } else 
                { 
                    prefferedSize = Images.ImageSize;
                } 
                return prefferedSize;
            }
        }

        public ImageList Images {
            get; set;
        }

        public int Index 
        { 
            get
            {
                return index_;
            }
            set
            {
                // An Index of -1, or one past the end of the image list, is still stored but shows
                // no image.
                index_ = value;
                if (index_ < Images.Images.Count && index_ != -1)
                    Image = Images.Images[index_];
                else
                    Image = null;
            }
        }

        private int index_;

        public ArrayList Strings
        {
            get; set;
        }

        public bool ContainsStrings
        {
            get; set;
        }

        public Font TextFont 
        { 
            get { return base.Font;}
            set { base.Font = value;} 
        } 

        #region ICellEditor Members

        public bool IsInputChar(char charCode)
        {
            return false;
        }

        public void ActivateControl(Cell cell)
        {
            //nothing
        }

        public Control Control
        {
            get { return this; }
        }

        public bool IsActivationKey(Keys keyData)
        {
            return false;
        }

        public bool InPlace
        {
            get { return true; }
        }

        public int GetFittedHeight(AutoHeightMode mode)
        {
            return Height;
        }

        public bool HandleActivationClick
        {
            get { return false; }
        }

        public void SetControlValue(object value, IFormatProvider customFormatProvider)
        {
            if (value == null || value is DBNull)
            {
                // A missing value selects the first entry rather than clearing the image.
                Index = 0;
                return;
            }
            // Conversion uses the grid's format provider, so a string such as "3" becomes index 3,
            // while an unconvertible value throws.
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
            return Width;
        }

        public object GetControlValue()
        {
            return Index;
        }

        #endregion


        #region ICellViewer interface members

        /// <summary>
        /// The viewer sizes cells from the content-based preferred size, whereas the editor members
        /// report the control's current size.
        /// </summary>
        int ICellViewer.GetFittedHeight(Cell cell, AutoHeightMode mode)
        {
            return PreferredSize.Height;
        }

        int ICellViewer.GetFittedWidth(Cell cell)
        {
            return PreferredSize.Width;
        }

        public bool PaintCellValue(GridPaintEventArgs e, Cell cell)
        {
            // Returns false without drawing when the cell has no value.
            if (cell.Value is DBNull)
                return false;

            int index = Convert.ToInt32(cell.Value);
            string additional = string.Empty;
            // The suffix " (text" + addedText + ")" is built only when the row's TextColumn cell
            // is not DBNull, its text is not empty, and the index is 1 or 2.
            if (!(cell.ParentRow.Cells[TextColumn].Value is DBNull))
            {
                if (cell.ParentRow.Cells[TextColumn].Value.ToString() != string.Empty)
                {
                    if (index == 2 || index == 1)
                        additional = " (" + cell.ParentRow.Cells[TextColumn].Value + addedText_ + ")";
                }
            }
            if (!ContainsStrings)
            {
                if (index < Images.Images.Count && index != -1)
                {
                    // Centers the image in the display rectangle. A 40 by 20 cell with 16 by 16
                    // images draws it at (12, 2).
                    int x = (e.DisplayRectangle.Width - Images.ImageSize.Width) / 2;
                    int y = (e.DisplayRectangle.Height - Images.ImageSize.Height) / 2;

                    e.Graphics.DrawImage(Images.Images[index], x, y);
                }
            }
            else
            {
                // The caption only requires the index to be inside Strings. The image beside it is
                // drawn only if the index is also inside the image list.
                if (index < Strings.Count && index != -1)
                {
                    Color color = (Application.RenderWithVisualStyles) ? ((GridElementStyle)cell.GetDisplayVisualStyle(VisualGridElementState.Normal)).ForeColor : cell.ForeColor;
                    int y = (e.DisplayRectangle.Height - MaxStringSize_().Height) / 2;

                    // The caption always starts after the image column, at 5 + image width + 5, so
                    // it stays aligned even when no image is drawn.
                    e.Graphics.DrawString(Strings[index] + additional, cell.Font,
                                          new SolidBrush(color),
                                          LEFT_INSET + Images.ImageSize.Width + MIDDLE_INSET, y);

                    if (index < Images.Images.Count && index != -1)
                    {
                        
                        y = (e.DisplayRectangle.Height - Images.ImageSize.Height) / 2;
                        e.Graphics.DrawImage(Images.Images[index], LEFT_INSET, y);
                    }
                }
            }

            // True is returned whenever the value is not DBNull, even if the index matched neither
            // list and nothing was drawn.
            return true;
        }
        #endregion
	}
}
