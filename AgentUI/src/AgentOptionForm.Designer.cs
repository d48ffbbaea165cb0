 using System;
using System.ComponentModel;

using System.Drawing;
using System.Windows.Forms;

using Syncfusion.Windows.Forms.Tools; // For XP task boxe
using Caltavex.UI.Common.Controls.Layout; // For Xp button
using System.Resources;


namespace Agent.UI
{
    public partial class AgentOptionForm : System.Windows.Forms.Form
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AgentOptionForm));
            this.mainGridBagLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.bottomPanel_ = new System.Windows.Forms.Panel();
            this.closeBtn_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
            this.titleLabel_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.mainTabControl_ = new TransparentTabControl();
            this.generalTab_ = new Syncfusion.Windows.Forms.Tools.TabPageAdv();
            this.generalTaskBarPanel_ = new Syncfusion.Windows.Forms.Tools.XPTaskBar();
            this.agentStatusTaskBox_ = new Syncfusion.Windows.Forms.Tools.XPTaskBarBox();
            this.agentStatusPanel_ = new System.Windows.Forms.Panel();
            this.machineNameTxtBox_ = new System.Windows.Forms.TextBox();
            this.machineNameLbl_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.oneServerNameTxtBox_ = new System.Windows.Forms.TextBox();
            this.suspensionTimeLeftLblValue_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.serverNameLinkLbl_ = new Caltavex.UI.Common.Controls.Layout.LayoutLinkLabel();
            this.updatePolicyBtn_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
            this.sendLogsBtn_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
            this.suspendBtn_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
            this.statusPH_ = new System.Windows.Forms.Panel();
            this.protectionStatusLblValue_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.policyMethodValue_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.policyUpdateLblValue_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.policyUpdateLbl_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.policyMethodLbl_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.lastHandshakeLblValue_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.lastHandshakeLbl_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.serverNameLbl_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.protectionStatusLbl_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.generalTabTasksBarImages_ = new System.Windows.Forms.ImageList(this.components);
            this.effectivePoliciesTaskBarBox_ = new Syncfusion.Windows.Forms.Tools.XPTaskBarBox();
            this.effectivePoliciesPnl_ = new System.Windows.Forms.Panel();
            this.encryptionTaskBarBox_ = new Syncfusion.Windows.Forms.Tools.XPTaskBarBox();
            this.encryptionTaskBarPanel_ = new System.Windows.Forms.Panel();
            this.btnCheckInNow_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
            this.lblAuthenticationStatusDesc_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.lblAuthenticationStatusLabel_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.lblEncryptionStatusDesc_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.pictureBoxEncryptionStatus_ = new System.Windows.Forms.PictureBox();
            this.lblEncryptionStatusLabel_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.toolTab_ = new Syncfusion.Windows.Forms.Tools.TabPageAdv();
            this.toolsTaskBarPanel_ = new Syncfusion.Windows.Forms.Tools.XPTaskBar();
            this.removableMediaTaskBox_ = new Syncfusion.Windows.Forms.Tools.XPTaskBarBox();
            this.removableMediaPnl_ = new System.Windows.Forms.Panel();
            this.PHPanel_ = new System.Windows.Forms.Panel();
            this.myComputerLinkedLbl_ = new Caltavex.UI.Common.Controls.Layout.LayoutLinkLabel();
            this.removableMedialbl_ = new Caltavex.UI.Common.Controls.Layout.AutoHeightLabel();
            this.quarantineLinkBox_ = new Syncfusion.Windows.Forms.Tools.XPTaskBarBox();
            this.quarantineInnerPanel_ = new System.Windows.Forms.Panel();
            this.quarantineSpacePanel_ = new System.Windows.Forms.Panel();
            this.quarantineLink_ = new Caltavex.UI.Common.Controls.Layout.LayoutLinkLabel();
            this.quarantineTextLabel_ = new Caltavex.UI.Common.Controls.Layout.AutoHeightLabel();
            this.languageTaskBox_ = new Syncfusion.Windows.Forms.Tools.XPTaskBarBox();
            this.languagePnl_ = new System.Windows.Forms.Panel();
            this.languageComboBox_ = new Caltavex.UI.Common.Controls.Layout.LayoutComboBox();
            this.dropDownButton1 = new Xceed.Editors.WinButton();
            this.languagelbl_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.administrationTab_ = new Syncfusion.Windows.Forms.Tools.TabPageAdv();
            this.xpTaskBar1 = new Syncfusion.Windows.Forms.Tools.XPTaskBar();
            this.adminModeTaskBox_ = new Syncfusion.Windows.Forms.Tools.XPTaskBarBox();
            this.adminModePnl_ = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.adminBtn_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
            this.pwdTxtbox_ = new System.Windows.Forms.TextBox();
            this.adminPwdLbl_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.adminModeTopLbl_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.adminStatusTaskBox_ = new Syncfusion.Windows.Forms.Tools.XPTaskBarBox();
            this.adminStatusPnl_ = new System.Windows.Forms.Panel();
            this.adminStatusPlaceHolderPnl_ = new System.Windows.Forms.Panel();
            this.adminSuspensionTimeLeftLblValue_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.adminProtectionStatusValue_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.adminSuspendBtn_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
            this.adminProtectionStatusLbl_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.ahklTaskBox_ = new Syncfusion.Windows.Forms.Tools.XPTaskBarBox();
            this.ahklPnl_ = new System.Windows.Forms.Panel();
            this.ahklLbl_ = new Caltavex.UI.Common.Controls.Layout.AutoHeightLabel();
            this.resetKeyLoggerBtn_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
            this.aboutTab_ = new Syncfusion.Windows.Forms.Tools.TabPageAdv();
            this.emailLinkLbl_ = new System.Windows.Forms.LinkLabel();
            this.webLinkLbl_ = new System.Windows.Forms.LinkLabel();
            this.aboutMainLbl_ = new Caltavex.UI.Common.Controls.Layout.AutoHeightLabel();
            this.emailLbl_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.webSiteLbl_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.phoneValueLbl_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.phoneLbl_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.aboutTopLbl_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.bottomGridBagLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.agentStatusGridBagLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.removableMediaPnlGridBagLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.languagePnlGridBagLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.aboutTabGridBagLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.adminModeGridBagLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.adminStatusGridBagLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.ahklPnlGridBagLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.effectivePoliciesPnlGridBagLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.policiesImageList_ = new System.Windows.Forms.ImageList(this.components);
            this.encryptionTaskBarPanelLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.toolTip_ = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.mainGridBagLayout_)).BeginInit();
            this.bottomPanel_.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mainTabControl_)).BeginInit();
            this.mainTabControl_.SuspendLayout();
            this.generalTab_.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.generalTaskBarPanel_)).BeginInit();
            this.generalTaskBarPanel_.SuspendLayout();
            this.agentStatusTaskBox_.SuspendLayout();
            this.agentStatusPanel_.SuspendLayout();
            this.effectivePoliciesTaskBarBox_.SuspendLayout();
            this.encryptionTaskBarBox_.SuspendLayout();
            this.encryptionTaskBarPanel_.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxEncryptionStatus_)).BeginInit();
            this.toolTab_.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.toolsTaskBarPanel_)).BeginInit();
            this.toolsTaskBarPanel_.SuspendLayout();
            this.removableMediaTaskBox_.SuspendLayout();
            this.removableMediaPnl_.SuspendLayout();
            this.quarantineLinkBox_.SuspendLayout();
            this.quarantineInnerPanel_.SuspendLayout();
            this.languageTaskBox_.SuspendLayout();
            this.languagePnl_.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.languageComboBox_)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.languageComboBox_.DropDownControl)).BeginInit();
            this.languageComboBox_.SuspendLayout();
            this.administrationTab_.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.xpTaskBar1)).BeginInit();
            this.xpTaskBar1.SuspendLayout();
            this.adminModeTaskBox_.SuspendLayout();
            this.adminModePnl_.SuspendLayout();
            this.adminStatusTaskBox_.SuspendLayout();
            this.adminStatusPnl_.SuspendLayout();
            this.ahklTaskBox_.SuspendLayout();
            this.ahklPnl_.SuspendLayout();
            this.aboutTab_.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bottomGridBagLayout_)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.agentStatusGridBagLayout_)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.removableMediaPnlGridBagLayout_)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.languagePnlGridBagLayout_)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.aboutTabGridBagLayout_)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.adminModeGridBagLayout_)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.adminStatusGridBagLayout_)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ahklPnlGridBagLayout_)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.effectivePoliciesPnlGridBagLayout_)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.encryptionTaskBarPanelLayout_)).BeginInit();
            this.SuspendLayout();
            // 
            // mainGridBagLayout_
            // 
            this.mainGridBagLayout_.BottomMargin = 10;
            this.mainGridBagLayout_.ContainerControl = this;
            this.mainGridBagLayout_.HorzFarMargin = 10;
            this.mainGridBagLayout_.HorzNearMargin = 10;
            this.mainGridBagLayout_.TopMargin = 10;
            // 
            // bottomPanel_
            // 
            this.bottomPanel_.BackColor = System.Drawing.Color.Transparent;
            this.mainGridBagLayout_.SetConstraints(this.bottomPanel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.bottomPanel_.Controls.Add(this.closeBtn_);
            this.bottomPanel_.Location = new System.Drawing.Point(10, 526);
            this.mainGridBagLayout_.SetMinimumSize(this.bottomPanel_, new System.Drawing.Size(501, 40));
            this.bottomPanel_.Name = "bottomPanel_";
            this.mainGridBagLayout_.SetPreferredSize(this.bottomPanel_, new System.Drawing.Size(501, 40));
            this.bottomPanel_.Size = new System.Drawing.Size(501, 40);
            this.bottomPanel_.TabIndex = 0;
            // 
            // closeBtn_
            // 
            this.closeBtn_.AutoSize = true;
            this.bottomGridBagLayout_.SetConstraints(this.closeBtn_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1D, 1D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.closeBtn_.HGap = 15;
            this.closeBtn_.Location = new System.Drawing.Point(414, 8);
            this.closeBtn_.Name = "closeBtn_";
            this.closeBtn_.Size = new System.Drawing.Size(87, 23);
            this.closeBtn_.TabIndex = 0;
            this.closeBtn_.Text = "_closeBtn";
            this.closeBtn_.UIStyle = Xceed.UI.UIStyle.Office2007;
            this.closeBtn_.Click += new System.EventHandler(closeBtn_Click_);
            // 
            // titleLabel_
            // 
            this.titleLabel_.AutoSize = true;
            this.titleLabel_.BackColor = System.Drawing.Color.Transparent;
            this.mainGridBagLayout_.SetConstraints(this.titleLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(10, 25, 0, 25), 0, 0, false));
            this.titleLabel_.Location = new System.Drawing.Point(20, 35);
            this.mainGridBagLayout_.SetMinimumSize(this.titleLabel_, new System.Drawing.Size(55, 13));
            this.titleLabel_.Name = "titleLabel_";
            this.mainGridBagLayout_.SetPreferredSize(this.titleLabel_, new System.Drawing.Size(55, 13));
            this.titleLabel_.Size = new System.Drawing.Size(55, 13);
            this.titleLabel_.TabIndex = 3;
            this.titleLabel_.Text = "_titleLabel";
            // 
            // mainTabControl_
            // 
            this.mainTabControl_.ActiveTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.mainTabControl_.BackColor = System.Drawing.Color.Transparent;
            this.mainTabControl_.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.mainGridBagLayout_.SetConstraints(this.mainTabControl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 1D, 1D, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 0, 0), 0, 0, false));
            this.mainTabControl_.Controls.Add(this.generalTab_);
            this.mainTabControl_.Controls.Add(this.toolTab_);
            this.mainTabControl_.Controls.Add(this.administrationTab_);
            this.mainTabControl_.Controls.Add(this.aboutTab_);
            this.mainTabControl_.InactiveTabColor = System.Drawing.Color.Gray;
            this.mainTabControl_.Location = new System.Drawing.Point(10, 78);
            this.mainTabControl_.Margin = new System.Windows.Forms.Padding(0);
            this.mainGridBagLayout_.SetMinimumSize(this.mainTabControl_, new System.Drawing.Size(501, 441));
            this.mainTabControl_.Name = "mainTabControl_";
            this.mainTabControl_.Office2007ColorScheme = Syncfusion.Windows.Forms.Office2007Theme.Silver;
            this.mainGridBagLayout_.SetPreferredSize(this.mainTabControl_, new System.Drawing.Size(501, 441));
            this.mainTabControl_.Size = new System.Drawing.Size(501, 448);
            this.mainTabControl_.TabIndex = 2;
            this.mainTabControl_.TabPanelBackColor = System.Drawing.Color.Transparent;
            this.mainTabControl_.TabStyle = typeof(Syncfusion.Windows.Forms.Tools.TabRendererIE7);
            this.mainTabControl_.ThemesEnabled = true;
            this.mainTabControl_.SelectedIndexChanged += new System.EventHandler(mainTabControl_SelectedIndexChanged_);
            // 
            // generalTab_
            // 
            this.generalTab_.BackColor = System.Drawing.Color.White;
            this.generalTab_.Controls.Add(this.generalTaskBarPanel_);
            this.generalTab_.Location = new System.Drawing.Point(2, 34);
            this.generalTab_.Name = "generalTab_";
            this.generalTab_.Size = new System.Drawing.Size(497, 412);
            this.generalTab_.TabIndex = 1;
            this.generalTab_.Text = "_generalTab";
            this.generalTab_.ThemesEnabled = true;
            // 
            // generalTaskBarPanel_
            // 
            this.generalTaskBarPanel_.AutoScroll = true;
            this.generalTaskBarPanel_.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.generalTaskBarPanel_.Controls.Add(this.agentStatusTaskBox_);
            this.generalTaskBarPanel_.Controls.Add(this.effectivePoliciesTaskBarBox_);
            this.generalTaskBarPanel_.Controls.Add(this.encryptionTaskBarBox_);
            this.generalTaskBarPanel_.Dock = System.Windows.Forms.DockStyle.Fill;
            this.generalTaskBarPanel_.HorizontalPadding = 5;
            this.generalTaskBarPanel_.Location = new System.Drawing.Point(0, 0);
            this.generalTaskBarPanel_.MinimumSize = new System.Drawing.Size(0, 0);
            this.generalTaskBarPanel_.Name = "generalTaskBarPanel_";
            this.generalTaskBarPanel_.Padding = new System.Windows.Forms.Padding(10);
            this.generalTaskBarPanel_.Size = new System.Drawing.Size(497, 412);
            this.generalTaskBarPanel_.TabIndex = 0;
            this.generalTaskBarPanel_.VerticalPadding = 5;
            // 
            // agentStatusTaskBox_
            // 
            this.agentStatusTaskBox_.AnimationDelay = 0;
            this.agentStatusTaskBox_.AnimationPositionsCount = 1;
            this.agentStatusTaskBox_.BackColor = System.Drawing.Color.Transparent;
            this.agentStatusTaskBox_.Controls.Add(this.agentStatusPanel_);
            this.agentStatusTaskBox_.HeaderBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(223)))), ((int)(((byte)(170)))));
            this.agentStatusTaskBox_.HeaderForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(77)))), ((int)(((byte)(143)))));
            this.agentStatusTaskBox_.HeaderImageIndex = -1;
            this.agentStatusTaskBox_.HeaderImageList = this.generalTabTasksBarImages_;
            this.agentStatusTaskBox_.HitTaskBoxArea = false;
            this.agentStatusTaskBox_.ImageList = this.generalTabTasksBarImages_;
            this.agentStatusTaskBox_.ItemBackColor = System.Drawing.Color.Transparent;
            this.agentStatusTaskBox_.Location = new System.Drawing.Point(10, 10);
            this.agentStatusTaskBox_.Margin = new System.Windows.Forms.Padding(0);
            this.agentStatusTaskBox_.Name = "agentStatusTaskBox_";
            this.agentStatusTaskBox_.PreferredChildPanelHeight = 175;
            this.agentStatusTaskBox_.Size = new System.Drawing.Size(456, 205);
            this.agentStatusTaskBox_.TabIndex = 0;
            this.agentStatusTaskBox_.Text = "_agentStatusTaskBox";
            this.agentStatusTaskBox_.CollapsedStateChanged += new System.EventHandler(agentStatusTaskBox_CollapsedStateChanged_);
            this.agentStatusTaskBox_.VisibleChanged += new System.EventHandler(this.taskBox_VisibleChanged_);
            // 
            // agentStatusPanel_
            // 
            this.agentStatusPanel_.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.agentStatusPanel_.Controls.Add(this.machineNameTxtBox_);
            this.agentStatusPanel_.Controls.Add(this.machineNameLbl_);
            this.agentStatusPanel_.Controls.Add(this.oneServerNameTxtBox_);
            this.agentStatusPanel_.Controls.Add(this.suspensionTimeLeftLblValue_);
            this.agentStatusPanel_.Controls.Add(this.serverNameLinkLbl_);
            this.agentStatusPanel_.Controls.Add(this.updatePolicyBtn_);
            this.agentStatusPanel_.Controls.Add(this.sendLogsBtn_);
            this.agentStatusPanel_.Controls.Add(this.suspendBtn_);
            this.agentStatusPanel_.Controls.Add(this.statusPH_);
            this.agentStatusPanel_.Controls.Add(this.protectionStatusLblValue_);
            this.agentStatusPanel_.Controls.Add(this.policyMethodValue_);
            this.agentStatusPanel_.Controls.Add(this.policyUpdateLblValue_);
            this.agentStatusPanel_.Controls.Add(this.policyUpdateLbl_);
            this.agentStatusPanel_.Controls.Add(this.policyMethodLbl_);
            this.agentStatusPanel_.Controls.Add(this.lastHandshakeLblValue_);
            this.agentStatusPanel_.Controls.Add(this.lastHandshakeLbl_);
            this.agentStatusPanel_.Controls.Add(this.serverNameLbl_);
            this.agentStatusPanel_.Controls.Add(this.protectionStatusLbl_);
            this.agentStatusPanel_.Location = new System.Drawing.Point(2, 28);
            this.agentStatusPanel_.Margin = new System.Windows.Forms.Padding(0);
            this.agentStatusPanel_.Name = "agentStatusPanel_";
            this.agentStatusPanel_.Size = new System.Drawing.Size(452, 175);
            this.agentStatusPanel_.TabIndex = 0;
            // 
            // machineNameTxtBox_
            // 
            this.machineNameTxtBox_.BackColor = System.Drawing.Color.White;
            this.machineNameTxtBox_.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.agentStatusGridBagLayout_.SetConstraints(this.machineNameTxtBox_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 3, 2, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(3, 9, 0, 0), 0, 0, false));
            this.machineNameTxtBox_.Location = new System.Drawing.Point(122, 69);
            this.agentStatusGridBagLayout_.SetMinimumSize(this.machineNameTxtBox_, new System.Drawing.Size(321, 13));
            this.machineNameTxtBox_.Name = "machineNameTxtBox_";
            this.agentStatusGridBagLayout_.SetPreferredSize(this.machineNameTxtBox_, new System.Drawing.Size(321, 13));
            this.machineNameTxtBox_.ReadOnly = true;
            this.machineNameTxtBox_.Size = new System.Drawing.Size(321, 13);
            this.machineNameTxtBox_.TabIndex = 6;
            this.machineNameTxtBox_.Text = "_machineNameTxtBox";
            // 
            // machineNameLbl_
            // 
            this.machineNameLbl_.AutoSize = true;
            this.agentStatusGridBagLayout_.SetConstraints(this.machineNameLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 3, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 9, 0, 0), 0, 0, false));
            this.machineNameLbl_.Location = new System.Drawing.Point(5, 69);
            this.machineNameLbl_.Name = "machineNameLbl_";
            this.machineNameLbl_.Size = new System.Drawing.Size(95, 13);
            this.machineNameLbl_.TabIndex = 5;
            this.machineNameLbl_.Text = "_machineNameLbl";
            // 
            // oneServerNameTxtBox_
            // 
            this.oneServerNameTxtBox_.BackColor = System.Drawing.Color.White;
            this.oneServerNameTxtBox_.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.agentStatusGridBagLayout_.SetConstraints(this.oneServerNameTxtBox_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 2, 2, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(3, 3, 0, 0), 0, 0, false));
            this.oneServerNameTxtBox_.Location = new System.Drawing.Point(122, 47);
            this.agentStatusGridBagLayout_.SetMinimumSize(this.oneServerNameTxtBox_, new System.Drawing.Size(321, 13));
            this.oneServerNameTxtBox_.Name = "oneServerNameTxtBox_";
            this.agentStatusGridBagLayout_.SetPreferredSize(this.oneServerNameTxtBox_, new System.Drawing.Size(321, 13));
            this.oneServerNameTxtBox_.ReadOnly = true;
            this.oneServerNameTxtBox_.Size = new System.Drawing.Size(321, 13);
            this.oneServerNameTxtBox_.TabIndex = 4;
            this.oneServerNameTxtBox_.Text = "_oneServerNameTxtBox";
            // 
            // suspensionTimeLeftLblValue_
            // 
            this.suspensionTimeLeftLblValue_.AutoSize = true;
            this.agentStatusGridBagLayout_.SetConstraints(this.suspensionTimeLeftLblValue_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 3, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 3, 10, 0), 0, 0, false));
            this.suspensionTimeLeftLblValue_.Location = new System.Drawing.Point(5, 31);
            this.suspensionTimeLeftLblValue_.Name = "suspensionTimeLeftLblValue_";
            this.suspensionTimeLeftLblValue_.Size = new System.Drawing.Size(148, 13);
            this.suspensionTimeLeftLblValue_.TabIndex = 3;
            this.suspensionTimeLeftLblValue_.Text = "_suspensionTimeLeftLblValue";
            this.suspensionTimeLeftLblValue_.Visible = false;
            // 
            // serverNameLinkLbl_
            // 
            this.serverNameLinkLbl_.AutoSize = true;
            this.agentStatusGridBagLayout_.SetConstraints(this.serverNameLinkLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 2, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 3, 0, 0), 0, 0, false));
            this.serverNameLinkLbl_.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline);
            this.serverNameLinkLbl_.ForeColor = System.Drawing.Color.Blue;
            this.serverNameLinkLbl_.Location = new System.Drawing.Point(119, 47);
            this.serverNameLinkLbl_.Name = "serverNameLinkLbl_";
            this.serverNameLinkLbl_.Size = new System.Drawing.Size(104, 13);
            this.serverNameLinkLbl_.TabIndex = 2;
            this.serverNameLinkLbl_.Text = "_serverNameLinkLbl";
            this.serverNameLinkLbl_.Click += new System.EventHandler(this.serverNameLinkLbl_Click_);
            // 
            // updatePolicyBtn_
            // 
            this.updatePolicyBtn_.AutoSize = true;
            this.agentStatusGridBagLayout_.SetConstraints(this.updatePolicyBtn_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 5, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 0, 0), 0, 0, false));
            this.updatePolicyBtn_.HGap = 15;
            this.updatePolicyBtn_.Location = new System.Drawing.Point(316, 115);
            this.updatePolicyBtn_.Name = "updatePolicyBtn_";
            this.updatePolicyBtn_.Size = new System.Drawing.Size(127, 23);
            this.updatePolicyBtn_.TabIndex = 0;
            this.updatePolicyBtn_.Text = "_updatePolicyBtn";
            this.updatePolicyBtn_.UIStyle = Xceed.UI.UIStyle.Office2007;
            this.updatePolicyBtn_.Click += new System.EventHandler(updatePolicyBtn_Click_);
            // 
            // sendLogsBtn_
            // 
            this.sendLogsBtn_.AutoSize = true;
            this.agentStatusGridBagLayout_.SetConstraints(this.sendLogsBtn_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 4, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 0, 0), 0, 0, false));
            this.sendLogsBtn_.HGap = 15;
            this.sendLogsBtn_.Location = new System.Drawing.Point(333, 87);
            this.sendLogsBtn_.Name = "sendLogsBtn_";
            this.sendLogsBtn_.Size = new System.Drawing.Size(110, 23);
            this.sendLogsBtn_.TabIndex = 0;
            this.sendLogsBtn_.Text = "_sendLogsBtn";
            this.sendLogsBtn_.UIStyle = Xceed.UI.UIStyle.Office2007;
            this.sendLogsBtn_.Click += new System.EventHandler(this.sendLogsBtn_Click_);
            // 
            // suspendBtn_
            // 
            this.suspendBtn_.AutoSize = true;
            this.agentStatusGridBagLayout_.SetConstraints(this.suspendBtn_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.suspendBtn_.HGap = 15;
            this.suspendBtn_.Location = new System.Drawing.Point(339, 5);
            this.suspendBtn_.Name = "suspendBtn_";
            this.suspendBtn_.Size = new System.Drawing.Size(104, 23);
            this.suspendBtn_.TabIndex = 0;
            this.suspendBtn_.Text = "_suspendBtn";
            this.suspendBtn_.UIStyle = Xceed.UI.UIStyle.Office2007;
            this.suspendBtn_.Click += new System.EventHandler(this.suspendBtn_Click_);
            // 
            // statusPH_
            // 
            this.agentStatusGridBagLayout_.SetConstraints(this.statusPH_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 6, 3, 1, 1D, 1D, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.statusPH_.Location = new System.Drawing.Point(0, 0);
            this.statusPH_.Name = "statusPH_";
            this.statusPH_.Size = new System.Drawing.Size(0, 0);
            this.statusPH_.TabIndex = 1;
            // 
            // protectionStatusLblValue_
            // 
            this.protectionStatusLblValue_.AutoSize = true;
            this.agentStatusGridBagLayout_.SetConstraints(this.protectionStatusLblValue_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.protectionStatusLblValue_.Location = new System.Drawing.Point(119, 10);
            this.protectionStatusLblValue_.Name = "protectionStatusLblValue_";
            this.protectionStatusLblValue_.Size = new System.Drawing.Size(131, 13);
            this.protectionStatusLblValue_.TabIndex = 0;
            this.protectionStatusLblValue_.Text = "_protectionStatusLblValue";
            // 
            // policyMethodValue_
            // 
            this.policyMethodValue_.AutoSize = true;
            this.agentStatusGridBagLayout_.SetConstraints(this.policyMethodValue_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 6, 2, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 8, 0, 10), 0, 0, false));
            this.policyMethodValue_.Location = new System.Drawing.Point(119, 146);
            this.policyMethodValue_.Name = "policyMethodValue_";
            this.policyMethodValue_.Size = new System.Drawing.Size(90, 13);
            this.policyMethodValue_.TabIndex = 0;
            this.policyMethodValue_.Text = "_policyMethodLbl";
            // 
            // policyUpdateLblValue_
            // 
            this.policyUpdateLblValue_.AutoSize = true;
            this.agentStatusGridBagLayout_.SetConstraints(this.policyUpdateLblValue_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 5, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 0, 0), 0, 0, false));
            this.policyUpdateLblValue_.Location = new System.Drawing.Point(119, 120);
            this.policyUpdateLblValue_.Name = "policyUpdateLblValue_";
            this.policyUpdateLblValue_.Size = new System.Drawing.Size(116, 13);
            this.policyUpdateLblValue_.TabIndex = 0;
            this.policyUpdateLblValue_.Text = "_policyUpdateLblValue";
            // 
            // policyUpdateLbl_
            // 
            this.policyUpdateLbl_.AutoSize = true;
            this.agentStatusGridBagLayout_.SetConstraints(this.policyUpdateLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 5, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 5, 0), 0, 0, false));
            this.policyUpdateLbl_.Location = new System.Drawing.Point(5, 120);
            this.policyUpdateLbl_.Name = "policyUpdateLbl_";
            this.policyUpdateLbl_.Size = new System.Drawing.Size(89, 13);
            this.policyUpdateLbl_.TabIndex = 0;
            this.policyUpdateLbl_.Text = "_policyUpdateLbl";
            // 
            // policyMethodLbl_
            // 
            this.policyMethodLbl_.AutoSize = true;
            this.agentStatusGridBagLayout_.SetConstraints(this.policyMethodLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 6, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 8, 0, 10), 0, 0, false));
            this.policyMethodLbl_.Location = new System.Drawing.Point(5, 146);
            this.policyMethodLbl_.Name = "policyMethodLbl_";
            this.policyMethodLbl_.Size = new System.Drawing.Size(90, 13);
            this.policyMethodLbl_.TabIndex = 0;
            this.policyMethodLbl_.Text = "_policyMethodLbl";
            // 
            // lastHandshakeLblValue_
            // 
            this.lastHandshakeLblValue_.AutoSize = true;
            this.agentStatusGridBagLayout_.SetConstraints(this.lastHandshakeLblValue_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 4, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 0, 0), 0, 0, false));
            this.lastHandshakeLblValue_.Location = new System.Drawing.Point(119, 92);
            this.lastHandshakeLblValue_.Name = "lastHandshakeLblValue_";
            this.lastHandshakeLblValue_.Size = new System.Drawing.Size(125, 13);
            this.lastHandshakeLblValue_.TabIndex = 0;
            this.lastHandshakeLblValue_.Text = "_lastHandshakeLblValue";
            // 
            // lastHandshakeLbl_
            // 
            this.lastHandshakeLbl_.AutoSize = true;
            this.agentStatusGridBagLayout_.SetConstraints(this.lastHandshakeLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 4, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 0, 0), 0, 0, false));
            this.lastHandshakeLbl_.Location = new System.Drawing.Point(5, 92);
            this.lastHandshakeLbl_.Name = "lastHandshakeLbl_";
            this.lastHandshakeLbl_.Size = new System.Drawing.Size(98, 13);
            this.lastHandshakeLbl_.TabIndex = 0;
            this.lastHandshakeLbl_.Text = "_lastHandshakeLbl";
            this.lastHandshakeLbl_.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // serverNameLbl_
            // 
            this.serverNameLbl_.AutoSize = true;
            this.agentStatusGridBagLayout_.SetConstraints(this.serverNameLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 3, 0, 0), 0, 0, false));
            this.serverNameLbl_.Location = new System.Drawing.Point(5, 47);
            this.serverNameLbl_.Name = "serverNameLbl_";
            this.serverNameLbl_.Size = new System.Drawing.Size(84, 13);
            this.serverNameLbl_.TabIndex = 0;
            this.serverNameLbl_.Text = "_serverNameLbl";
            // 
            // protectionStatusLbl_
            // 
            this.protectionStatusLbl_.AutoSize = true;
            this.agentStatusGridBagLayout_.SetConstraints(this.protectionStatusLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 0), 0, 0, false));
            this.protectionStatusLbl_.Location = new System.Drawing.Point(5, 10);
            this.protectionStatusLbl_.Name = "protectionStatusLbl_";
            this.protectionStatusLbl_.Size = new System.Drawing.Size(104, 13);
            this.protectionStatusLbl_.TabIndex = 0;
            this.protectionStatusLbl_.Text = "_protectionStatusLbl";
            // 
            // generalTabTasksBarImages_
            // 
            this.generalTabTasksBarImages_.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("generalTabTasksBarImages_.ImageStream")));
            this.generalTabTasksBarImages_.TransparentColor = System.Drawing.Color.Transparent;
            this.generalTabTasksBarImages_.Images.SetKeyName(0, "Edit.gif");
            this.generalTabTasksBarImages_.Images.SetKeyName(1, "Components_Encryptor_16.ico");
            // 
            // effectivePoliciesTaskBarBox_
            // 
            this.effectivePoliciesTaskBarBox_.AnimationDelay = 0;
            this.effectivePoliciesTaskBarBox_.AnimationPositionsCount = 1;
            this.effectivePoliciesTaskBarBox_.Controls.Add(this.effectivePoliciesPnl_);
            this.effectivePoliciesTaskBarBox_.HeaderBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(223)))), ((int)(((byte)(170)))));
            this.effectivePoliciesTaskBarBox_.HeaderForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(77)))), ((int)(((byte)(143)))));
            this.effectivePoliciesTaskBarBox_.HeaderImageIndex = 0;
            this.effectivePoliciesTaskBarBox_.HeaderImageList = this.generalTabTasksBarImages_;
            this.effectivePoliciesTaskBarBox_.HitTaskBoxArea = false;
            this.effectivePoliciesTaskBarBox_.ImageList = this.generalTabTasksBarImages_;
            this.effectivePoliciesTaskBarBox_.ItemBackColor = System.Drawing.Color.Transparent;
            this.effectivePoliciesTaskBarBox_.Location = new System.Drawing.Point(10, 220);
            this.effectivePoliciesTaskBarBox_.Name = "effectivePoliciesTaskBarBox_";
            this.effectivePoliciesTaskBarBox_.PreferredChildPanelHeight = 145;
            this.effectivePoliciesTaskBarBox_.Size = new System.Drawing.Size(456, 175);
            this.effectivePoliciesTaskBarBox_.TabIndex = 1;
            this.effectivePoliciesTaskBarBox_.Text = "_effectivePoliciesTaskBarBox";
            this.effectivePoliciesTaskBarBox_.CollapsedStateChanged += new System.EventHandler(this.effectivePoliciesTaskBarBox_CollapsedStateChanged_);
            // 
            // effectivePoliciesPnl_
            // 
            this.effectivePoliciesPnl_.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.effectivePoliciesPnl_.Location = new System.Drawing.Point(2, 28);
            this.effectivePoliciesPnl_.Name = "effectivePoliciesPnl_";
            this.effectivePoliciesPnl_.Size = new System.Drawing.Size(452, 145);
            this.effectivePoliciesPnl_.TabIndex = 0;
            // 
            // encryptionTaskBarBox_
            // 
            this.encryptionTaskBarBox_.AnimationDelay = 0;
            this.encryptionTaskBarBox_.AnimationPositionsCount = 1;
            this.encryptionTaskBarBox_.Controls.Add(this.encryptionTaskBarPanel_);
            this.encryptionTaskBarBox_.HeaderBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(223)))), ((int)(((byte)(170)))));
            this.encryptionTaskBarBox_.HeaderForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(77)))), ((int)(((byte)(143)))));
            this.encryptionTaskBarBox_.HeaderImageIndex = 1;
            this.encryptionTaskBarBox_.HeaderImageList = this.generalTabTasksBarImages_;
            this.encryptionTaskBarBox_.HitTaskBoxArea = false;
            this.encryptionTaskBarBox_.ImageList = this.generalTabTasksBarImages_;
            this.encryptionTaskBarBox_.ItemBackColor = System.Drawing.Color.Transparent;
            this.encryptionTaskBarBox_.Location = new System.Drawing.Point(10, 400);
            this.encryptionTaskBarBox_.Name = "encryptionTaskBarBox_";
            this.encryptionTaskBarBox_.PreferredChildPanelHeight = 70;
            this.encryptionTaskBarBox_.Size = new System.Drawing.Size(456, 100);
            this.encryptionTaskBarBox_.TabIndex = 2;
            this.encryptionTaskBarBox_.Text = "_encryptionTaskBarBox";
            // 
            // encryptionTaskBarPanel_
            // 
            this.encryptionTaskBarPanel_.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.encryptionTaskBarPanel_.Controls.Add(this.btnCheckInNow_);
            this.encryptionTaskBarPanel_.Controls.Add(this.lblAuthenticationStatusDesc_);
            this.encryptionTaskBarPanel_.Controls.Add(this.lblAuthenticationStatusLabel_);
            this.encryptionTaskBarPanel_.Controls.Add(this.lblEncryptionStatusDesc_);
            this.encryptionTaskBarPanel_.Controls.Add(this.pictureBoxEncryptionStatus_);
            this.encryptionTaskBarPanel_.Controls.Add(this.lblEncryptionStatusLabel_);
            this.encryptionTaskBarPanel_.Location = new System.Drawing.Point(2, 28);
            this.encryptionTaskBarPanel_.Margin = new System.Windows.Forms.Padding(0);
            this.encryptionTaskBarPanel_.Name = "encryptionTaskBarPanel_";
            this.encryptionTaskBarPanel_.Size = new System.Drawing.Size(452, 70);
            this.encryptionTaskBarPanel_.TabIndex = 0;
            // 
            // btnCheckInNow_
            // 
            this.btnCheckInNow_.AutoSize = true;
            this.encryptionTaskBarPanelLayout_.SetConstraints(this.btnCheckInNow_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(4, 1, 1, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.btnCheckInNow_.HGap = 15;
            this.btnCheckInNow_.Location = new System.Drawing.Point(319, 33);
            this.btnCheckInNow_.Name = "btnCheckInNow_";
            this.btnCheckInNow_.Size = new System.Drawing.Size(124, 25);
            this.btnCheckInNow_.TabIndex = 5;
            this.btnCheckInNow_.Text = "_btnCheckInNow";
            this.btnCheckInNow_.UIStyle = Xceed.UI.UIStyle.Office2007;
            // 
            // lblAuthenticationStatusDesc_
            // 
            this.lblAuthenticationStatusDesc_.AutoSize = true;
            this.encryptionTaskBarPanelLayout_.SetConstraints(this.lblAuthenticationStatusDesc_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 3, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.lblAuthenticationStatusDesc_.Location = new System.Drawing.Point(152, 39);
            this.lblAuthenticationStatusDesc_.Name = "lblAuthenticationStatusDesc_";
            this.lblAuthenticationStatusDesc_.Size = new System.Drawing.Size(146, 13);
            this.lblAuthenticationStatusDesc_.TabIndex = 4;
            this.lblAuthenticationStatusDesc_.Text = "_lblAuthenticationStatusDesc";
            // 
            // lblAuthenticationStatusLabel_
            // 
            this.lblAuthenticationStatusLabel_.AutoSize = true;
            this.encryptionTaskBarPanelLayout_.SetConstraints(this.lblAuthenticationStatusLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.lblAuthenticationStatusLabel_.Location = new System.Drawing.Point(5, 39);
            this.lblAuthenticationStatusLabel_.Name = "lblAuthenticationStatusLabel_";
            this.lblAuthenticationStatusLabel_.Size = new System.Drawing.Size(147, 13);
            this.lblAuthenticationStatusLabel_.TabIndex = 3;
            this.lblAuthenticationStatusLabel_.Text = "_lblAuthenticationStatusLabel";
            // 
            // lblEncryptionStatusDesc_
            // 
            this.lblEncryptionStatusDesc_.AutoSize = true;
            this.encryptionTaskBarPanelLayout_.SetConstraints(this.lblEncryptionStatusDesc_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(3, 0, 2, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 10), 0, 0, false));
            this.lblEncryptionStatusDesc_.Location = new System.Drawing.Point(178, 8);
            this.lblEncryptionStatusDesc_.Name = "lblEncryptionStatusDesc_";
            this.lblEncryptionStatusDesc_.Size = new System.Drawing.Size(128, 13);
            this.lblEncryptionStatusDesc_.TabIndex = 2;
            this.lblEncryptionStatusDesc_.Text = "_lblEncryptionStatusDesc";
            // 
            // pictureBoxEncryptionStatus_
            // 
            this.encryptionTaskBarPanelLayout_.SetConstraints(this.pictureBoxEncryptionStatus_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 10), 0, 0, false));
            this.pictureBoxEncryptionStatus_.Location = new System.Drawing.Point(152, 7);
            this.pictureBoxEncryptionStatus_.Name = "pictureBoxEncryptionStatus_";
            this.pictureBoxEncryptionStatus_.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxEncryptionStatus_.TabIndex = 1;
            this.pictureBoxEncryptionStatus_.TabStop = false;
            // 
            // lblEncryptionStatusLabel_
            // 
            this.lblEncryptionStatusLabel_.AutoSize = true;
            this.encryptionTaskBarPanelLayout_.SetConstraints(this.lblEncryptionStatusLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 2, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 10), 0, 0, false));
            this.lblEncryptionStatusLabel_.Location = new System.Drawing.Point(5, 8);
            this.lblEncryptionStatusLabel_.Name = "lblEncryptionStatusLabel_";
            this.lblEncryptionStatusLabel_.Size = new System.Drawing.Size(129, 13);
            this.lblEncryptionStatusLabel_.TabIndex = 0;
            this.lblEncryptionStatusLabel_.Text = "_lblEncryptionStatusLabel";
            // 
            // toolTab_
            // 
            this.toolTab_.BackColor = System.Drawing.Color.White;
            this.toolTab_.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.toolTab_.Controls.Add(this.toolsTaskBarPanel_);
            this.toolTab_.Location = new System.Drawing.Point(2, 34);
            this.toolTab_.Name = "toolTab_";
            this.toolTab_.Size = new System.Drawing.Size(497, 412);
            this.toolTab_.TabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.toolTab_.TabIndex = 1;
            this.toolTab_.Text = "_toolTab";
            this.toolTab_.ThemesEnabled = false;
            // 
            // toolsTaskBarPanel_
            // 
            this.toolsTaskBarPanel_.Controls.Add(this.removableMediaTaskBox_);
            this.toolsTaskBarPanel_.Controls.Add(this.quarantineLinkBox_);
            this.toolsTaskBarPanel_.Controls.Add(this.languageTaskBox_);
            this.toolsTaskBarPanel_.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolsTaskBarPanel_.HorizontalPadding = 5;
            this.toolsTaskBarPanel_.Location = new System.Drawing.Point(0, 0);
            this.toolsTaskBarPanel_.MinimumSize = new System.Drawing.Size(0, 0);
            this.toolsTaskBarPanel_.Name = "toolsTaskBarPanel_";
            this.toolsTaskBarPanel_.Padding = new System.Windows.Forms.Padding(10);
            this.toolsTaskBarPanel_.Size = new System.Drawing.Size(493, 408);
            this.toolsTaskBarPanel_.TabIndex = 0;
            this.toolsTaskBarPanel_.VerticalPadding = 5;
            // 
            // removableMediaTaskBox_
            // 
            this.removableMediaTaskBox_.AnimationDelay = 0;
            this.removableMediaTaskBox_.AnimationPositionsCount = 1;
            this.removableMediaTaskBox_.Controls.Add(this.removableMediaPnl_);
            this.removableMediaTaskBox_.HeaderBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(223)))), ((int)(((byte)(170)))));
            this.removableMediaTaskBox_.HeaderForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(77)))), ((int)(((byte)(143)))));
            this.removableMediaTaskBox_.HeaderImageIndex = -1;
            this.removableMediaTaskBox_.HitTaskBoxArea = false;
            this.removableMediaTaskBox_.ItemBackColor = System.Drawing.Color.Transparent;
            this.removableMediaTaskBox_.Location = new System.Drawing.Point(10, 10);
            this.removableMediaTaskBox_.Name = "removableMediaTaskBox_";
            this.removableMediaTaskBox_.PreferredChildPanelHeight = 70;
            this.removableMediaTaskBox_.ShowCollapseButton = false;
            this.removableMediaTaskBox_.Size = new System.Drawing.Size(473, 98);
            this.removableMediaTaskBox_.TabIndex = 2;
            this.removableMediaTaskBox_.Text = "_removableMediaTaskBox";
            // 
            // removableMediaPnl_
            // 
            this.removableMediaPnl_.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.removableMediaPnl_.Controls.Add(this.PHPanel_);
            this.removableMediaPnl_.Controls.Add(this.myComputerLinkedLbl_);
            this.removableMediaPnl_.Controls.Add(this.removableMedialbl_);
            this.removableMediaPnl_.Location = new System.Drawing.Point(2, 26);
            this.removableMediaPnl_.Name = "removableMediaPnl_";
            this.removableMediaPnl_.Size = new System.Drawing.Size(469, 70);
            this.removableMediaPnl_.TabIndex = 0;
            // 
            // PHPanel_
            // 
            this.removableMediaPnlGridBagLayout_.SetConstraints(this.PHPanel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0D, 1D, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.PHPanel_.Location = new System.Drawing.Point(0, 0);
            this.PHPanel_.Name = "PHPanel_";
            this.PHPanel_.Size = new System.Drawing.Size(0, 0);
            this.PHPanel_.TabIndex = 2;
            // 
            // myComputerLinkedLbl_
            // 
            this.myComputerLinkedLbl_.AutoSize = true;
            this.removableMediaPnlGridBagLayout_.SetConstraints(this.myComputerLinkedLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 0, 0), 0, 0, false));
            this.myComputerLinkedLbl_.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline);
            this.myComputerLinkedLbl_.ForeColor = System.Drawing.Color.Blue;
            this.myComputerLinkedLbl_.Location = new System.Drawing.Point(5, 49);
            this.myComputerLinkedLbl_.Name = "myComputerLinkedLbl_";
            this.myComputerLinkedLbl_.Size = new System.Drawing.Size(117, 13);
            this.myComputerLinkedLbl_.TabIndex = 1;
            this.myComputerLinkedLbl_.Text = "_myComputerLinkedLbl";
            this.myComputerLinkedLbl_.Click += new System.EventHandler(this.myComputerLinkedLbl_Click_);
            // 
            // removableMedialbl_
            // 
            this.removableMediaPnlGridBagLayout_.SetConstraints(this.removableMedialbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.removableMedialbl_.Location = new System.Drawing.Point(5, 4);
            this.removableMediaPnlGridBagLayout_.SetMinimumSize(this.removableMedialbl_, new System.Drawing.Size(256, 40));
            this.removableMedialbl_.Name = "removableMedialbl_";
            this.removableMediaPnlGridBagLayout_.SetPreferredSize(this.removableMedialbl_, new System.Drawing.Size(256, 40));
            this.removableMedialbl_.Size = new System.Drawing.Size(455, 14);
            this.removableMedialbl_.TabIndex = 0;
            // 
            // quarantineLinkBox_
            // 
            this.quarantineLinkBox_.AnimationDelay = 0;
            this.quarantineLinkBox_.AnimationPositionsCount = 1;
            this.quarantineLinkBox_.Controls.Add(this.quarantineInnerPanel_);
            this.quarantineLinkBox_.HeaderBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(223)))), ((int)(((byte)(170)))));
            this.quarantineLinkBox_.HeaderForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(77)))), ((int)(((byte)(143)))));
            this.quarantineLinkBox_.HeaderImageIndex = -1;
            this.quarantineLinkBox_.HitTaskBoxArea = false;
            this.quarantineLinkBox_.ItemBackColor = System.Drawing.Color.Transparent;
            this.quarantineLinkBox_.Location = new System.Drawing.Point(10, 113);
            this.quarantineLinkBox_.Name = "quarantineLinkBox_";
            this.quarantineLinkBox_.PreferredChildPanelHeight = 70;
            this.quarantineLinkBox_.ShowCollapseButton = false;
            this.quarantineLinkBox_.Size = new System.Drawing.Size(473, 98);
            this.quarantineLinkBox_.TabIndex = 4;
            this.quarantineLinkBox_.Text = "quarantineBoxText";
            // 
            // quarantineInnerPanel_
            // 
            this.quarantineInnerPanel_.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.quarantineInnerPanel_.Controls.Add(this.quarantineSpacePanel_);
            this.quarantineInnerPanel_.Controls.Add(this.quarantineLink_);
            this.quarantineInnerPanel_.Controls.Add(this.quarantineTextLabel_);
            this.quarantineInnerPanel_.Location = new System.Drawing.Point(2, 26);
            this.quarantineInnerPanel_.Name = "quarantineInnerPanel_";
            this.quarantineInnerPanel_.Size = new System.Drawing.Size(469, 70);
            this.quarantineInnerPanel_.TabIndex = 0;
            // 
            // quarantineSpacePanel_
            // 
            this.quarantineSpacePanel_.Location = new System.Drawing.Point(0, 0);
            this.quarantineSpacePanel_.Name = "quarantineSpacePanel_";
            this.quarantineSpacePanel_.Size = new System.Drawing.Size(0, 0);
            this.quarantineSpacePanel_.TabIndex = 2;
            // 
            // quarantineLink_
            // 
            this.quarantineLink_.AutoSize = true;
            this.quarantineLink_.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline);
            this.quarantineLink_.ForeColor = System.Drawing.Color.Blue;
            this.quarantineLink_.Location = new System.Drawing.Point(5, 49);
            this.quarantineLink_.Name = "quarantineLink_";
            this.quarantineLink_.Size = new System.Drawing.Size(98, 13);
            this.quarantineLink_.TabIndex = 1;
            this.quarantineLink_.Text = "quarantineLinkText";
            this.quarantineLink_.Click += new System.EventHandler(this.QuarantineLinkClick_);
            // 
            // quarantineTextLabel_
            // 
            this.quarantineTextLabel_.Location = new System.Drawing.Point(5, 4);
            this.quarantineTextLabel_.Name = "quarantineTextLabel_";
            this.quarantineTextLabel_.Size = new System.Drawing.Size(455, 14);
            this.quarantineTextLabel_.TabIndex = 0;
            // 
            // languageTaskBox_
            // 
            this.languageTaskBox_.AnimationDelay = 0;
            this.languageTaskBox_.AnimationPositionsCount = 1;
            this.languageTaskBox_.Controls.Add(this.languagePnl_);
            this.languageTaskBox_.HeaderBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(223)))), ((int)(((byte)(170)))));
            this.languageTaskBox_.HeaderForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(77)))), ((int)(((byte)(143)))));
            this.languageTaskBox_.HeaderImageIndex = -1;
            this.languageTaskBox_.HitTaskBoxArea = false;
            this.languageTaskBox_.ItemBackColor = System.Drawing.Color.Transparent;
            this.languageTaskBox_.Location = new System.Drawing.Point(10, 216);
            this.languageTaskBox_.Name = "languageTaskBox_";
            this.languageTaskBox_.PreferredChildPanelHeight = 50;
            this.languageTaskBox_.ShowCollapseButton = false;
            this.languageTaskBox_.Size = new System.Drawing.Size(473, 78);
            this.languageTaskBox_.TabIndex = 3;
            this.languageTaskBox_.Text = "_languageTaskBox";
            // 
            // languagePnl_
            // 
            this.languagePnl_.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.languagePnl_.Controls.Add(this.languageComboBox_);
            this.languagePnl_.Controls.Add(this.languagelbl_);
            this.languagePnl_.Location = new System.Drawing.Point(2, 26);
            this.languagePnl_.Name = "languagePnl_";
            this.languagePnl_.Size = new System.Drawing.Size(469, 50);
            this.languagePnl_.TabIndex = 0;
            // 
            // languageComboBox_
            // 
            this.languageComboBox_.AllowFreeText = false;
            this.languageComboBox_.AutoSize = true;
            this.languageComboBox_.AutosizeColumn = 0;
            this.languagePnlGridBagLayout_.SetConstraints(this.languageComboBox_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.languageComboBox_.Controls.Add(this.dropDownButton1);
            this.languageComboBox_.DisplayFormat = "%Column1%";
            this.languageComboBox_.DropDownButton = this.dropDownButton1;
            this.languageComboBox_.DropDownControl.TabIndex = 0;
            this.languageComboBox_.DropDownResizable = false;
            this.languageComboBox_.Location = new System.Drawing.Point(244, 13);
            this.languageComboBox_.Name = "languageComboBox_";
            this.languageComboBox_.Size = new System.Drawing.Size(216, 20);
            this.languageComboBox_.TabIndex = 1;
            this.languageComboBox_.TextBoxArea.HideCaret = true;
            this.languageComboBox_.TextBoxArea.Name = "";
            this.languageComboBox_.TextBoxArea.ReadOnly = true;
            this.languageComboBox_.TextBoxArea.TabIndex = 0;
            this.languageComboBox_.SelectedItemChanged += new System.EventHandler(this.languageComboBox_SelectedItemChanged_);
            // 
            // dropDownButton1
            // 
            this.dropDownButton1.BackColor = System.Drawing.SystemColors.Control;
            this.dropDownButton1.ButtonType = new Xceed.Editors.ButtonType(Xceed.Editors.ButtonBackgroundImageType.Office2007, Xceed.Editors.ButtonImageType.Office2007ComboButtonDown);
            this.dropDownButton1.CanSelect = false;
            this.dropDownButton1.CausesValidation = false;
            this.dropDownButton1.Dock = System.Windows.Forms.DockStyle.Right;
            this.dropDownButton1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.dropDownButton1.Location = new System.Drawing.Point(197, 0);
            this.dropDownButton1.Name = "dropDownButton1";
            this.dropDownButton1.Size = new System.Drawing.Size(17, 18);
            this.dropDownButton1.TabIndex = 1;
            // 
            // languagelbl_
            // 
            this.languagelbl_.AutoSize = true;
            this.languagePnlGridBagLayout_.SetConstraints(this.languagelbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1D, 1D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.languagelbl_.Location = new System.Drawing.Point(5, 16);
            this.languagelbl_.Name = "languagelbl_";
            this.languagelbl_.Size = new System.Drawing.Size(67, 13);
            this.languagelbl_.TabIndex = 0;
            this.languagelbl_.Text = "_languagelbl";
            // 
            // administrationTab_
            // 
            this.administrationTab_.BackColor = System.Drawing.Color.White;
            this.administrationTab_.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.administrationTab_.Controls.Add(this.xpTaskBar1);
            this.administrationTab_.Location = new System.Drawing.Point(2, 34);
            this.administrationTab_.Name = "administrationTab_";
            this.administrationTab_.Size = new System.Drawing.Size(497, 412);
            this.administrationTab_.TabIndex = 3;
            this.administrationTab_.Text = "_administrationTab";
            this.administrationTab_.ThemesEnabled = false;
            // 
            // xpTaskBar1
            // 
            this.xpTaskBar1.Controls.Add(this.adminModeTaskBox_);
            this.xpTaskBar1.Controls.Add(this.adminStatusTaskBox_);
            this.xpTaskBar1.Controls.Add(this.ahklTaskBox_);
            this.xpTaskBar1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xpTaskBar1.HorizontalPadding = 5;
            this.xpTaskBar1.Location = new System.Drawing.Point(0, 0);
            this.xpTaskBar1.MinimumSize = new System.Drawing.Size(0, 0);
            this.xpTaskBar1.Name = "xpTaskBar1";
            this.xpTaskBar1.Padding = new System.Windows.Forms.Padding(10);
            this.xpTaskBar1.Size = new System.Drawing.Size(493, 408);
            this.xpTaskBar1.TabIndex = 1;
            this.xpTaskBar1.VerticalPadding = 5;
            // 
            // adminModeTaskBox_
            // 
            this.adminModeTaskBox_.AnimationDelay = 0;
            this.adminModeTaskBox_.AnimationPositionsCount = 1;
            this.adminModeTaskBox_.Controls.Add(this.adminModePnl_);
            this.adminModeTaskBox_.HeaderBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(223)))), ((int)(((byte)(170)))));
            this.adminModeTaskBox_.HeaderForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(77)))), ((int)(((byte)(143)))));
            this.adminModeTaskBox_.HeaderImageIndex = -1;
            this.adminModeTaskBox_.HitTaskBoxArea = false;
            this.adminModeTaskBox_.ItemBackColor = System.Drawing.Color.Transparent;
            this.adminModeTaskBox_.Location = new System.Drawing.Point(10, 10);
            this.adminModeTaskBox_.Name = "adminModeTaskBox_";
            this.adminModeTaskBox_.PreferredChildPanelHeight = 60;
            this.adminModeTaskBox_.ShowCollapseButton = false;
            this.adminModeTaskBox_.Size = new System.Drawing.Size(473, 88);
            this.adminModeTaskBox_.TabIndex = 2;
            this.adminModeTaskBox_.Text = "_adminModeTaskBox";
            // 
            // adminModePnl_
            // 
            this.adminModePnl_.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.adminModePnl_.Controls.Add(this.panel1);
            this.adminModePnl_.Controls.Add(this.adminBtn_);
            this.adminModePnl_.Controls.Add(this.pwdTxtbox_);
            this.adminModePnl_.Controls.Add(this.adminPwdLbl_);
            this.adminModePnl_.Controls.Add(this.adminModeTopLbl_);
            this.adminModePnl_.Location = new System.Drawing.Point(2, 26);
            this.adminModePnl_.Name = "adminModePnl_";
            this.adminModePnl_.Size = new System.Drawing.Size(469, 60);
            this.adminModePnl_.TabIndex = 0;
            // 
            // panel1
            // 
            this.adminModeGridBagLayout_.SetConstraints(this.panel1, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0D, 1D, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(0, 0);
            this.panel1.TabIndex = 4;
            // 
            // adminBtn_
            // 
            this.adminBtn_.AutoSize = true;
            this.adminModeGridBagLayout_.SetConstraints(this.adminBtn_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 1, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.adminBtn_.Enabled = false;
            this.adminBtn_.HGap = 15;
            this.adminBtn_.Location = new System.Drawing.Point(369, 28);
            this.adminBtn_.Name = "adminBtn_";
            this.adminBtn_.Size = new System.Drawing.Size(91, 23);
            this.adminBtn_.TabIndex = 3;
            this.adminBtn_.Text = "_adminBtn";
            this.adminBtn_.UIStyle = Xceed.UI.UIStyle.Office2007;
            this.adminBtn_.Click += new System.EventHandler(this.adminBtn_Click_);
            // 
            // pwdTxtbox_
            // 
            this.adminModeGridBagLayout_.SetConstraints(this.pwdTxtbox_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(5, 0, 5, 0), 0, 0, false));
            this.pwdTxtbox_.Location = new System.Drawing.Point(86, 29);
            this.adminModeGridBagLayout_.SetMinimumSize(this.pwdTxtbox_, new System.Drawing.Size(286, 20));
            this.pwdTxtbox_.Name = "pwdTxtbox_";
            this.adminModeGridBagLayout_.SetPreferredSize(this.pwdTxtbox_, new System.Drawing.Size(286, 20));
            this.pwdTxtbox_.Size = new System.Drawing.Size(278, 20);
            this.pwdTxtbox_.TabIndex = 2;
            this.pwdTxtbox_.UseSystemPasswordChar = true;
            this.pwdTxtbox_.TextChanged += new System.EventHandler(this.pwdTxtbox_TextChanged_);
            // 
            // adminPwdLbl_
            // 
            this.adminPwdLbl_.AutoSize = true;
            this.adminModeGridBagLayout_.SetConstraints(this.adminPwdLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.adminPwdLbl_.Location = new System.Drawing.Point(5, 33);
            this.adminPwdLbl_.Name = "adminPwdLbl_";
            this.adminPwdLbl_.Size = new System.Drawing.Size(76, 13);
            this.adminPwdLbl_.TabIndex = 1;
            this.adminPwdLbl_.Text = "_adminPwdLbl";
            // 
            // adminModeTopLbl_
            // 
            this.adminModeTopLbl_.AutoSize = true;
            this.adminModeGridBagLayout_.SetConstraints(this.adminModeTopLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 3, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 10), 0, 0, false));
            this.adminModeTopLbl_.Location = new System.Drawing.Point(5, 5);
            this.adminModeTopLbl_.Name = "adminModeTopLbl_";
            this.adminModeTopLbl_.Size = new System.Drawing.Size(95, 13);
            this.adminModeTopLbl_.TabIndex = 0;
            this.adminModeTopLbl_.Text = "_aminModeTopLbl";
            // 
            // adminStatusTaskBox_
            // 
            this.adminStatusTaskBox_.AnimationDelay = 0;
            this.adminStatusTaskBox_.AnimationPositionsCount = 1;
            this.adminStatusTaskBox_.Controls.Add(this.adminStatusPnl_);
            this.adminStatusTaskBox_.HeaderBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(223)))), ((int)(((byte)(170)))));
            this.adminStatusTaskBox_.HeaderForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(77)))), ((int)(((byte)(143)))));
            this.adminStatusTaskBox_.HeaderImageIndex = -1;
            this.adminStatusTaskBox_.HitTaskBoxArea = false;
            this.adminStatusTaskBox_.ItemBackColor = System.Drawing.Color.Transparent;
            this.adminStatusTaskBox_.Location = new System.Drawing.Point(10, 103);
            this.adminStatusTaskBox_.Name = "adminStatusTaskBox_";
            this.adminStatusTaskBox_.PreferredChildPanelHeight = 70;
            this.adminStatusTaskBox_.ShowCollapseButton = false;
            this.adminStatusTaskBox_.Size = new System.Drawing.Size(473, 98);
            this.adminStatusTaskBox_.TabIndex = 3;
            this.adminStatusTaskBox_.Text = "_adminStatusTaskBox";
            this.adminStatusTaskBox_.VisibleChanged += new System.EventHandler(this.taskBox_VisibleChanged_);
            // 
            // adminStatusPnl_
            // 
            this.adminStatusPnl_.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.adminStatusPnl_.Controls.Add(this.adminStatusPlaceHolderPnl_);
            this.adminStatusPnl_.Controls.Add(this.adminSuspensionTimeLeftLblValue_);
            this.adminStatusPnl_.Controls.Add(this.adminProtectionStatusValue_);
            this.adminStatusPnl_.Controls.Add(this.adminSuspendBtn_);
            this.adminStatusPnl_.Controls.Add(this.adminProtectionStatusLbl_);
            this.adminStatusPnl_.Location = new System.Drawing.Point(2, 26);
            this.adminStatusPnl_.Name = "adminStatusPnl_";
            this.adminStatusPnl_.Size = new System.Drawing.Size(469, 70);
            this.adminStatusPnl_.TabIndex = 0;
            // 
            // adminStatusPlaceHolderPnl_
            // 
            this.adminStatusGridBagLayout_.SetConstraints(this.adminStatusPlaceHolderPnl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0D, 1D, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.adminStatusPlaceHolderPnl_.Location = new System.Drawing.Point(0, 0);
            this.adminStatusPlaceHolderPnl_.Name = "adminStatusPlaceHolderPnl_";
            this.adminStatusPlaceHolderPnl_.Size = new System.Drawing.Size(0, 0);
            this.adminStatusPlaceHolderPnl_.TabIndex = 5;
            this.adminStatusPlaceHolderPnl_.Visible = false;
            // 
            // adminSuspensionTimeLeftLblValue_
            // 
            this.adminSuspensionTimeLeftLblValue_.AutoSize = true;
            this.adminStatusGridBagLayout_.SetConstraints(this.adminSuspensionTimeLeftLblValue_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 3, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 5, 0), 0, 0, false));
            this.adminSuspensionTimeLeftLblValue_.Location = new System.Drawing.Point(5, 33);
            this.adminSuspensionTimeLeftLblValue_.Name = "adminSuspensionTimeLeftLblValue_";
            this.adminSuspensionTimeLeftLblValue_.Size = new System.Drawing.Size(178, 13);
            this.adminSuspensionTimeLeftLblValue_.TabIndex = 4;
            this.adminSuspensionTimeLeftLblValue_.Text = "_adminSuspensionTimeLeftLblValue";
            this.adminSuspensionTimeLeftLblValue_.Visible = false;
            // 
            // adminProtectionStatusValue_
            // 
            this.adminProtectionStatusValue_.AutoSize = true;
            this.adminStatusGridBagLayout_.SetConstraints(this.adminProtectionStatusValue_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 0), 0, 0, false));
            this.adminProtectionStatusValue_.Location = new System.Drawing.Point(204, 10);
            this.adminProtectionStatusValue_.Name = "adminProtectionStatusValue_";
            this.adminProtectionStatusValue_.Size = new System.Drawing.Size(53, 13);
            this.adminProtectionStatusValue_.TabIndex = 0;
            this.adminProtectionStatusValue_.Text = "Protected";
            // 
            // adminSuspendBtn_
            // 
            this.adminSuspendBtn_.AutoSize = true;
            this.adminStatusGridBagLayout_.SetConstraints(this.adminSuspendBtn_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.adminSuspendBtn_.Enabled = false;
            this.adminSuspendBtn_.HGap = 15;
            this.adminSuspendBtn_.Location = new System.Drawing.Point(323, 5);
            this.adminSuspendBtn_.Name = "adminSuspendBtn_";
            this.adminSuspendBtn_.Size = new System.Drawing.Size(137, 23);
            this.adminSuspendBtn_.TabIndex = 3;
            this.adminSuspendBtn_.Text = "_adminSuspendBtn";
            this.adminSuspendBtn_.UIStyle = Xceed.UI.UIStyle.Office2007;
            this.adminSuspendBtn_.Click += new System.EventHandler(this.adminSuspendBtn_Click_);
            // 
            // adminProtectionStatusLbl_
            // 
            this.adminProtectionStatusLbl_.AutoSize = true;
            this.adminStatusGridBagLayout_.SetConstraints(this.adminProtectionStatusLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 0), 0, 0, false));
            this.adminProtectionStatusLbl_.Location = new System.Drawing.Point(5, 10);
            this.adminProtectionStatusLbl_.Name = "adminProtectionStatusLbl_";
            this.adminProtectionStatusLbl_.Size = new System.Drawing.Size(133, 13);
            this.adminProtectionStatusLbl_.TabIndex = 0;
            this.adminProtectionStatusLbl_.Text = "_adminProtectionStatusLbl";
            // 
            // ahklTaskBox_
            // 
            this.ahklTaskBox_.AnimationDelay = 0;
            this.ahklTaskBox_.AnimationPositionsCount = 1;
            this.ahklTaskBox_.Controls.Add(this.ahklPnl_);
            this.ahklTaskBox_.HeaderBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(223)))), ((int)(((byte)(170)))));
            this.ahklTaskBox_.HeaderForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(77)))), ((int)(((byte)(143)))));
            this.ahklTaskBox_.HeaderImageIndex = -1;
            this.ahklTaskBox_.HitTaskBoxArea = false;
            this.ahklTaskBox_.ItemBackColor = System.Drawing.Color.Transparent;
            this.ahklTaskBox_.Location = new System.Drawing.Point(10, 206);
            this.ahklTaskBox_.Name = "ahklTaskBox_";
            this.ahklTaskBox_.PreferredChildPanelHeight = 50;
            this.ahklTaskBox_.ShowCollapseButton = false;
            this.ahklTaskBox_.Size = new System.Drawing.Size(473, 78);
            this.ahklTaskBox_.TabIndex = 4;
            this.ahklTaskBox_.Text = "_ahklTaskBox";
            // 
            // ahklPnl_
            // 
            this.ahklPnl_.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ahklPnl_.Controls.Add(this.ahklLbl_);
            this.ahklPnl_.Controls.Add(this.resetKeyLoggerBtn_);
            this.ahklPnl_.Location = new System.Drawing.Point(2, 26);
            this.ahklPnl_.Name = "ahklPnl_";
            this.ahklPnl_.Size = new System.Drawing.Size(469, 50);
            this.ahklPnl_.TabIndex = 0;
            // 
            // ahklLbl_
            // 
            this.ahklPnlGridBagLayout_.SetConstraints(this.ahklLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 0), 0, 0, false));
            this.ahklLbl_.Location = new System.Drawing.Point(5, 15);
            this.ahklPnlGridBagLayout_.SetMinimumSize(this.ahklLbl_, new System.Drawing.Size(256, 40));
            this.ahklLbl_.Name = "ahklLbl_";
            this.ahklPnlGridBagLayout_.SetPreferredSize(this.ahklLbl_, new System.Drawing.Size(256, 40));
            this.ahklLbl_.Size = new System.Drawing.Size(308, 14);
            this.ahklLbl_.TabIndex = 0;
            // 
            // resetKeyLoggerBtn_
            // 
            this.resetKeyLoggerBtn_.AutoSize = true;
            this.ahklPnlGridBagLayout_.SetConstraints(this.resetKeyLoggerBtn_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.resetKeyLoggerBtn_.Enabled = false;
            this.resetKeyLoggerBtn_.HGap = 15;
            this.resetKeyLoggerBtn_.Location = new System.Drawing.Point(318, 11);
            this.resetKeyLoggerBtn_.Name = "resetKeyLoggerBtn_";
            this.resetKeyLoggerBtn_.Size = new System.Drawing.Size(142, 23);
            this.resetKeyLoggerBtn_.TabIndex = 3;
            this.resetKeyLoggerBtn_.Text = "_resetKeyLoggerBtn";
            this.resetKeyLoggerBtn_.UIStyle = Xceed.UI.UIStyle.Office2007;
            this.resetKeyLoggerBtn_.Click += new System.EventHandler(this.resetKeyLoggerBtn_Click_);
            // 
            // aboutTab_
            // 
            this.aboutTab_.BackColor = System.Drawing.Color.White;
            this.aboutTab_.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.aboutTab_.Controls.Add(this.emailLinkLbl_);
            this.aboutTab_.Controls.Add(this.webLinkLbl_);
            this.aboutTab_.Controls.Add(this.aboutMainLbl_);
            this.aboutTab_.Controls.Add(this.emailLbl_);
            this.aboutTab_.Controls.Add(this.webSiteLbl_);
            this.aboutTab_.Controls.Add(this.phoneValueLbl_);
            this.aboutTab_.Controls.Add(this.phoneLbl_);
            this.aboutTab_.Controls.Add(this.aboutTopLbl_);
            this.aboutTab_.Location = new System.Drawing.Point(2, 34);
            this.aboutTab_.Name = "aboutTab_";
            this.aboutTab_.Size = new System.Drawing.Size(497, 412);
            this.aboutTab_.TabIndex = 2;
            this.aboutTab_.Text = "_aboutTab";
            this.aboutTab_.ThemesEnabled = false;
            // 
            // emailLinkLbl_
            // 
            this.emailLinkLbl_.AutoSize = true;
            this.aboutTabGridBagLayout_.SetConstraints(this.emailLinkLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 4, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 0, 0), 0, 0, false));
            this.emailLinkLbl_.Location = new System.Drawing.Point(95, 98);
            this.emailLinkLbl_.Name = "emailLinkLbl_";
            this.emailLinkLbl_.Size = new System.Drawing.Size(71, 13);
            this.emailLinkLbl_.TabIndex = 2;
            this.emailLinkLbl_.TabStop = true;
            this.emailLinkLbl_.Text = "_emailLinkLbl";
            this.emailLinkLbl_.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.emailLinkLbl_LinkClicked_);
            // 
            // webLinkLbl_
            // 
            this.webLinkLbl_.AutoSize = true;
            this.aboutTabGridBagLayout_.SetConstraints(this.webLinkLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 3, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 0, 0), 0, 0, false));
            this.webLinkLbl_.Location = new System.Drawing.Point(95, 80);
            this.webLinkLbl_.Name = "webLinkLbl_";
            this.webLinkLbl_.Size = new System.Drawing.Size(67, 13);
            this.webLinkLbl_.TabIndex = 2;
            this.webLinkLbl_.TabStop = true;
            this.webLinkLbl_.Text = "_webLinkLbl";
            this.webLinkLbl_.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.webLinkLbl_LinkClicked_);
            // 
            // aboutMainLbl_
            // 
            this.aboutTabGridBagLayout_.SetConstraints(this.aboutMainLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 2, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 10, 0, 0), 0, 0, false));
            this.aboutMainLbl_.Location = new System.Drawing.Point(25, 48);
            this.aboutTabGridBagLayout_.SetMinimumSize(this.aboutMainLbl_, new System.Drawing.Size(256, 40));
            this.aboutMainLbl_.Name = "aboutMainLbl_";
            this.aboutTabGridBagLayout_.SetPreferredSize(this.aboutMainLbl_, new System.Drawing.Size(256, 40));
            this.aboutMainLbl_.Size = new System.Drawing.Size(447, 14);
            this.aboutMainLbl_.TabIndex = 1;
            // 
            // emailLbl_
            // 
            this.emailLbl_.AutoSize = true;
            this.aboutTabGridBagLayout_.SetConstraints(this.emailLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 4, 1, 1, 0D, 1D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 5, 0), 0, 0, false));
            this.emailLbl_.Location = new System.Drawing.Point(25, 98);
            this.emailLbl_.Name = "emailLbl_";
            this.emailLbl_.Size = new System.Drawing.Size(51, 13);
            this.emailLbl_.TabIndex = 0;
            this.emailLbl_.Text = "_emailLbl";
            // 
            // webSiteLbl_
            // 
            this.webSiteLbl_.AutoSize = true;
            this.aboutTabGridBagLayout_.SetConstraints(this.webSiteLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 3, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 5, 0), 0, 0, false));
            this.webSiteLbl_.Location = new System.Drawing.Point(25, 80);
            this.webSiteLbl_.Name = "webSiteLbl_";
            this.webSiteLbl_.Size = new System.Drawing.Size(65, 13);
            this.webSiteLbl_.TabIndex = 0;
            this.webSiteLbl_.Text = "_webSiteLbl";
            // 
            // phoneValueLbl_
            // 
            this.phoneValueLbl_.AutoSize = true;
            this.aboutTabGridBagLayout_.SetConstraints(this.phoneValueLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 2, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.phoneValueLbl_.Location = new System.Drawing.Point(95, 62);
            this.phoneValueLbl_.Name = "phoneValueLbl_";
            this.phoneValueLbl_.Size = new System.Drawing.Size(84, 13);
            this.phoneValueLbl_.TabIndex = 0;
            this.phoneValueLbl_.Text = "_phoneValueLbl";
            // 
            // phoneLbl_
            // 
            this.phoneLbl_.AutoSize = true;
            this.aboutTabGridBagLayout_.SetConstraints(this.phoneLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 0), 0, 0, false));
            this.phoneLbl_.Location = new System.Drawing.Point(25, 62);
            this.phoneLbl_.Name = "phoneLbl_";
            this.phoneLbl_.Size = new System.Drawing.Size(57, 13);
            this.phoneLbl_.TabIndex = 0;
            this.phoneLbl_.Text = "_phoneLbl";
            // 
            // aboutTopLbl_
            // 
            this.aboutTopLbl_.AutoSize = true;
            this.aboutTabGridBagLayout_.SetConstraints(this.aboutTopLbl_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 2, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.BaselineLeft, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.aboutTopLbl_.Location = new System.Drawing.Point(25, 25);
            this.aboutTabGridBagLayout_.SetMinimumSize(this.aboutTopLbl_, new System.Drawing.Size(73, 13));
            this.aboutTopLbl_.Name = "aboutTopLbl_";
            this.aboutTabGridBagLayout_.SetPreferredSize(this.aboutTopLbl_, new System.Drawing.Size(73, 13));
            this.aboutTopLbl_.Size = new System.Drawing.Size(73, 13);
            this.aboutTopLbl_.TabIndex = 0;
            this.aboutTopLbl_.Text = "_aboutTopLbl";
            // 
            // bottomGridBagLayout_
            // 
            this.bottomGridBagLayout_.ContainerControl = this.bottomPanel_;
            // 
            // agentStatusGridBagLayout_
            // 
            this.agentStatusGridBagLayout_.BottomMargin = 5;
            this.agentStatusGridBagLayout_.ContainerControl = this.agentStatusPanel_;
            this.agentStatusGridBagLayout_.HorzFarMargin = 5;
            this.agentStatusGridBagLayout_.HorzNearMargin = 5;
            this.agentStatusGridBagLayout_.TopMargin = 5;
            // 
            // removableMediaPnlGridBagLayout_
            // 
            this.removableMediaPnlGridBagLayout_.BottomMargin = 5;
            this.removableMediaPnlGridBagLayout_.ContainerControl = this.removableMediaPnl_;
            this.removableMediaPnlGridBagLayout_.HorzFarMargin = 5;
            this.removableMediaPnlGridBagLayout_.HorzNearMargin = 5;
            this.removableMediaPnlGridBagLayout_.TopMargin = 5;
            // 
            // languagePnlGridBagLayout_
            // 
            this.languagePnlGridBagLayout_.BottomMargin = 5;
            this.languagePnlGridBagLayout_.ContainerControl = this.languagePnl_;
            this.languagePnlGridBagLayout_.HorzFarMargin = 5;
            this.languagePnlGridBagLayout_.HorzNearMargin = 5;
            this.languagePnlGridBagLayout_.TopMargin = 5;
            // 
            // aboutTabGridBagLayout_
            // 
            this.aboutTabGridBagLayout_.BottomMargin = 25;
            this.aboutTabGridBagLayout_.ContainerControl = this.aboutTab_;
            this.aboutTabGridBagLayout_.HorzFarMargin = 25;
            this.aboutTabGridBagLayout_.HorzNearMargin = 25;
            this.aboutTabGridBagLayout_.TopMargin = 25;
            // 
            // adminModeGridBagLayout_
            // 
            this.adminModeGridBagLayout_.BottomMargin = 5;
            this.adminModeGridBagLayout_.ContainerControl = this.adminModePnl_;
            this.adminModeGridBagLayout_.HorzFarMargin = 5;
            this.adminModeGridBagLayout_.HorzNearMargin = 5;
            this.adminModeGridBagLayout_.TopMargin = 5;
            // 
            // adminStatusGridBagLayout_
            // 
            this.adminStatusGridBagLayout_.BottomMargin = 5;
            this.adminStatusGridBagLayout_.ContainerControl = this.adminStatusPnl_;
            this.adminStatusGridBagLayout_.HorzFarMargin = 5;
            this.adminStatusGridBagLayout_.HorzNearMargin = 5;
            this.adminStatusGridBagLayout_.TopMargin = 5;
            // 
            // ahklPnlGridBagLayout_
            // 
            this.ahklPnlGridBagLayout_.BottomMargin = 5;
            this.ahklPnlGridBagLayout_.ContainerControl = this.ahklPnl_;
            this.ahklPnlGridBagLayout_.HorzFarMargin = 5;
            this.ahklPnlGridBagLayout_.HorzNearMargin = 5;
            this.ahklPnlGridBagLayout_.TopMargin = 5;
            // 
            // effectivePoliciesPnlGridBagLayout_
            // 
            this.effectivePoliciesPnlGridBagLayout_.BottomMargin = 5;
            this.effectivePoliciesPnlGridBagLayout_.ContainerControl = this.effectivePoliciesPnl_;
            this.effectivePoliciesPnlGridBagLayout_.HorzFarMargin = 5;
            this.effectivePoliciesPnlGridBagLayout_.HorzNearMargin = 5;
            this.effectivePoliciesPnlGridBagLayout_.TopMargin = 5;
            // 
            // policiesImageList_
            // 
            this.policiesImageList_.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("policiesImageList_.ImageStream")));
            this.policiesImageList_.TransparentColor = System.Drawing.Color.Transparent;
            this.policiesImageList_.Images.SetKeyName(0, "Inspector");
            this.policiesImageList_.Images.SetKeyName(1, "Protector");
            this.policiesImageList_.Images.SetKeyName(2, "Discovery");
            this.policiesImageList_.Images.SetKeyName(3, "Encryptor");
            this.policiesImageList_.Images.SetKeyName(4, "Settings");
            this.policiesImageList_.Images.SetKeyName(5, "Mobile");
            // 
            // encryptionTaskBarPanelLayout_
            // 
            this.encryptionTaskBarPanelLayout_.BottomMargin = 5;
            this.encryptionTaskBarPanelLayout_.ContainerControl = this.encryptionTaskBarPanel_;
            this.encryptionTaskBarPanelLayout_.HorzFarMargin = 5;
            this.encryptionTaskBarPanelLayout_.HorzNearMargin = 5;
            this.encryptionTaskBarPanelLayout_.TopMargin = 5;
            // 
            // AgentOptionForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImage = Agent.UI.Properties.Resources.LargeLogo;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(521, 576);
            this.Controls.Add(this.titleLabel_);
            this.Controls.Add(this.mainTabControl_);
            this.Controls.Add(this.bottomPanel_);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AgentOptionForm";
            this.Text = "AgentSettingsForm";
            this.Load += new System.EventHandler(this.AgentOptionForm_Load);
            this.Layout += new System.Windows.Forms.LayoutEventHandler(this.AgentOptionForm_Layout);
            ((System.ComponentModel.ISupportInitialize)(this.mainGridBagLayout_)).EndInit();
            this.bottomPanel_.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mainTabControl_)).EndInit();
            this.mainTabControl_.ResumeLayout(false);
            this.generalTab_.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.generalTaskBarPanel_)).EndInit();
            this.generalTaskBarPanel_.ResumeLayout(false);
            this.agentStatusTaskBox_.ResumeLayout(false);
            this.agentStatusPanel_.ResumeLayout(false);
            this.agentStatusPanel_.PerformLayout();
            this.effectivePoliciesTaskBarBox_.ResumeLayout(false);
            this.encryptionTaskBarBox_.ResumeLayout(false);
            this.encryptionTaskBarPanel_.ResumeLayout(false);
            this.encryptionTaskBarPanel_.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxEncryptionStatus_)).EndInit();
            this.toolTab_.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.toolsTaskBarPanel_)).EndInit();
            this.toolsTaskBarPanel_.ResumeLayout(false);
            this.removableMediaTaskBox_.ResumeLayout(false);
            this.removableMediaPnl_.ResumeLayout(false);
            this.removableMediaPnl_.PerformLayout();
            this.quarantineLinkBox_.ResumeLayout(false);
            this.quarantineInnerPanel_.ResumeLayout(false);
            this.quarantineInnerPanel_.PerformLayout();
            this.languageTaskBox_.ResumeLayout(false);
            this.languagePnl_.ResumeLayout(false);
            this.languagePnl_.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.languageComboBox_.DropDownControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.languageComboBox_)).EndInit();
            this.languageComboBox_.ResumeLayout(false);
            this.administrationTab_.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.xpTaskBar1)).EndInit();
            this.xpTaskBar1.ResumeLayout(false);
            this.adminModeTaskBox_.ResumeLayout(false);
            this.adminModePnl_.ResumeLayout(false);
            this.adminModePnl_.PerformLayout();
            this.adminStatusTaskBox_.ResumeLayout(false);
            this.adminStatusPnl_.ResumeLayout(false);
            this.adminStatusPnl_.PerformLayout();
            this.ahklTaskBox_.ResumeLayout(false);
            this.ahklPnl_.ResumeLayout(false);
            this.aboutTab_.ResumeLayout(false);
            this.aboutTab_.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bottomGridBagLayout_)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.agentStatusGridBagLayout_)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.removableMediaPnlGridBagLayout_)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.languagePnlGridBagLayout_)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.aboutTabGridBagLayout_)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.adminModeGridBagLayout_)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.adminStatusGridBagLayout_)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ahklPnlGridBagLayout_)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.effectivePoliciesPnlGridBagLayout_)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.encryptionTaskBarPanelLayout_)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }

}
