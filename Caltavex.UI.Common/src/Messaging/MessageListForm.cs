/*
 * Shows a list of user messages in a dialog with a single read-only grid column, one row per
 * message, and keeps each message object in its row's Tag. The constructor builds the form, the
 * context menu and the rows; a right click on any cell opens that menu. The menu splits the
 * selected messages through a caller-supplied delegate and then closes the form, or copies their
 * text to the clipboard. The form also closes itself when its parent message window raises
 * Closing.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Text;
using System.Windows.Forms;

using Strings = Caltavex.UI.Common.Messaging.MessageCenter.Strings;

using Qios.DevSuite.Components;

using Caltavex.UI.Common.Controls.Basic;
using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Utils;
using Caltavex.Utils.Resources;

using Syncfusion.Windows.Forms.Tools;

using Xceed.Grid;

using Control = System.Windows.Forms.Control;

#endregion

namespace Caltavex.UI.Common.Messaging
{
	public class MessageListForm : Form
	{
		#region Disposable

		/// <summary>
		/// Disposes the designer container, which owns the grid-bag layout and the context menu,
		/// before letting the base form release its own resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// The grid takes the top row across both layout columns and stretches, with 15 pixels
		/// below it. The help and close buttons share the second row. The help button starts hidden
		/// and stays hidden, since nothing below shows it.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.gridBagLayout = new Syncfusion.Windows.Forms.Tools.GridBagLayout(components);
			_grid = new GridControl();
			columnManagerRow1 = new ColumnManagerRow();
			_btnHelp = new HelpButton();
			_btnClose = new LayoutXPButton();
			_ctxMenu = new QContextMenu(components);
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._grid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).BeginInit();
			this.SuspendLayout();
			this.gridBagLayout.BottomMargin = 15;
			this.gridBagLayout.ContainerControl = this;
			this.gridBagLayout.HorzFarMargin = 15;
			this.gridBagLayout.HorzNearMargin = 15;
			this.gridBagLayout.TopMargin = 15;
			this.gridBagLayout.SetConstraints(this._grid, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 2, 1, 1, 1, (Syncfusion.Windows.Forms.Tools.AnchorTypes)(0), (Syncfusion.Windows.Forms.Tools.FillType)(1), new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 15), 0, 0, false));
			this._grid.FixedHeaderRows.Add(columnManagerRow1);
			this._grid.Location = new System.Drawing.Point(15, 15);
			this.gridBagLayout.SetMinimumSize(this._grid, new System.Drawing.Size(442, 314));
			this._grid.Name = "_grid";
			this.gridBagLayout.SetPreferredSize(this._grid, new System.Drawing.Size(442, 314));
			this._grid.Size = new System.Drawing.Size(442, 314);
			this._grid.TabIndex = 0;
			this.gridBagLayout.SetConstraints(this._btnHelp, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0, 0, (Syncfusion.Windows.Forms.Tools.AnchorTypes)(8), (Syncfusion.Windows.Forms.Tools.FillType)(0), new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this._btnHelp.Disable = null;
			this._btnHelp.HelpTopic = "HelpTopics_General_Base";
			this._btnHelp.Location = new System.Drawing.Point(15, 344);
			this._btnHelp.MouseOver = null;
			this._btnHelp.Name = "_btnHelp";
			this._btnHelp.Normal = null;
			this._btnHelp.Pressed = false;
			this._btnHelp.Selected = null;
			this._btnHelp.Size = new System.Drawing.Size(22, 19);
			this._btnHelp.TabIndex = 1;
			this._btnHelp.Visible = false;
			this._btnClose.AutoSize = true;
			this.gridBagLayout.SetConstraints(this._btnClose, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 1, 0, (Syncfusion.Windows.Forms.Tools.AnchorTypes)(2), (Syncfusion.Windows.Forms.Tools.FillType)(0), new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this._btnClose.HGap = 15;
			this._btnClose.Location = new System.Drawing.Point(369, 344);
			this._btnClose.Name = "_btnClose";
			this._btnClose.Size = new System.Drawing.Size(88, 23);
			this._btnClose.TabIndex = 2;
			this._btnClose.Text = "_btnClose";
			this._btnClose.UIStyle = Xceed.UI.UIStyle.System;
			this._btnClose.Click += new System.EventHandler(this._btnClose_Click);
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(472, 382);
			this.Controls.Add(this._btnClose);
			this.Controls.Add(this._btnHelp);
			this.Controls.Add(this._grid);
			this.Name = "MessageListForm";
			this.Text = "MessageListForm";
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._grid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		#region Constructors

		public MessageListForm()
		{
			InitializeComponent();
			// Runs after InitializeComponent because the grid must already exist before its style
			// can be applied.
			ControlUtils.SetGridStyle(_grid);
		}

		/// <summary>
		/// Chains to the default constructor so every control exists before it is configured. The
		/// three required arguments are checked, but messages is not. tooltipSource is the key used
		/// to read each message's display text, and tooltipSourceDescription becomes the column
		/// header.
		/// </summary>
		public MessageListForm(
			IMessageWindow parentMessageWindow
			, SplitMessagesDelegate splitMessagesDelegate, ResourceManager resourceManager, IList<UserMessage> messages
			, string tooltipSource, string tooltipSourceDescription) : this()
		{
			#region Paramter validation

			if (resourceManager == null)
			{
				throw new ArgumentNullException("resourceManager");
			}

			if(splitMessagesDelegate ==null)
			{
				throw new ArgumentNullException("splitMessagesDelegate");
			}

			if(parentMessageWindow == null)
			{
				throw new ArgumentNullException("parentMessageWindow");
			}

			#endregion

			#region Save informaion

			// Kept for the Split menu handler, which passes the parent window and the chosen
			// messages back to the caller.
			_splitMessagesDelegate = splitMessagesDelegate;
			_parentMessageWindow = parentMessageWindow;

			#endregion

			#region Form stuff

			FormBorderStyle	= FormBorderStyle.FixedDialog;
			MinimizeBox		= false;
			MaximizeBox		= false;
			ClientSize		= new Size(450, 380);
			StartPosition	= FormStartPosition.CenterParent;

			#endregion

			#region Help button

			// Each button state image is built from branding image bytes.
			_btnHelp.Disable	= Image.FromStream(new MemoryStream(Caltavex.Utils.Resources.BrandingUtils.GetImage(MessageCenterConstants.HELP_BTN_DISABLED)));
			_btnHelp.MouseOver	= Image.FromStream(new MemoryStream(Caltavex.Utils.Resources.BrandingUtils.GetImage(MessageCenterConstants.HELP_BTN_MOVER)));
			_btnHelp.Selected	= Image.FromStream(new MemoryStream(Caltavex.Utils.Resources.BrandingUtils.GetImage(MessageCenterConstants.HELP_BTN_PRESSED)));
			_btnHelp.Normal		= Image.FromStream(new MemoryStream(Caltavex.Utils.Resources.BrandingUtils.GetImage(MessageCenterConstants.HELP_BTN_NORMAL)));

			#endregion

			#region Close button

			_btnClose.Text = LocalizationUtils.GetString<Strings>(resourceManager, Strings.MessageListFormCloseButtonText);

			#endregion

			#region Context Menu

			//-------------------------------------------------------------------------

			_miSplit = new QMenuItem(LocalizationUtils.GetString<Strings>(resourceManager, Strings.MessageListFormMenuSplitToSeparateMessage));
			// A separator item follows Split, so Copy appears in its own group.
			_miSplit.MenuItemActivated += new QMenuEventHandler(_miSplit_MenuItemActivated);
			_ctxMenu.MenuItems.Add(_miSplit);
			_ctxMenu.MenuItems.Add(new QMenuItem(true));
			
			//-------------------------------------------------------------------------

			_miCopy = new QMenuItem(LocalizationUtils.GetString<Strings>(resourceManager, Strings.MessageListFormMenuCopy));
			_miCopy.MenuItemActivated += new QMenuEventHandler(_miCopy_MenuItemActivated);
			_ctxMenu.MenuItems.Add(_miCopy);

			//-------------------------------------------------------------------------

			_ctxMenu.MenuShowing += new QMenuCancelEventHandler(_ctxMenu_MenuShowing);

			//-------------------------------------------------------------------------

			#endregion

			#region WR handling event to close this window if the parent one gets closed

			parentMessageWindow.Closing +=new EventHandler(parentMessageWindow_Closing);

			#endregion

			#region Grid columns

			//-------------------------------------------------------------------------

			_column = new Column(tooltipSourceDescription, typeof(String));
			_column.ReadOnly = true;
			// Sized to the grid's client width at construction time, so the single column fills
			// the grid.
			_column.Width = _grid.ClientSize.Width;

			//-------------------------------------------------------------------------

			_grid.Font = LocalizationUtils.NormalFont;

			//-------------------------------------------------------------------------

			_grid.Columns.Add(_column);

			#endregion

			#region Grid rows and cells

			//-------------------------------------------------------------------------

			foreach(UserMessage m in messages)
			{//=========================================================================

				// Each row is added, filled and committed between BeginEdit and EndEdit.
				DataRow newRow = _grid.DataRows.AddNew();
			
				newRow.BeginEdit();
				
				// The cell shows the message value stored under the tooltipSource key.
				newRow.Cells[0].Value = m[tooltipSource];

				//-------------------------------------------------------------------------

				newRow.Cells[0].Click += new EventHandler(_Cell_Click);

				//-------------------------------------------------------------------------
				// Save the message in the tag of the row.
				//-------------------------------------------------------------------------

				newRow.Tag = m;

				//-------------------------------------------------------------------------

				newRow.EndEdit();

			}//=========================================================================

			#endregion

		}

		#endregion

		#region Private members

		#region Event Handlers

		#region WR handling event to close this window if the parent one gets closed

		/// <summary>
		/// Closes this list whenever the parent message window closes, so it does not outlive the
		/// window it reports to.
		/// </summary>
		private void parentMessageWindow_Closing(object sender, EventArgs e)
		{
			Close();
		}

		#endregion

		#region Close button

		private void _btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		#endregion

		#region Context Menu

		private void _miSplit_MenuItemActivated(object sender, QMenuEventArgs e)
		{
			// The capacity of 10 is only a starting size; the list grows to hold every selected
			// row.
			IList<UserMessage> messages = new List<UserMessage>(10);

			#region Collect the selected messages

			foreach (DataRow dr in _grid.SelectedRows)
			{
				// The Tag holds the UserMessage stored when the rows were built.
				messages.Add(dr.Tag as UserMessage);
			}

			#endregion

			#region Call the delegate and supply it the message and the parentwindow

			// The caller gets the parent window and the selected messages, and the form then
			// closes.
			_splitMessagesDelegate(_parentMessageWindow, messages);

			#endregion

			#region Remove the messages from the grid

			IList<DataRow> reomovedRows = new List<DataRow>(_grid.SelectedRows.Count);

			foreach (DataRow dr in _grid.SelectedRows)
			{
				reomovedRows.Add(dr);
			}

			//--------------------------
			Close();
			//--------------------------

			#endregion
		}

		/// <summary>
		/// Joins the text of the selected rows, each followed by a space. For example, rows "A" and
		/// "B" give "A B ".
		/// </summary>
		private void _miCopy_MenuItemActivated(object sender, QMenuEventArgs e)
		{
			StringBuilder text = new StringBuilder();

			#region Get strings of all selected rows

			foreach (DataRow dr in _grid.SelectedRows)
			{
				text.AppendFormat("{0} ", dr.Cells[0].Value);				
			}//=========================================================================

			#endregion

			#region Copy all the selected rows to the clipboard

			// Clipboard.SetText rejects an empty string. The menu enables Copy only when at least
			// one row is selected, so the text holds at least one space.
			Clipboard.SetText(text.ToString());

			#endregion
		}

		private void _ctxMenu_MenuShowing(object sender, QMenuCancelEventArgs e)
		{
			#region Update menu items enabled status

			// Split is allowed only for a strict, non-empty subset of the rows. With 3 rows,
			// selecting 1 or 2 enables it, while selecting all 3 disables it. With a single row it
			// is never enabled.
			_miSplit.Enabled = _grid.DataRows.Count > 1 && _grid.SelectedRows.Count > 0 && !(_grid.DataRows.Count == _grid.SelectedRows.Count);
			_miCopy.Enabled = _grid.SelectedRows.Count > 0;

			#endregion
		}

		#endregion

		/// <summary>
		/// Attached to every cell, this handler is the only place the context menu is opened.
		/// </summary>
		private void _Cell_Click(object sender, EventArgs e)
		{
			#region Get the mouse arguments

			MouseEventArgs mea = e as MouseEventArgs;
			Cell cell = sender as Cell;

			#endregion

			#region Is this was a right click?

			// Only the right button opens the menu. The click point is relative to the cell, so it
			// is converted to screen coordinates first.
			if (mea.Button == MouseButtons.Right)
			{
				// Show context menu
				_ctxMenu.ShowMenu(cell.PointToScreen(mea.Location), this);
			}

			#endregion
		}

		#endregion

		#region Fields

		private System.ComponentModel.IContainer components;
		private GridBagLayout gridBagLayout;
		private Caltavex.UI.Common.Controls.Layout.LayoutXPButton _btnClose;
		private HelpButton _btnHelp;
		private GridControl _grid;
		private Xceed.Grid.ColumnManagerRow columnManagerRow1;

		#region Context menu controls

		private QContextMenu _ctxMenu;

		#endregion

		#region Cell click controls

		/// <summary>
		/// The grid's only column; its header is the description text given to the constructor.
		/// </summary>
		private Column _column;

		#endregion

		#region Context menu controls

		private QMenuItem _miSplit;
		private QMenuItem _miCopy;

		#endregion

		#region Information regarding who to call when the user selects to split a message

		/// <summary>
		/// Set once in the constructor after the null checks, so the split handler can call the
		/// delegate directly.
		/// </summary>
		private SplitMessagesDelegate _splitMessagesDelegate;
		private IMessageWindow _parentMessageWindow;

		#endregion

		#endregion

		#endregion
	}
}
