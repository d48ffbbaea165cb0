/*
 * Shows a read-only two-column list of name/value pairs in a grid, with a header label row, an
 * optional status row, optional per-row images and optional collapsible groups. Callers add rows
 * through the Add overloads or AddLink, which all go through Add_; each added row regroups the
 * grid and re-runs the column sizing that ResizeColumns_ also does on resize and on group
 * collapse. Grouping is switched on by adding a hidden fourth column, so the column count is the
 * shared state that UseGrouping, Add_ and ResizeColumns_ all test. A context menu and Ctrl+C copy
 * the selected row's value to the clipboard, and link cells report clicks through LinkClicked.
 */
using Caltavex.UI.Common.Utils;
using Xceed.Grid;
using Xceed.Grid.Viewers;
using Qios.DevSuite.Components;

namespace Caltavex.UI.Common.Controls.Basic
{
    using System;
    using Image = System.Drawing.Image;
	using Caltavex.Utils.Resources;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Resources;
    using System.Windows.Forms;

    public class ItemPropertiesGrid : UserControl
	{
		#region Members

        /// <summary>
        /// Receives the object that was passed as linkValues to AddLink for the clicked cell.
        /// </summary>
        public delegate void LinkClickedDelegate(object linkValues);

        private System.ComponentModel.IContainer components;
        private Xceed.Grid.GridControl grid_;
        private Xceed.Grid.DataRow dataRowTemplate1;
        private Xceed.Grid.ColumnManagerRow columnManagerRow1;

        /// <summary>
        /// One tooltip bound to the whole grid; its text is swapped each time the mouse enters a
        /// different cell.
        /// </summary>
        private readonly ToolTip rowsTooltip_;
        private readonly QContextMenuWrapper gridQContextMenu_;
        private readonly QMenuItem copyGridMnu_;
        /// <summary>
        /// Fixed header row at index 0 that shows HeaderText.
        /// </summary>
        private readonly Xceed.Grid.TextRow labelRow_;
        /// <summary>
        /// Fixed header row at index 1, hidden until StatusText is given a non-empty value.
        /// </summary>
        private readonly Xceed.Grid.TextRow statusRow_;
        private readonly ResourceManager resourceManager_;
        private bool useImages_;
        private Group groupHeader_;
        /// <summary>
        /// Header row placed on every group when grouping is turned on; its collapse event triggers
        /// a column resize.
        /// </summary>
        private readonly CustomGroupManagerRow groupMgrRow_;
        /// <summary>
        /// Underlined copy of the grid font used for link cells; this control creates it and
        /// disposes it.
        /// </summary>
        private readonly System.Drawing.Font linkFont_;

        private static class Strings
        {
            public const string COPY = "ItemPropertiesGrid_Copy";
        }

        /// <summary>
        /// Each name's ToString() is used as the grid column's field name; GroupByField exists only
        /// while UseGrouping is true.
        /// </summary>
        public enum GridColumns
        {
            ItemName,
            ItemValue,
            ItemImage,
            GroupByField
        }

        #endregion

        #region Dispose / Constructors

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            // The grid and the link font are disposed whatever the value of disposing is.
            grid_.Dispose();
            linkFont_.Dispose();

            base.Dispose( disposing );
        }

