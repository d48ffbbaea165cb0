/*
 * A fixed-size modal dialog where the user types or picks a folder path and closes it with OK or
 * Cancel. The constructor builds the controls and then localizes their texts, evens out the button
 * widths and sets the window icon. Browse opens the standard folder picker, seeded with the
 * current path and description, and writes back the chosen folder only when that picker returns
 * OK. OK is disabled whenever the path box is empty, checked on load and on every text change.
 * Callers read the result through SelectedPath.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Syncfusion.Windows.Forms.Tools;

namespace Caltavex.UI.Common.Controls.Basic
{
	public class BrowseForFolderLauncher : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private Syncfusion.Windows.Forms.Tools.GridBagLayout gblDialog_;
		private Caltavex.UI.Common.Controls.Layout.LayoutLabel lblDescription_;
		private Caltavex.UI.Common.Controls.XP.InputTextBox txtPath_;
		private Caltavex.UI.Common.Controls.Layout.LayoutXPButton btnCancel_;
		private Caltavex.UI.Common.Controls.Layout.LayoutXPButton btnOK_;
		private Caltavex.UI.Common.Controls.Layout.LayoutXPButton btnBrowse_;
		private HelpButton helpButton_;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrowseForFolderLauncher));
			this.gblDialog_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.lblDescription_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.txtPath_ = new Caltavex.UI.Common.Controls.XP.InputTextBox();
			this.btnBrowse_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			this.btnOK_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			this.btnCancel_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			this.helpButton_ = new HelpButton();
			((System.ComponentModel.ISupportInitialize)(this.gblDialog_)).BeginInit();
			this.SuspendLayout();
			// 
			// gblDialog_
			// 
			this.gblDialog_.BottomMargin = 5;
			this.gblDialog_.ContainerControl = this;
			this.gblDialog_.HorzFarMargin = 5;
			this.gblDialog_.HorzNearMargin = 5;
			this.gblDialog_.TopMargin = 5;
			// 
			// lblDescription_
			// 
			this.lblDescription_.AutoSize = true;
			this.gblDialog_.SetConstraints(this.lblDescription_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 3, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.TopLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.lblDescription_.Location = new System.Drawing.Point(5, 5);
			this.lblDescription_.Name = "lblDescription_";
			this.lblDescription_.Size = new System.Drawing.Size(67, 13);
			this.lblDescription_.TabIndex = 0;
			this.lblDescription_.Text = "layoutLabel1";
			// 
			// txtPath_
			// 
			this.txtPath_.AllowPaste = true;
			this.gblDialog_.SetConstraints(this.txtPath_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 2, 1, 1, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 4, 15), 0, 0, false));
			this.txtPath_.Location = new System.Drawing.Point(5, 29);
			this.gblDialog_.SetMinimumSize(this.txtPath_, new System.Drawing.Size(354, 20));
			this.txtPath_.Name = "txtPath_";
			this.gblDialog_.SetPreferredSize(this.txtPath_, new System.Drawing.Size(354, 20));
			this.txtPath_.Size = new System.Drawing.Size(427, 20);
			this.txtPath_.TabIndex = 1;
			this.txtPath_.TextChanged += new System.EventHandler(this.txtPath_TextChanged_);
			// 
			// btnBrowse_
			// 
			this.btnBrowse_.AutoSize = true;
			this.gblDialog_.SetConstraints(this.btnBrowse_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 15), 0, 0, false));
			this.btnBrowse_.HGap = 15;
			this.btnBrowse_.Location = new System.Drawing.Point(436, 29);
			this.btnBrowse_.Name = "btnBrowse_";
			this.btnBrowse_.Size = new System.Drawing.Size(74, 21);
			this.btnBrowse_.TabIndex = 2;
			this.btnBrowse_.Text = "Browse";
			this.btnBrowse_.UIStyle = Xceed.UI.UIStyle.XPExplorer;
			this.btnBrowse_.Click += new System.EventHandler(this.btnBrowse_Click_);
			// 
			// btnOK_
			// 
			this.btnOK_.AutoSize = true;
			this.gblDialog_.SetConstraints(this.btnOK_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.btnOK_.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK_.HGap = 15;
			this.btnOK_.Location = new System.Drawing.Point(385, 78);
			this.btnOK_.Name = "btnOK_";
			this.btnOK_.Size = new System.Drawing.Size(51, 25);
			this.btnOK_.TabIndex = 3;
			this.btnOK_.Text = "OK";
			this.btnOK_.UIStyle = Xceed.UI.UIStyle.XPExplorer;
			// 
			// btnCancel_
			// 
			this.btnCancel_.AutoSize = true;
			this.gblDialog_.SetConstraints(this.btnCancel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.btnCancel_.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel_.HGap = 15;
			this.btnCancel_.Location = new System.Drawing.Point(437, 78);
			this.btnCancel_.Name = "btnCancel_";
			this.btnCancel_.Size = new System.Drawing.Size(72, 25);
			this.btnCancel_.TabIndex = 4;
			this.btnCancel_.Text = "Cancel";
			this.btnCancel_.UIStyle = Xceed.UI.UIStyle.XPExplorer;
			// 
			// helpButton_
			// 
			this.gblDialog_.SetConstraints(this.helpButton_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.BottomLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(3, 0, 0, 3), 0, 0, false));
			this.helpButton_.Disable = ((System.Drawing.Image)(resources.GetObject("helpButton_.Disable")));
			this.helpButton_.HelpTopic = "HelpTopics_General_Base";
			this.helpButton_.Location = new System.Drawing.Point(8, 76);
			this.helpButton_.MouseOver = ((System.Drawing.Image)(resources.GetObject("helpButton_.MouseOver")));
			this.helpButton_.Name = "helpButton_";
			this.helpButton_.Normal = ((System.Drawing.Image)(resources.GetObject("helpButton_.Normal")));
			this.helpButton_.Pressed = false;
			this.helpButton_.Selected = ((System.Drawing.Image)(resources.GetObject("helpButton_.Selected")));
			this.helpButton_.Size = new System.Drawing.Size(26, 26);
			this.helpButton_.TabIndex = 5;
			this.helpButton_.Visible = false;
			// 
			// BrowseForFolderLauncher
			// 
			this.AcceptButton = this.btnOK_;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel_;
			this.ClientSize = new System.Drawing.Size(515, 110);
			this.Controls.Add(this.helpButton_);
			this.Controls.Add(this.btnCancel_);
			this.Controls.Add(this.btnOK_);
			this.Controls.Add(this.btnBrowse_);
			this.Controls.Add(this.txtPath_);
			this.Controls.Add(this.lblDescription_);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BrowseForFolderLauncher";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "BrowseForFolderLauncher";
			this.Load += new System.EventHandler(this.BrowseForFolderLauncher_Load);
			((System.ComponentModel.ISupportInitialize)(this.gblDialog_)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Strings Base Class Helper
		/// <summary>
		/// These are resource keys, not display text: Localize_ looks each one up in the executing
		/// assembly's ".Strings" resource set.
		/// </summary>
		private static class Strings
		{
			public const string Caption	= "BrowseForFolderLauncher_Caption";
			public const string Description	= "BrowseForFolderLauncher_Description";
			public const string Browse	= "BrowseForFolderLauncher_Browse";
			public const string OK		= "BrowseForFolderLauncher_OK";
			public const string Cancel	= "BrowseForFolderLauncher_Cancel";
		}
		#endregion

		#region Construction & Destruction
		public BrowseForFolderLauncher()
		{
			// InitializeComponent must run first, because Localize_ writes to the controls it
			// creates.
			InitializeComponent();

			//Load the resources
			Localize_();
		}
		#endregion

		#region Public Interface
		public string SelectedPath
		{
			// Setting this before showing the dialog also seeds the folder picker, and through
			// TextChanged it updates whether OK is enabled.
			set{txtPath_.Text = value;}
			get{return txtPath_.Text;}
		}
		public string Caption
		{
			set{this.Text = value;}
			get{return this.Text;}
		}
		public string Description
		{
			set{lblDescription_.Text = value;}
			get{return lblDescription_.Text;}
		}
		/// <summary>
		/// HelpTopic is write-only. The help button stays hidden unless HelpButtonVisibility is set
		/// to true.
		/// </summary>
		public string HelpTopic
		{
			set{helpButton_.HelpTopic = value;}
		}
		public bool HelpButtonVisibility
		{
			set{helpButton_.Visible=value;}
			get{return helpButton_.Visible;}
		}
		#endregion

		#region Implementation
		/// <summary>
		/// This runs inside the constructor, so a Caption or Description that a caller sets
		/// afterwards replaces the localized text.
		/// </summary>
		private void Localize_()
		{
			// Strings localization
			System.Resources.ResourceManager resMgr = Caltavex.Utils.Resources.LocalizationUtils.OpenResource(Assembly.GetExecutingAssembly().GetName().Name + ".Strings");
			this.btnBrowse_.Text = Caltavex.Utils.Resources.LocalizationUtils.GetString(resMgr, Strings.Browse);
			this.btnCancel_.Text = Caltavex.Utils.Resources.LocalizationUtils.GetString(resMgr, Strings.Cancel);
			this.btnOK_.Text = Caltavex.Utils.Resources.LocalizationUtils.GetString(resMgr, Strings.OK);
			this.lblDescription_.Text = Caltavex.Utils.Resources.LocalizationUtils.GetString(resMgr, Strings.Description);
			this.Text = Caltavex.Utils.Resources.LocalizationUtils.GetString(resMgr, Strings.Caption);
			// Buttons widths standardizing according to the longest one
			Caltavex.UI.Common.Controls.Layout.LayoutXPButton [] arBtn = {btnBrowse_, btnOK_, btnCancel_};
			// Widths are adjusted only after the localized texts are in place, since the longest
			// text decides the common width.
			Caltavex.UI.Common.Utils.ControlUtils.AdjustButtonsWidths(arBtn);
			//Icon
			this.Icon = new Icon(new MemoryStream(Caltavex.Utils.Resources.BrandingUtils.GetImage("MANAGEMENT_CONSOLE_ICON")));
		}
		private void btnBrowse_Click_(object sender, System.EventArgs e)
		{
			using(FolderBrowserDialog FBD = new FolderBrowserDialog() )
			{
				FBD.Description		= lblDescription_.Text;
				FBD.SelectedPath	= txtPath_.Text;
				FBD.ShowNewFolderButton = true;

				// On Cancel the typed path is left unchanged.
				if( FBD.ShowDialog(this) == DialogResult.OK )
					txtPath_.Text = FBD.SelectedPath;
			}//using
		}
		private void txtPath_TextChanged_(object sender, System.EventArgs e)
		{
			// Only the length is tested: "C:\" (3 characters) enables OK, while an empty box
			// disables it.
			btnOK_.Enabled = (txtPath_.Text.Length > 0) ? true : false; 
		}
		private void BrowseForFolderLauncher_Load(object sender, System.EventArgs e)
		{
			// This repeats the check because TextChanged never fires if the path was never set,
			// which would otherwise leave OK enabled for an empty box.
			btnOK_.Enabled = (txtPath_.Text.Length > 0) ? true : false;
		}
		#endregion
	}
}
