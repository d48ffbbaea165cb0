/*
 * Adapts the layout check box as an in-place Xceed grid cell editor that stores its state as an
 * integer. ActivateControl binds a cell, and SetControlValue loads a cell value into Checked. Once
 * a cell is bound, each check change is written back to it as 1 or 0, which GetControlValue also
 * returns. IsEnabled holds the wanted enabled state, and OnEnabledChanged restores it whenever
 * Enabled is changed some other way.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;

using Xceed.Editors;
using Xceed.UI;
using Xceed.Grid;

using Caltavex.UI.Common.Controls.Layout;
namespace Caltavex.UI.Common.Controls.Gridable
{
	/// <summary>
	/// A gridable check box.
	/// </summary>
	public class GridableCheckBox : LayoutCheckBox, ICellEditor
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private Cell _cell = null;
		private bool _isEnabled = true;

		/// <summary>
		/// Construct the control
		/// </summary>
		public GridableCheckBox()
		{
			this.Text = "";
			this.UIStyle = UIStyle.UI2003;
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
		
		protected override void OnCheckedChanged(EventArgs e)
		{
			base.OnCheckedChanged (e);
			// Before ActivateControl has bound a cell, toggling changes only the control.
			if(this._cell != null)
				this._cell.Value = (this.Checked ? 1 : 0);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "GridableCheckBox";
		}
		#endregion

		protected override void OnEnabledChanged(EventArgs e)
		{
			// Setting Enabled here raises this method again; that call finds both values equal, so
			// it does not repeat.
			if(this.Enabled != this.IsEnabled)
				this.Enabled = this.IsEnabled;
			base.OnEnabledChanged (e);
		}
		#region ICellEditor Members

		public bool IsInputChar(char charCode)
		{
			return false;
		}

		public void ActivateControl(Cell cell)
		{
			this._cell = cell;
		}

		public System.Windows.Forms.Control Control
		{
			get
			{
				return this;
			}
		}

		public bool IsActivationKey(System.Windows.Forms.Keys keyData)
		{
			return false;
		}

		public bool InPlace
		{
			get
			{
				return true;
			}
		}

		public int GetFittedHeight(AutoHeightMode mode)
		{
			return this.Height;
		}

		public bool HandleActivationClick
		{
			get
			{
				return true;
			}
		}

		public void SetControlValue(object value, System.IFormatProvider customFormatProvider)
		{
			// Null or DBNull clears the box even while IsEnabled is false.
			if (value == null || value is DBNull)
			{
				this.Checked = false;
				return;
			}
			else
			{
				// While IsEnabled is false, other values are ignored and Checked keeps its current
				// state.
				if(this._isEnabled)
				{
					// Any positive value checks the box, for example 3 or "2", while 0 or -1
					// clears it.
					int intVal = (int)Convert.ChangeType(value, typeof(int), customFormatProvider);

					if (intVal > 0)
						this.Checked = true;
					else
						this.Checked = false;
				}
			}
		}

		public bool IsActivationChar(char charCode)
		{
			return false;
		}

		public bool IsInputKey(System.Windows.Forms.Keys keyData)
		{
			return false;
		}

		public int GetFittedWidth()
		{
			return this.Width;
		}

		public object GetControlValue()
		{
			// Yields 1 when checked and 0 otherwise.
			return Convert.ToInt32(this.Checked);
		}

		public bool IsEnabled
		{
			get{ return this._isEnabled; }
			set
			{
				this._isEnabled = value;
				this.Enabled = this._isEnabled;
			}
		}
		#endregion

	}
}
