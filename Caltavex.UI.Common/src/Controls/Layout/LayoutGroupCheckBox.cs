using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;
using System.ComponentModel;
using System.Drawing;
using Caltavex.UI.Common.Controls.Layout;

namespace Caltavex.UI.Common.Controls.Layout
{
    /// <summary>
    /// Layout remaped check boxes in couple of columns each with group header
    /// </summary>
    public class LayoutGroupCheckBox : UserControl, IProvideLayoutInformation
    {
        #region Fields

        #region Class members
        
        /// <summary>
        /// Default horz. distance between check-box text and group header text - 1 char
        /// </summary>
        private const int DEFAULT_H_GAP = 6;
        /// <summary>
        /// Default checkbox left margin
        /// </summary>
        private const int DEFAULT_CHECKBOX_LEFT_MARGIN = 5;
        /// <summary>
        /// Default checkbox right margin
        /// </summary>
        private const int DEFAULT_CHECKBOX_RIGHT_MARGIN = 10;
        /// <summary>
        /// Default checkbox top margin
        /// </summary>
        private const int DEFAULT_CHECKBOX_TOP_MARGIN = 10;
        /// <summary>
        /// Default checkbox bottom margin
        /// </summary>
        private const int DEFAULT_CHECKBOX_BOTTOM_MARGIN = 0;
        /// <summary>
        /// Proprties category
        /// </summary>
        private const string PROPERTIES_CATEGORY = "Group Info";
        
        #endregion

        #region Variables
        /// <summary>
        /// Container's layout
        /// </summary>
        private BorderLayout _groupBoxBorderLayout = null;
        
        /// <summary>
        /// Header Checkbox
        /// </summary>
        private LayoutCheckBox _headerCheckBox = null;
        /// <summary>
        /// Center panel holding the check boxes
        /// </summary>
        private Panel _centerPanel = null;
        /// <summary>
        /// Container's layout
        /// </summary>
        private GridBagLayout _centerGridBagLayout = null;
        /// <summary>
        /// Place Holder for Button Panel
        /// </summary>
        private Panel _buttonPlaceHolderPanel = null;
        /// <summary>
        /// Right Grid Place-Holder
        /// </summary>
        private Panel _rightPlaceHolderPanel = null;
        
        // Layout Parameters
        private IContainer components;
        private ToolTip _toolTip;
        /// <summary>
        /// Row starts at -1, so the first call to _GetGridXPos moves to row 0 of column 0.
        /// </summary>
        private int _lastColumnIndex = 0;
        private int _lastRowIndex = -1;
        private int _rows = -1;
        /// <summary>
        /// Border Color
        /// </summary>
        private Color _borderColor = Color.FromArgb(127, 157, 185);
        
        /// <summary>
        /// Checkboses collection
        /// </summary>
        private Dictionary<object, LayoutCheckBox> _checkboxes;
        
        #endregion // Variables
        #endregion // Fields

        #region Constructors
        
        /// <summary>
        /// Constructor
        /// </summary>
        public LayoutGroupCheckBox()
        {
            _checkboxes = new Dictionary<object, LayoutCheckBox>();
            InitializeComponent();
        }
        
        #endregion

        #region Class overrided methods
        
