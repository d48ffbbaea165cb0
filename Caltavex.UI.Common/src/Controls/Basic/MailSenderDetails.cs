/*
 * Runs a modal dialog that edits SMTP sender settings and returns them as a MailSender. The
 * constructor loads a sender into the text boxes, applies localized captions and sets which
 * controls are enabled. Each text or checkbox change recomputes those enabled states. Validate and
 * OK rebuild the sender from the fields, check that the password matches its confirmation, then
 * let the OnValidate subscriber test it. Callers read Sender once the dialog has closed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using Xceed.Editors;
using Syncfusion.Windows.Forms.Tools;
using Caltavex.Common.Mail;
using Caltavex.Utils.Resources;
using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Utils;

namespace Caltavex.UI.Common.Controls.Basic
{
	public class MailSenderDetails : System.Windows.Forms.Form
	{
		/// <summary>
		/// Values are resource keys, not display text; they are looked up through LocalizationUtils
		/// with the supplied ResourceManager.
		/// </summary>
		private abstract class Strings
		{
			public const string MailSenderDetailsTitle							= "MailSenderDetailsTitle";
			public const string MailSenderDetailsFrom							= "MailSenderDetailsFrom";
			public const string MailSenderDetailsServerName						= "MailSenderDetailsServerName";
			public const string MailSenderDetailsServerPort						= "MailSenderDetailsServerPort";
			public const string MailSenderDetailsAuthenticated					= "MailSenderDetailsAuthenticated";
			public const string MailSenderDetailsUserName						= "MailSenderDetailsUserName";
			public const string MailSenderDetailsUserPassword						= "MailSenderDetailsUserPassword";
			public const string MailSenderDetailsConfirm							= "MailSenderDetailsConfirm";
			public const string MailSenderDetailsValidate						= "MailSenderDetailsValidate";
			public const string MailSenderDetailsOK								= "MailSenderDetailsOK";
			public const string MailSenderDetailsCancel							= "MailSenderDetailsCancel";
			public const string MailSenderDetailsWrongConfirmationText				= "MailSenderDetailsWrongConfirmationText";
			public const string MailSenderDetailsWrongConfirmationTitle			= "MailSenderDetailsWrongConfirmationTitle";
            public const string MailSenderDetails_SaveConfirmation             = "MailSenderDetails_SaveConfirmation";
            public const string MailSenderDetails_SaveConfirmation_Caption      = "MailSenderDetails_SaveConfirmation_Caption";
		}
        private const string OLH_INDEX = "534";

		/// <summary>
		/// Passed as text to GetSender; tbPort's "99999" mask limits the port to at most five
		/// digits.
		/// </summary>
		public const int DefaultSmtpPort									= 25;

		/// <summary>
		/// Starts from a blank sender with port 25 and no authentication, and unlocks the From box,
		/// which InitializeComponent makes read-only; when an existing sender is edited, From stays
		/// read-only.
		/// </summary>
		public MailSenderDetails( ResourceManager resourceManager )
			: this( MailSender.GetSender( string.Empty, string.Empty, DefaultSmtpPort.ToString(), false ), resourceManager )
		{
			tbFrom.TextBoxArea.ReadOnly			= false;
		}

		/// <summary>
		/// InitializeComponent must run before _Init because _Init writes into the controls, and
		/// _resourceManager must be set before it because _SetLocalizedText reads it.
		/// </summary>
		public MailSenderDetails( MailSender sender, ResourceManager resourceManager )
		{
			InitializeComponent();

			Font								= LocalizationUtils.NormalFont;

			_resourceManager					= resourceManager;
			_sender								= sender;
			
			_Init();

			this.ShowInTaskbar = false;
		}

		/// <summary>
		/// With several subscribers, a multicast invocation returns only the last handler's result.
		/// </summary>
		public delegate bool ValidateMailSenderDetails( MailSenderDetails sender );
		public event ValidateMailSenderDetails OnValidate;

		/// <summary>
		/// After Validate or OK this is a new object built from the fields, not the instance passed
		/// to the constructor.
		/// </summary>
		public MailSender Sender
		{
			get
			{
				return _sender;
			}
		}

		private void _Init()
		{
			Icon								= ControlUtils.CompanyIcon;

			tbFrom.TextBoxArea.Text				= _sender.From;
			tbServerName.TextBoxArea.Text		= _sender.SmtpServer;
			tbPort.TextBoxArea.Text				= _sender.SmtpServerPort;
			tbUserName.TextBoxArea.Text			= _sender.UserName;
			tbPassword.TextBoxArea.Text			= _sender.UserPassword;
			// Seeding the confirmation with the stored password lets an unchanged sender pass
			// _ValidatePassword.
			tbConfirm.TextBoxArea.Text			= _sender.UserPassword;
			chkAuthenticate.CheckState			= _sender.Authenticate ? CheckState.Checked : CheckState.Unchecked;

			_SetLocalizedText();

			_UpdateControlsStates();

			// Both buttons get the wider of the two widths: with the designer sizes, OK 50 and
			// Cancel 72, both end up 72. AutoSize is turned off first so that the assigned widths
			// stay in place.
			int maxWidth = Math.Max		(
											btnCancel.Width,
											btnOk.Width
										);

			// Ensure that the buttons have the same size
			btnCancel.AutoSize = false;
			btnOk.AutoSize = false;
			btnOk.Width = maxWidth;
			btnCancel.Width = maxWidth;
            btnHelp.HelpTopic = HelpTopics.CommonControls.AlertDestinationReposAddMailSender;
		}

		private void _SetLocalizedText()
		{
			Text				= LocalizationUtils.GetString( _resourceManager, Strings.MailSenderDetailsTitle );
			lblFrom.Text		= LocalizationUtils.GetString( _resourceManager, Strings.MailSenderDetailsFrom );
			lblServerName.Text	= LocalizationUtils.GetString( _resourceManager, Strings.MailSenderDetailsServerName );
			lblPort.Text		= LocalizationUtils.GetString( _resourceManager, Strings.MailSenderDetailsServerPort );
			chkAuthenticate.Text= LocalizationUtils.GetString( _resourceManager, Strings.MailSenderDetailsAuthenticated );
			lblUserName.Text	= LocalizationUtils.GetString( _resourceManager, Strings.MailSenderDetailsUserName );
			lblPassword.Text	= LocalizationUtils.GetString( _resourceManager, Strings.MailSenderDetailsUserPassword );
			lblConfirm.Text		= LocalizationUtils.GetString( _resourceManager, Strings.MailSenderDetailsConfirm );
			btnValidate.Text	= LocalizationUtils.GetString( _resourceManager, Strings.MailSenderDetailsValidate );
			btnOk.Text			= LocalizationUtils.GetString( _resourceManager, Strings.MailSenderDetailsOK );
			btnCancel.Text		= LocalizationUtils.GetString( _resourceManager, Strings.MailSenderDetailsCancel );
		}

		private void _ToggleControlsStates( bool enable )
		{
			tbUserName.Enabled	= enable;
			tbPassword.Enabled	= enable;
			tbConfirm.Enabled	= enable;
			lblUserName.Enabled	= enable;
			lblPassword.Enabled	= enable;
			lblConfirm.Enabled	= enable;
		}

		/// <summary>
		/// The port goes to GetSender as text. User name and password are copied only when
		/// authentication is checked; otherwise they stay as GetSender left them.
		/// </summary>
		private void _CommitSender()
		{
			_sender				= MailSender.GetSender( tbFrom.TextBoxArea.Text, tbServerName.TextBoxArea.Text, tbPort.TextBoxArea.Text, chkAuthenticate.CheckState == CheckState.Checked );
			
			if( _sender.Authenticate )
			{
				_sender.UserName		= tbUserName.TextBoxArea.Text;
				_sender.UserPassword	= tbPassword.TextBoxArea.Text;
			}
		}

		#region Designer
        #region Constructor / Dispose
        private System.ComponentModel.IContainer components;

        private GridBagLayout layoutManager;
        private LayoutPanel pnlProperties;
        private LayoutLabel lblFrom;
        private LayoutLabel lblServerName;
        private LayoutLabel lblPort;
        private LayoutPanel pnlBottomSpace;
        private HelpButton btnHelp;
        private LayoutXPButton btnOk;
        private LayoutXPButton btnCancel;
        private LayoutPanel pnlSpace;
        private LayoutPanel pnlCenterSpace;
        private GridBagLayout propertiesLayout;
        private LayoutCheckBox chkAuthenticate;
        private LayoutLabel lblUserName;
        private LayoutLabel lblPassword;
        private LayoutLabel lblConfirm;
        private LayoutXPButton btnValidate;
        private WinTextBox tbFrom;
        private WinTextBox tbServerName;
        private WinTextBox tbPort;
        private WinTextBox tbUserName;
        private WinTextBox tbPassword;
        private WinTextBox tbConfirm;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		
		#endregion

        #region InitializeComponent

        /// <summary>
        /// layoutManager lays out the form in three rows: properties, a spacer, then the buttons
        /// (help in column 0, Validate 1, a spacer 2, OK 3, Cancel 4). propertiesLayout places the
        /// labels in column 0 and the boxes in column 1 of pnlProperties. Rows 0-2 hold From,
        /// server and port, row 3 a stretching spacer, row 4 the checkbox and rows 5-7 the
        /// credentials. Each TextChanged and the CheckStateChanged handler lead to
        /// _UpdateControlsStates.
        /// </summary>
        private void InitializeComponent()
		{
			this.components						= new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( MailSenderDetails ) );

			// I hate the designer
			// for some reason the Designer changes the row for lblConfirm to 6 
			// and the one for btnValidate to 5 and etc.. when i add a panel 
			// to the first line
			//
			// so i'm using a new hand crafted GridBagLayout ....
			this.layoutManager					= new GridBagLayout( this.components );
			this.pnlProperties					= new LayoutPanel();
			this.tbConfirm						= new WinTextBox();
			this.tbPassword						= new WinTextBox();
			this.tbUserName						= new WinTextBox();
			this.tbPort							= new WinTextBox();
			this.tbServerName					= new WinTextBox();
			this.tbFrom							= new WinTextBox();
			this.lblConfirm						= new LayoutLabel();
			this.lblPassword					= new LayoutLabel();
			this.lblUserName					= new LayoutLabel();
			this.chkAuthenticate				= new LayoutCheckBox();
			this.pnlSpace						= new LayoutPanel();
			this.lblPort						= new LayoutLabel();
			this.lblServerName					= new LayoutLabel();
			this.lblFrom						= new LayoutLabel();
			this.pnlCenterSpace					= new LayoutPanel();
			this.pnlBottomSpace					= new LayoutPanel();
			this.btnHelp						= new HelpButton();
			this.btnOk							= new LayoutXPButton();
			this.btnCancel						= new LayoutXPButton();
			this.btnValidate					= new LayoutXPButton();
			this.propertiesLayout				= new GridBagLayout( this.components );
			((System.ComponentModel.ISupportInitialize)(this.layoutManager)).BeginInit();
			this.pnlProperties.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.tbConfirm)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tbPassword)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tbUserName)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tbPort)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tbServerName)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tbFrom)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.propertiesLayout)).BeginInit();
			this.SuspendLayout();

            //
			// layoutManager
			//
			this.layoutManager.ContainerControl = this;
			this.layoutManager.SetConstraints( this.pnlProperties, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 5, 1, 1F, 1F, Syncfusion.Windows.Forms.Tools.AnchorTypes.Top, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.pnlProperties.Controls.Add( this.tbConfirm );
			this.pnlProperties.Controls.Add( this.tbPassword );
			this.pnlProperties.Controls.Add( this.tbUserName );
			this.pnlProperties.Controls.Add( this.tbPort );
			this.pnlProperties.Controls.Add( this.tbServerName );
			this.pnlProperties.Controls.Add( this.tbFrom );
			this.pnlProperties.Controls.Add( this.lblConfirm );
			this.pnlProperties.Controls.Add( this.lblPassword );
			this.pnlProperties.Controls.Add( this.lblUserName );
			this.pnlProperties.Controls.Add( this.chkAuthenticate );
			this.pnlProperties.Controls.Add( this.pnlSpace );
			this.pnlProperties.Controls.Add( this.lblPort );
			this.pnlProperties.Controls.Add( this.lblServerName );
			this.pnlProperties.Controls.Add( this.lblFrom );
			this.pnlProperties.Location			= new System.Drawing.Point(0, 0);
			this.layoutManager.SetMinimumSize( this.pnlProperties, new System.Drawing.Size(376, 260));
			this.pnlProperties.Name				= "pnlProperties";
			this.layoutManager.SetPreferredSize( this.pnlProperties, new System.Drawing.Size(376, 260));
			this.pnlProperties.PreferredSize	= new System.Drawing.Size(376, 260);
			this.pnlProperties.Size				= new System.Drawing.Size(376, 260);
			this.pnlProperties.TabIndex			= 65;
			this.pnlProperties.UIStyle			= Xceed.UI.UIStyle.Office2003;
			// 
			// tbConfirm
			// 
			this.propertiesLayout.SetConstraints( this.tbConfirm, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 7, 1, 1, 1F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 15, 20), 0, 0, false));
			this.tbConfirm.DropDownButton		= null;
			this.tbConfirm.Enabled				= false;
			this.tbConfirm.Location				= new System.Drawing.Point(119, 220);
			this.propertiesLayout.SetMinimumSize( this.tbConfirm, new System.Drawing.Size(207, 20));
			this.tbConfirm.Name					= "tbConfirm";
			this.propertiesLayout.SetPreferredSize( this.tbConfirm, new System.Drawing.Size(207, 20));
			this.tbConfirm.Size					= new System.Drawing.Size(242, 20);
			this.tbConfirm.TabIndex				= 6;
			this.tbConfirm.TabStop				= true;
			this.tbConfirm.TextBoxArea.MaxLength= 16;
			this.tbConfirm.TextBoxArea.Name		= "";
			this.tbConfirm.TextBoxArea.PasswordChar		= '*';
			this.tbConfirm.TextBoxArea.TabIndex	= 6;
			this.tbConfirm.TextBoxArea.TabStop	= false;
			this.tbConfirm.TextBoxArea.TextChanged	+=	new EventHandler( this._TextBox_TextChanged );
			this.tbConfirm.UIStyle				= Xceed.UI.UIStyle.Office2003;
			// 
			// tbPassword
			// 
			this.propertiesLayout.SetConstraints( this.tbPassword, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 6, 1, 1, 1F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 15, 5), 0, 0, false));
			this.tbPassword.DropDownButton		= null;
			this.tbPassword.Enabled				= false;
			this.tbPassword.Location			= new System.Drawing.Point(119, 195);
			this.propertiesLayout.SetMinimumSize( this.tbPassword, new System.Drawing.Size(207, 20));
			this.tbPassword.Name				= "tbPassword";
			this.propertiesLayout.SetPreferredSize( this.tbPassword, new System.Drawing.Size(207, 20));
			this.tbPassword.Size				= new System.Drawing.Size(242, 20);
			this.tbPassword.TabIndex			= 5;
			this.tbPassword.TabStop				= true;
			this.tbPassword.TextBoxArea.MaxLength= 16;
			this.tbPassword.TextBoxArea.Name	= "";
			this.tbPassword.TextBoxArea.PasswordChar	= '*';
			this.tbPassword.TextBoxArea.TabIndex= 5;
			this.tbPassword.TextBoxArea.TabStop	= false;
			this.tbPassword.TextBoxArea.TextChanged	+=	new EventHandler( this._TextBox_TextChanged );
			this.tbPassword.UIStyle				= Xceed.UI.UIStyle.Office2003;
			// 
			// tbUserName
			// 
			this.propertiesLayout.SetConstraints( this.tbUserName, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 5, 1, 1, 1F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 15, 5), 0, 0, false));
			this.tbUserName.DropDownButton		= null;
			this.tbUserName.Enabled				= false;
			this.tbUserName.Location			= new System.Drawing.Point(119, 170);
			this.propertiesLayout.SetMinimumSize( this.tbUserName, new System.Drawing.Size(207, 20));
			this.tbUserName.Name				= "tbUserName";
			this.propertiesLayout.SetPreferredSize( this.tbUserName, new System.Drawing.Size(207, 20));
			this.tbUserName.Size				= new System.Drawing.Size(242, 20);
			this.tbUserName.TabIndex			= 4;
			this.tbUserName.TabStop				= true;
			this.tbUserName.TextBoxArea.MaxLength= 255;
			this.tbUserName.TextBoxArea.Name	= "";
			this.tbUserName.TextBoxArea.TabIndex= 4;
			this.tbUserName.TextBoxArea.TabStop	= false;
			this.tbUserName.TextBoxArea.TextChanged	+=	new EventHandler( this._TextBox_TextChanged );
			this.tbUserName.UIStyle				= Xceed.UI.UIStyle.Office2003;
			// 
			// tbPort
			// 
			this.propertiesLayout.SetConstraints( this.tbPort, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 2, 1, 1, 1F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 15, 0), 0, 0, false));
			this.tbPort.DropDownButton			= null;
			this.tbPort.Location				= new System.Drawing.Point(119, 80);
			this.propertiesLayout.SetMinimumSize( this.tbPort, new System.Drawing.Size(207, 20));
			this.tbPort.Name					= "tbPort";
			this.propertiesLayout.SetPreferredSize( this.tbPort, new System.Drawing.Size(207, 20));
			this.tbPort.Size					= new System.Drawing.Size(242, 20);
			this.tbPort.TabIndex				= 2;
			this.tbPort.TabStop					= true;
			this.tbPort.TextBoxArea.Mask		= "99999";
			this.tbPort.TextBoxArea.MaskPromptChar	= ' ';
			this.tbPort.TextBoxArea.MaxLength	= 255;
			this.tbPort.TextBoxArea.Name		= "";
			this.tbPort.TextBoxArea.TabIndex	= 2;
			this.tbPort.TextBoxArea.TabStop		= false;
			this.tbPort.TextBoxArea.TextChanged	+=	new EventHandler( this._TextBox_TextChanged );
			this.tbPort.UIStyle					= Xceed.UI.UIStyle.Office2003;
			// 
			// tbServerName
			// 
			this.propertiesLayout.SetConstraints( this.tbServerName, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 1F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 15, 0), 0, 0, false));
			this.tbServerName.DropDownButton	= null;
			this.tbServerName.Location			= new System.Drawing.Point(119, 55);
			this.propertiesLayout.SetMinimumSize( this.tbServerName, new System.Drawing.Size(207, 20));
			this.tbServerName.Name				= "tbServerName";
			this.propertiesLayout.SetPreferredSize( this.tbServerName, new System.Drawing.Size(207, 20));
			this.tbServerName.Size				= new System.Drawing.Size(242, 20);
			this.tbServerName.TabIndex			= 1;
			this.tbServerName.TabStop			= true;
			this.tbServerName.TextBoxArea.MaxLength	= 255;
			this.tbServerName.TextBoxArea.Name	= "";
			this.tbServerName.TextBoxArea.TabIndex	= 1;
			this.tbServerName.TextBoxArea.TabStop	= false;
			this.tbServerName.TextBoxArea.TextChanged	+=	new EventHandler( this._TextBox_TextChanged );
			this.tbServerName.UIStyle			= Xceed.UI.UIStyle.Office2003;
			// 
			// tbFrom
			// 
			this.propertiesLayout.SetConstraints( this.tbFrom, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 1F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.TopRight, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 30, 15, 0), 0, 0, false));
			this.tbFrom.DropDownButton			= null;
			this.tbFrom.Location				= new System.Drawing.Point(119, 30);
			this.propertiesLayout.SetMinimumSize( this.tbFrom, new System.Drawing.Size(207, 20));
			this.tbFrom.Name					= "tbFrom";
			this.propertiesLayout.SetPreferredSize( this.tbFrom, new System.Drawing.Size(207, 20));
			this.tbFrom.Size					= new System.Drawing.Size(242, 20);
			this.tbFrom.TabIndex				= 0;
			this.tbFrom.TabStop					= true;
			this.tbFrom.TextBoxArea.MaxLength	= 255;
			this.tbFrom.TextBoxArea.Name		= "";
			this.tbFrom.TextBoxArea.ReadOnly	= true;
			this.tbFrom.TextBoxArea.TabIndex	= 0;
			this.tbFrom.TextBoxArea.TabStop		= false;
			this.tbFrom.TextBoxArea.TextChanged += new EventHandler(this._TextBox_TextChanged);
			this.tbFrom.UIStyle					= Xceed.UI.UIStyle.Office2003;
			// 
			// lblConfirm
			//
			this.lblConfirm.AutoSize			= true;
			this.propertiesLayout.SetConstraints( this.lblConfirm, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 7, 1, 1, 0F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(25, 0, 0, 20), 0, 0, false));
			this.lblConfirm.Enabled				= false;
			this.lblConfirm.Location			= new System.Drawing.Point(25, 223);
			this.lblConfirm.Name				= "lblConfirm";
			this.lblConfirm.Size				= new System.Drawing.Size(94, 13);
			this.lblConfirm.TabIndex			= 72;
			this.lblConfirm.Text					= "Confirm Password:";
			// 
			// lblPassword
			//
			this.lblPassword.AutoSize			= true;
			this.propertiesLayout.SetConstraints( this.lblPassword, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 6, 1, 1, 0F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(25, 0, 0, 5), 0, 0, false));
			this.lblPassword.Enabled			= false;
			this.lblPassword.Location			= new System.Drawing.Point(25, 198);
			this.lblPassword.Name				= "lblPassword";
			this.lblPassword.Size				= new System.Drawing.Size(56, 13);
			this.lblPassword.TabIndex			= 71;
			this.lblPassword.Text				= "Password:";
			// 
			// lblUserName
			//
			this.lblUserName.AutoSize			= true;
			this.propertiesLayout.SetConstraints( this.lblUserName, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 5, 1, 1, 0F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(25, 0, 0, 5), 0, 0, false));
			this.lblUserName.Enabled			= false;
			this.lblUserName.Location			= new System.Drawing.Point(25, 173);
			this.lblUserName.Name				= "lblUserName";
			this.lblUserName.Size				= new System.Drawing.Size(63, 13);
			this.lblUserName.TabIndex			= 70;
			this.lblUserName.Text				= "User Name:";
			// 
			// chkAuthenticate
			//
			this.chkAuthenticate.Checked						= false;
			this.chkAuthenticate.CheckState						= System.Windows.Forms.CheckState.Unchecked;
			this.propertiesLayout.SetConstraints( this.chkAuthenticate,  new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 4, 2, 1, 0F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(15, 5, 0, 5), 0, 0, false));
			this.chkAuthenticate.HGap							= 6;
			this.chkAuthenticate.Location						= new System.Drawing.Point(15, 146);
			this.chkAuthenticate.Name							= "chkAuthenticate";
			this.chkAuthenticate.Size							= new System.Drawing.Size(160, 19);
			this.chkAuthenticate.TabIndex						= 3;
			this.chkAuthenticate.Text							= "Authentication Required:";
			this.chkAuthenticate.UIStyle						= Xceed.UI.UIStyle.Office2003;
			this.chkAuthenticate.CheckStateChanged += new System.EventHandler(this._ControlStateChanged);
			// 
			// pnlSpace
			//
			this.propertiesLayout.SetConstraints( this.pnlSpace, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 3, 2, 1, 0F, 1F, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 0, 5), 0, 0, false));
			this.pnlSpace.Location				= new System.Drawing.Point(0, 105);
			this.propertiesLayout.SetMinimumSize( this.pnlSpace, new System.Drawing.Size(376, 31));
			this.pnlSpace.Name					= "pnlSpace";
			this.propertiesLayout.SetPreferredSize( this.pnlSpace, new System.Drawing.Size(376, 31));
			this.pnlSpace.PreferredSize			= new System.Drawing.Size(376, 31);
			this.pnlSpace.Size					= new System.Drawing.Size(376, 31);
			this.pnlSpace.TabIndex				= 68;
			// 
			// lblPort
			// 
			this.lblPort.AutoSize				= true;
			this.propertiesLayout.SetConstraints( this.lblPort, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(15, 5, 0, 0), 0, 0, false));
			this.lblPort.Location				= new System.Drawing.Point(15, 83);
			this.lblPort.Name					= "lblPort";
			this.lblPort.Size					= new System.Drawing.Size(63, 13);
			this.lblPort.TabIndex				= 54;
			this.lblPort.Text					= "Server Port:";
			// 
			// lblServerName
			// 
			this.lblServerName.AutoSize			= true;
			this.propertiesLayout.SetConstraints( this.lblServerName, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(15, 5, 0, 0), 0, 0, false));
			this.lblServerName.Location			= new System.Drawing.Point(15, 58);
			this.lblServerName.Name				= "lblServerName";
			this.lblServerName.Size				= new System.Drawing.Size(72, 13);
			this.lblServerName.TabIndex			= 53;
			this.lblServerName.Text				= "Server Name:";
			// 
			// lblFrom
			// 
			this.lblFrom.AutoSize				= true;
			this.propertiesLayout.SetConstraints( this.lblFrom, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.TopLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(15, 30, 0, 0), 0, 0, false));
			this.lblFrom.Location				= new System.Drawing.Point(15, 30);
			this.lblFrom.Name					= "lblFrom";
			this.lblFrom.Size					= new System.Drawing.Size(33, 13);
			this.lblFrom.TabIndex				= 52;
			this.lblFrom.Text					= "From:";
			// 
			// pnlCenterSpace
			// 
			this.layoutManager.SetConstraints( this.pnlCenterSpace, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 5, 1, 1F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.Top, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.pnlCenterSpace.Location		= new System.Drawing.Point(0, 260);
			this.layoutManager.SetMinimumSize( this.pnlCenterSpace, new System.Drawing.Size(376, 40));
			this.pnlCenterSpace.Name			= "pnlCenterSpace";
			this.layoutManager.SetPreferredSize( this.pnlCenterSpace, new System.Drawing.Size(376, 40));
			this.pnlCenterSpace.PreferredSize	= new System.Drawing.Size(376, 40);
			this.pnlCenterSpace.Size			= new System.Drawing.Size(376, 40);
			this.pnlCenterSpace.TabIndex		= 66;
			this.pnlCenterSpace.UIStyle			= Xceed.UI.UIStyle.Office2003;
			// 
			// pnlBottomSpace
			// 
			this.layoutManager.SetConstraints( this.pnlBottomSpace, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 2, 1, 1, 1F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.Bottom, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.pnlBottomSpace.Location		= new System.Drawing.Point(125, 300);
			this.layoutManager.SetMinimumSize( this.pnlBottomSpace, new System.Drawing.Size(114, 33));
			this.pnlBottomSpace.Name			= "pnlBottomSpace";
			this.layoutManager.SetPreferredSize( this.pnlBottomSpace, new System.Drawing.Size(114, 33));
			this.pnlBottomSpace.PreferredSize	= new System.Drawing.Size(114, 33);
			this.pnlBottomSpace.Size			= new System.Drawing.Size(114, 33);
			this.pnlBottomSpace.TabIndex		= 67;
			// 
			// btnHelp
			//
			this.layoutManager.SetConstraints( this.btnHelp, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.BottomLeft, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(10, 0, 0, 10), 0, 0, false));
			this.btnHelp.Disable				= ((System.Drawing.Image)(resources.GetObject("btnHelp.Disable")));
			this.btnHelp.Location				= new System.Drawing.Point(10, 301);
			this.btnHelp.MouseOver				= ((System.Drawing.Image)(resources.GetObject("btnHelp.MouseOver")));
			this.btnHelp.Name					= "btnHelp";
			this.btnHelp.Normal					= ((System.Drawing.Image)(resources.GetObject("btnHelp.Normal")));
			this.btnHelp.Pressed				= false;
			this.btnHelp.Selected				= ((System.Drawing.Image)(resources.GetObject("btnHelp.Selected")));
			this.btnHelp.Size					= new System.Drawing.Size(22, 22);
			this.btnHelp.TabIndex				= 10;
			// 
			// btnOk
			//
			this.layoutManager.SetConstraints( this.btnOk, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(3, 2, 1, 1, 0F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.Bottom, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 10), 0, 0, false));
			this.btnOk.HGap						= 15;
			this.btnOk.Location					= new System.Drawing.Point(239, 300);
			this.btnOk.Name						= "btnOk";
			this.btnOk.Size						= new System.Drawing.Size(50, 23);
			this.btnOk.TabIndex					= 8;
			this.btnOk.Text						= "OK";
			this.btnOk.UIStyle					= Xceed.UI.UIStyle.Office2003;
			this.btnOk.Click					+= new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.layoutManager.SetConstraints( this.btnCancel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(4, 2, 1, 1, 0F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.BottomRight, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 10), 0, 0, false));
			this.btnCancel.DialogResult			= System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.HGap					= 15;
			this.btnCancel.Location				= new System.Drawing.Point(294, 300);
			this.btnCancel.Name					= "btnCancel";
			this.btnCancel.Size					= new System.Drawing.Size(72, 23);
			this.btnCancel.TabIndex				= 9;
			this.btnCancel.Text					= "Cancel";
			this.btnCancel.UIStyle				= Xceed.UI.UIStyle.Office2003;
			this.btnCancel.Click				+= new System.EventHandler(this.btnCancel_Click);
			// 
			// btnValidate
			// 
			this.layoutManager.SetConstraints( this.btnValidate, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 2, 1, 1, 0F, 0F, Syncfusion.Windows.Forms.Tools.AnchorTypes.Bottom, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(5, 0, 0, 10), 0, 0, false));
			this.btnValidate.HGap				= 15;
			this.btnValidate.Location			= new System.Drawing.Point(37, 300);
			this.btnValidate.Name				= "btnValidate";
			this.btnValidate.Size				= new System.Drawing.Size(88, 23);
			this.btnValidate.TabIndex			= 7;
			this.btnValidate.Text				= "Validate...";
			this.btnValidate.UIStyle			= Xceed.UI.UIStyle.Office2003;
			this.btnValidate.Click				+= new System.EventHandler(this.btnValidate_Click);
			// 
			// propertiesLayout
			//
			this.propertiesLayout.ContainerControl = this.pnlProperties;
			// 
			// MailSenderDetails
            //
            this.AutoScaleBaseSize              = new System.Drawing.Size(5, 13);
			this.BackColor						= System.Drawing.Color.FromArgb(((System.Byte)(222)), ((System.Byte)(224)), ((System.Byte)(226)));
			this.CancelButton					= this.btnCancel;
			this.ClientSize						= new System.Drawing.Size(376, 333);
			this.Controls.Add( this.btnValidate );
			this.Controls.Add( this.btnOk );
			this.Controls.Add( this.btnCancel );
			this.Controls.Add( this.btnHelp );
			this.Controls.Add( this.pnlBottomSpace );
			this.Controls.Add( this.pnlCenterSpace );
			this.Controls.Add( this.pnlProperties );
			this.MaximizeBox					= false;
			this.MinimizeBox					= false;
			this.Name							= "MailSenderDetails";
			this.ShowInTaskbar					= false;
			this.SizeGripStyle					= System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition					= System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text							= "MailSenderDetails";
			((System.ComponentModel.ISupportInitialize)(this.layoutManager)).EndInit();
			this.pnlProperties.ResumeLayout(false);
			this.pnlProperties.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.tbConfirm)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tbPassword)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tbUserName)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tbPort)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tbServerName)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tbFrom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.propertiesLayout)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		
		#endregion

        /// <summary>
        /// The result is ignored here; failures reach the user only through _Validate's message or
        /// the subscriber itself.
        /// </summary>
        private void btnValidate_Click( object sender, System.EventArgs e )
		{
			_Validate();
		}

		/// <summary>
		/// The sender is committed first so the subscriber sees the current field values through
		/// Sender. A password mismatch shows a message and skips OnValidate.
		/// </summary>
		private bool _Validate()
		{
			_CommitSender();
			
			if( !_ValidatePassword() )
			{
                MessageBox.Show(this, LocalizationUtils.GetString(_resourceManager, Strings.MailSenderDetailsWrongConfirmationText), LocalizationUtils.GetString(_resourceManager, Strings.MailSenderDetailsWrongConfirmationTitle));
				return false;
			}

			return _FireOnValidate();
		}

		/// <summary>
		/// The form is disabled and shows a wait cursor while the handler runs. With no subscriber
		/// the result stays true.
		/// </summary>
		private bool _FireOnValidate()
		{
			bool	res			= true;

			if( OnValidate != null )
			{
				Enabled			= false;
				Cursor			prevCursor	= Cursor;
				Cursor			= Cursors.WaitCursor;

				res				= OnValidate( this );

				Enabled			= true;
				Cursor			= prevCursor;
			}

			return res;
		}

		/// <summary>
		/// If validation fails for any reason, including a password mismatch, the user is asked a
		/// yes/no question. No keeps the dialog open, while Yes or a passing validation closes it
		/// with OK.
		/// </summary>
		private void btnOk_Click( object sender, System.EventArgs e )
		{
			_CommitSender();

			if( !_Validate() )
			{
                if (MessageBoxUtils.ShowQuestion(LocalizationUtils.GetString(_resourceManager, Strings.MailSenderDetails_SaveConfirmation),
                    LocalizationUtils.GetString(_resourceManager, Strings.MailSenderDetails_SaveConfirmation_Caption),
                    MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                    return;
			}

			this.DialogResult	= DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// btnCancel is also the form's CancelButton, so Escape ends here too.
		/// </summary>
		private void btnCancel_Click( object sender, System.EventArgs e )
		{
			this.DialogResult	= DialogResult.Cancel;
			this.Close();
		}

		private void _ControlStateChanged( object sender, System.EventArgs e )
		{
			_UpdateControlsStates();
		}

		/// <summary>
		/// Only events raised by a TextBoxArea trigger the recompute.
		/// </summary>
		private void _TextBox_TextChanged( object sender, System.EventArgs e )
		{
			TextBoxArea		tb			= sender as TextBoxArea;
			if( tb != null )
			{
				_ControlStateChanged( sender, e );
			}
		}

		/// <summary>
		/// The credential fields follow the checkbox. OK and Validate share one flag, so neither
		/// can be clicked while a required field is empty.
		/// </summary>
		private void _UpdateControlsStates()
		{
			bool	authenticate		= chkAuthenticate.CheckState == CheckState.Checked;

			tbUserName.Enabled			= authenticate;
			tbPassword.Enabled			= authenticate;
			tbConfirm.Enabled			= authenticate;
			lblUserName.Enabled			= authenticate;
			lblPassword.Enabled			= authenticate;
			lblConfirm.Enabled			= authenticate;
			btnValidate.Enabled			= 
                btnOk.Enabled           = _ValidateControls();
		}

		/// <summary>
		/// From, server and port are always required. User name, password and confirmation are
		/// required only when authentication is checked.
		/// </summary>
		private bool _ValidateControls()
		{
			if(		(tbFrom.TextBoxArea.Text.Length == 0)
				||	(tbServerName.TextBoxArea.Text.Length == 0)
				||	(tbPort.TextBoxArea.Text.Length == 0)	 )
			{
				return false;
			}

			if( chkAuthenticate.CheckState == CheckState.Checked )
			{
				if(		(tbUserName.TextBoxArea.Text.Length == 0)
					||	(tbPassword.TextBoxArea.Text.Length == 0)
					||	(tbConfirm.TextBoxArea.Text.Length == 0)	)
				{
					return false;
				}
			}

			return true;
		}

		private bool _ValidatePassword()
		{
			// This is an exact, case-sensitive comparison; both boxes have MaxLength 16.
			return tbPassword.TextBoxArea.Text == tbConfirm.TextBoxArea.Text;
		}


		MailSender			_sender;

		ResourceManager		_resourceManager;
	}
}