        #region Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.grid_ = new Xceed.Grid.GridControl();
            this.dataRowTemplate1 = new Xceed.Grid.DataRow();
            this.columnManagerRow1 = new Xceed.Grid.ColumnManagerRow();
            ((System.ComponentModel.ISupportInitialize)(this.grid_)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).BeginInit();
            this.SuspendLayout();
            // 
            // grid_
            // 
            this.grid_.AllowCellNavigation = false;
            this.grid_.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(224)))), ((int)(((byte)(226)))));
            this.grid_.DataRowTemplate = this.dataRowTemplate1;
            this.grid_.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid_.FixedHeaderRows.Add(this.columnManagerRow1);
            this.grid_.HideSelection = false;
            this.grid_.Location = new System.Drawing.Point(0, 0);
            this.grid_.Name = "grid_";
            this.grid_.RowSelectorPane.Visible = false;
            this.grid_.Size = new System.Drawing.Size(405, 247);
            this.grid_.TabIndex = 1;
            // 
            // ItemPropertiesGrid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.grid_);
            this.Name = "ItemPropertiesGrid";
            this.Size = new System.Drawing.Size(405, 247);
            ((System.ComponentModel.ISupportInitialize)(this.grid_)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

	    public ItemPropertiesGrid()
		{
		    try
		    {
                InitializeComponent();
                // Opens the .Strings resources of the assembly that holds this control, used for
                // the copy menu title and passed to the group header row.
                resourceManager_ = LocalizationUtils.OpenResource(Assembly.GetExecutingAssembly().GetName().Name + ".Strings");

                rowsTooltip_ = new ToolTip();
                copyGridMnu_ = new QMenuItem();				
                copyGridMnu_.Title = LocalizationUtils.GetString(resourceManager_, Strings.COPY);

                gridQContextMenu_ = new QContextMenuWrapper();
                gridQContextMenu_.MenuItemActivated += gridQContextMenu_MenuItemActivated_;
                gridQContextMenu_.MenuShowing += gridQContextMenu_MenuShowing_;
                // Attaches the menu to the grid so that it can open over it; MenuShowing decides
                // whether it actually appears.
                gridQContextMenu_.AddListener(grid_);
                gridQContextMenu_.MenuItems.Add(copyGridMnu_);

                groupMgrRow_ = new CustomGroupManagerRow(resourceManager_);
                groupMgrRow_.OnCollapseChanged += groupMgrRow_OnCollapseChanged_;
                groupMgrRow_.BackColor = System.Drawing.Color.FromArgb(166, 167, 169);
                groupMgrRow_.ForeColor = System.Drawing.Color.White;
                // The bold group font comes from the grid font before it is replaced by NormalFont
                // below, so it follows the designer font rather than NormalFont.
                groupMgrRow_.Font = new System.Drawing.Font(grid_.Font, System.Drawing.FontStyle.Bold);
                groupMgrRow_.Height = 18;

                Font = LocalizationUtils.NormalFont;
                grid_.Font = LocalizationUtils.NormalFont;

                // Created after grid_.Font is set, so links underline the normal font.
                linkFont_ = new System.Drawing.Font(grid_.Font, System.Drawing.FontStyle.Underline);

                ControlUtils.SetGridStyle(grid_);
                // 
                // labelRow_
                // 
				labelRow_ = new TextRow("_labelRow");
                labelRow_.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
                labelRow_.ForeColor = System.Drawing.Color.White;
                // Clearing removes the column manager row added in InitializeComponent, so no
                // column headers are shown; only the label and status rows sit above the data.
                grid_.FixedHeaderRows.Clear();
                grid_.FixedHeaderRows.Insert(0, labelRow_);
                labelRow_.Font = new System.Drawing.Font(grid_.Font.FontFamily.Name, grid_.Font.Size);
                // The height is fitted after the font is set so the label text is not clipped.
                labelRow_.Height = labelRow_.GetFittedHeight(AutoHeightMode.AllContent);

                // 
                // statusRow_
                // 
                statusRow_ = new TextRow();
                grid_.FixedHeaderRows.Insert(1, statusRow_);
                statusRow_.Visible = false;

                // 
                // grid_
                // 
                grid_.ScrollBars = GridScrollBars.None;
                grid_.SelectionMode = System.Windows.Forms.SelectionMode.One;
                
                // Column order is name, image, value; the image column stays hidden while
                // useImages_ is still false.
                grid_.Columns.Add(new Column(GridColumns.ItemName.ToString(), typeof(string)));
                grid_.Columns.Add(new Column(GridColumns.ItemImage.ToString(), typeof(Image)));
                grid_.Columns[GridColumns.ItemImage.ToString()].Visible = useImages_;
                grid_.Columns.Add(new Column(GridColumns.ItemValue.ToString(), typeof(string)));


                grid_.ScrollBars = GridScrollBars.Vertical;                                

                grid_.KeyDown += grid_KeyDown_;
				grid_.GridLineColor = System.Drawing.Color.Transparent;
		
                grid_.Resize += grid_Resize_;
                // Sizes the three columns once now that they exist.
                ResizeColumns_();
		    }
            catch { }
		}
		#endregion

		#region Class Event Handlers

        private void groupMgrRow_OnCollapseChanged_()
        {
            ResizeColumns_();
        }
        
        private void grid_Resize_(object sender, System.EventArgs e)
		{
			ResizeColumns_();
		}


		///////////////////////////////////////////
		private void ResizeColumns_()
		{
			// if the columns are not initialize - exit
            if (grid_.Columns.Count <= 2)
            {
                // Fewer than three columns means the constructor has not finished adding them, so
                // there is nothing to size.
                return;
            }

            // The width left for the columns is the display width less 21 pixels, and less another
            // 16 when grouping is on. Example: a width of 405 gives 384.
            int gridWidth = grid_.DisplayRectangle.Width - 21;
		    if (UseGrouping)
			   gridWidth -= 16;

            // With no fixed name width, name and value share the space 47/53; for 384 that is 180
            // and 204, as Convert.ToInt32 rounds 180.48 and 203.52 to the nearest integer.
            if (ItemNameWidth == 0)
            {
                grid_.Columns[GridColumns.ItemName.ToString()].Width = System.Convert.ToInt32(gridWidth * 0.47);
                grid_.Columns[GridColumns.ItemValue.ToString()].Width = System.Convert.ToInt32(gridWidth * 0.53);
                if (useImages_)
                {
                    grid_.Columns[GridColumns.ItemImage.ToString()].Width = 20;
                }
            }
            else
            {
                grid_.Columns[GridColumns.ItemName.ToString()].Width = ItemNameWidth;
                // The value column takes what the fixed name width leaves, e.g. 384 − 150 = 234,
                // and is clamped at 0 when the name width is larger than the space.
                grid_.Columns[GridColumns.ItemValue.ToString()].Width = Math.Max(0, gridWidth - ItemNameWidth);

                if (useImages_)
                {
                    grid_.Columns[GridColumns.ItemImage.ToString()].Width = 20;
                }
            }
		}

		#endregion

		#region Public Functions


		///////////////////////////////////////////
		public void Add(string propertyName, string propertyValue)
		{
			// An empty group header with no image; the row falls in the group with an empty key
			// when grouping is on.
			Add(propertyName, propertyValue, string.Empty);
		}

        ///////////////////////////////////////////
        public void Add(string propertyName, string propertyValue, string groupHeader)
        {
            Add(propertyName, propertyValue, groupHeader, null);
        }

        ///////////////////////////////////////////
        public void Add(string propertyName, string propertyValue, System.Drawing.Image image)
        {
            Add(propertyName, propertyValue, string.Empty, image);
        }

        ///////////////////////////////////////////
        public void Add(string propertyName, string propertyValue, string groupHeader, System.Drawing.Image image)
        {
            Add_(propertyName, propertyValue, groupHeader, image);
        }

        ///////////////////////////////////////////
        public void AddLink(string propertyName, string propertyValue, System.Drawing.Image image, object linkValues)
        {
            // Link rows get a null group header instead of the empty string the other overloads
            // pass.
            DataRow newRow = Add_(propertyName, propertyValue, null, image);
            // The value cell keeps linkValues in its Tag and shows it as a link; a click hands
            // that Tag to LinkClicked.
            newRow.Cells[GridColumns.ItemValue.ToString()].Click += new System.EventHandler(ItemPropertiesGrid_Click);
            newRow.Cells[GridColumns.ItemValue.ToString()].Tag = linkValues;
            // These handlers run in addition to the plain MouseEnter handler that Add_ already put
            // on the cell; the link handler also shows the hand cursor.
            newRow.Cells[GridColumns.ItemValue.ToString()].MouseEnter += ItemPropertiesGrid_MouseEnterLink;
            newRow.Cells[GridColumns.ItemValue.ToString()].MouseLeave += ItemPropertiesGrid_MouseLeaveLink;
            newRow.Cells[GridColumns.ItemValue.ToString()].ForeColor = System.Drawing.Color.Blue;
            newRow.Cells[GridColumns.ItemValue.ToString()].Font = linkFont_;
        }

        /// <summary>
        /// Appends one row, fills in the name and value, attaches the tooltip handlers, fills the
        /// group key when grouping is on, applies the image and resizes the columns; returns the
        /// row so AddLink can add link behaviour.
        /// </summary>
        public Xceed.Grid.DataRow Add_(string propertyName, string propertyValue, string groupHeader, System.Drawing.Image image)
		{
            DataRow newRow = grid_.DataRows.AddNew();
            
            newRow.Cells[GridColumns.ItemName.ToString()].Value = propertyName;
            newRow.Cells[GridColumns.ItemValue.ToString()].Value = propertyValue;
            
            // Save data in case of ellipsis
            newRow.Cells[GridColumns.ItemName.ToString()].Tag = propertyValue;

            // Handle mouse events
            newRow.Cells[GridColumns.ItemValue.ToString()].MouseEnter += ItemPropertiesGrid_MouseEnter;
            newRow.Cells[GridColumns.ItemName.ToString()].MouseEnter += ItemPropertiesGrid_MouseEnter;

            // A fourth cell exists only while UseGrouping is on; then the hidden group column gets
            // the header and the name is indented under its group heading.
            if (newRow.Cells.Count > 3)
			{
                newRow.Cells[GridColumns.GroupByField.ToString()].Value = groupHeader;
                newRow.Cells[GridColumns.ItemName.ToString()].Value = "    " + propertyName;  // indent the Item by 4 spaces.
			}

            // Regrouping after every row puts the new row under its header right away.
            grid_.UpdateGrouping();

            SetImage_(image, newRow);
            ResizeColumns_();

            return newRow;
        }

        /// <summary>
        /// Invoked with the clicked link cell's Tag; when it is null, link clicks do nothing.
        /// </summary>
        public LinkClickedDelegate LinkClicked { get; set; }

		#region Group Functions

		///////////////////////////////////////////
		public IDictionary<string, System.Drawing.Image> HeaderImages
		{
            get { return groupMgrRow_.HeaderImages; }
			set 
			{
                groupMgrRow_.HeaderImages = value;
                // Regrouping makes the existing group headers pick up the new dictionary.
                grid_.UpdateGrouping();
			}
		}

		///////////////////////////////////////////
        public IDictionary<string, System.Drawing.Color> HeaderColors
		{
            get { return groupMgrRow_.HeaderColors; }
			set 
			{
                groupMgrRow_.HeaderColors = value;
                grid_.UpdateGrouping();
			}
		}

		///////////////////////////////////////////
		public bool UseGrouping
		{
			get 
			{
				// Grouping is on exactly when the hidden GroupByField column is present, so
				// turning it on twice does not add a second column.
				return grid_.Columns.Count == 4;
			}
			set 
			{
				if (value)
				{
					if (grid_.Columns.Count == 3)
					{
                        // The group column is hidden; its values act only as the grouping key for
                        // the Group template below.
                        grid_.Columns.Add(new Column(GridColumns.GroupByField.ToString(), typeof(string)));
                        grid_.Columns[GridColumns.GroupByField.ToString()].Visible = false;

                        groupHeader_ = new Group(GridColumns.GroupByField.ToString());
                        groupHeader_.SideMargin.Visible = false;
						// The default header rows are replaced by the shared groupMgrRow_, and the
						// side margin is hidden.
						groupHeader_.HeaderRows.Clear();
                        groupHeader_.HeaderRows.Add(groupMgrRow_);
                        grid_.GroupTemplates.Add(groupHeader_);
						grid_.UpdateGrouping();
                	}
				}
				else
				{
					if (grid_.Columns.Count == 4)
					{
                        // Turning grouping off removes the column and all group templates; rows
                        // added while it was on keep their indented names.
                        grid_.Columns.Remove(grid_.Columns[GridColumns.GroupByField.ToString()]);
                        grid_.GroupTemplates.Clear();
                    }
				}
			}
		}
		#endregion

		///////////////////////////////////////////
		public bool UseImages
		{
			get 
			{
				return useImages_;
			}

			set 
			{
				useImages_ = value;

                // Setting this to true happens on its own the first time a row is added with an
                // image.
                grid_.Columns[GridColumns.ItemImage.ToString()].Visible = useImages_;

                Size = Size;
			}
		}

		public bool IsEmpty
		{
			get {return grid_.DataRows.Count == 0;}
		}

		///////////////////////////////////////////
        public List<bool> GetGroupsCollapsedState()
        {
            // One entry per group, in the order of grid_.Groups, so it can be given back to
            // SetGroupsCollapsedState.
            List<bool> collapsedState = new List<bool>(grid_.Groups.Count);

            foreach (Group group in grid_.Groups)
            {
                collapsedState.Add(group.Collapsed);
            }
            return collapsedState;
        }

		///////////////////////////////////////////
        public void SetGroupsCollapsedState(List<bool> collapsedState)
        {
            // A list whose length does not match the current group count is ignored as a whole;
            // e.g. a saved list of 2 entries does nothing when the grid now has 3 groups.
            if (collapsedState.Count != grid_.Groups.Count)
                return;
            
            for (int i = 0; i < collapsedState.Count; ++i)
            {
                if (collapsedState[i])
                {
                    grid_.Groups[i].Collapse();
                }
                else
                {
                    grid_.Groups[i].Expand();
                }
            }
        }

        ///////////////////////////////////////////
        public void CollapseGroups()
        {
            foreach (Group group in grid_.Groups)
            {
                group.Collapse();
            }
        }

        ///////////////////////////////////////////
        public void ExpandGroups()
        {
            foreach (Group group in grid_.Groups)
            {
                group.Expand();
            }
        }

		///////////////////////////////////////////
		public int ItemNameWidth {get; set;}

		///////////////////////////////////////////
		public void Clear()
		{
			// Only data rows are removed; header text, status text, grouping and images stay as
			// they are.
			ResizeColumns_();
			grid_.DataRows.Clear();
		}

        ///////////////////////////////////////////
        public string HeaderText
        {
            get { return labelRow_.Text; }
            set { labelRow_.Text = value; }
        }

        ///////////////////////////////////////////
        public System.Drawing.Font HeaderFont
        {
            get { return labelRow_.Font; }
            set { labelRow_.Font = value; }
        }

        ///////////////////////////////////////////
        public string StatusText
        {
            get { return statusRow_.Text; }
            set 
            {
                // Null or empty hides the row and stores an empty string, so the getter then
                // returns "" rather than null.
                if (String.IsNullOrEmpty(value))
                {
                    statusRow_.Visible = false;
                    statusRow_.Text = string.Empty;
                }
                else
                {
                    statusRow_.Visible = true;
                    statusRow_.Text = value;
                }
            }
        }

		#endregion

		#region Local Functions

        ///////////////////////////////////////////
        private DataCell GetCellAtPoint_(System.Drawing.Point p)
        {
            // Converts a screen point to grid coordinates and returns null when the point is not
            // over a data cell.
            return grid_.GetVisualGridElementAtPoint(grid_.PointToClient(p)) as DataCell;
        }

        ///////////////////////////////////////////
        private void grid_KeyDown_(object sender, KeyEventArgs e)
		{
            // Fires with any selection, and copies the first selected row's value.
            if (e.Control && e.KeyCode == Keys.C && grid_.SelectedRows.Count > 0)
			{
                CopySelectedValueToClipboard_();
			}
		}

        ///////////////////////////////////////////
        private void gridQContextMenu_MenuShowing_(object sender, QMenuCancelEventArgs e)
		{
            DataCell dataCell = GetCellAtPoint_(Control.MousePosition);
			if (dataCell != null)
			{
                DataRow dataRow = (DataRow)dataCell.ParentRow;
				// Right-clicking an unselected row selects it alone, so the copy acts on the row
				// under the mouse.
				if (!dataRow.IsSelected)
				{
                    grid_.SelectedRows.Clear();
                    grid_.SelectedRows.Add(dataRow);
				}
			}
			else
			{
				// Outside a data cell the menu is not shown at all.
				e.Cancel = true;
				return;
			}

            // Copy is offered only when exactly one row is selected.
            copyGridMnu_.Enabled = grid_.SelectedRows.Count == 1;
	    }

        ///////////////////////////////////////////
        private void gridQContextMenu_MenuItemActivated_(object sender, QMenuEventArgs e)
		{
            if (grid_.SelectedRows.Count == 1 &&
			    grid_.SelectedRows[0] is DataRow &&
			    e.MenuItem == copyGridMnu_)
			{
                CopySelectedValueToClipboard_();
			}
		}

		///////////////////////////////////////////
		private void CopySelectedValueToClipboard_()
		{
            DataRow selectedDataRow = (DataRow)grid_.SelectedRows[0];
            // Convert.ToString turns a null value into an empty string, so both null and empty
            // values are skipped, since Clipboard.SetText does not accept an empty string.
            string cellValue = Convert.ToString(selectedDataRow.Cells[GridColumns.ItemValue.ToString()].Value);

			if (cellValue != string.Empty)
                Clipboard.SetText(cellValue);
    	}

        ///////////////////////////////////////////
        private void SetImage_(System.Drawing.Image image, DataRow newRow)
        {
            // A null image leaves the row without an image and does not change UseImages.
            if (image == null) return;

            if (!useImages_)
            {
                UseImages = true;
            }

            CellImageViewer imageViewr = new CellImageViewer(image);
            newRow.Cells[GridColumns.ItemImage.ToString()].CellViewerManager = new CellViewerManager(imageViewr, "Image");
        }

        ///////////////////////////////////////////
        private void ItemPropertiesGrid_MouseEnterLink(object sender, System.EventArgs e)
        {
            // The tooltip shows the cell's own value, and the cursor becomes a hand when that
            // value is non-empty.
            SetToolTip_(sender as DataCell, true);
        }

        ///////////////////////////////////////////
        private void ItemPropertiesGrid_MouseLeaveLink(object sender, System.EventArgs e)
		{
            Cursor = Cursors.Arrow;

            var dataCell = sender as DataCell;
            if (dataCell != null && dataCell.Value != null)
            {
                // Clears the grid-wide tooltip only when the cell had a value.
                rowsTooltip_.SetToolTip(grid_, string.Empty);
            }
		}

        ///////////////////////////////////////////
        private void ItemPropertiesGrid_MouseEnter(object sender, System.EventArgs e)
		{
            SetToolTip_(sender as DataCell, false);
		}

        ///////////////////////////////////////////
        private void SetToolTip_(DataCell dataCell, bool link)
        {            
            string toolTipText = String.Empty;

            // Null, non-cell senders and empty values all give an empty tooltip, which hides it.
            if (dataCell != null && dataCell.Value != null && dataCell.Value.Equals(String.Empty) != true)
            {
                if (link == true)
                {
                    Cursor = Cursors.Hand;
                }

                toolTipText = dataCell.Value.ToString();
            }

            rowsTooltip_.SetToolTip(grid_, toolTipText);
        }

        ///////////////////////////////////////////
        private void ItemPropertiesGrid_Click(object sender, System.EventArgs e)
        {
            if (LinkClicked != null)
            {
                // The sender is the value cell that AddLink subscribed, and its Tag holds the
                // link's values.
                DataCell dataCell = (DataCell)sender;
                LinkClicked(dataCell.Tag);
            }
        }

        #endregion
    }
}