        /// <summary>
        /// Override to add paint functionality
        /// </summary>
        /// <param name="e">Parameters</param>
        protected override void OnResize(EventArgs e)
        {
            // Child controls are invalidated too, so the border and the contents are redrawn at
            // the new size.
            Invalidate(true);
            base.OnResize(e);
        }
        /// <summary>
        /// Override to add paint functionality
        /// </summary>
        /// <param name="e">Parameters</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The border is also drawn here on a freshly cleared surface, not only in the
            // background pass.
            e.Graphics.Clear(BackColor);
            OnPaintBackground(e);
            base.OnPaint(e);
        }
        /// <summary>
        /// Override to add paint functionality
        /// </summary>
        /// <param name="pevent">Parameters</param>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
                // With the header shown, the border starts 10 pixels left of the header, runs
                // round the control and stops at the header's right edge. This leaves a gap for
                // the header at its vertical middle. With the header at X 15 and 19 pixels high,
                // the top line runs from X 5 back to X 0 at Y 9.
                Point[] line;
            if (_headerCheckBox.Visible)
            {
                line = new Point[] {
                    new Point(_headerCheckBox.Location.X - 10, _headerCheckBox.Height / 2),
                    new Point(0, _headerCheckBox.Height / 2),
                    new Point(0, this.Height-1),
                    new Point(this.Width - 1, this.Height - 1), 
                    new Point(this.Width - 1, _headerCheckBox.Height / 2),
                    new Point(_headerCheckBox.Location.X + _headerCheckBox.Width, _headerCheckBox.Height / 2)
                };
            }
            else
            {
                // Without a header, the rectangle is closed along the top edge. Width - 1 and
                // Height - 1 keep the 1-pixel line inside the client area.
                line = new Point[] {                     
                    new Point(0, 0),
                    new Point(0, this.Height-1),
                    new Point(this.Width - 1, this.Height - 1), 
                    new Point(this.Width - 1, 0),
                    new Point(0, 0)
                };
            }

