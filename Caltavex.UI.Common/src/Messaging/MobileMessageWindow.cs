/*
 * Shows a read-only dialog with a mobile template's subject and plain-text body, localized
 * captions and branding images. The template constructor builds the designer controls, fills the
 * two text boxes, replaces the placeholder captions through Localize_, then loads the logos, strip
 * colour and subject icon from branding data. Background painting draws with the logos and brush
 * that this constructor sets.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using Xceed.Editors;
using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Utils;
using Caltavex.Utils.Resources;
using System.IO;

namespace Caltavex.UI.Common.Messaging
{
	public class MobileMessageWindow : Form
	{
		private enum Strings
		{
			WindowTitle,
			MessageTitle,
			Subject,
			Message,
			Close
		}
		private Syncfusion.Windows.Forms.Tools.GridBagLayout gblMain_;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox picSubject_;
		private Caltavex.UI.Common.Controls.Layout.LayoutLabel lblTitle_;
		private Caltavex.UI.Common.Controls.Layout.LayoutLabel lblSubject_;
		private Xceed.Editors.WinTextBox txtBody_;
		private Xceed.Editors.WinTextBox txtSubject_;
		private Caltavex.UI.Common.Controls.Layout.LayoutLabel lblMessage_;
		private Caltavex.UI.Common.Controls.Layout.LayoutXPButton btnClose_;
		private readonly Image smallLogo_;
		private readonly Image largeLogo_;
		private readonly SolidBrush topStripBrush_;

		/// <summary>
		/// The designer container owns the grid-bag layout, so it is released here, and only when
		/// disposing is true.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MobileMessageWindow));
			this.gblMain_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.picSubject_ = new System.Windows.Forms.PictureBox();
			this.txtSubject_ = new Xceed.Editors.WinTextBox();
			this.txtBody_ = new Xceed.Editors.WinTextBox();
			this.btnClose_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			this.lblMessage_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.lblSubject_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.lblTitle_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			((System.ComponentModel.ISupportInitialize)(this.gblMain_)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picSubject_)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtSubject_)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtBody_)).BeginInit();
			this.SuspendLayout();
			// 
			// gblMain_
			// 
			this.gblMain_.ContainerControl = this;
			// 
			// picSubject_
			// 
			this.picSubject_.BackColor = System.Drawing.Color.Transparent;
			this.gblMain_.SetConstraints(this.picSubject_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left|Syncfusion.Windows.Forms.Tools.AnchorTypes.Top, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(20, 10, 0, 0), 0, 0, false));
			this.picSubject_.Location = new System.Drawing.Point(20, 10);
			this.picSubject_.Name = "picSubject_";
			this.picSubject_.Size = new System.Drawing.Size(41, 50);
			this.picSubject_.TabIndex = 0;
			this.picSubject_.TabStop = false;
			// 
			// txtSubject_
			// 
			this.gblMain_.SetConstraints(this.txtSubject_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(20, 10, 0, 10), 0, 0, false));
			this.txtSubject_.DropDownButton = null;
			this.txtSubject_.Location = new System.Drawing.Point(106, 70);
			this.gblMain_.SetMinimumSize(this.txtSubject_, new System.Drawing.Size(257, 20));
			this.txtSubject_.Name = "txtSubject_";
			this.gblMain_.SetPreferredSize(this.txtSubject_, new System.Drawing.Size(257, 20));
			this.txtSubject_.Size = new System.Drawing.Size(271, 20);
			this.txtSubject_.TabIndex = 4;
			this.txtSubject_.TextBoxArea.Name = "";
			((System.Windows.Forms.TextBoxBase)(this.txtSubject_.TextBoxArea)).ReadOnly = true;
			this.txtSubject_.TextBoxArea.TabIndex = 0;
			// 
			// txtBody_
			// 
			this.gblMain_.SetConstraints(this.txtBody_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 2, 1, 2, 1, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(20, 0, 0, 0), 0, 0, false));
			this.txtBody_.DropDownButton = null;
			this.txtBody_.Location = new System.Drawing.Point(106, 100);
			this.gblMain_.SetMinimumSize(this.txtBody_, new System.Drawing.Size(257, 74));
			this.txtBody_.Name = "txtBody_";
			this.gblMain_.SetPreferredSize(this.txtBody_, new System.Drawing.Size(257, 74));
			this.txtBody_.Size = new System.Drawing.Size(271, 74);
			this.txtBody_.TabIndex = 5;
			((System.Windows.Forms.TextBox)(this.txtBody_.TextBoxArea)).AcceptsReturn = true;
			((System.Windows.Forms.TextBox)(this.txtBody_.TextBoxArea)).Multiline = true;
			this.txtBody_.TextBoxArea.Name = "";
			((System.Windows.Forms.TextBoxBase)(this.txtBody_.TextBoxArea)).ReadOnly = true;
			this.txtBody_.TextBoxArea.TabIndex = 0;
			// 
			// btnClose_
			// 
			this.btnClose_.AutoSize = true;
			this.gblMain_.SetConstraints(this.btnClose_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 4, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(15, 10, 15, 10), 0, 0, false));
			this.btnClose_.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnClose_.HGap = 15;
			this.btnClose_.Location = new System.Drawing.Point(392, 184);
			this.btnClose_.Name = "btnClose_";
			this.btnClose_.Size = new System.Drawing.Size(87, 23);
			this.btnClose_.TabIndex = 6;
			this.btnClose_.Text = "btnClose_";
			// 
			// lblMessage_
			// 
			this.lblMessage_.AutoSize = true;
			this.gblMain_.SetConstraints(this.lblMessage_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left|Syncfusion.Windows.Forms.Tools.AnchorTypes.Top, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(20, 0, 0, 0), 0, 0, false));
			this.lblMessage_.Location = new System.Drawing.Point(20, 100);
			this.lblMessage_.Name = "lblMessage_";
			this.lblMessage_.Size = new System.Drawing.Size(66, 13);
			this.lblMessage_.TabIndex = 3;
			this.lblMessage_.Text = "lblMessage_";
			// 
			// lblSubject_
			// 
			this.lblSubject_.AutoSize = true;
			this.gblMain_.SetConstraints(this.lblSubject_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left|Syncfusion.Windows.Forms.Tools.AnchorTypes.Top, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(20, 0, 0, 0), 0, 0, false));
			this.lblSubject_.Location = new System.Drawing.Point(20, 73);
			this.lblSubject_.Name = "lblSubject_";
			this.lblSubject_.Size = new System.Drawing.Size(59, 13);
			this.lblSubject_.TabIndex = 2;
			this.lblSubject_.Text = "lblSubject_";
			// 
			// lblTitle_
			// 
			this.lblTitle_.AutoSize = true;
			this.lblTitle_.BackColor = System.Drawing.Color.Transparent;
			this.gblMain_.SetConstraints(this.lblTitle_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left|Syncfusion.Windows.Forms.Tools.AnchorTypes.Top, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(20, 0, 0, 0), 0, 0, false));
			this.lblTitle_.Location = new System.Drawing.Point(106, 23);
			this.lblTitle_.Name = "lblTitle_";
			this.lblTitle_.Size = new System.Drawing.Size(43, 13);
			this.lblTitle_.TabIndex = 1;
			this.lblTitle_.Text = "lblTitle_";
			// 
			// MobileMessageWindow
			// 
			this.AcceptButton = this.btnClose_;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(494, 217);
			this.Controls.Add(this.btnClose_);
			this.Controls.Add(this.txtBody_);
			this.Controls.Add(this.txtSubject_);
			this.Controls.Add(this.lblMessage_);
			this.Controls.Add(this.lblSubject_);
			this.Controls.Add(this.lblTitle_);
			this.Controls.Add(this.picSubject_);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MobileMessageWindow";
			this.ShowInTaskbar = false;
			this.Text = "MobileMessageWindow";
			((System.ComponentModel.ISupportInitialize)(this.gblMain_)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picSubject_)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtSubject_)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtBody_)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		public MobileMessageWindow()
		{
			InitializeComponent();
		}

		public MobileMessageWindow(MobileTemplate template, ResourceManager resourceManager)
		{
			InitializeComponent();
			// Text goes into the inner TextBoxArea, which the designer set read-only.
			txtSubject_.TextBoxArea.Text = template.Subject;
			// Shows the plain-text body.
			txtBody_.TextBoxArea.Text = template.GetBody(MobileBodyType.PlainText);
			// Runs after InitializeComponent so the localized captions overwrite the designer's
			// placeholder texts.
			Localize_(resourceManager);
			smallLogo_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.SMALL_LOGO))).Clone() as Image;
			largeLogo_ = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.LARGE_LOGO))).Clone() as Image;
			topStripBrush_ = new SolidBrush(ControlUtils.ColorFromString(BrandingUtils.GetText(MessageCenterConstants.MESSAGE_WINDOW_STRIP_COLOR)));
			picSubject_.Image = Image.FromStream(new MemoryStream(BrandingUtils.GetImage(MessageCenterConstants.MC_BLOCK_LARGE_ICON))).Clone() as Image;
		}

		private void Localize_(ResourceManager resourceManager)
		{
			Text = LocalizationUtils.GetString(resourceManager, Strings.WindowTitle);
			lblTitle_.Text = LocalizationUtils.GetString(resourceManager, Strings.MessageTitle);
			lblSubject_.Text = LocalizationUtils.GetString(resourceManager, Strings.Subject);
			lblMessage_.Text = LocalizationUtils.GetString(resourceManager, Strings.Message);
			btnClose_.Text = LocalizationUtils.GetString(resourceManager, Strings.Close);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);
			// draw large logo
			float scale;
			float largeLogoWidth;
			// Scaling by height keeps the logo's aspect ratio: with client height 217 and a logo
			// 434 high and 300 wide, scale is 0.5, so the logo is drawn 150 wide at x = 344, flush
			// with the right edge.
			scale = (float)(ClientSize.Height) / (float)(largeLogo_.Height);
			largeLogoWidth = (float)((float)(largeLogo_.Width) * scale);
			e.Graphics.DrawImage(largeLogo_, this.ClientSize.Width - largeLogoWidth, 0, largeLogoWidth, ClientSize.Height);
			// draw top strip under small logo
			e.Graphics.FillRectangle(topStripBrush_, 0, 0, ClientSize.Width, smallLogo_.Height);
			// draw small version of logo
			e.Graphics.DrawImage(smallLogo_, this.ClientSize.Width - smallLogo_.Width, 0, smallLogo_.Width, smallLogo_.Height);
		}
	}
}
