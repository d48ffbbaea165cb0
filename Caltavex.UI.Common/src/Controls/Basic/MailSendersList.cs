/*
 * Shows e-mail sender addresses in a read-only, one-column grid sorted ascending, with New, Edit,
 * Delete, Help and Close buttons. The grid changes only through SetSenders, AddSender and
 * RemoveSender. The New, Edit and Delete buttons only raise events, and each event carries a fresh
 * CancelEventArgs that the form never reads afterwards. The shared field _selectedAddress is
 * updated by those three methods and by the Edit and Delete clicks, and SelectedSender exposes it.
 * The constructor must store the resource manager before _SetLocalizedText and _InitGrid run,
 * because both read it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Utils;
using Caltavex.Utils.Resources;
using Syncfusion.Windows.Forms.Tools;
using Xceed.Grid;

namespace Caltavex.UI.Common.Controls.Basic
{	
    public class MailSendersList : Form
	{        
		#region PRIVATE MEMBERS

		private const string OLH_INDEX = "534";

		private System.Resources.ResourceManager _resourceManager;
		/// <summary>
		/// Stays null until a method or click handler finds a row to take it from.
		/// </summary>
		private string _selectedAddress;

		private Syncfusion.Windows.Forms.Tools.GridBagLayout layoutManager;
		private Xceed.Grid.GridControl gridControl;
		private LayoutXPButton btnNew;
		private LayoutXPButton btnEdit;
		private LayoutXPButton btnDelete;
		private HelpButton btnHelp;
		private LayoutPanel pnlBottomSpace;
		private LayoutXPButton btnClose;
		private Xceed.Grid.ColumnManagerRow columnManagerRow1;
		private System.ComponentModel.IContainer components;

		#endregion

		#region CONSTRUCTOR

		/// <summary>
		/// Runs once per process, before the first instance, so the Xceed license keys are set
		/// before InitializeComponent creates the grid.
		/// </summary>
		static MailSendersList()
		{
			ControlUtils.SetXceedLicenseKeys();
		}

		public MailSendersList(System.Resources.ResourceManager resourceManager) : base()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            Font = LocalizationUtils.NormalFont;
			Icon = ControlUtils.CompanyIcon;

			// Must be assigned before the localization and grid setup calls below, which both look
			// up strings through it.
			this._resourceManager = resourceManager;

			_SetLocalizedText();
			// Reducing flickering of the form in repaints
			ControlUtils.ReduceFlickering(this);
			this._InitGrid();

			ShowInTaskbar = false;

			#region Set HelpTopic

			this.btnHelp.HelpTopic = HelpTopics.CommonControls.AlertDestinationReposMailSendersList;

			#endregion
		}

		#endregion

		#region PUBLIC EVENTS & DELEGATES

		public event EventCreateNewSenderHandler OnCreateNewSender;

		public event EventEditExistingSenderHandler OnEditExistingSender;

		public event EventDeleteExistingSenderHandler OnDeleteExistingSender;

		public delegate void EventCreateNewSenderHandler(object sender, 
			CancelEventArgs e);

		public delegate void EventEditExistingSenderHandler(object sender, 
			string address, CancelEventArgs e);

		public delegate void EventDeleteExistingSenderHandler(object sender, 
			string address, CancelEventArgs e);
		#endregion

		#region PUBLIC PROPERTIES

		public string SelectedSender
		{
			get
			{
				return _selectedAddress;
			}
		}
		#endregion

		#region PUBLIC METHODS

		/// <summary>
		/// Null or empty entries are skipped by _AddNewRow. After loading, the first row in sorted
		/// order is selected, so ["b@x", "a@x"] selects "a@x". A null array leaves the grid empty
		/// and _selectedAddress unchanged.
		/// </summary>
		public void SetSenders(string[] addresses)
		{
			this.gridControl.DataRows.Clear();
			
			if (addresses == null)
			{
				return;
			}
			
			foreach (string address in addresses)
			{
				_AddNewRow(address);
			}

			DataRow selectedRow;
            
			if (gridControl.DataRows.Count > 0)
			{
				selectedRow = this.gridControl.GetSortedDataRows(true)[0];
				selectedRow.IsSelected = true;  
				_selectedAddress = selectedRow.Cells[0].Value.ToString();
			}
		}

		/// <summary>
		/// Adds the address without checking for duplicates and selects the new row. A null or
		/// empty address adds nothing, but the form still repaints.
		/// </summary>
		public void AddSender(String address)
		{
			DataRow newRow = _AddNewRow(address);

			if (newRow != null)
			{
				newRow.IsSelected = true;  
				_selectedAddress = address;
			}
			this.Invalidate();
		}

		public void RemoveSender(string address)
		{
			// Matches by exact, case-sensitive string equality and removes only the first match.
			// The loop breaks immediately because the collection it iterates has just been
			// changed.
			foreach (DataRow sortedRow in this.gridControl.DataRows)
			{                
				if(sortedRow.Cells[0].Value.ToString() == address)
				{
					// While the row is removed, the grid is disabled and the wait cursor is shown,
					// then both are restored.
					_EnableGrid(false);
					this.gridControl.DataRows.Remove(sortedRow);
					_EnableGrid(true);
					break;
				}
			}

			DataRow selectedRow;
            
			// After any removal attempt, selection moves to the first row in sorted order, even if
			// no row matched.
			if (gridControl.DataRows.Count > 0)
			{
				selectedRow = this.gridControl.GetSortedDataRows(true)[0];
				selectedRow.IsSelected = true;  
				_selectedAddress = selectedRow.Cells[0].Value.ToString();
			}

			this.Invalidate();
		}

		#endregion

		#region PRIVATE METHODS


		/// <summary>
		/// Disabling also shows the wait cursor on the form and the grid; enabling restores the
		/// default cursor.
		/// </summary>
		private void _EnableGrid(bool isEnabled)
		{
			Cursor cursor = isEnabled ? Cursors.Default : Cursors.WaitCursor;
			this.Cursor = cursor;
			this.gridControl.Cursor = cursor;	
			this.gridControl.Enabled = isEnabled;
		}

		private void _InitGrid()
		{
			ControlUtils.SetGridStyle(this.gridControl);

			string messageHeader = LocalizationUtils.GetString(_resourceManager, Strings.MailSendersGridColumnName);
			Column messageColumn = new Column(messageHeader, typeof(System.String));

			this.gridControl.Columns.Add(messageColumn);

			this.gridControl.Columns[0].SortDirection = SortDirection.Ascending;
			this.gridControl.Columns[0].Width = gridControl.ClientRectangle.Width - 1;
			
			this.gridControl.Font = LocalizationUtils.NormalFont;

			this._SetButtonsState();

			// The handler is attached last, after the button states are first set, so Edit and
			// Delete follow the selection from then on.
			this.gridControl.SelectedRowsChanged += new EventHandler(this.gridControl_SelectedRowsChanged);
		}

		#endregion

		#region Event Handlers METHODS
		
		private void gridControl_SelectedRowsChanged(object sender, EventArgs e)
		{
			_SetButtonsState();
		}

		private void btnNew_Click(object sender, EventArgs e)
		{
			if (OnCreateNewSender != null)
			{
				CancelEventArgs args = new CancelEventArgs();
				OnCreateNewSender(this, args);
			}
		}

		private void btnEdit_Click(object sender, EventArgs e)
		{
			// Takes the address from the currently selected row; if no row is selected, the
			// earlier value is passed on.
			_SetSelectedAddress();

			if (OnEditExistingSender != null)
			{
				CancelEventArgs args = new CancelEventArgs();
				OnEditExistingSender(this, _selectedAddress, args);
			}
		}

		private void btnDelete_Click(object sender, EventArgs e)
		{
			_SetSelectedAddress();

			if (OnDeleteExistingSender != null)
			{
				CancelEventArgs args = new CancelEventArgs();
				OnDeleteExistingSender(this, _selectedAddress, args);
			}
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}
		#endregion

		#region PRIVATE FUNCTIONS

		#region Setting Text and Fonts
		
		
		private void _SetButtonsState()
		{


            // Edit and Delete stay enabled only while a row is selected; SelectionMode.One allows
            // at most one such row.
            this.btnEdit.Enabled = (this.gridControl.SelectedRows.Count > 0) ? true : false;
			this.btnDelete.Enabled = (this.gridControl.SelectedRows.Count > 0) ? true : false;
		}

		private void _SetLocalizedText()
		{
			this.Text = LocalizationUtils.GetString(this._resourceManager, 
				Strings.MailSendersListTitle);

			// Buttons
			this.btnNew.Text = LocalizationUtils.GetString(this._resourceManager, 
				Strings.MailSendersButtonNew);
			this.btnEdit.Text = LocalizationUtils.GetString(this._resourceManager, 
				Strings.MailSendersButtonEdit);
			this.btnDelete.Text = LocalizationUtils.GetString(this._resourceManager, 
				Strings.MailSendersButtonDelete);
			this.btnClose.Text = LocalizationUtils.GetString(this._resourceManager, 
				Strings.MailSendersButtonClose);
		}
		#endregion

		/// <summary>
		/// Returns null for a null or empty address. BeginEdit and EndEdit wrap the value
		/// assignment, and the cell is made read-only with no word wrap.
		/// </summary>
		private DataRow _AddNewRow(string address)
		{
			if ((address == null) || (address == string.Empty))
			{
				return null;
			}

			DataRow newRow = this.gridControl.DataRows.AddNew();
			
			newRow.BeginEdit();
			
			newRow.Cells[0].Value = address;

			newRow.Cells[0].ReadOnly = true;
			newRow.Cells[0].WordWrap = false;

			newRow.EndEdit();

			return newRow;
			
		}
 
		/// <summary>
		/// Uses the first selected row in DataRows order and returns at once; with no selection,
		/// the field keeps its value.
		/// </summary>
		private void _SetSelectedAddress()
		{
			foreach (DataRow requestRow in this.gridControl.DataRows)
			{				
				if (requestRow.IsSelected)
				{
					_selectedAddress = requestRow.Cells[0].Value.ToString();
					return;
				}
			}

		}

		#endregion

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MailSendersList));
			this.layoutManager = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.gridControl = new Xceed.Grid.GridControl();
			this.columnManagerRow1 = new Xceed.Grid.ColumnManagerRow();
			this.btnNew = new LayoutXPButton();
			this.btnEdit = new LayoutXPButton();
			this.btnDelete = new LayoutXPButton();
			this.btnHelp = new HelpButton();
			this.pnlBottomSpace = new LayoutPanel();
			this.btnClose = new LayoutXPButton();
			((System.ComponentModel.ISupportInitialize)(this.layoutManager)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridControl)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).BeginInit();
			this.SuspendLayout();
			// 
			// layoutManager
			// 
			this.layoutManager.ContainerControl = this;
			// 
			// gridControl
			// 
			this.layoutManager.SetConstraints(this.gridControl, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 5, 1, 0, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.North, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(5, 0, 5, 5), 0, 0, false));
			this.gridControl.FixedHeaderRows.Add(this.columnManagerRow1);
			this.gridControl.Location = new System.Drawing.Point(5, 0);
			this.layoutManager.SetMinimumSize(this.gridControl, new System.Drawing.Size(384, 192));
			this.gridControl.Name = "gridControl";
			this.layoutManager.SetPreferredSize(this.gridControl, new System.Drawing.Size(384, 192));
			this.gridControl.ReadOnly = true;
			this.gridControl.SelectionMode = System.Windows.Forms.SelectionMode.One;
			this.gridControl.Size = new System.Drawing.Size(446, 214);
			this.gridControl.TabIndex = 0;
			// 
			// btnNew
			// 
			this.btnNew.AutoSize = true;
			this.layoutManager.SetConstraints(this.btnNew, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(5, 5, 0, 0), 0, 0, false));
			this.btnNew.HGap = 15;
			this.btnNew.Location = new System.Drawing.Point(5, 224);
			this.btnNew.Name = "btnNew";
			this.btnNew.Size = new System.Drawing.Size(75, 23);
			this.btnNew.TabIndex = 1;
			this.btnNew.Text = "btnNew";
			this.btnNew.UIStyle = Xceed.UI.UIStyle.WindowsXP;
			this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
			// 
			// btnEdit
			// 
			this.btnEdit.AutoSize = true;
			this.layoutManager.SetConstraints(this.btnEdit, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(5, 5, 0, 0), 0, 0, false));
			this.btnEdit.HGap = 15;
			this.btnEdit.Location = new System.Drawing.Point(85, 224);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new System.Drawing.Size(72, 23);
			this.btnEdit.TabIndex = 2;
			this.btnEdit.Text = "btnEdit";
			this.btnEdit.UIStyle = Xceed.UI.UIStyle.WindowsXP;
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.AutoSize = true;
			this.layoutManager.SetConstraints(this.btnDelete, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(5, 5, 0, 0), 0, 0, false));
			this.btnDelete.HGap = 15;
			this.btnDelete.Location = new System.Drawing.Point(162, 224);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(86, 23);
			this.btnDelete.TabIndex = 3;
			this.btnDelete.Text = "btnDelete";
			this.btnDelete.UIStyle = Xceed.UI.UIStyle.WindowsXP;
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnHelp
			// 
			this.layoutManager.SetConstraints(this.btnHelp, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(5, 5, 0, 10), 0, 0, false));
			this.btnHelp.Disable = ((System.Drawing.Image)(resources.GetObject("btnHelp.Disable")));
			this.btnHelp.Location = new System.Drawing.Point(5, 252);
			this.btnHelp.MouseOver = ((System.Drawing.Image)(resources.GetObject("btnHelp.MouseOver")));
			this.btnHelp.Name = "btnHelp";
			this.btnHelp.Normal = ((System.Drawing.Image)(resources.GetObject("btnHelp.Normal")));
			this.btnHelp.Pressed = false;
			this.btnHelp.Selected = ((System.Drawing.Image)(resources.GetObject("btnHelp.Selected")));
			this.btnHelp.Size = new System.Drawing.Size(22, 22);
			this.btnHelp.TabIndex = 5;
			// 
			// pnlBottomSpace
			// 
			this.layoutManager.SetConstraints(this.pnlBottomSpace, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(3, 1, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.South, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.pnlBottomSpace.Location = new System.Drawing.Point(248, 219);
			this.layoutManager.SetMinimumSize(this.pnlBottomSpace, new System.Drawing.Size(116, 28));
			this.pnlBottomSpace.Name = "pnlBottomSpace";
			this.layoutManager.SetPreferredSize(this.pnlBottomSpace, new System.Drawing.Size(116, 28));
			this.pnlBottomSpace.PreferredSize = new System.Drawing.Size(116, 28);
			this.pnlBottomSpace.Size = new System.Drawing.Size(116, 28);
			this.pnlBottomSpace.TabIndex = 76;
			// 
			// btnClose
			// 
			this.btnClose.AutoSize = true;
			this.layoutManager.SetConstraints(this.btnClose, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(4, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(5, 5, 5, 10), 0, 0, false));
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.HGap = 15;
			this.btnClose.Location = new System.Drawing.Point(369, 252);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(82, 23);
			this.btnClose.TabIndex = 4;
			this.btnClose.Text = "btnClose";
			this.btnClose.UIStyle = Xceed.UI.UIStyle.WindowsXP;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// MailSendersList
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(222)), ((System.Byte)(224)), ((System.Byte)(226)));
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(456, 285);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.pnlBottomSpace);
			this.Controls.Add(this.btnHelp);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnEdit);
			this.Controls.Add(this.btnNew);
			this.Controls.Add(this.gridControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "MailSendersList";
			this.Text = "MailSendersList";
			((System.ComponentModel.ISupportInitialize)(this.layoutManager)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridControl)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer's component container, which holds layoutManager, before the
			// base form cleans up.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Private Definitions

		/// <summary>
		/// Resource keys passed to LocalizationUtils.GetString. The abstract type with a protected
		/// constructor is never instantiated.
		/// </summary>
		private abstract class Strings
		{
			protected Strings(){;}
			public const string MailSendersGridColumnName = "MailSendersGridColumnName";
			public const string MailSendersListTitle = "MailSendersListTitle";
			public const string MailSendersButtonNew = "MailSendersButtonNew";
			public const string MailSendersButtonEdit = "MailSendersButtonEdit";
			public const string MailSendersButtonDelete = "MailSendersButtonDelete";
			public const string MailSendersButtonClose = "MailSendersButtonClose";
		}

		#endregion 
	}

}
