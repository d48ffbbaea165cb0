/*
 * Shows server names in a single-column list view that has no header. The Servers setter replaces
 * its items. Copy puts every name on the clipboard, and the OK button both accepts and cancels the
 * dialog. Localize sets the captions and then evens out the two button widths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

using Caltavex.UI.Common.Utils;

namespace Agent.UI
{
	public class ServerListForm : Form
	{
		private System.ComponentModel.IContainer components;

		private Syncfusion.Windows.Forms.Tools.GridBagLayout mainGridBagLayout_;

		private Caltavex.UI.Common.Controls.Layout.LayoutXPButton okBtn_;

		private System.Windows.Forms.ListView serverListView_;

		private System.Windows.Forms.ColumnHeader columnHeader1;

		private Caltavex.UI.Common.Controls.Layout.LayoutXPButton copyBtn_;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem("gjhgjh");
			System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem("ghfgh");
			this.mainGridBagLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.serverListView_ = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.okBtn_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			this.copyBtn_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			((System.ComponentModel.ISupportInitialize)(this.mainGridBagLayout_)).BeginInit();
			this.SuspendLayout();
			// 
			// mainGridBagLayout_
			// 
			this.mainGridBagLayout_.BottomMargin = 5;
			this.mainGridBagLayout_.ContainerControl = this;
			this.mainGridBagLayout_.HorzFarMargin = 5;
			this.mainGridBagLayout_.HorzNearMargin = 5;
			this.mainGridBagLayout_.TopMargin = 5;
			// 
			// serverListView_
			// 
			this.serverListView_.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.serverListView_.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader1});
			this.mainGridBagLayout_.SetConstraints(this.serverListView_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 2, 1, 1D, 1D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.serverListView_.FullRowSelect = true;
			this.serverListView_.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			listViewItem1.Tag = "vbcxcv";
			this.serverListView_.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
			listViewItem1,
			listViewItem2});
			this.serverListView_.LabelEdit = true;
			this.serverListView_.LabelWrap = false;
			this.serverListView_.Location = new System.Drawing.Point(5, 5);
			this.mainGridBagLayout_.SetMinimumSize(this.serverListView_, new System.Drawing.Size(267, 95));
			this.serverListView_.MultiSelect = false;
			this.serverListView_.Name = "_serverListView";
			this.mainGridBagLayout_.SetPreferredSize(this.serverListView_, new System.Drawing.Size(267, 95));
			this.serverListView_.ShowGroups = false;
			this.serverListView_.Size = new System.Drawing.Size(267, 95);
			this.serverListView_.TabIndex = 0;
			this.serverListView_.UseCompatibleStateImageBehavior = false;
			this.serverListView_.View = System.Windows.Forms.View.Details;
			this.serverListView_.ClientSizeChanged += new System.EventHandler(this.serverListView_ClientSizeChanged_);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Width = 267;
			// 
			// okBtn_
			// 
			this.okBtn_.AutoSize = true;
			this.mainGridBagLayout_.SetConstraints(this.okBtn_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 0.5D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 10, 0, 0), 0, 0, false));
			this.okBtn_.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okBtn_.HGap = 15;
			this.okBtn_.Location = new System.Drawing.Point(169, 110);
			this.okBtn_.Name = "_okBtn";
			this.okBtn_.Size = new System.Drawing.Size(71, 23);
			this.okBtn_.TabIndex = 1;
			this.okBtn_.Text = "_Close";
			// 
			// copyBtn_
			// 
			this.copyBtn_.AutoSize = true;
			this.mainGridBagLayout_.SetConstraints(this.copyBtn_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0.5D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 10, 0, 0), 0, 0, false));
			this.copyBtn_.HGap = 15;
			this.copyBtn_.Location = new System.Drawing.Point(37, 110);
			this.copyBtn_.Name = "_copyBtn";
			this.copyBtn_.Size = new System.Drawing.Size(68, 23);
			this.copyBtn_.TabIndex = 2;
			this.copyBtn_.Text = "_Copy";
			this.copyBtn_.Click += new System.EventHandler(this.copyBtn_Click_);
			// 
			// ServerListForm
			// 
			this.AcceptButton = this.okBtn_;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.okBtn_;
			this.ClientSize = new System.Drawing.Size(277, 138);
			this.Controls.Add(this.copyBtn_);
			this.Controls.Add(this.okBtn_);
			this.Controls.Add(this.serverListView_);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ServerListForm";
			this.ShowInTaskbar = false;
			this.Text = "SuspensionPassword";
			((System.ComponentModel.ISupportInitialize)(this.mainGridBagLayout_)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		public ServerListForm()
		{
			InitializeComponent();
		}

		public List<string> Servers
		{
			set
			{
				// Clearing first means each assignment replaces the designer sample items or any
				// earlier list instead of adding to them.
				serverListView_.Items.Clear();
				foreach (string server in value)
				{
					serverListView_.Items.Add(server);
				}
			}
		}

		private void serverListView_ClientSizeChanged_(object sender, EventArgs e)
		{
			// Keeps the only column as wide as the visible area while the list resizes.
			columnHeader1.Width = serverListView_.ClientSize.Width;
		}

		public void Localize(string title, string closeBtnText, string copyBtnText)
		{
			Text = title;
			copyBtn_.Text = copyBtnText;
			okBtn_.Text = closeBtnText;
			// Runs after the texts are set, so the widths are evened out for the localized
			// captions.
			ControlUtils.AdjustButtonsWidths(copyBtn_, okBtn_);
		}

		private void copyBtn_Click_(object sender, EventArgs e)
		{
			StringBuilder clipStr = new StringBuilder();
			for (int i = 0; i < serverListView_.Items.Count; ++i)
			{
				// The first subitem holds the item's label. Every name is followed by "\n",
				// including the last; for example, "a" and "b" give "a\nb\n".
				clipStr.Append(serverListView_.Items[i].SubItems[0].Text);
				clipStr.Append("\n");
			}
			Clipboard.SetText(clipStr.ToString());
		}
	}
}