            pevent.Graphics.DrawLines(new Pen(_borderColor, 1), line);
        }

        /// <summary>
        /// Override to dispose allocated resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            _centerPanel = new System.Windows.Forms.Panel();
            _buttonPlaceHolderPanel = new System.Windows.Forms.Panel();
            _rightPlaceHolderPanel = new System.Windows.Forms.Panel();
            _headerCheckBox = new LayoutCheckBox();
            // 
            // _groupBoxBorderLayout
            // 
            _groupBoxBorderLayout = new Syncfusion.Windows.Forms.Tools.BorderLayout(components);
            _centerGridBagLayout = new Syncfusion.Windows.Forms.Tools.GridBagLayout(components);
            _toolTip = new ToolTip(components);
            _centerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(_groupBoxBorderLayout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(_centerGridBagLayout)).BeginInit();
            SuspendLayout();
            // 
            // _centerPanel
            // 
            _centerPanel.Controls.Add(this._buttonPlaceHolderPanel);
            _centerPanel.Controls.Add(_rightPlaceHolderPanel);
            _centerPanel.Location = new System.Drawing.Point(15, 19);
            _centerPanel.Name = "_centerPanel";
            _groupBoxBorderLayout.SetPosition(_centerPanel, Syncfusion.Windows.Forms.Tools.BorderPosition.Center);
            _groupBoxBorderLayout.SetPreferredSize(_centerPanel, new System.Drawing.Size(200, 100));
            _centerPanel.Size = new System.Drawing.Size(194, 116);
            _centerPanel.TabIndex = 1;
            // 
            // _buttonPlaceHolderPanel
            // 
            _centerGridBagLayout.SetConstraints(_buttonPlaceHolderPanel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.VerticallyAndHorizontally, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            _buttonPlaceHolderPanel.Location = new System.Drawing.Point(0, 0);
            _centerGridBagLayout.SetMinimumSize(_buttonPlaceHolderPanel, new System.Drawing.Size(0, 0));
            _buttonPlaceHolderPanel.Name = "_buttonPlaceHolderPanel";
            _centerGridBagLayout.SetPreferredSize(_buttonPlaceHolderPanel, new System.Drawing.Size(0, 0));
            _buttonPlaceHolderPanel.Size = new System.Drawing.Size(0, 0);
            _buttonPlaceHolderPanel.TabIndex = 1;
            // 
            // _rightPlaceHolderPanel
            // 
            _centerGridBagLayout.SetConstraints(_rightPlaceHolderPanel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.Horizontally, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            _rightPlaceHolderPanel.Location = new System.Drawing.Point(0, 0);
            _centerGridBagLayout.SetMinimumSize(_rightPlaceHolderPanel, new System.Drawing.Size(0, 0));
            _rightPlaceHolderPanel.Name = "_rightPlaceHolderPanel";
            _centerGridBagLayout.SetPreferredSize(_rightPlaceHolderPanel, new System.Drawing.Size(0, 0));
            _rightPlaceHolderPanel.Size = new System.Drawing.Size(0, 0);
            _rightPlaceHolderPanel.TabIndex = 1;
            // 
            // _headerCheckBox
            // 
            _headerCheckBox.AutoSize = true;
            _headerCheckBox.Checked = true;
            _headerCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            _headerCheckBox.HGap = DEFAULT_H_GAP;
            _headerCheckBox.Location = new System.Drawing.Point(15, 0);
            _headerCheckBox.Name = "_headerCheckBox";
            _groupBoxBorderLayout.SetPosition(_headerCheckBox, Syncfusion.Windows.Forms.Tools.BorderPosition.Top);
            _headerCheckBox.PreferredSize = new System.Drawing.Size(194, 19);
            _headerCheckBox.Size = new System.Drawing.Size(194, 19);
            _headerCheckBox.TabIndex = 0;
            _headerCheckBox.Text = "Header";
            _headerCheckBox.UIStyle = Xceed.UI.UIStyle.SSMInspired;
            _headerCheckBox.CheckedChanged += new System.EventHandler(this._headerCheckBox_CheckedChanged);
            // 
            // _groupBoxBorderLayout
            // 
            _groupBoxBorderLayout.BottomMargin = 15;
            _groupBoxBorderLayout.ContainerControl = this;
            _groupBoxBorderLayout.HGap = 0;
            _groupBoxBorderLayout.HorzFarMargin = 15;
            _groupBoxBorderLayout.HorzNearMargin = 15;
            _groupBoxBorderLayout.VGap = 0;
            // 
            // _centerGridBagLayout
            // 
            _centerGridBagLayout.ContainerControl = _centerPanel;
            _centerGridBagLayout.CustomLayoutBounds = new System.Drawing.Rectangle(0, 0, 2500, 2500);
            // 
            // LayoutGroupCheckBox
            // 
            Controls.Add(_centerPanel);
            Controls.Add(_headerCheckBox);
            Name = "LayoutGroupCheckBox";
            Size = new System.Drawing.Size(224, 150);
            _centerPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(_groupBoxBorderLayout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(_centerGridBagLayout)).EndInit();
            ResumeLayout(false);
        }

        #endregion
                #region Events Handlers

        private void _headerCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Disabling the centre panel disables every check box in it and leaves their checked
            // states unchanged.
            _centerPanel.Enabled = _headerCheckBox.Checked;
        }

        private void _CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Raised only for the group's boxes. The header has its own handler and never raises
            // OnCheckedChanged.
            FireOnCheckedChanged(sender as LayoutCheckBox);
        }
        
        #endregion

        #region Event Invoker Methods

        private void FireOnCheckedChanged( LayoutCheckBox checkBox )
        {
            if (OnCheckedChanged != null)
            {
                OnCheckedChanged(this, new CheckBoxCheckedEventArgs(checkBox));
            }
        }

        #endregion

        #region Event CheckedChanged raised handler
        
        /// <summary>
        /// User defined event of the OnCheckedChanged event
        /// </summary>
        [Category(PROPERTIES_CATEGORY)]
        [Browsable(true), Description("Raised after one of the checke boxes was checked")]
        public event CheckBoxCheckedEventHandler OnCheckedChanged;
        /// <summary>
        /// Event handler for OnCheckedChanged 
        /// </summary>
        /// <param name="sender"> Sender object</param>
        /// <param name="e"> Event parmaeters</param>
        public delegate void CheckBoxCheckedEventHandler(object sender, CheckBoxCheckedEventArgs e);

        #endregion

        #region Cheker Box properties

        /// <summary>
        /// Gets or Sets the border's color
        /// </summary>
        [Category(PROPERTIES_CATEGORY)]
        [Browsable(true), Description("Border Color")]
        public Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; Invalidate(); }
        }

        /// <summary>
        /// Gets or sets Checkbox control container's text
        /// </summary>
        [Category(PROPERTIES_CATEGORY)]
        [Browsable(true), Description("Group header text")]
        public string Header
        {
            get { return _headerCheckBox.Text; }
            set { _headerCheckBox.Text = value; }
        }

        /// <summary>
        /// Gets or sets whether the header is visible
        /// </summary>
        [Category(PROPERTIES_CATEGORY)]
        [Browsable(true), Description("Group header text and checkbox displayed")]
        public bool HeaderVisible
        {
            get { return _headerCheckBox.Visible; }
            set 
            { 
                _headerCheckBox.Visible = value;
                // A hidden header always leaves the boxes enabled, so a header the user cannot see
                // cannot lock the group. Showing the header again applies its checked state.
                _centerPanel.Enabled = (!value) || _headerCheckBox.Checked;
            }
        }

        /// <summary>
        /// Gets or sets whether the header checkbox is enabled
        /// </summary>
        [Category(PROPERTIES_CATEGORY)]
        [Browsable(true), Description("Group header checkbox enabled")]
        public bool HeaderCheckboxEnabled
        {
            get { return _headerCheckBox.Enabled; }
            set { _headerCheckBox.Enabled = value; }
        }

        /// <summary>
        /// Gets or sets the check boxes font
        /// </summary>
        [Category(PROPERTIES_CATEGORY)]
        [Browsable(true), Description("Specifies the font of the check boxes")]
        public Font CheckBoxesFont
        {
            get { return _headerCheckBox.Font; }
            set
            {
                // The child check boxes pick up the control's Font unless they set their own. The
                // getter reads the header's font.
                Font = value;
                _headerCheckBox.Font = Font;
            }
        }

        /// <summary>
        /// Gets or sets the number of check boxes in one column
        /// </summary>
        [Category(PROPERTIES_CATEGORY)]
        [Browsable(true), Description("Number of Check boxes in each column. -1 means unlimited")]
        public int MaxRows
        {
            get { return _rows; }
            // Items already placed keep their cells, and only items added afterwards follow the
            // new limit.
            set { _rows = value; }
        }

        /// <summary>
        /// Gets the control's specific checkbox using the unique id
        /// </summary>
        /// <param name="id">Specific checkbox's id</param>
        /// <returns>the specific checkbox associated with the id</returns>
        public LayoutCheckBox this[object id]
        {
            // Throws KeyNotFoundException for an id that was never added. Separators are not
            // stored here.
            get { return _checkboxes[id]; }
        }

        #endregion // Cheker Box properties

        #region Layout Impelementation

        /// <summary>
        /// Gets the minimum size the control can be resized to
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public new Size MinimumSize
        {
            // Hides Control.MinimumSize and has no setter. Code that reads it through a Control
            // reference gets the base value instead.
            get
            {
                return _GetControlSize(_centerGridBagLayout.MinimumLayoutSize());
            }
        }

        /// <summary>
        /// Gets the prefered size of the control
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public new Size PreferredSize
        {
            // Hides Control.PreferredSize, so the value depends on the reference type used to read
            // it.
            get { return _GetControlSize(_centerGridBagLayout.PreferredLayoutSize()); }
           
        }

        
        /// <summary>
        /// Calcluates the minimum size based on layout size and it's borders
        /// </summary>
        /// <param name="layoutSize">The layout only size</param>
        /// <returns>The total size the control reqires</returns>
        private Size _GetControlSize(Size layoutSize)
        {
            // Width is the wider of the grid and the header, plus both side margins. Height adds
            // the header above and the bottom margin below. With the designer values, a 120x100
            // grid and a 194x19 header give 224x134.
            int width = Math.Max(layoutSize.Width, _headerCheckBox.Width) + _groupBoxBorderLayout.HorzFarMargin + _groupBoxBorderLayout.HorzNearMargin;
            int height = layoutSize.Height + _groupBoxBorderLayout.BottomMargin + _headerCheckBox.Height;
            
            return new Size(width, height);
        }
        #endregion

        #region Add controls to layout container
        
        /// <summary>
        /// Calculates the next control placement on the grid
        /// </summary>
        /// <returns>Updated column index to place the new control on </returns>
        private int _GetGridXPos()
        {          
            // New Column (No limitation or need limit exceeded) 
            if ((_rows == -1) || (_rows > (_lastRowIndex + 1)))
            {
                // Fills a column from top to bottom before starting the next one. With MaxRows 3,
                // items land at column 0 rows 0, 1 and 2, then at column 1 row 0. With -1 every
                // item stays in column 0.
                _lastRowIndex++;
            }
            else
            {
                // Last column
                _lastColumnIndex++;
                // Reached only when MaxRows is not -1 and the column already holds MaxRows items.
                // With MaxRows 0, or any other value below 1 except -1, every item starts a new
                // column, and the first item lands in column 1.
                _lastRowIndex = 0;
            }

            // Update placeholder's column index
            _centerGridBagLayout.SetConstraints(_rightPlaceHolderPanel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(_lastColumnIndex + 1, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.Horizontally, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            // The right placeholder sits one column past the last used one and is the only item
            // with width weight, so it takes the spare width and keeps the check-box columns
            // packed to the left. The bottom placeholder takes the spare height from row
            // Math.Max(MaxRows, last row + 2), below every used row. With MaxRows 3 and last row 2
            // that is row 4.
            _centerGridBagLayout.SetConstraints(_buttonPlaceHolderPanel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, Math.Max(_rows, _lastRowIndex + 2), 1, 1, 0, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.VerticallyAndHorizontally, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));

            return _lastColumnIndex;
        }
        
        /// <summary> 
        /// Adds a menu style seperator line on the layout grid
        /// </summary>
        public void AddSeparator()
        {
            SuspendLayout();

            // A separator takes a grid cell like a check box and counts toward MaxRows.
            MenuStyleSeparator Separator = new MenuStyleSeparator();

            _centerPanel.Controls.Add(Separator);
            // C# evaluates arguments left to right, so _GetGridXPos() has already advanced
            // _lastRowIndex when the row argument is read. Reading the row first would place the
            // item one row too high, and the same order is relied on when a check box is added.
            _centerGridBagLayout.SetConstraints(Separator,
                new Syncfusion.Windows.Forms.Tools.GridBagConstraints(_GetGridXPos(), _lastRowIndex,
                                        1, 1, 0.0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left,
                                        Syncfusion.Windows.Forms.Tools.FillType.Horizontally, new Syncfusion.Windows.Forms.Tools.Insets(DEFAULT_CHECKBOX_LEFT_MARGIN, DEFAULT_CHECKBOX_TOP_MARGIN, DEFAULT_CHECKBOX_RIGHT_MARGIN, DEFAULT_CHECKBOX_BOTTOM_MARGIN), 0, 0, false));

            ResumeLayout();
        }

        /// <summary> 
        /// Adds new checker box to the layout grid
        /// </summary>
        public LayoutCheckBox AddCheckBox(object id, String text, String toolTipText, bool isChecked, object tag)
        {
            // Dictionary lookups throw ArgumentNullException for a null id.
            LayoutCheckBox chk = null;

            // Checbox id must be unique
            if (!_checkboxes.ContainsKey(id))
            {
                // Checked is assigned before the CheckedChanged handler is attached, so the
                // initial state never raises OnCheckedChanged.
                chk = new LayoutCheckBox();

                // Create the check box
                chk.Text = text; chk.Tag = tag; chk.Checked = isChecked;
                chk.AutoSize = true;
                chk.UIStyle = Xceed.UI.UIStyle.SSMInspired;

                // Add checked changes event handler
                chk.CheckedChanged += new EventHandler(this._CheckBox_CheckedChanged);

                // Add the check box to the center panel
                _centerPanel.Controls.Add(chk);

                // Set checkbox's tooltip
                _toolTip.SetToolTip(chk, toolTipText);

                // Layout the check box in one of the grid's columns
                _centerGridBagLayout.SetConstraints(chk, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(_GetGridXPos(), _lastRowIndex, 1, 1, 0.0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(DEFAULT_CHECKBOX_LEFT_MARGIN, DEFAULT_CHECKBOX_TOP_MARGIN, DEFAULT_CHECKBOX_RIGHT_MARGIN, DEFAULT_CHECKBOX_BOTTOM_MARGIN), 0, 0, false));


                // Update and resume layout
                ResumeLayout();

                _checkboxes[id] = chk;
            }

            // Null when the id was already used, and in that case the existing box is left
            // untouched.
            return chk;
        }

        #endregion  // Add controls to layout container
    }
}
