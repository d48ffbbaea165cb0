using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Diagnostics;
using System.Reflection;

using Caltavex.UI.Common.Utils;
using Caltavex.UI.Common.Controls.Layout;
using Caltavex.Utils.Resources;
using Caltavex.Utils.Trace;

namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// Summary description for AboutForm.
	/// </summary>
	public class AboutForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Resources.ResourceManager resourceManager_;
		private Caltavex.UI.Common.Controls.Layout.AutoSizeLabel label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private Caltavex.UI.Common.Controls.Layout.AutoSizeLabel label5;
		private System.Windows.Forms.Label productLabel_;
		private System.Windows.Forms.LinkLabel websiteLinkLabel_;
		private System.Windows.Forms.Label versionLbl_;
		private Syncfusion.Windows.Forms.Tools.GridBagLayout gridBagLayout1;
		private System.Windows.Forms.LinkLabel supportLinkLabel_;

		public AboutForm(string windowCaption, string applicationString, string version)
		{
			Color fontColor = ControlUtils.CommonForegroundColor;
			// The resource base name is built from this assembly's own name plus ".Strings", so
			// the strings come from the assembly that contains this class.
			resourceManager_ = Caltavex.Utils.Resources.LocalizationUtils.OpenResource(Assembly.GetExecutingAssembly( ).GetName( ).Name + ".Strings");
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// These assignments must come after InitializeComponent, which creates the labels and
			// gives them placeholder text.
			Text = windowCaption;
			Icon = ControlUtils.CompanyIcon;
			productLabel_.Text = applicationString;
			productLabel_.ForeColor = fontColor;		
			versionLbl_.Text = version;			
			// The background is decoded from raw branding bytes looked up by key.
			BackgroundImage= Image.FromStream(new MemoryStream(BrandingUtils.GetImage("ABOUT_FORM_BACKGROUND")));
			label2.Text = LocalizationUtils.GetString(resourceManager_, "COPYRIGHT");
			label2.ForeColor = fontColor;	
			label3.Text = LocalizationUtils.GetString(resourceManager_, "WEBSITE");
			label3.ForeColor = fontColor;	
			label4.Text = LocalizationUtils.GetString(resourceManager_, "SUPPORT");
			label4.ForeColor = fontColor;	
			label5.Text = LocalizationUtils.GetString(resourceManager_, "COPYRIGHT_WARNING");
			label5.ForeColor = fontColor;	
			websiteLinkLabel_.Text=LocalizationUtils.GetString(resourceManager_, "WEBSITE_PATH");
			supportLinkLabel_.Text=LocalizationUtils.GetString(resourceManager_, "SUPPORT_PATH");
			// Used only by the support link handler.
			mailLauncher_ = new Caltavex.Utils.MailLauncher(Caltavex.Utils.Trace.TracerFactory.GetDefaultTracer(), true);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on an explicit dispose, not from a finalizer.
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
			this.productLabel_ = new System.Windows.Forms.Label();
			this.label2 = new Caltavex.UI.Common.Controls.Layout.AutoSizeLabel();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new Caltavex.UI.Common.Controls.Layout.AutoSizeLabel();
			this.websiteLinkLabel_ = new System.Windows.Forms.LinkLabel();
			this.supportLinkLabel_ = new System.Windows.Forms.LinkLabel();
			this.versionLbl_ = new System.Windows.Forms.Label();
			this.gridBagLayout1 = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).BeginInit();
			this.SuspendLayout();
			// 
			// productLabel_
			// 
			this.productLabel_.AutoSize = true;
			this.productLabel_.BackColor = System.Drawing.Color.Transparent;
			this.gridBagLayout1.SetConstraints(this.productLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 2, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.UpperLeft, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
			this.productLabel_.Location = new System.Drawing.Point(44, 90);
			this.gridBagLayout1.SetMinimumSize(this.productLabel_, new System.Drawing.Size(76, 16));
			this.productLabel_.Name = "_productLabel";
			this.gridBagLayout1.SetPreferredSize(this.productLabel_, new System.Drawing.Size(76, 16));
			this.productLabel_.Size = new System.Drawing.Size(76, 16);
			this.productLabel_.TabIndex = 0;
			this.productLabel_.Text = "_productLabel";
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.gridBagLayout1.SetConstraints(this.label2, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 2, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.UpperLeft, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
			this.label2.Location = new System.Drawing.Point(44, 132);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(35, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "label2";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.gridBagLayout1.SetConstraints(this.label3, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 3, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.UpperLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
			this.label3.ForeColor = System.Drawing.Color.White;
			this.label3.Location = new System.Drawing.Point(44, 153);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(35, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "label3";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.BackColor = System.Drawing.Color.Transparent;
			this.gridBagLayout1.SetConstraints(this.label4, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 4, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.UpperLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 10), 0, 0, false));
			this.label4.ForeColor = System.Drawing.Color.White;
			this.label4.Location = new System.Drawing.Point(44, 174);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(35, 16);
			this.label4.TabIndex = 3;
			this.label4.Text = "label4";
			// 
			// label5
			// 
			this.label5.BackColor = System.Drawing.Color.Transparent;
			this.gridBagLayout1.SetConstraints(this.label5, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 5, 2, 1, 1, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.UpperLeft, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.label5.ForeColor = System.Drawing.Color.White;
			this.label5.Location = new System.Drawing.Point(44, 200);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(358, 78);
			this.label5.TabIndex = 4;
			// 
			// websiteLinkLabel_
			// 
			this.websiteLinkLabel_.BackColor = System.Drawing.Color.Transparent;
			this.gridBagLayout1.SetConstraints(this.websiteLinkLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 3, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.UpperLeft, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(10, 0, 0, 5), 0, 0, false));
			this.websiteLinkLabel_.Cursor = System.Windows.Forms.Cursors.Hand;
			this.websiteLinkLabel_.ForeColor = System.Drawing.Color.White;
			this.websiteLinkLabel_.Location = new System.Drawing.Point(89, 153);
			this.gridBagLayout1.SetMinimumSize(this.websiteLinkLabel_, new System.Drawing.Size(98, 16));
			this.websiteLinkLabel_.Name = "_websiteLinkLabel";
			this.gridBagLayout1.SetPreferredSize(this.websiteLinkLabel_, new System.Drawing.Size(98, 16));
			this.websiteLinkLabel_.Size = new System.Drawing.Size(313, 16);
			this.websiteLinkLabel_.TabIndex = 6;
			this.websiteLinkLabel_.TabStop = true;
			this.websiteLinkLabel_.Text = "_websiteLinkLabel";
			this.websiteLinkLabel_.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.websiteLinkLabel_Click_);
			// 
			// supportLinkLabel_
			// 
			this.supportLinkLabel_.BackColor = System.Drawing.Color.Transparent;
			this.gridBagLayout1.SetConstraints(this.supportLinkLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 4, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.UpperLeft, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(10, 0, 0, 10), 0, 0, false));
			this.supportLinkLabel_.Cursor = System.Windows.Forms.Cursors.Hand;
			this.supportLinkLabel_.ForeColor = System.Drawing.Color.White;
			this.supportLinkLabel_.Location = new System.Drawing.Point(89, 174);
			this.gridBagLayout1.SetMinimumSize(this.supportLinkLabel_, new System.Drawing.Size(97, 16));
			this.supportLinkLabel_.Name = "_supportLinkLabel";
			this.gridBagLayout1.SetPreferredSize(this.supportLinkLabel_, new System.Drawing.Size(97, 16));
			this.supportLinkLabel_.Size = new System.Drawing.Size(313, 16);
			this.supportLinkLabel_.TabIndex = 7;
			this.supportLinkLabel_.TabStop = true;
			this.supportLinkLabel_.Text = "_supportLinkLabel";
			this.supportLinkLabel_.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.supportLinkLabel_Click_);
			// 
			// versionLbl_
			// 
			this.versionLbl_.AutoSize = true;
			this.versionLbl_.BackColor = System.Drawing.Color.Transparent;
			this.gridBagLayout1.SetConstraints(this.versionLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 2, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.UpperLeft, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
			this.versionLbl_.ForeColor = System.Drawing.Color.White;
			this.versionLbl_.Location = new System.Drawing.Point(44, 111);
			this.gridBagLayout1.SetMinimumSize(this.versionLbl_, new System.Drawing.Size(47, 16));
			this.versionLbl_.Name = "_versionLbl";
			this.gridBagLayout1.SetPreferredSize(this.versionLbl_, new System.Drawing.Size(47, 16));
			this.versionLbl_.Size = new System.Drawing.Size(47, 16);
			this.versionLbl_.TabIndex = 0;
			this.versionLbl_.Text = "_version";
			// 
			// gridBagLayout1
			// 
			this.gridBagLayout1.BottomMargin = 60;
			this.gridBagLayout1.ContainerControl = this;
			this.gridBagLayout1.HorzFarMargin = 44;
			this.gridBagLayout1.HorzNearMargin = 44;
			this.gridBagLayout1.TopMargin = 90;
			// 
			// AboutForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(446, 338);
			this.Controls.Add(this.supportLinkLabel_);
			this.Controls.Add(this.websiteLinkLabel_);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.productLabel_);
			this.Controls.Add(this.versionLbl_);
			this.Controls.Add(this.label5);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "AboutForm";
			this.Load += new System.EventHandler(this.AboutForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void AboutForm_Load(object sender, System.EventArgs e)
		{
			// Runs on Load, after the constructor, so the product name is drawn one point larger
			// than the form font, and bold; an 8.25 point form font gives 9.25.
			productLabel_.Font = new Font(Font.FontFamily, Font.Size + 1, FontStyle.Bold );
		}

		#region Public Properties
		/// <summary>
		/// The getter reads only the website link, while the setter writes both links so they stay
		/// alike.
		/// </summary>
		public Color LinkColor
		{
			get
			{
				return websiteLinkLabel_.LinkColor;
			}
			set
			{
				websiteLinkLabel_.LinkColor = value;
				supportLinkLabel_.LinkColor = value;
			}
		}

		/// <summary>
		/// Follows the same pattern as LinkColor, for visited links.
		/// </summary>
		public Color VisitedLinkColor
		{
			get
			{
				return websiteLinkLabel_.VisitedLinkColor;
			}
			set
			{
				websiteLinkLabel_.VisitedLinkColor = value;
				supportLinkLabel_.VisitedLinkColor = value;
			}
		}
		#endregion

		private Caltavex.Utils.MailLauncher mailLauncher_;

		#region Private Methods
		private void websiteLinkLabel_Click_(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process process = new System.Diagnostics.Process();
			process.EnableRaisingEvents = false;
			process.StartInfo.FileName = (websiteLinkLabel_.Text.StartsWith("http://")) ? websiteLinkLabel_.Text : "http://"+websiteLinkLabel_.Text;
			process.Start();
			e.Link.Visited = true;
		}

		private void supportLinkLabel_Click_(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// The link text is passed as the mail recipient, and the other two arguments are left
			// null.
			mailLauncher_.SendEMail(supportLinkLabel_.Text, null, null);
			e.Link.Visited = true;
		}
		#endregion
	}
}
