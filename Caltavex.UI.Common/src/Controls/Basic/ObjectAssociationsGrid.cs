using System;
using System.Drawing;
using System.Reflection;
using System.Collections;
using System.Resources;
using System.Windows.Forms;

using Xceed.Grid;

using Xceed.SmartUI;
using Xceed.SmartUI.Controls.ToolBar;

using Caltavex.Common.Domain;
using Caltavex.Common.Policy;

using Caltavex.Utils;
using Caltavex.Utils.Services;
using Caltavex.Utils.Resources;
using Caltavex.Utils.DependencyInjection;

namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// Summary description for ObjectAssociationsGrid.
	/// </summary>
	public class ObjectAssociationsGrid : UserControl
	{
		#region Types

		private abstract class Strings
		{
			/// <summary>
			/// These names are both resource keys and grid column names. Cells are also looked up
			/// by string literals such as "TypeColumn", which must match these values.
			/// </summary>
			public const string TypeColumn						= "TypeColumn";
			public const string ObjectNameColumn				= "ObjectNameColumn";
			public const string DescriptionColumn				= "DescriptionColumn";
			public const string PathColumn						= "PathColumn";
			public const string ReadOnlyColumn					= "ReadOnlyColumn";
			public const string AssociationsGridHeader_Caption	= "AssociationsGridHeader_Caption";
			public const string AssociationGridInstruction_Text	= "AssociationGridInstruction_Text";
			public const string FilteredAssociationsGridInstruction_Text	= "FilteredAssociationsGridInstruction_Text";
			public const string NewMenuItem_Title				= "NewMenuItem_Title";
			public const string DeleteMenuItem_Title			= "DeleteMenuItem_Title";
			public const string DeleteConfirmation_Title		= "DeleteConfirmation_Title";
			public const string DeleteConfirmation_Text			= "DeleteConfirmation_Text";
			public const string DeleteConfirmation_Yes			= "DeleteConfirmation_Yes";
			public const string DeleteConfirmation_No			= "DeleteConfirmation_No";
			public const string DirectoryObjectsNonExistenceText = "DirectoryObjectsNonExistenceText";
			public const string DirectoryObjectsNonExistenceTitle = "DirectoryObjectsNonExistenceTitle";
			public const string CannotDeleteAssociationTitle	= "CannotDeleteAssociationTitle";
			public const string CannotDeleteAssociationText		= "CannotDeleteAssociationText";
			public const string VirtualOUDisplayFormat			= "VirtualOUDisplayFormat";
			public const string ObjectAssociationGrid_Button_New = "ObjectAssociationGrid_Button_New";
			public const string ObjectAssociationGrid_Button_Delete = "ObjectAssociationGrid_Button_Delete";

			protected Strings()
			{
			}
		}

		private abstract class ColumnWidths
		{
			public const int TypeColumn					= 20;
			public const int ObjectNameColumn			= 150;
			public const int DescriptionColumn			= 150;
			/// <summary>
			/// This is written as a literal sum and must be kept equal to the three widths above,
			/// since the path column is sized from it.
			/// </summary>
			public const int Total						= 20 + 150 + 150;
			public const int ExtraSpace					= 5;

			protected ColumnWidths()
			{
			}
		}

		private abstract class MenuItems
		{
			public const string NewMenuItem		= "NewMenuItem";
			public const string DeleteMenuItem	= "DeleteMenuItem";

			protected MenuItems()
			{
			}
		}

		/// <summary>
		/// This delegate defines the signiture for an association event handler.
		/// </summary>
		public delegate void AssociationEventHandler(object sender, AssociationEventArgs args);

		/// <summary>
		/// The signature of the objects fetching implementation
		/// </summary>
		public delegate DirectoryObject[] GetDirectoryObjectsHandler(EntityDescriptor[] associations);

		/// <summary>
		/// The signature of a set visibility delegate
		/// </summary>
		public delegate void SetVisibilityOfApplyToPanelDelegate(PolicyOptions options);
		#endregion

		#region Member components

		private System.ComponentModel.IContainer components;

		private ObjectAssociationsGridHeader	_associationsGridHeader;

		private GridControl _associationGrid;

		#endregion
		
		#region Constructor and Destructor
		public const string NEW_IMAGE_PATH				= IMAGES_PATH + "New.gif";
		public const string DELETE_IMAGE_PATH			= IMAGES_PATH + "Delete.gif";
		private const string IMAGES_PATH				= "Caltavex.UI.Common.Controls.Basic.Images.";

			
		/// <summary>
		/// This is an handler to the open select object form delegate.
		/// This is required to be set by the upper layer.
		/// Since in the policy the select object form is not needed, so the preferred
		/// way to inject this handler is via properties.
		/// </summary>
		private OpenSelectObjectFormDelegate	_openSelectObjectFormHandler = null;

		/// <summary>
		/// This delegate is set by the upper layer. It allows to set its visibility (for instance, it hides it when the user's sys tray');
		/// </summary>
		public SetVisibilityOfApplyToPanelDelegate SetVisibilityOfApplyToPanel;
		
		/// <summary>
		/// Fired when the associations in the grid have changed.
		/// </summary>
		public event EventHandler SetDirty = null;
		private string _emptyGridText = String.Empty;

		private GetDirectoryObjectsHandler _getDirObjImpl = null;

		/// <summary>
		/// Handles the disposal of resources the class uses.
		/// </summary>
		/// <param name="disposing">A flag that states whether the method is called 
		/// from the Dispose method or the finalizer.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this._associationsGridHeader = new ObjectAssociationsGridHeader();
			this._associationGrid = new GridControl();
			this.dataRowTemplate1 = new DataRow();
			this.columnManagerRow1 = new ColumnManagerRow();
			((System.ComponentModel.ISupportInitialize)(this._associationGrid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).BeginInit();
			this.SuspendLayout();
			// 
			// _associationsGridHeader
			// 
			this._associationsGridHeader.Caption = null;
			this._associationsGridHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this._associationsGridHeader.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._associationsGridHeader.Location = new System.Drawing.Point(0, 0);
			this._associationsGridHeader.Name = "_associationsGridHeader";
			this._associationsGridHeader.Size = new System.Drawing.Size(718, 31);
			this._associationsGridHeader.TabIndex = 0;
			// 
			// _associationGrid
			// 
			this._associationGrid.DataRowTemplate = this.dataRowTemplate1;
			this._associationGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this._associationGrid.FixedHeaderRows.Add(this.columnManagerRow1);
			this._associationGrid.Location = new System.Drawing.Point(0, 31);
			this._associationGrid.Name = "_associationGrid";
			this._associationGrid.ScrollBars = GridScrollBars.None;
			this._associationGrid.Size = new System.Drawing.Size(718, 384);
			this._associationGrid.TabIndex = 2;
			// 
			// ObjectAssociationsGrid
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._associationGrid);
			this.Controls.Add(this._associationsGridHeader);
			this.Name = "ObjectAssociationsGrid";
			this.Size = new System.Drawing.Size(718, 415);
			((System.ComponentModel.ISupportInitialize)(this._associationGrid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).EndInit();
			this.ResumeLayout(false);
		}

		private DataRow dataRowTemplate1;
		private Xceed.Grid.ColumnManagerRow columnManagerRow1;
		/// <summary>
		/// Default constructor.
		/// </summary>
		public ObjectAssociationsGrid()
		{
			InitializeComponent();
			
			// Must run after InitializeComponent, since it uses the grid and the header. It also
			// creates the instruction rows that Filtered and InstructionRowText use.
			_Localize();
			
			_AttachEventHandlers();

			// Default types offered by the picker: everything the New tool filters on except
			// Domain.
			AvailableFilters = DirectoryObject.ObjectType.OU | DirectoryObject.ObjectType.Computer | DirectoryObject.ObjectType.User | DirectoryObject.ObjectType.Group;
		}
		#endregion
				
		#region Public properties
		
		/// <summary>
		/// Gets the current associations in the grid.
		/// </summary>
		public EntityDescriptor[] Associations
		{
			get
			{
				// Never returns null. With no rows, an empty array is returned.
				if (_associationGrid.DataRows.Count == 0)
					return new EntityDescriptor[0];

				EntityDescriptor[] descriptors = new EntityDescriptor[_associationGrid.DataRows.Count];

				for (int i = 0; i < _associationGrid.DataRows.Count; ++i)
				{
					DirectoryObject association = _associationGrid.DataRows[i].Tag as DirectoryObject;
					bool readOnly = (bool) _associationGrid.DataRows[i].Cells["ReadOnlyColumn"].Value;
					// Built from the object's raw Name, not the display-formatted text shown in
					// the grid.
					descriptors[i] = new EntityDescriptor(association.Id, (uint) association.Type, association.Name, readOnly);
				}

				return descriptors;
			}
		}

		/// <summary>
		/// Gets/Sets the text to display on the instruction row when there are no associations.
		/// </summary>
		public string InstructionRowText
		{
			set
			{
				_emptyGridText = value;
				// The old row is replaced, not edited. An empty string falls back to the default
				// resource text, while null is not equal to String.Empty and is passed to TextRow
				// as it is.
				_associationGrid.FixedHeaderRows.Remove(_instructionRow);
				if (_emptyGridText != String.Empty)
				{
					_instructionRow = new TextRow(_emptyGridText);
				}
				else
				{
					_instructionRow = new TextRow(LocalizationUtils.GetString(_resourceMgr, "AssociationGridInstruction_Text"));
				}
				_instructionRow.Font = _associationGrid.Font;
				_associationGrid.FixedHeaderRows.Add(_instructionRow);
			}
		}

		/// <summary>
		/// Handler to the open select oblect form implementation
		/// </summary>
		public OpenSelectObjectFormDelegate OpenSelectObjectFormHandler
		{
			get { return _openSelectObjectFormHandler; }
			set { _openSelectObjectFormHandler = value; }
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Initiates association list.
		/// </summary>
		/// <param name="associations">The association list.</param>
		public void Init(EntityDescriptor[] associations)
		{
			// Columns must exist before _FillAssociations, because cells are looked up by column
			// name. Each call adds the columns and the New and Delete tools again, and does not
			// remove existing rows.
			_InitAssociationsGrid(_resourceMgr);

			IServiceRegistry registry = DIUtils.GetComponent<IServiceRegistry>("commonServiceRegistry");
			// The New tool calls this form, so adding is only possible after Init.
			_selectObjectForm = registry.GetService<ISelectObjectForm>("SelectObjectForm");

			_FillAssociations(associations);
		}

		/// <summary>
		/// Handler to the Directory objeccts fetching implementation
		/// </summary>
		public GetDirectoryObjectsHandler GetDirectoryObjectsImpl
		{
			get { return _getDirObjImpl; }
			set { _getDirObjImpl = value; }
		}

		/// <summary>
		/// Setting this property to true displays a special instruction row indicating that the current filtered view does not include all of the associations.
		/// Setting this property to false hides that special instruction row.
		/// </summary>
		public bool Filtered
		{
			get
			{
				return _filteredAssociationsInstructionRow.Visible;
			}
			set
			{
				_filteredAssociationsInstructionRow.Visible = value;
			}
		}

		/// <summary>
		/// Sets the caption text of the associations grid header.
		/// </summary>
		public string HeaderCaption
		{
			set
			{
				_associationsGridHeader.Caption = value;
			}
		}

		/// <summary>
		/// Defines the types of directory objects that the user will be able to associate
		/// in this form.
		/// Default value: OU | Computer | User | Group
		/// </summary>
		public DirectoryObject.ObjectType AvailableFilters
		{
			get
			{
				return _availableFilters;
			}
			set
			{
				_availableFilters = value;
			}
		}

		/// <summary>
		/// Sets whether the New menu item will be enabled for this association grid
		/// </summary>
		public bool EnableNew
		{
			set
			{
			}
		}

		/// <summary>
		/// Sets whether the options menu item will be enabled for this association grid
		/// </summary>
		public bool EnableOptions
		{
			set
			{
			}
		}

		/// <summary>
		/// Sets whether the Delete menu item will be enabled for this association grid
		/// </summary>
		public bool EnableDelete
		{
			set
			{
			}
		}

		/// <summary>
		/// Sets whether the New menu item will be shown or hidden in this association grid context menu
		/// </summary>
		public bool ShowNew
		{
			set
			{
			}
		}

		/// <summary>
		/// Sets whether the Delete menu item will be shown or hidden in this association grid context menu
		/// </summary>
		public bool ShowDelete
		{
			set
			{
			}
		}

		#endregion


		#region Private methods
		private void _RaiseSetDirty(EventArgs e)
		{
			if (SetDirty != null)
			{
				SetDirty(this, e);
			}
		}

		private Column _AddColumnToGrid(string colName, string title, Type dataType, SortDirection sortDirection)
		{
			Column tempColumn = new Column(colName, dataType);
			tempColumn.ReadOnly = true;
			tempColumn.Title = title;
			tempColumn.SortDirection = sortDirection;
			_associationGrid.Columns.Add(tempColumn);

			return tempColumn;
		}

		private void _InitAssociationsGrid(System.Resources.ResourceManager resourceMgr)
		{
			Utils.ControlUtils.SetGridStyle(_associationGrid);

			// Add columns to grid
			string colName = string.Empty;
			Column tempColumn = _AddColumnToGrid(Strings.TypeColumn, colName, typeof(DirectoryObject.ObjectType), SortDirection.None);
			tempColumn.CellViewer = new DirectoryObjectViewer2_5();

			colName = LocalizationUtils.GetString(resourceMgr, Strings.ObjectNameColumn);
			_AddColumnToGrid(Strings.ObjectNameColumn, colName, typeof(string), SortDirection.Ascending);

			colName = LocalizationUtils.GetString(resourceMgr, Strings.DescriptionColumn);
			_AddColumnToGrid(Strings.DescriptionColumn, colName, typeof(string), SortDirection.None);

			colName = LocalizationUtils.GetString(resourceMgr, Strings.PathColumn);
			_AddColumnToGrid(Strings.PathColumn, colName, typeof(string), SortDirection.None);

			// Add invisible readonly column
			tempColumn = new Column(Strings.ReadOnlyColumn, typeof(bool));
			// Hidden column that holds each row's read-only flag for the getter and for delete.
			tempColumn.ReadOnly = false;
			tempColumn.Visible = false;
			_associationGrid.Columns.Add(tempColumn);

			_SetColumnsWidth();

			// Hide the filtered associations instruction row
			_filteredAssociationsInstructionRow.Visible = false;

			// Init header
			_associationsGridHeader.CaptionFont = LocalizationUtils.NormalFont;

			// Add new menu option
			Assembly assembly = Assembly.GetExecutingAssembly();
			Tool newMenuItem = new Tool(LocalizationUtils.GetString(_resourceMgr, Strings.ObjectAssociationGrid_Button_New));
			newMenuItem.Image = Image.FromStream(assembly.GetManifestResourceStream(NEW_IMAGE_PATH));
			newMenuItem.Click += new SmartItemClickEventHandler(_AddAssociation);
			_associationsGridHeader.AddMenuItem(newMenuItem);

			// Add delete menu option
			Tool deleteMenuItem = new Tool(LocalizationUtils.GetString(_resourceMgr, Strings.ObjectAssociationGrid_Button_Delete));
			deleteMenuItem.Image = Image.FromStream(assembly.GetManifestResourceStream(DELETE_IMAGE_PATH));
			deleteMenuItem.Click += new SmartItemClickEventHandler(_DeleteAssociation);
			_associationsGridHeader.AddMenuItem(deleteMenuItem);
		}

		private void _SetColumnsWidth()
		{
			if ((_associationGrid != null) && (_associationGrid.Columns["TypeColumn"] != null) && (_associationGrid.Columns["ObjectNameColumn"] != null)
				&& (_associationGrid.Columns["DescriptionColumn"] != null) && (_associationGrid.Columns["PathColumn"] != null))
			{
				_associationGrid.Columns["TypeColumn"].Width = ColumnWidths.TypeColumn;
				_associationGrid.Columns["ObjectNameColumn"].Width = ColumnWidths.ObjectNameColumn;
				_associationGrid.Columns["DescriptionColumn"].Width = ColumnWidths.DescriptionColumn;

				Rectangle clientRectangle = _associationGrid.ClientRectangle;
				// The path column takes the remaining width. For example, a client width of 718
				// gives 718 - (320 + 5) = 393. At 325 or less the path column keeps its previous
				// width.
				if(clientRectangle.Width > (ColumnWidths.Total + ColumnWidths.ExtraSpace))
					_associationGrid.Columns["PathColumn"].Width = _associationGrid.ClientRectangle.Width - (ColumnWidths.Total + ColumnWidths.ExtraSpace);	
			}
		}

		private void _CellMouseDown(object sender, MouseEventArgs args)
		{
			DataCell cell = sender as DataCell;
			//Set the selection to the right clicked row
			if ((cell != null) && (args.Button == MouseButtons.Right))
			{
				_associationGrid.SelectedRows.Clear();
				cell.ParentRow.IsSelected = true;
			}
		}


		private bool _AddAssociation(DirectoryObject association, bool readOnly)
		{
			// Duplicates are skipped through DirectoryObject.Equals, and false tells callers that
			// no row was added. This keeps an object that was applied and then returned again on
			// close from appearing twice.
			foreach (DataRow dataRow in _associationGrid.DataRows)
			{
				DirectoryObject directoryObject = dataRow.Tag as DirectoryObject;
				if ((directoryObject != null) && (directoryObject.Equals(association)))
					return false;
			}

			string objectPath = string.Empty;

			DataRow row = _associationGrid.DataRows.AddNew();

			// insert values into cells
			row.Cells["TypeColumn"].Value = association.Type;
			// Every visible cell gets the right-click handler so that the context menu applies to
			// the row under the mouse. The hidden ReadOnly cell gets none.
			row.Cells["TypeColumn"].MouseDown += new MouseEventHandler(_CellMouseDown);

			// A missing object is struck through and keeps an empty path, so its path cell is
			// blank.
			if (!association.Exists)
			{
				row.Cells["ObjectNameColumn"].Font = _StrikeThroughFont;
			}
			else
			{
				objectPath = association.DistinguishedName;
			}

			row.Cells["ObjectNameColumn"].Value = LdapUtils.FormatForDisplay(association.Name);
			row.Cells["ObjectNameColumn"].MouseDown += new MouseEventHandler(_CellMouseDown);
			
			row.Cells["DescriptionColumn"].Value = association.Description;
			row.Cells["DescriptionColumn"].MouseDown += new MouseEventHandler(_CellMouseDown);

			// check if path begins with '$$$' - virtual group
			if (objectPath.StartsWith("$$$"))
			{
				// display as "Virtual OU (<name>)"
				string format = LocalizationUtils.GetString(_resourceMgr, Strings.VirtualOUDisplayFormat);
				// The first two characters of the extracted name are dropped before it is put into
				// the virtual OU display format.
				string nameValue = LdapUtils.ExtractName(objectPath).Substring(2);
				row.Cells["PathColumn"].Value = string.Format(format, nameValue);
			}
			else
			{
				row.Cells["PathColumn"].Value = LdapUtils.FormatForDisplay(objectPath);
			}

			row.Cells["PathColumn"].MouseDown += new MouseEventHandler(_CellMouseDown);
			// Read back by the Associations getter and by delete, which both unbox it as bool, so
			// every row needs this value.
			row.Cells["ReadOnlyColumn"].Value = readOnly;

			// The getter and delete use the Tag as the row's DirectoryObject, so every row must
			// have one.
			row.Tag = association;
			row.ReadOnly = true;

			// AddNew leaves the new row being edited. EndEdit commits it to DataRows.
			row.EndEdit();

			return true;
		}
		private void _DeleteAssociation(object sender, EventArgs args)
		{
			bool didntDeleteReadOnlyRows = false;

			IList tempDeletedAssociations = new ArrayList();

			// collect rows to delete
			IList rowsToDelete = new ArrayList();
			if (_associationGrid.SelectedRows.Count > 0)
			{
				foreach (DataRow dataRow in _associationGrid.SelectedRows)
				{
					bool readOnly = (bool) dataRow.Cells["ReadOnlyColumn"].Value;
					if (readOnly)
					{
						didntDeleteReadOnlyRows = true;
					}
					else
					{
						tempDeletedAssociations.Add(dataRow.Tag as DirectoryObject);
						rowsToDelete.Add(dataRow);
					}
				}

				// If any selected row is read-only, the whole delete is cancelled, including the
				// rows that could have been removed. Only the error message is shown.
				if (didntDeleteReadOnlyRows)
				{
					_ShowCannotDeleteAssociationMessage();
					return;
				}

				if (tempDeletedAssociations.Count > 0)
				{
					// show confirmation
					if (_ShowDeleteConfirmationDialog(tempDeletedAssociations) == DialogResult.OK)
					{
						// delete rows
						foreach (DataRow currentDataRow in rowsToDelete)
						{
							_associationGrid.DataRows.Remove(currentDataRow);
						}
						
						// after deleting the last row from the grid need to remove the filter for the policy to apply
						// to all of the entities (Selected Objects only)
						if (_associationGrid.DataRows.Count == 0 && !_filteredAssociationsInstructionRow.Visible)
						{
							_ShowInstructionRow();
						}

						// SetDirty is raised only after a confirmed removal, not on cancel or on a
						// read-only refusal.
						_RaiseSetDirty(EventArgs.Empty);
					}
				}
			}
		}
		
		private void _ShowCannotDeleteAssociationMessage()
		{
			// show message
			ResourceManager resourceMgr = LocalizationUtils.OpenResource(_BASE_NAME);
			string message = LocalizationUtils.GetString(resourceMgr, Strings.CannotDeleteAssociationText);
			string title = LocalizationUtils.GetString(resourceMgr, Strings.CannotDeleteAssociationTitle);
			MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private DialogResult _ShowDeleteConfirmationDialog(IList deletedAssociations)
		{
			// Opens the same resource base name as _resourceMgr, reads the strings, and releases
			// the resources before the dialog is shown.
			ResourceManager resourceMgr = LocalizationUtils.OpenResource(_BASE_NAME);

			string text = LocalizationUtils.GetString(resourceMgr, Strings.DeleteConfirmation_Text);
			string title = LocalizationUtils.GetString(resourceMgr, Strings.DeleteConfirmation_Title);
			string yesString = LocalizationUtils.GetString(resourceMgr, Strings.DeleteConfirmation_Yes);
			string noString = LocalizationUtils.GetString(resourceMgr, Strings.DeleteConfirmation_No);
			resourceMgr.ReleaseAllResources();

			ArrayList objectsNames = new ArrayList();
			foreach (DirectoryObject deletedObject in deletedAssociations)
			{
				// The dialog lists raw object names.
				objectsNames.Add(deletedObject.Name);
			}

			DialogResult result = ListMessageBox.Show(title, text, objectsNames, yesString, noString, Utils.ControlUtils.CommonBackgroundColor);

			return result;
		}

		private void _FillAssociations(EntityDescriptor[] associationsToFill)
		{
			// with no associations and no filtered view, show the instruction row
			if (associationsToFill.Length == 0 && !_filteredAssociationsInstructionRow.Visible)
			{
				_ShowInstructionRow();
			}
			else
			{
				_HideInstructionRow();

				// fetch directory objects
				bool orphanAssociationsExist = false;

				int i = 0;
				// Copies the descriptors into a new array, so the fetch handler gets a different
				// array from the caller's.
				EntityDescriptor[] associations = new EntityDescriptor[associationsToFill.Length];
				
				IEnumerator etor = associationsToFill.GetEnumerator();
				while(etor.MoveNext())
				{
					associations[i++] = (EntityDescriptor) etor.Current;
				}
				
				// The fetch result is paired with the descriptors by index, so
				// GetDirectoryObjectsImpl must be set before Init and must return one object per
				// descriptor, in the same order. Otherwise a row takes another descriptor's
				// ReadOnly flag.
				DirectoryObject[] dirObjs = GetDirectoryObjectsImpl(associations);
				for (int i1 = 0; i1 < dirObjs.Length; i1++)
				{
					if (!dirObjs[i1].Exists)
					{
						orphanAssociationsExist = true;
					}

					_AddAssociation(dirObjs[i1], associations[i1].ReadOnly);
				}

				// The missing-object warning is shown once, after every row has been added,
				// however many objects are missing.
				if (orphanAssociationsExist)
				{
					string message = LocalizationUtils.GetString(_resourceMgr, Strings.DirectoryObjectsNonExistenceText);
					string title = LocalizationUtils.GetString(_resourceMgr, Strings.DirectoryObjectsNonExistenceTitle);
					MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}

		/// <summary>
		/// returns true if the instruction row on the associations grid is hidden.
		/// </summary>
		private bool _InstructionRowHidden
		{
			get
			{
				return !_instructionRow.Visible;
			}
		}

		private void _ShowInstructionRow()
		{
			_instructionRow.Visible = true;
		}

		private void _HideInstructionRow()
		{
			_instructionRow.Visible = false;
		}

		private void _Localize()
		{
			_resourceMgr = LocalizationUtils.OpenResource(Assembly.GetExecutingAssembly().GetName().Name + ".Strings");

			_associationsGridHeader.CaptionFont = _BoldNormalFont;
			_associationsGridHeader.Caption = LocalizationUtils.GetString(_resourceMgr, Strings.AssociationsGridHeader_Caption);

			_associationGrid.Font = LocalizationUtils.NormalFont;

			if (_emptyGridText != String.Empty)
			{
				_instructionRow = new TextRow(_emptyGridText);
			}
			else
			{
				_instructionRow = new TextRow(LocalizationUtils.GetString(_resourceMgr, Strings.AssociationGridInstruction_Text));
			}

			_filteredAssociationsInstructionRow = new TextRow(LocalizationUtils.GetString(_resourceMgr, Strings.FilteredAssociationsGridInstruction_Text));
			_filteredAssociationsInstructionRow.Visible = false;

			// The filtered-footer font is the instruction row font made italic. The instruction
			// row sits in the header rows and the filtered row in the footer rows.
			_instructionRow.Font = _associationGrid.Font;
			_filteredAssociationsInstructionRow.Font = new Font(_instructionRow.Font, FontStyle.Italic);

			_associationGrid.FixedHeaderRows.Add(_instructionRow);
			_associationGrid.FixedFooterRows.Add(_filteredAssociationsInstructionRow);
		}

		private Font _BoldNormalFont
		{
			get
			{
				if (_boldNormalFont == null)
				{
					_boldNormalFont = new Font(LocalizationUtils.NormalFont, FontStyle.Bold);
				}

				return _boldNormalFont;
			}
		}
		
		private Font _StrikeThroughFont
		{
			get
			{
				// Created once and shared by every struck-through cell.
				if (_strikeThroughFont == null)
				{
					_strikeThroughFont = new Font(LocalizationUtils.NormalFont, FontStyle.Strikeout);
				}

				return _strikeThroughFont;
			}
		}

		private void _ApplyClickedHandler(DirectoryObject[] objs)
		{
			ArrayList addedObjs = new ArrayList();
			foreach (DirectoryObject dirObj in objs)
			{
				if (_AddAssociation(dirObj, false)) // false = the objects isn't readonly
				{
					addedObjs.Add(dirObj);
				}
			}

			// if there were added objects - set data modified
			if (addedObjs.Count > 0)
				_RaiseSetDirty(EventArgs.Empty);
		}

		private void _AttachEventHandlers()
		{
			_associationGrid.MouseDown += new MouseEventHandler(_GridMouseDown);
			_associationGrid.KeyDown += new KeyEventHandler(_GridKeyDown);
		}

		private static bool _IsApplyToMachine(PolicyOptions options)
		{
			return ((options != PolicyOptions.None) && ((options & PolicyOptions.ApplyToMachine) != 0));
		}

		private static bool _IsApplyToUser(PolicyOptions options)
		{
			return ((options != PolicyOptions.None) && ((options & PolicyOptions.ApplyToUser) != 0));
		}

		private void _SelectObjectFormClosedHandler(DirectoryObject [] objs)
		{
			// A null result means nothing was picked, and nothing is added.
			if (objs != null)
				_ApplyClickedHandler(objs);
		}

		private void _AddAssociation(object sender, EventArgs args)
		{
			//hide the instruction row if it is shown
			if(!_InstructionRowHidden)
			_HideInstructionRow();

			//insert relevant filters
			DirectoryObject.ObjectType filters = DirectoryObject.ObjectType.Domain | DirectoryObject.ObjectType.OU | DirectoryObject.ObjectType.Computer | DirectoryObject.ObjectType.User | DirectoryObject.ObjectType.Group;
			// Both the closed delegate and the apply delegate end in _ApplyClickedHandler, so
			// objects arrive through either path and are de-duplicated the same way.
			OpenSelectObjectFormArgs SelectObjectArgs = new OpenSelectObjectFormArgs(true, true, filters, new SelectObjectFormClosedDelegate(_SelectObjectFormClosedHandler), new ApplyClickedDelegate(_ApplyClickedHandler));
			// The types the picker makes available come from AvailableFilters, which by default
			// leaves out Domain even though Domain is among the filters above.
			SelectObjectArgs.AvailableFilters = this.AvailableFilters;
			_selectObjectForm.OpenSelectObjectForm(SelectObjectArgs);
		}
		
		private void _GridMouseDown(object sender, MouseEventArgs e)
		{
			// A click on the grid clears the selection. A right-click on a cell then selects that
			// cell's row through _CellMouseDown.
			_associationGrid.SelectedRows.Clear();
		}

		private void _GridKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				// Passes null arguments, which _DeleteAssociation does not read.
				_DeleteAssociation(this, null);
			}
		}
		#endregion

		#region Private fields

		private TextRow							_instructionRow;
		private TextRow							_filteredAssociationsInstructionRow;

		private static readonly string			_BASE_NAME = Assembly.GetExecutingAssembly().GetName().Name + ".Strings";
		private Font							_boldNormalFont = null;
		private Font							_strikeThroughFont = null;

		private System.Resources.ResourceManager _resourceMgr;

		private ISelectObjectForm				_selectObjectForm = null;

		private DirectoryObject.ObjectType		_availableFilters;

		#endregion
	}
}
