/*
 * Wraps an ImageCombo, docked to fill a UserControl, so the combo can serve as an in-place Xceed
 * grid cell editor. Items are built by Add, which pairs each text with a picture by its image-list
 * index. The cell value is the selected index: SetControlValue turns the incoming value into an
 * int index, and GetControlValue returns that index. The combo's focus and selection events are
 * raised again from the user control. Colours are copied from the combo once construction is done,
 * and after that the colour setters drop new values.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Xceed.Grid;
using Xceed.UI;

namespace Caltavex.UI.Common.Controls.Gridable
{
	public class GridableImageComboControl : System.Windows.Forms.UserControl, ICellEditor
	{
		// Re-expose SelectedIndexChanged so it can be used by clients
		public event System.EventHandler OnSelectedIndexChanged;

		/// <summary>
		/// Empty until the constructor copies the combo's colours; while it is Empty, the BackColor
		/// and ForeColor setters still pass values through.
		/// </summary>
		private Color _backColor = Color.Empty;
      private Color _foreColor = Color.Empty;
        
      private System.Windows.Forms.ImageCombo _comboBox;
      /// <summary> 
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.Container components = null;

		/// <summary>
		/// numImages only sets MaxDropDownItems, the number of drop-down rows shown at once; Add
		/// does not check it.
		/// </summary>
		public GridableImageComboControl( int numImages )
		{
			InitializeComponent();
			// These are captured after InitializeComponent, so colour assignments made during
			// designer setup still take effect before the lock.
			_backColor = this._comboBox.BackColor;
			_foreColor = this._comboBox.ForeColor;
			this._comboBox.MaxDropDownItems = numImages;
			
         // The combo's focus changes are raised again as the user control's own GotFocus and
         // LostFocus, so the grid sees them on the editor it holds.
         this._comboBox.LostFocus += new System.EventHandler(this._comboBox_LostFocus);
         this._comboBox.GotFocus += new System.EventHandler(this._comboBox_GotFocus);
      }
		
      private void _comboBox_GotFocus(object sender, System.EventArgs e)
      {
         this.OnGotFocus( e );
      }

      private void _comboBox_LostFocus(object sender, System.EventArgs e)
      {
         this.OnLostFocus( e );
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
			this._comboBox = new System.Windows.Forms.ImageCombo();
			this.SuspendLayout();
			// 
			// _comboBox
			// 
			this._comboBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this._comboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this._comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._comboBox.Location = new System.Drawing.Point(0, 0);
			this._comboBox.Name = "_comboBox";
			this._comboBox.Size = new System.Drawing.Size(36, 21);
			this._comboBox.TabIndex = 0;
			this._comboBox.SelectedIndexChanged += new System.EventHandler(this._comboBox_SelectedIndexChanged);
			// 
			// GridableImageComboControl
			// 
			this.Controls.Add(this._comboBox);
			this.Name = "GridableImageComboControl";
			this.Size = new System.Drawing.Size(36, 20);
			this.ResumeLayout(false);
      }
      #endregion
      
      public void Add( Image image, string str )
      {
         // The index returned by the image list is stored in the item, which keeps text and
         // picture paired. For example, the first Add puts its image at index 0 and item 0 refers
         // to it.
         int index = this._comboBox.Images.Add( image );
         this._comboBox.Items.Add( new System.Windows.Forms.ImageComboItem( str, index ) );
      }
     
		/// <summary>
		/// Focus sits on the docked combo rather than on the user control, so the combo's state is
		/// reported.
		/// </summary>
		public override bool Focused
		{
			get
			{
				return this._comboBox.Focused;
			}
		}

		public void EndToAddItems()
		{
			this._comboBox.EndToAddItems();
		}

		/// <summary>
		/// This assignment goes through the overridden setter, which ignores it once _backColor has
		/// been captured, so afterwards only the base notification runs.
		/// </summary>
		protected override void OnBackColorChanged(System.EventArgs e)
		{
			this.BackColor = this._backColor;

			base.OnBackColorChanged (e);
		}

		protected override void OnForeColorChanged(System.EventArgs e)
		{
			this.ForeColor = this._foreColor;

			base.OnForeColorChanged (e);
		}
		
      public override Color BackColor
      {
			get
			{
				return base.BackColor;
			}
			set
			{
				// Once the constructor has stored the combo's colour, outside assignments such as
				// grid styling are ignored and the initial colour stays.
				if( this._backColor == Color.Empty )
				{
					base.BackColor = value;
				}
			}
      }
      
      public override Color ForeColor
      {
			get
			{
				return base.ForeColor;
			}
			set
			{
				if( this._foreColor == Color.Empty )
				{
					base.ForeColor = value;
				}
			}
      }

      public int SelectedIndex
      {
         get
         {
            return this._comboBox.SelectedIndex;
         }
         set
         {
            this._comboBox.SelectedIndex = value;
         }
      }

      /// <summary>
      /// Raised with this control as sender, not the inner combo.
      /// </summary>
      private void _comboBox_SelectedIndexChanged(object sender, System.EventArgs e)
      {
         if( OnSelectedIndexChanged != null )
         {
				OnSelectedIndexChanged( this, e );
			}
      }
      #region ICellEditor Members

      /// <summary>
      /// Every key and character check here answers false. HandleActivationClick, which returns
      /// true, is the only activation route this editor reports.
      /// </summary>
      public bool IsInputChar(char charCode)
      {
         return false;
      }

      public void ActivateControl(Xceed.Grid.Cell cell)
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
            return true;
         }
      }

      /// <summary>
      /// The current height is returned whatever the mode; GetFittedWidth likewise returns the
      /// current width.
      /// </summary>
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
         // A null or DBNull value selects index 0. Any other value is converted with the given
         // format provider; for example, the string "2" selects index 2.
         if( value == null || value is System.DBNull )
         {
            this.SelectedIndex = 0;
         }
         else
         {
            this.SelectedIndex = (int)Convert.ChangeType( value, typeof( int ), customFormatProvider );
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

      /// <summary>
      /// Returns the boxed int index, the same form SetControlValue accepts, so the cell value
      /// passes through the grid as an index.
      /// </summary>
      public object GetControlValue()
      {
         return this.SelectedIndex;
      }

      #endregion
   }
}
