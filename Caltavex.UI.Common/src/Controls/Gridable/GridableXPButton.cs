/*
 * Makes a WinButton act as its own in-place cell editor for an Xceed grid. The grid hosts the
 * button instance directly, writes a cell's value into its Text through SetControlValue and reads
 * that text back through GetControlValue. All keyboard activation and input checks return false,
 * so the editor is reached by clicking, and the fitted size is the button's current size.
 */
using System;
using System.Windows.Forms;
using Xceed.Editors;
using Xceed.Grid;


namespace Caltavex.UI.Common.Controls.Gridable
{
    /// <summary>
    /// GridableButton is a shorthand for a gridable control made up of an XPButton editor
    /// </summary>
    public class GridableXPButton : WinButton, ICellEditor
    {
        #region Private Methods
        /// <summary>
        /// Created in InitializeComponent and released in Dispose.
        /// </summary>
        private System.ComponentModel.Container components = null;
        public GridableXPButton()
        {
            InitializeComponent();
        }
        protected override void Dispose( bool disposing )
        {
            // The container is only disposed on an explicit Dispose, not during finalization;
            // base.Dispose runs in both cases.
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }

            base.Dispose( disposing );
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
// implementing ICellEditor

#region ICellEditor Implementation

        public bool IsInputChar( char charCode )
        {
            return false;
        }

        public void ActivateControl( Cell cell )
        {
        }

        public System.Windows.Forms.Control Control
        {
            get
            {
                // The grid uses this same button as the editing control.
                return this;
            }
        }

        public bool IsActivationKey( System.Windows.Forms.Keys keyData )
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

        public int GetFittedHeight( Xceed.Grid.AutoHeightMode mode )
        {
            // The AutoHeightMode is ignored; the current Height is always reported.
            return ( this as System.Windows.Forms.Control ).Height;
        }

        public bool HandleActivationClick
        {
            get
            {
                return true;
            }
        }

        public void SetControlValue( object value, System.IFormatProvider customFormatProvider )
        {
            // Null and DBNull both show as empty text. Any other value goes through
            // Convert.ChangeType with the given format provider, so the int 5 becomes "5".
            if( value == null || value is System.DBNull )
            {
                ( this as System.Windows.Forms.Control ).Text = "";
                return;
            }

            ( this as System.Windows.Forms.Control ).Text = ( string ) System.Convert.ChangeType( value, typeof( string ),
                                                           customFormatProvider );
        }

        public bool IsActivationChar( char charCode )
        {
            return false;
        }

        public bool IsInputKey( System.Windows.Forms.Keys keyData )
        {
            return false;
        }

        public int GetFittedWidth()
        {
            return ( this as System.Windows.Forms.Control ).Width;
        }

        public object GetControlValue()
        {
            // A string is always returned, so the original value type is lost and an empty cell
            // comes back as "".
            return ( this as System.Windows.Forms.Control ).Text;
        }
        #endregion


    }
}
