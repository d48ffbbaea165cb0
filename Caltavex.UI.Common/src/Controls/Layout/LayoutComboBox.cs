/*
 * Resizes the combo box and its drop-down grid, when autosize is on, so that one chosen column
 * fits its content and every other column is hidden. SetSize does all of the sizing. It runs again
 * whenever AutoSize or AutosizeColumn is set, the drop-down's data rows change, the font changes
 * or the control is resized. For the layout interface, the control reports its current size as
 * both its minimum and preferred size, so a layout panel keeps whatever size SetSize chose. A
 * static helper separately sizes the drop-down from the item count and item height.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Xceed.Editors;
using Xceed.Grid;
using Xceed.UI;


namespace Caltavex.UI.Common.Controls.Layout
{
	/// <summary>
	/// Summary description for ComboBox with abilities for Autosize on LayoutPanel.
	/// </summary>
	public class LayoutComboBox : WinComboBox, Syncfusion.Windows.Forms.Tools.IProvideLayoutInformation
	{
        /// <summary>
        /// Pixels added on top of rows times item height when SetDropDownSize sizes the drop-down.
        /// </summary>
        private const int EXTRA_HEIGHT = 5;

        /// <summary> 
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Off by default; while false, SetSize leaves every size untouched.
        /// </summary>
        bool _autoSize;
        /// <summary>
        /// Index of the single drop-down column kept visible and fitted; the other columns are
        /// collapsed.
        /// </summary>
        int _autosizeColumn;

        #region ctor
        public LayoutComboBox()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			Init();
		}
        #endregion

        #region Public Methods
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
        public bool AutoSize
        {
            set
            {
                this._autoSize = value;
                // Turning autosize off does not undo earlier sizing, because SetSize just returns.
                SetSize();
            }
            get
            {
                return this._autoSize;
            }
        }

        public int AutosizeColumn
        {
            set
            {
                // An index outside 0..Columns.Count-1 makes SetSize return without changing
                // anything.
                this._autosizeColumn = value;
                SetSize();
            }
            get
            {
                return this._autosizeColumn;
            }
        }

        /// <summary>
        /// Example: 4 items of height 16 give 4*16+5 = 69 pixels; a combo 100 wide with a 17-wide
        /// button gives 117. A null button counts as width 0.
        /// </summary>
        public static void SetDropDownSize(LayoutComboBox comboBox, WinButton dropDownButton)
        {
            int buttonWidth = dropDownButton == null ? 0 : dropDownButton.Width;

            Size size = new Size();
            size.Height = comboBox.Items.Count * comboBox.ItemHeight + EXTRA_HEIGHT;
            size.Width  = comboBox.Width + buttonWidth;
            comboBox.DropDownControl.Size = size;
        }
        #endregion

        /// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        /// <summary>
        /// Init combo.
        /// </summary>
        private void Init()
        {
            this._autoSize = false;
            this._autosizeColumn = 0;

            // The user cannot drag the drop-down to another size, so the sizes from SetSize are
            // kept.
            this.DropDownResizable = false;
            // New or removed data rows change the fitted width and row count, so sizing runs
            // again.
            this.DropDownControl.DataRowsChanged += new EventHandler(OnDropDownControl_DataRowsChanged);
            SetSize();
        }

        void OnDropDownControl_DataRowsChanged (object sender, EventArgs args)
        {
            SetSize();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);

            // The grid uses the same font as the control, so the fitted column width is measured
            // with the text as shown.
            this.DropDownControl.Font = this.Font;
            SetSize();
        }

        /// <summary>
        /// Order matters. The control width is set first, the grid takes the new client width, the
        /// column fills the grid, then the height follows from the rows, and finally the button and
        /// text area are realigned to the new width.
        /// </summary>
        private void SetSize()
        {
            // Sizing is also skipped in the designer.
            if (!this._autoSize
                || this.DesignMode)
            {
                return;
            }

            // Check for avoid empty rows
            if (this.Items.Count <= 0)
            {
                return;
            }

            // Check wrongly autoSizeColumn
            if (this._autosizeColumn >= this.Columns.Count
                || this._autosizeColumn < 0)
            {
                return;
            }

            // Get width for matches grid cell
            foreach (Column col in this.DropDownControl.Columns)
            {
                if (col.Index == this._autosizeColumn)
                {
                    // Example: a fitted width of 80 and a 17-pixel button make the control 101
                    // wide. A non-positive fitted width keeps the current width.
                    int fittedWidth = col.GetFittedWidth();
                    if (fittedWidth > 0)
                    {
                        // textbox width + DropDownButton.Width + border (4)
                        this.Width = fittedWidth + this.DropDownButton.Width + 4;
                    }
                    
                    // textbox width is maximum
                    this.DropDownControl.Width = this.ClientRectangle.Width;
                    
                    // Handle vertical scroll cutting the row width by the scroll width
                    if (this.MaxDropDownItems > 0
                        && this.Items.Count > this.MaxDropDownItems)
                    {
                        // vertical scroll is displayed (reduce the width by the scroll width)
                        col.Width = this.DropDownControl.ClientRectangle.Width - this.DropDownButton.Width;
                    }
                    else
                    {
                        // vertical scroll is not displayed
                        col.Width = this.DropDownControl.ClientRectangle.Width;
                    }
                    
                    col.Visible = true;
                }
                else
                {
                    // Zero width plus hidden leaves only the autosize column on screen.
                    col.Width = 0;
                    col.Visible = false;
                }
            }

            // Get matches height for rows
            {
                // Row count is capped by MaxDropDownItems only when that is positive. Example: 12
                // rows, a maximum of 8 and a first-row height of 18 give 144. The height assumes
                // every row is as tall as the first.
                int rowsNumber = this.DropDownControl.DataRows.Count;
                if (this.MaxDropDownItems > 0)
                {
                    rowsNumber = Math.Min(this.DropDownControl.DataRows.Count, this.MaxDropDownItems);
                }
                // With no data rows the grid keeps its previous height.
                if (rowsNumber > 0)
                {
                    this.DropDownControl.Height = rowsNumber * this.DropDownControl.DataRows[0].Height;
                }

                // align button
                this.DropDownButton.Left = this.ClientRectangle.Width - this.DropDownButton.Width;

                // align textbox (check associated button width)
                this.TextBoxArea.Width = this.ClientRectangle.Width - this.DropDownButton.Width;

                // bring Button to front
                this.DropDownButton.BringToFront();
            }

            return;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize (e);
            // Runs after the base resize handling, so the new client width is already in place.
            SetSize ();
        }

        #region IProvideLayoutInformation

        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Size MinimumSize
        {
            get
            {
                // Minimum and preferred size both equal the current size, so a layout panel
                // neither shrinks nor grows the control beyond what autosizing set.
                return this.Size;
            }
        }

        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Size PreferredSize
        {
            get
            {
                return this.Size;
            }
        }
        #endregion
    }
}
