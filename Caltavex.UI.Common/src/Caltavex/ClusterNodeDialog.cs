/*
 * Shows one cluster node's details in a dialog. Init fills the general labels from the node and,
 * for Management and Mobile roles, builds a role-specific info control inside the
 * additional-information group and lists its SSL ports. Localize sets the captions and forwards
 * the resource manager to that control, which it finds as the group's first child, so Init must
 * run before Localize for the control to be localized. OnLoad replaces the designer's colour, font
 * and icon with shared ones.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Resources;

using Caltavex.Utils.Config;
using Caltavex.Common.Cluster;
using Caltavex.Utils.Resources;

namespace Caltavex
{
	public class ClusterNodeDialog : System.Windows.Forms.Form
	{
		#region C'Tor + Init

		public ClusterNodeDialog()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Each call adds a new info control to the group, while Localize only reaches the first
		/// child.
		/// </summary>
		public void Init(IConfiguration serverConfig, ClusterNode node)
		{
			nameValue_.Text = node.Name;
			ipValue_.Text = node.IP;
			handshakeValue_.Text = node.Timestamp.ToString();

			// createa and init a correct 'more-info-control':
			INodeInfoControl control = InitMoreInfoControl_(node, serverConfig);

			// init the supported ssl ports:
			if (control == null)
			{
				// Roles without an info control leave the ports label with its designer text.
				return;
			}

			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			foreach (int port in control.SSLPorts)
			{
				// Every port is followed by a separator, so ports 443 and 8443 build "443, 8443, "
				// before trimming.
				sb.AppendFormat("{0}, ", port);
			}

			// Removes the trailing separator, turning "443, 8443, " into "443, 8443"; the length
			// check keeps an empty port list from calling Remove with a negative start and leaves
			// the label empty.
			portsValue_.Text = sb.Length >= 2 ? sb.Remove(sb.Length - 2, 2).ToString() : string.Empty;
		}

		/// <summary>
		/// The type and role texts are displayed as given rather than looked up in the resources.
		/// </summary>
		public void Localize(ResourceManager resourceManager, string typeValue, string roleValue)
		{
			Text = LocalizationUtils.GetString<Strings>(resourceManager, Strings.Title);
			generalGroup_.Text = LocalizationUtils.GetString<Strings>(resourceManager, Strings.GeneralGroup);
			moreInfoGroup_.Text = LocalizationUtils.GetString<Strings>(resourceManager, Strings.MoreInfoGroup);

			nameLabel_.Text = LocalizationUtils.GetString<Strings>(resourceManager, Strings.Name);
			typeLabel_.Text = LocalizationUtils.GetString<Strings>(resourceManager, Strings.Type);
			roleLabel_.Text = LocalizationUtils.GetString<Strings>(resourceManager, Strings.Role);
			ipLabel_.Text = LocalizationUtils.GetString<Strings>(resourceManager, Strings.IP);
			handshakeLabel_.Text = LocalizationUtils.GetString<Strings>(resourceManager, Strings.LastHandshake);
			portsLabel_.Text = LocalizationUtils.GetString<Strings>(resourceManager, Strings.SSLPorts);

			typeValue_.Text = typeValue;
			roleValue_.Text = roleValue;

			// Casts the group's first child, which is only the info control if Init added it
			// before anything else was placed there.
			if (moreInfoGroup_.Controls.Count > 0)
			{
				((INodeInfoControl)moreInfoGroup_.Controls[0]).Localize(resourceManager);
			}
		}


		#endregion // C'Tor + Init

		#region Properties

		/// <summary>
		/// Write-only setters that forward straight to the help button.
		/// </summary>
		public bool VisibleHelpButton
		{
			set { helpButton_.Visible = value;}
		}

		public string HelpTopic
		{
			set { helpButton_.HelpTopic = value;}
		}

		#endregion // Properties

		#region Utilities

		/// <summary>
		/// Runs after the designer settings, so these shared values replace the designer's font and
		/// icon.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			BackColor = Caltavex.UI.Common.Utils.ControlUtils.CommonBackgroundColor;
			Font = Caltavex.Utils.Resources.LocalizationUtils.NormalFont;
			Icon = Caltavex.UI.Common.Utils.ControlUtils.CompanyIcon;
		}

		/// <summary>
		/// Creates the control for the node's role and returns null for any other role. Init runs
		/// before the control is added and docked.
		/// </summary>
		INodeInfoControl InitMoreInfoControl_(ClusterNode node, IConfiguration serverConfig)
		{
			UserControl control = null;

			switch (node.Role)
			{
				case ClusterNodeRole.Management: control = new ManagementNodeInfo(); break;
				case ClusterNodeRole.Mobile: control = new MobileNodeInfo(); break;
			}

			if (control == null)
			{
				return null;
			}

			INodeInfoControl infoControl = (INodeInfoControl)control;
			infoControl.Init(node, serverConfig);

			moreInfoGroup_.Controls.Add(control);
			control.Dock = DockStyle.Fill;
			// Shrinks the form by the control's height above its minimum plus its vertical margin;
			// a height of 300, minimum 200 and margin 6 take 94 pixels off.
			Height = Height - (control.Height - control.MinimumSize.Height - control.Margin.Vertical);

			return infoControl;
		}

		private void closeButton__Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		#endregion //Utilities

		#region Windows Forms Designer generated code

		/// <summary>
		/// Resource keys that Localize passes to LocalizationUtils.GetString, one per caption.
		/// </summary>
		private enum Strings
		{
			Title = 0,
			GeneralGroup,
			MoreInfoGroup,
			Name,
			Type,
			Role,
			IP,
			LastHandshake,
			SSLPorts
		}

		public static class ConfigItems
		{
			public const string SupportedHostNamesPattern = "supportedHostNamesPattern";
		}

		/// <summary>
		/// Owns the layout managers created with it and is disposed together with the form.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private Caltavex.UI.Common.Controls.Layout.LayoutXPButton closeButton_;
		private Syncfusion.Windows.Forms.Tools.GridBagLayout formLayout_;
		private System.Windows.Forms.GroupBox moreInfoGroup_;
		private System.Windows.Forms.GroupBox generalGroup_;
		private System.Windows.Forms.Panel bottomPanel_;
		private Caltavex.UI.Common.Controls.Basic.HelpButton helpButton_;
		private Syncfusion.Windows.Forms.Tools.GridBagLayout bottomLayout_;
		private Syncfusion.Windows.Forms.Tools.GridBagLayout generalLayout_;
		private System.Windows.Forms.Label nameValue_;
		private System.Windows.Forms.Label handshakeValue_;
		private System.Windows.Forms.Label ipValue_;
		private System.Windows.Forms.Label roleValue_;
		private System.Windows.Forms.Label roleLabel_;
		private System.Windows.Forms.Label ipLabel_;
		private System.Windows.Forms.Label handshakeLabel_;
		private System.Windows.Forms.Label typeValue_;
		private System.Windows.Forms.Label typeLabel_;
		private System.Windows.Forms.Label nameLabel_;
		private System.Windows.Forms.Panel separator1_;
		private System.Windows.Forms.Panel separator2_;
		private System.Windows.Forms.Label portsValue_;
		private System.Windows.Forms.Label portsLabel_;
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components are released only on an explicit dispose, not when called from a
			// finaliser.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClusterNodeDialog));
			this.closeButton_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			this.formLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.generalGroup_ = new System.Windows.Forms.GroupBox();
			this.portsValue_ = new System.Windows.Forms.Label();
			this.portsLabel_ = new System.Windows.Forms.Label();
			this.nameValue_ = new System.Windows.Forms.Label();
			this.handshakeValue_ = new System.Windows.Forms.Label();
			this.ipValue_ = new System.Windows.Forms.Label();
			this.separator2_ = new System.Windows.Forms.Panel();
			this.roleValue_ = new System.Windows.Forms.Label();
			this.roleLabel_ = new System.Windows.Forms.Label();
			this.ipLabel_ = new System.Windows.Forms.Label();
			this.handshakeLabel_ = new System.Windows.Forms.Label();
			this.typeValue_ = new System.Windows.Forms.Label();
			this.typeLabel_ = new System.Windows.Forms.Label();
			this.nameLabel_ = new System.Windows.Forms.Label();
			this.moreInfoGroup_ = new System.Windows.Forms.GroupBox();
			this.bottomPanel_ = new System.Windows.Forms.Panel();
			this.separator1_ = new System.Windows.Forms.Panel();
			this.helpButton_ = new Caltavex.UI.Common.Controls.Basic.HelpButton();
			this.bottomLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.generalLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			((System.ComponentModel.ISupportInitialize)(this.formLayout_)).BeginInit();
			this.generalGroup_.SuspendLayout();
			this.bottomPanel_.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.bottomLayout_)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.generalLayout_)).BeginInit();
			this.SuspendLayout();
			// 
			// closeButton_
			// 
			this.closeButton_.AutoSize = true;
			this.bottomLayout_.SetConstraints(this.closeButton_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(3, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.East, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.closeButton_.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton_.HGap = 15;
			this.closeButton_.Location = new System.Drawing.Point(596, 4);
			this.closeButton_.Name = "closeButton_";
			this.closeButton_.Size = new System.Drawing.Size(67, 23);
			this.closeButton_.TabIndex = 2;
			this.closeButton_.Text = "Close";
			this.closeButton_.UIStyle = Xceed.UI.UIStyle.Standard2007;
			this.closeButton_.Click += new System.EventHandler(this.closeButton__Click);
			// 
			// formLayout_
			// 
			this.formLayout_.BottomMargin = 10;
			this.formLayout_.ContainerControl = this;
			this.formLayout_.HorzFarMargin = 10;
			this.formLayout_.HorzNearMargin = 10;
			this.formLayout_.TopMargin = 10;
			// 
			// generalGroup_
			// 
			this.formLayout_.SetConstraints(this.generalGroup_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.generalGroup_.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.portsValue_,
																						this.portsLabel_,
																						this.nameValue_,
																						this.handshakeValue_,
																						this.ipValue_,
																						this.separator2_,
																						this.roleValue_,
																						this.roleLabel_,
																						this.ipLabel_,
																						this.handshakeLabel_,
																						this.typeValue_,
																						this.typeLabel_,
																						this.nameLabel_});
			this.generalGroup_.Location = new System.Drawing.Point(10, 10);
			this.formLayout_.SetMinimumSize(this.generalGroup_, new System.Drawing.Size(570, 85));
			this.generalGroup_.Name = "generalGroup_";
			this.formLayout_.SetPreferredSize(this.generalGroup_, new System.Drawing.Size(570, 85));
			this.generalGroup_.Size = new System.Drawing.Size(668, 85);
			this.generalGroup_.TabIndex = 0;
			this.generalGroup_.TabStop = false;
			this.generalGroup_.Text = "General Information";
			// 
			// portsValue_
			// 
			this.portsValue_.AutoSize = true;
			this.generalLayout_.SetConstraints(this.portsValue_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(4, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.portsValue_.Location = new System.Drawing.Point(566, 54);
			this.portsValue_.Name = "portsValue_";
			this.portsValue_.Size = new System.Drawing.Size(73, 13);
			this.portsValue_.TabIndex = 12;
			this.portsValue_.Text = "<ssl ports>";
			// 
			// portsLabel_
			// 
			this.portsLabel_.AutoSize = true;
			this.generalLayout_.SetConstraints(this.portsLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(3, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 0), 0, 0, false));
			this.portsLabel_.Location = new System.Drawing.Point(459, 54);
			this.portsLabel_.Name = "portsLabel_";
			this.portsLabel_.Size = new System.Drawing.Size(67, 13);
			this.portsLabel_.TabIndex = 11;
			this.portsLabel_.Text = "SSL Ports:";
			// 
			// nameValue_
			// 
			this.nameValue_.AutoSize = true;
			this.generalLayout_.SetConstraints(this.nameValue_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 0, 0), 0, 0, false));
			this.nameValue_.Location = new System.Drawing.Point(65, 28);
			this.nameValue_.Name = "nameValue_";
			this.nameValue_.Size = new System.Drawing.Size(57, 13);
			this.nameValue_.TabIndex = 1;
			this.nameValue_.Text = "<name>";
			// 
			// handshakeValue_
			// 
			this.handshakeValue_.AutoSize = true;
			this.generalLayout_.SetConstraints(this.handshakeValue_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(4, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.handshakeValue_.Location = new System.Drawing.Point(566, 41);
			this.handshakeValue_.Name = "handshakeValue_";
			this.handshakeValue_.Size = new System.Drawing.Size(87, 13);
			this.handshakeValue_.TabIndex = 10;
			this.handshakeValue_.Text = "<handshake>";
			// 
			// ipValue_
			// 
			this.ipValue_.AutoSize = true;
			this.generalLayout_.SetConstraints(this.ipValue_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(4, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 0, 0), 0, 0, false));
			this.ipValue_.Location = new System.Drawing.Point(566, 28);
			this.ipValue_.Name = "ipValue_";
			this.ipValue_.Size = new System.Drawing.Size(35, 13);
			this.ipValue_.TabIndex = 8;
			this.ipValue_.Text = "<ip>";
			// 
			// separator2_
			// 
			this.generalLayout_.SetConstraints(this.separator2_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(5, 0, 5, 0), 0, 0, false));
			this.separator2_.Location = new System.Drawing.Point(127, 28);
			this.generalLayout_.SetMinimumSize(this.separator2_, new System.Drawing.Size(287, 8));
			this.separator2_.Name = "separator2_";
			this.generalLayout_.SetPreferredSize(this.separator2_, new System.Drawing.Size(287, 8));
			this.separator2_.Size = new System.Drawing.Size(327, 8);
			this.separator2_.TabIndex = 6;
			// 
			// roleValue_
			// 
			this.roleValue_.AutoSize = true;
			this.generalLayout_.SetConstraints(this.roleValue_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.roleValue_.Location = new System.Drawing.Point(65, 54);
			this.roleValue_.Name = "roleValue_";
			this.roleValue_.Size = new System.Drawing.Size(47, 13);
			this.roleValue_.TabIndex = 5;
			this.roleValue_.Text = "<role>";
			// 
			// roleLabel_
			// 
			this.roleLabel_.AutoSize = true;
			this.generalLayout_.SetConstraints(this.roleLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 0), 0, 0, false));
			this.roleLabel_.Location = new System.Drawing.Point(15, 54);
			this.roleLabel_.Name = "roleLabel_";
			this.roleLabel_.Size = new System.Drawing.Size(37, 13);
			this.roleLabel_.TabIndex = 4;
			this.roleLabel_.Text = "Role:";
			// 
			// ipLabel_
			// 
			this.ipLabel_.AutoSize = true;
			this.generalLayout_.SetConstraints(this.ipLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(3, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 5, 0), 0, 0, false));
			this.ipLabel_.Location = new System.Drawing.Point(459, 28);
			this.ipLabel_.Name = "ipLabel_";
			this.ipLabel_.Size = new System.Drawing.Size(74, 13);
			this.ipLabel_.TabIndex = 7;
			this.ipLabel_.Text = "IP Address:";
			// 
			// handshakeLabel_
			// 
			this.handshakeLabel_.AutoSize = true;
			this.generalLayout_.SetConstraints(this.handshakeLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(3, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 0), 0, 0, false));
			this.handshakeLabel_.Location = new System.Drawing.Point(459, 41);
			this.handshakeLabel_.Name = "handshakeLabel_";
			this.handshakeLabel_.Size = new System.Drawing.Size(102, 13);
			this.handshakeLabel_.TabIndex = 9;
			this.handshakeLabel_.Text = "Last Handshake:";
			// 
			// typeValue_
			// 
			this.typeValue_.AutoSize = true;
			this.generalLayout_.SetConstraints(this.typeValue_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.typeValue_.Location = new System.Drawing.Point(65, 41);
			this.typeValue_.Name = "typeValue_";
			this.typeValue_.Size = new System.Drawing.Size(50, 13);
			this.typeValue_.TabIndex = 3;
			this.typeValue_.Text = "<type>";
			// 
			// typeLabel_
			// 
			this.typeLabel_.AutoSize = true;
			this.generalLayout_.SetConstraints(this.typeLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 0), 0, 0, false));
			this.typeLabel_.Location = new System.Drawing.Point(15, 41);
			this.typeLabel_.Name = "typeLabel_";
			this.typeLabel_.Size = new System.Drawing.Size(40, 13);
			this.typeLabel_.TabIndex = 2;
			this.typeLabel_.Text = "Type:";
			// 
			// nameLabel_
			// 
			this.nameLabel_.AutoSize = true;
			this.generalLayout_.SetConstraints(this.nameLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 5, 0), 0, 0, false));
			this.nameLabel_.Location = new System.Drawing.Point(15, 28);
			this.nameLabel_.Name = "nameLabel_";
			this.nameLabel_.Size = new System.Drawing.Size(45, 13);
			this.nameLabel_.TabIndex = 0;
			this.nameLabel_.Text = "Name:";
			// 
			// moreInfoGroup_
			// 
			this.formLayout_.SetConstraints(this.moreInfoGroup_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 1, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 0, 5), 0, 0, false));
			this.moreInfoGroup_.Location = new System.Drawing.Point(10, 100);
			this.formLayout_.SetMinimumSize(this.moreInfoGroup_, new System.Drawing.Size(570, 203));
			this.moreInfoGroup_.Name = "moreInfoGroup_";
			this.moreInfoGroup_.Padding = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.formLayout_.SetPreferredSize(this.moreInfoGroup_, new System.Drawing.Size(570, 203));
			this.moreInfoGroup_.Size = new System.Drawing.Size(668, 335);
			this.moreInfoGroup_.TabIndex = 1;
			this.moreInfoGroup_.TabStop = false;
			this.moreInfoGroup_.Text = "Additional Information";
			// 
			// bottomPanel_
			// 
			this.formLayout_.SetConstraints(this.bottomPanel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.bottomPanel_.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.separator1_,
																					   this.closeButton_,
																					   this.helpButton_});
			this.bottomPanel_.Location = new System.Drawing.Point(10, 440);
			this.formLayout_.SetMinimumSize(this.bottomPanel_, new System.Drawing.Size(570, 32));
			this.bottomPanel_.Name = "bottomPanel_";
			this.formLayout_.SetPreferredSize(this.bottomPanel_, new System.Drawing.Size(570, 32));
			this.bottomPanel_.Size = new System.Drawing.Size(668, 32);
			this.bottomPanel_.TabIndex = 2;
			// 
			// separator1_
			// 
			this.bottomLayout_.SetConstraints(this.separator1_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.separator1_.Location = new System.Drawing.Point(35, 10);
			this.bottomLayout_.SetMinimumSize(this.separator1_, new System.Drawing.Size(469, 12));
			this.separator1_.Name = "separator1_";
			this.bottomLayout_.SetPreferredSize(this.separator1_, new System.Drawing.Size(469, 12));
			this.separator1_.Size = new System.Drawing.Size(561, 12);
			this.separator1_.TabIndex = 1;
			// 
			// helpButton_
			// 
			this.bottomLayout_.SetConstraints(this.helpButton_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.helpButton_.Disable = ((System.Drawing.Image)(resources.GetObject("helpButton_.Disable")));
			this.helpButton_.HelpTopic = "";
			this.helpButton_.Location = new System.Drawing.Point(5, 3);
			this.helpButton_.MouseOver = ((System.Drawing.Image)(resources.GetObject("helpButton_.MouseOver")));
			this.helpButton_.Name = "helpButton_";
			this.helpButton_.Normal = ((System.Drawing.Image)(resources.GetObject("helpButton_.Normal")));
			this.helpButton_.Pressed = false;
			this.helpButton_.Selected = ((System.Drawing.Image)(resources.GetObject("helpButton_.Selected")));
			this.helpButton_.Size = new System.Drawing.Size(30, 26);
			this.helpButton_.TabIndex = 0;
			// 
			// bottomLayout_
			// 
			this.bottomLayout_.BottomMargin = 5;
			this.bottomLayout_.ContainerControl = this.bottomPanel_;
			this.bottomLayout_.HorzFarMargin = 5;
			this.bottomLayout_.HorzNearMargin = 5;
			this.bottomLayout_.TopMargin = 5;
			// 
			// generalLayout_
			// 
			this.generalLayout_.BottomMargin = 10;
			this.generalLayout_.ContainerControl = this.generalGroup_;
			this.generalLayout_.HorzFarMargin = 15;
			this.generalLayout_.HorzNearMargin = 15;
			this.generalLayout_.TopMargin = 15;
			// 
			// ClusterNodeDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(688, 482);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.bottomPanel_,
																		  this.moreInfoGroup_,
																		  this.generalGroup_});
			this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ClusterNodeDialog";
			this.ShowInTaskbar = false;
			this.Text = "Component Details";
			((System.ComponentModel.ISupportInitialize)(this.formLayout_)).EndInit();
			this.generalGroup_.ResumeLayout(false);
			this.generalGroup_.PerformLayout();
			this.bottomPanel_.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.bottomLayout_)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.generalLayout_)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

	}
}
