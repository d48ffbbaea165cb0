/*
 * Lets a picture box act as an Xceed grid cell editor. The grid hosts the box itself, in place in
 * the cell, and sizes the cell to the box's current width and height. The grid's value comes in
 * through SetControlValue, which turns it into the box's enabled state. No key or character counts
 * as input or activation, so only a click activates the editor.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Xceed.Grid;

namespace Caltavex.UI.Common.Controls.Gridable
{
    public class GridablePictureBox : System.Windows.Forms.PictureBox, Xceed.Grid.ICellEditor
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		public GridablePictureBox()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Child components are released only on an explicit Dispose; on the finalizer path
			// only the base class cleans up.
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

        #region ICellEditor Members

        public bool IsInputChar(char charCode)
        {
            return false;
        }

        public void ActivateControl(Xceed.Grid.Cell cell)
        {
         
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

        public int GetFittedHeight(Xceed.Grid.AutoHeightMode mode)
        {
            return this.Height;
        }

        public bool HandleActivationClick
        {
            get { return true; }
        }

        /// <summary>
        /// Null or DBNull clears Text and leaves Enabled unchanged. Any other value goes through
        /// Convert.ChangeType with the given provider, so true, a nonzero number or the string
        /// "True" enables the box, and a value that can't convert throws.
        /// </summary>
        public void SetControlValue(object value, IFormatProvider customFormatProvider)
        {
            if(value == null || value is System.DBNull)
            {
                this.Text = "";
            }
            else
            {
                this.Enabled = (bool)Convert.ChangeType(value, typeof(bool), customFormatProvider);
            }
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
            return null;
        }

        #endregion
    }
}
