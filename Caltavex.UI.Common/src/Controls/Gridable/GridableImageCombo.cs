/*
 * Adapts an image combo box so it can serve as an in-place grid cell editor. The cell value maps
 * onto the selected index: SetControlValue writes it in and GetControlValue reads it back as an
 * int. The editor claims no input or activation keys or characters, reports its current size as
 * its fitted size, and does nothing extra when activated.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


using Xceed.Grid;
using Caltavex.UI.Common;
using Xceed.Editors;

namespace Caltavex.UI.Common.Controls.Gridable
{
	/// <summary>
	/// Image combo box that can be used as a cell editor in a grid.
	/// </summary>
	public class GridableImageCombo : ImageCombo,ICellEditor 
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public GridableImageCombo()
		{
			// This call is required by the Windows.Forms Designer.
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

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		} 
		#endregion
        public bool IsInputChar(char charCode)
        {
            // Returns false for every character, as IsInputKey, IsActivationChar and
            // IsActivationKey do for theirs.
            return false;
        }

        public void ActivateControl(Cell cell)
        {
        }

        public Control Control
        {
            get {return this;}
        }

        public bool IsActivationKey(Keys keyData)
        {
            return false;
        }

        public bool InPlace
        {
            get {return true;}
        }

        public int GetFittedHeight(AutoHeightMode mode)
        {
            // The mode argument is ignored, so the fitted height always equals the current height.
            return Height;
        }

        public bool HandleActivationClick
        {
            get {return true;}
        }

        public void SetControlValue(object value, IFormatProvider customFormatProvider)
        {
            // Null or DBNull selects index 0; any other value is converted to int, so "2" selects
            // index 2.
            if ((value == null) || (value is DBNull))
                SelectedIndex = 0;
            else
                SelectedIndex = (int)Convert.ChangeType (value, typeof (int), customFormatProvider);

        }

        public bool IsActivationChar(char charCode)
        {
            return false;
        }

        public bool IsInputKey(Keys keyData)
        {
            return false;
        }

        public int GetFittedWidth ()
        {
            return Width;
        }

        public object GetControlValue()
        {
            // Returns the int index, the same form SetControlValue accepts, so a value passes
            // through unchanged.
            return SelectedIndex;
        }
	}
}
