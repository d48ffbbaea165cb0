/*
 * A modal dialog where a user types or imports a user name, email and license key, checks them
 * through a handler supplied by the caller, and installs them when the dialog is accepted. The
 * constructor stores the handler, the fingerprint and the tracer, builds the controls, localizes
 * their texts and fills the read-only version and fingerprint boxes. Editing any of the three
 * inputs clears the validated flag and re-evaluates the Confirm and Update buttons; Confirm runs a
 * check-only call. Closing with OK triggers validation if needed, then an install call whose
 * result becomes NewLicense, and any failure keeps the dialog open. Nested GridBagLayouts size the
 * window from their reported minimum sizes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Licensing;
using Caltavex.Utils.Resources;
using Caltavex.Utils.Trace;

using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Utils;

using Caltavex.Utils;
namespace Caltavex.UI.Common.Licensing
{
	public class UpdateLicenseForm : Form
	{
		#region Members

		private readonly Tracer					tracer_;
		private readonly System.Resources.ResourceManager	resourceManager_;
		private System.ComponentModel.IContainer	components;

		private Syncfusion.Windows.Forms.Tools.GridBagLayout				layoutMain_;
		private Syncfusion.Windows.Forms.Tools.GridBagLayout				layoutLicenseDetails_;
		private Syncfusion.Windows.Forms.Tools.GridBagLayout				layoutButtonsPanel_;
		private Syncfusion.Windows.Forms.Tools.GridBagLayout				layoutBottomPanel_;

		private LayoutPanel					panelBottom_;
		private LayoutXPButton					buttonUpdate_;
		private LayoutXPButton					buttonCancel_;
		private Panel						panelButtons_;
		private Panel						panelButtonsPlaceholder_;
		private Panel						panelBottomPlaceholder_;
		private LayoutXPButton					btnConfirm_;
		private LayoutXPButton					btnImport_;
		private LayoutXPButton					btnExport_;

		private LayoutLabel					labelVesion_;
		private LayoutLabel					labelFingerprint_;
		private AutoHeightLabel				labelDescription_;

		private GroupBox					groupLicenseDetails_;
		private LayoutLabel					lblUserName_;
		private LayoutLabel					lblEmail_;
		private LayoutLabel					lblLicense_;
		private Xceed.Editors.WinTextBox			txtLicenseKey_;
		private Xceed.Editors.WinTextBox			textBoxEmail_;
		private Xceed.Editors.WinTextBox			textBoxName_;

		private Caltavex.UI.Common.Controls.Basic.HelpButton					buttonHelp_;
		private TextBox						txtVesion_;
		private TextBox						txtFingerprint_;

		/// <summary>
		/// Shown in the fingerprint box and passed to license export; the constructor guard
		/// requires it to be non-empty.
		/// </summary>
		private readonly string						machineFingerprint_;
		/// <summary>
		/// True only after a check-only validation succeeded with the current texts. Any text edit
		/// resets it, and FormClosing skips the second validation when it is still true.
		/// </summary>
		private bool						licenseValidated_;
		/// <summary>
		/// Called with install false to check the details and with install true to apply them. It
		/// reports failure by throwing, not by its return value.
		/// </summary>
		private readonly ValidateLicenseHandler				validateLicenseHandler_;
		/// <summary>
		/// Stays null until the install call in FormClosing returns, so a cancelled or failed
		/// dialog leaves it unset.
		/// </summary>
		private ILicensingInfo					newLicense_;

		#endregion

		#region Types

		/// <summary>
		/// Resource keys looked up through LocalizationUtils.GetString; each value here equals its
		/// constant's name.
		/// </summary>
		private static class Strings
		{
			public const string UpdateLicenseForm_Title				= "UpdateLicenseForm_Title";
			public const string UpdateLicenseForm_labelFingerprint	    = "UpdateLicenseForm_labelFingerprint";
			public const string UpdateLicenseForm_labelDescription	    = "UpdateLicenseForm_labelDescription";
			public const string UpdateLicenseForm_labelVesion			= "UpdateLicenseForm_labelVesion";
			public const string UpdateLicenseForm_groupLicenseDetails = "UpdateLicenseForm_groupLicenseDetails";
			public const string UpdateLicenseForm_lblEmail				= "UpdateLicenseForm_lblEmail";
			public const string UpdateLicenseForm_lblLicense			= "UpdateLicenseForm_lblLicense";
			public const string UpdateLicenseForm_lblUserName			= "UpdateLicenseForm_lblUserName";
			public const string UpdateLicenseForm_buttonCancel			= "UpdateLicenseForm_buttonCancel";
			public const string UpdateLicenseForm_btnConfirm			= "UpdateLicenseForm_btnConfirm";
			public const string UpdateLicenseForm_buttonUpdate			= "UpdateLicenseForm_buttonUpdate";
			public const string UpdateLicenseForm_btnImport			= "UpdateLicenseForm_btnImport";
			public const string UpdateLicenseForm_btnExport			= "UpdateLicenseForm_btnExport";
			public const string UpdateLicenseForm_LicenseValidation_Title = "UpdateLicenseForm_LicenseValidation_Title";
			public const string UpdateLicenseForm_InvalidLicense_Text	= "UpdateLicenseForm_InvalidLicense_Text";
			public const string UpdateLicenseForm_ValidLicense_Text		= "UpdateLicenseForm_ValidLicense_Text";
			public const string UpdateLicenseForm_ValidationError_Text	= "UpdateLicenseForm_ValidationError_Text";
			public const string UpdateLicenseForm_LicenseUpdate_Title		= "UpdateLicenseForm_LicenseUpdate_Title";
			public const string UpdateLicenseForm_LicenseUpdated_Text	= "UpdateLicenseForm_LicenseUpdated_Text";
			public const string UpdateLicenseForm_UpdateError_Text		= "UpdateLicenseForm_UpdateError_Text";
			public const string UpdateLicenseForm_OpenFileDialogFileDesc	= "UpdateLicenseForm_OpenFileDialogFileDesc";
			public const string UpdateLicenseForm_OpenFileDialogTitle		= "UpdateLicenseForm_OpenFileDialogTitle";
		}

		/// <summary>
		/// Receives the trimmed key, name and email. Only the result of the install call is kept. A
		/// SOperationAbortedException carrying Errors.InvalidLicenseDetails is shown as an invalid
		/// license, and every other exception as a validation error with its message.
		/// </summary>
		public delegate ILicensingInfo ValidateLicenseHandler( string licenseKey64,
														  string userName,
														  string email, bool install );

		#endregion

		#region Constructors

		public UpdateLicenseForm( ValidateLicenseHandler validateLicenseHandler,
								  string machineFingerprint, 
								  string helpTopic,
								  Tracer tracer )
		{
			ArgumentGuard.NotNull( validateLicenseHandler, "validateLicenseHandler" );
			ArgumentGuard.NotNullOrEmpty( machineFingerprint, "machineFingerprint" );
			ArgumentGuard.NotNull( tracer, "tracer" );

			tracer_						= tracer;
			validateLicenseHandler_		= validateLicenseHandler;
			machineFingerprint_			= machineFingerprint;
			resourceManager_				= LocalizationUtils.OpenResource();

			// Creates every control field, so Localize_ and the text and help-topic assignments
			// below must come after it.
			InitializeComponent();

			Font = LocalizationUtils.NormalFont;
			ControlUtils.ReduceFlickering( this );

			Localize_();

			txtFingerprint_.Text		= machineFingerprint;
			// Shows the version of the assembly that holds this form.
			txtVesion_.Text			= System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			Icon						= ControlUtils.CompanyIcon;
			licenseValidated_			= false;
			buttonHelp_.HelpTopic		= helpTopic;
		}
		#endregion

		#region Implementation of Form
		/// <summary>
		/// Keeps the borderless read-only version and fingerprint boxes the same color as the form
		/// so they read as plain text. The designer sets BackColor only after both boxes exist, so
		/// the setter never meets null fields.
		/// </summary>
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;

				txtVesion_.BackColor		= value;
				txtFingerprint_.BackColor	= value;
			}
		}
		#endregion

		#region Public

		/// <summary>
		/// Null unless the dialog closed through a successful install.
		/// </summary>
		public ILicensingInfo NewLicense
		{
			get { return newLicense_; }
		}

		#endregion

		#region Dispose

		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Confirm and Update start disabled. Update carries DialogResult.OK and is the
		/// AcceptButton, so pressing it starts a close that FormClosing can cancel. Placeholder
		/// texts set here are replaced by Localize_.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Caltavex.UI.Common.Licensing.UpdateLicenseForm));
			this.layoutBottomPanel_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.layoutMain_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.layoutLicenseDetails_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.layoutButtonsPanel_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.panelBottom_ = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
			this.txtFingerprint_ = new System.Windows.Forms.TextBox();
			this.txtVesion_ = new System.Windows.Forms.TextBox();
			this.labelVesion_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.labelFingerprint_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.labelDescription_ = new Caltavex.UI.Common.Controls.Layout.AutoHeightLabel();
			this.groupLicenseDetails_ = new System.Windows.Forms.GroupBox();
			this.panelButtons_ = new System.Windows.Forms.Panel();
			this.btnExport_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			this.panelButtonsPlaceholder_ = new System.Windows.Forms.Panel();
			this.btnImport_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			this.btnConfirm_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			this.txtLicenseKey_ = new Xceed.Editors.WinTextBox();
			this.textBoxEmail_ = new Xceed.Editors.WinTextBox();
			this.textBoxName_ = new Xceed.Editors.WinTextBox();
			this.lblLicense_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.lblEmail_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.lblUserName_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.panelBottomPlaceholder_ = new System.Windows.Forms.Panel();
			this.buttonHelp_ = new Caltavex.UI.Common.Controls.Basic.HelpButton();
			this.buttonUpdate_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			this.buttonCancel_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			((System.ComponentModel.ISupportInitialize)(this.layoutBottomPanel_)).BeginInit();
			this.panelBottom_.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.layoutMain_)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutLicenseDetails_)).BeginInit();
			this.groupLicenseDetails_.SuspendLayout();
			this.panelButtons_.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.layoutButtonsPanel_)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtLicenseKey_)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxEmail_)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxName_)).BeginInit();
			this.SuspendLayout();
			// 
			// layoutBottomPanel_
			// 
			this.layoutBottomPanel_.ContainerControl = this.panelBottom_;
			// 
			// layoutMain_
			// 
			this.layoutMain_.BottomMargin = 10;
			this.layoutMain_.ContainerControl = this;
			this.layoutMain_.HorzFarMargin = 10;
			this.layoutMain_.HorzNearMargin = 10;
			this.layoutMain_.TopMargin = 10;
			this.layoutMain_.ProvideLayoutInformation += new Syncfusion.Windows.Forms.Tools.ProvideLayoutInformationEventHandler(this.layoutMain_ProvideLayoutInformation_);
			this.layoutMain_.SetConstraints(this.panelBottom_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 4, 2, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.panelBottom_.Controls.Add(this.panelBottomPlaceholder_);
			this.panelBottom_.Controls.Add(this.buttonHelp_);
			this.panelBottom_.Controls.Add(this.buttonUpdate_);
			this.panelBottom_.Controls.Add(this.buttonCancel_);
			this.panelBottom_.Location = new System.Drawing.Point(10, 516);
			this.layoutMain_.SetMinimumSize(this.panelBottom_, new System.Drawing.Size(454, 37));
			this.panelBottom_.Name = "_panelBottom";
			this.layoutMain_.SetPreferredSize(this.panelBottom_, new System.Drawing.Size(454, 37));
			this.panelBottom_.PreferredSize = new System.Drawing.Size(454, 37);
			this.panelBottom_.Size = new System.Drawing.Size(454, 37);
			this.panelBottom_.TabIndex = 11;
			// 
			// txtFingerprint_
			// 
			this.txtFingerprint_.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.layoutMain_.SetConstraints(this.txtFingerprint_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.txtFingerprint_.Location = new System.Drawing.Point(104, 52);
			this.txtFingerprint_.Name = "_txtFingerprint";
			this.txtFingerprint_.ReadOnly = true;
			this.txtFingerprint_.Size = new System.Drawing.Size(200, 13);
			this.txtFingerprint_.TabIndex = 13;
			this.txtFingerprint_.Text = "_txtFingerprint";
			this.txtFingerprint_.MouseDown += new System.Windows.Forms.MouseEventHandler(this.txtFingerprint_MouseDown_);
			// 
			// txtVesion_
			// 
			this.txtVesion_.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.layoutMain_.SetConstraints(this.txtVesion_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
			this.txtVesion_.Location = new System.Drawing.Point(104, 34);
			this.txtVesion_.Name = "_txtVesion";
			this.txtVesion_.ReadOnly = true;
			this.txtVesion_.Size = new System.Drawing.Size(150, 13);
			this.txtVesion_.TabIndex = 12;
			this.txtVesion_.Text = "_txtVesion";
			this.txtVesion_.MouseDown += new System.Windows.Forms.MouseEventHandler(this.txtVesion_MouseDown_);
			// 
			// labelVesion_
			// 
			this.labelVesion_.AutoSize = true;
			this.layoutMain_.SetConstraints(this.labelVesion_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 5), 0, 0, false));
			this.labelVesion_.Location = new System.Drawing.Point(10, 34);
			this.labelVesion_.Name = "_labelVesion";
			this.labelVesion_.Size = new System.Drawing.Size(67, 13);
			this.labelVesion_.TabIndex = 9;
			this.labelVesion_.Text = "_labelVesion";
			// 
			// labelFingerprint_
			// 
			this.labelFingerprint_.AutoSize = true;
			this.layoutMain_.SetConstraints(this.labelFingerprint_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 0), 0, 0, false));
			this.labelFingerprint_.Location = new System.Drawing.Point(10, 52);
			this.labelFingerprint_.Name = "_labelFingerprint";
			this.labelFingerprint_.Size = new System.Drawing.Size(84, 13);
			this.labelFingerprint_.TabIndex = 8;
			this.labelFingerprint_.Text = "_labelFingerprint";
			// 
			// labelDescription_
			// 
			this.labelDescription_.AutoSize = true;
			this.layoutMain_.SetConstraints(this.labelDescription_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 2, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 10), 0, 0, false));
			this.labelDescription_.Location = new System.Drawing.Point(10, 10);
			this.layoutMain_.SetMinimumSize(this.labelDescription_, new System.Drawing.Size(454, 14));
			this.labelDescription_.Name = "_labelDescription";
			this.layoutMain_.SetPreferredSize(this.labelDescription_, new System.Drawing.Size(454, 14));
			this.labelDescription_.Size = new System.Drawing.Size(454, 14);
			this.labelDescription_.TabIndex = 7;
			// 
			// layoutLicenseDetails_
			// 
			this.layoutLicenseDetails_.BottomMargin = 15;
			this.layoutLicenseDetails_.ContainerControl = this.groupLicenseDetails_;
			this.layoutLicenseDetails_.HorzFarMargin = 15;
			this.layoutLicenseDetails_.HorzNearMargin = 15;
			this.layoutLicenseDetails_.TopMargin = 25;
			this.layoutLicenseDetails_.ProvideLayoutInformation += new Syncfusion.Windows.Forms.Tools.ProvideLayoutInformationEventHandler(this.layoutLicenseDetails_ProvideLayoutInformation_);
			// 
			// groupLicenseDetails_
			// 
			this.layoutMain_.SetConstraints(this.groupLicenseDetails_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 3, 2, 1, 1, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 10, 0, 15), 0, 0, false));
			this.groupLicenseDetails_.Controls.Add(this.panelButtons_);
			this.groupLicenseDetails_.Controls.Add(this.txtLicenseKey_);
			this.groupLicenseDetails_.Controls.Add(this.textBoxEmail_);
			this.groupLicenseDetails_.Controls.Add(this.textBoxName_);
			this.groupLicenseDetails_.Controls.Add(this.lblLicense_);
			this.groupLicenseDetails_.Controls.Add(this.lblEmail_);
			this.groupLicenseDetails_.Controls.Add(this.lblUserName_);
			this.groupLicenseDetails_.Location = new System.Drawing.Point(10, 75);
			this.layoutMain_.SetMinimumSize(this.groupLicenseDetails_, new System.Drawing.Size(454, 426));
			this.groupLicenseDetails_.Name = "_groupLicenseDetails";
			this.layoutMain_.SetPreferredSize(this.groupLicenseDetails_, new System.Drawing.Size(454, 426));
			this.groupLicenseDetails_.Size = new System.Drawing.Size(454, 426);
			this.groupLicenseDetails_.TabIndex = 10;
			this.groupLicenseDetails_.TabStop = false;
			this.groupLicenseDetails_.Text = "_groupLicenseDetails";
			// 
			// panelButtons_
			// 
			this.layoutLicenseDetails_.SetConstraints(this.panelButtons_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 3, 2, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 10, 0, 0), 0, 0, false));
			this.panelButtons_.Controls.Add(this.btnExport_);
			this.panelButtons_.Controls.Add(this.panelButtonsPlaceholder_);
			this.panelButtons_.Controls.Add(this.btnImport_);
			this.panelButtons_.Controls.Add(this.btnConfirm_);
			this.panelButtons_.Location = new System.Drawing.Point(15, 370);
			this.layoutLicenseDetails_.SetMinimumSize(this.panelButtons_, new System.Drawing.Size(363, 41));
			this.panelButtons_.Name = "_panelButtons";
			this.layoutLicenseDetails_.SetPreferredSize(this.panelButtons_, new System.Drawing.Size(363, 41));
			this.panelButtons_.Size = new System.Drawing.Size(424, 41);
			this.panelButtons_.TabIndex = 19;
			// 
			// btnExport_
			// 
			this.btnExport_.AutoSize = true;
			this.layoutButtonsPanel_.SetConstraints(this.btnExport_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 0), 0, 0, false));
			this.btnExport_.HGap = 15;
			this.btnExport_.Location = new System.Drawing.Point(132, 8);
			this.btnExport_.Name = "_btnExport";
			this.btnExport_.Size = new System.Drawing.Size(92, 23);
			this.btnExport_.TabIndex = 17;
			this.btnExport_.Text = "_btnExport";
			this.btnExport_.UIStyle = Xceed.UI.UIStyle.MSOffice2003;
			this.btnExport_.Click += new System.EventHandler(this.btnExport_Click_);
			// 
			// layoutButtonsPanel_
			// 
			this.layoutButtonsPanel_.ContainerControl = this.panelButtons_;
			// 
			// panelButtonsPlaceholder_
			// 
			this.layoutButtonsPanel_.SetConstraints(this.panelButtonsPlaceholder_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.panelButtonsPlaceholder_.Location = new System.Drawing.Point(0, 8);
			this.layoutButtonsPanel_.SetMinimumSize(this.panelButtonsPlaceholder_, new System.Drawing.Size(124, 24));
			this.panelButtonsPlaceholder_.Name = "panelButtonsPlaceholder_";
			this.layoutButtonsPanel_.SetPreferredSize(this.panelButtonsPlaceholder_, new System.Drawing.Size(124, 24));
			this.panelButtonsPlaceholder_.Size = new System.Drawing.Size(132, 24);
			this.panelButtonsPlaceholder_.TabIndex = 16;
			// 
			// btnImport_
			// 
			this.btnImport_.AutoSize = true;
			this.layoutButtonsPanel_.SetConstraints(this.btnImport_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 0), 0, 0, false));
			this.btnImport_.HGap = 15;
			this.btnImport_.Location = new System.Drawing.Point(229, 8);
			this.btnImport_.Name = "_btnImport";
			this.btnImport_.Size = new System.Drawing.Size(91, 23);
			this.btnImport_.TabIndex = 15;
			this.btnImport_.Text = "_btnImport";
			this.btnImport_.UIStyle = Xceed.UI.UIStyle.MSOffice2003;
			this.btnImport_.Click += new System.EventHandler(this.btnImport_Click_);
			// 
			// btnConfirm_
			// 
			this.btnConfirm_.AutoSize = true;
			this.layoutButtonsPanel_.SetConstraints(this.btnConfirm_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(3, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.btnConfirm_.Enabled = false;
			this.btnConfirm_.HGap = 15;
			this.btnConfirm_.Location = new System.Drawing.Point(325, 8);
			this.btnConfirm_.Name = "_btnConfirm";
			this.btnConfirm_.Size = new System.Drawing.Size(99, 23);
			this.btnConfirm_.TabIndex = 14;
			this.btnConfirm_.Text = "_btnConfirm";
			this.btnConfirm_.UIStyle = Xceed.UI.UIStyle.MSOffice2003;
			this.btnConfirm_.Click += new System.EventHandler(this.btnConfirm_Click_);
			// 
			// txtLicenseKey_
			// 
			this.layoutLicenseDetails_.SetConstraints(this.txtLicenseKey_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 2, 1, 1, 1, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.txtLicenseKey_.DropDownButton = null;
			this.txtLicenseKey_.Location = new System.Drawing.Point(88, 71);
			this.layoutLicenseDetails_.SetMinimumSize(this.txtLicenseKey_, new System.Drawing.Size(293, 418));
			this.txtLicenseKey_.Name = "_txtLicenseKey";
			this.layoutLicenseDetails_.SetPreferredSize(this.txtLicenseKey_, new System.Drawing.Size(293, 418));
			this.txtLicenseKey_.Size = new System.Drawing.Size(351, 289);
			this.txtLicenseKey_.TabIndex = 18;
			// 
			// txtLicenseKey_.TextBoxArea
			// 
			this.txtLicenseKey_.TextBoxArea.Multiline = true;
			this.txtLicenseKey_.TextBoxArea.Name = "";
			this.txtLicenseKey_.TextBoxArea.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtLicenseKey_.TextBoxArea.TabIndex = 0;
			txtLicenseKey_.TextBoxArea.TextChanged += new System.EventHandler(EnableButtonConfirm_);
			this.txtLicenseKey_.UIStyle = Xceed.UI.UIStyle.MSOffice2003;
			this.txtLicenseKey_.TextBoxArea.KeyDown += new KeyEventHandler(TreatKeyDown_);
			// 
			// textBoxEmail_
			// 
			this.layoutLicenseDetails_.SetConstraints(this.textBoxEmail_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
			this.textBoxEmail_.DropDownButton = null;
			this.textBoxEmail_.Location = new System.Drawing.Point(88, 48);
			this.layoutLicenseDetails_.SetMinimumSize(this.textBoxEmail_, new System.Drawing.Size(293, 18));
			this.textBoxEmail_.Name = "_textBoxEmail";
			this.layoutLicenseDetails_.SetPreferredSize(this.textBoxEmail_, new System.Drawing.Size(293, 18));
			this.textBoxEmail_.Size = new System.Drawing.Size(351, 18);
			this.textBoxEmail_.TabIndex = 13;
			// 
			// textBoxEmail_.TextBoxArea
			// 
			this.textBoxEmail_.TextBoxArea.Name = "";
			this.textBoxEmail_.TextBoxArea.TabIndex = 0;
			textBoxEmail_.TextBoxArea.TextChanged += new System.EventHandler(EnableButtonConfirm_);
			this.textBoxEmail_.UIStyle = Xceed.UI.UIStyle.MSOffice2003;
			// 
			// textBoxName_
			// 
			this.layoutLicenseDetails_.SetConstraints(this.textBoxName_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
			this.textBoxName_.DropDownButton = null;
			this.textBoxName_.Location = new System.Drawing.Point(88, 25);
			this.layoutLicenseDetails_.SetMinimumSize(this.textBoxName_, new System.Drawing.Size(293, 18));
			this.textBoxName_.Name = "_textBoxName";
			this.layoutLicenseDetails_.SetPreferredSize(this.textBoxName_, new System.Drawing.Size(293, 18));
			this.textBoxName_.Size = new System.Drawing.Size(351, 18);
			this.textBoxName_.TabIndex = 12;
			// 
			// textBoxName_.TextBoxArea
			// 
			this.textBoxName_.TextBoxArea.Name = "";
			this.textBoxName_.TextBoxArea.TabIndex = 0;
			textBoxName_.TextBoxArea.TextChanged += new System.EventHandler(EnableButtonConfirm_);
			this.textBoxName_.UIStyle = Xceed.UI.UIStyle.MSOffice2003;
			// 
			// lblLicense_
			// 
			this.lblLicense_.AutoSize = true;
			this.layoutLicenseDetails_.SetConstraints(this.lblLicense_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.lblLicense_.Location = new System.Drawing.Point(15, 71);
			this.lblLicense_.Name = "_lblLicense";
			this.lblLicense_.Size = new System.Drawing.Size(60, 13);
			this.lblLicense_.TabIndex = 17;
			this.lblLicense_.Text = "_lblLicense";
			// 
			// lblEmail_
			// 
			this.lblEmail_.AutoSize = true;
			this.layoutLicenseDetails_.SetConstraints(this.lblEmail_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
			this.lblEmail_.Location = new System.Drawing.Point(15, 48);
			this.lblEmail_.Name = "_lblEmail";
			this.lblEmail_.Size = new System.Drawing.Size(48, 13);
			this.lblEmail_.TabIndex = 16;
			this.lblEmail_.Text = "_lblEmail";
			// 
			// lblUserName_
			// 
			this.lblUserName_.AutoSize = true;
			this.layoutLicenseDetails_.SetConstraints(this.lblUserName_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 5), 0, 0, false));
			this.lblUserName_.Location = new System.Drawing.Point(15, 25);
			this.lblUserName_.Name = "_lblUserName";
			this.lblUserName_.Size = new System.Drawing.Size(73, 13);
			this.lblUserName_.TabIndex = 15;
			this.lblUserName_.Text = "_lblUserName";
			// 
			// panelBottomPlaceholder_
			// 
			this.layoutBottomPanel_.SetConstraints(this.panelBottomPlaceholder_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.panelBottomPlaceholder_.Location = new System.Drawing.Point(35, 6);
			this.layoutBottomPanel_.SetMinimumSize(this.panelBottomPlaceholder_, new System.Drawing.Size(164, 24));
			this.panelBottomPlaceholder_.Name = "panelBottomPlaceholder_";
			this.layoutBottomPanel_.SetPreferredSize(this.panelBottomPlaceholder_, new System.Drawing.Size(164, 24));
			this.panelBottomPlaceholder_.Size = new System.Drawing.Size(269, 24);
			this.panelBottomPlaceholder_.TabIndex = 20;
			// 
			// buttonHelp_
			// 
			this.layoutBottomPanel_.SetConstraints(this.buttonHelp_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 0), 0, 0, false));
			this.buttonHelp_.Disable = ((System.Drawing.Image)(resources.GetObject("_buttonHelp.Disable")));
			this.buttonHelp_.Location = new System.Drawing.Point(0, 6);
			this.buttonHelp_.MouseOver = ((System.Drawing.Image)(resources.GetObject("_buttonHelp.MouseOver")));
			this.buttonHelp_.Name = "_buttonHelp";
			this.buttonHelp_.Normal = ((System.Drawing.Image)(resources.GetObject("_buttonHelp.Normal")));
			this.buttonHelp_.Pressed = false;
			this.buttonHelp_.Selected = ((System.Drawing.Image)(resources.GetObject("_buttonHelp.Selected")));
			this.buttonHelp_.Size = new System.Drawing.Size(25, 25);
			this.buttonHelp_.TabIndex = 19;
			// 
			// buttonUpdate_
			// 
			this.buttonUpdate_.AutoSize = true;
			this.layoutBottomPanel_.SetConstraints(this.buttonUpdate_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 0), 0, 0, false));
			this.buttonUpdate_.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonUpdate_.Enabled = false;
			this.buttonUpdate_.HGap = 15;
			this.buttonUpdate_.Location = new System.Drawing.Point(304, 7);
			this.buttonUpdate_.Name = "_buttonUpdate";
			this.buttonUpdate_.Size = new System.Drawing.Size(73, 23);
			this.buttonUpdate_.TabIndex = 4;
			this.buttonUpdate_.Text = "Update";
			this.buttonUpdate_.UIStyle = Xceed.UI.UIStyle.MSOffice2003;
			// 
			// buttonCancel_
			// 
			this.buttonCancel_.AutoSize = true;
			this.layoutBottomPanel_.SetConstraints(this.buttonCancel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(3, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.buttonCancel_.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel_.HGap = 15;
			this.buttonCancel_.Location = new System.Drawing.Point(382, 7);
			this.buttonCancel_.Name = "_buttonCancel";
			this.buttonCancel_.Size = new System.Drawing.Size(72, 23);
			this.buttonCancel_.TabIndex = 5;
			this.buttonCancel_.Text = "Cancel";
			this.buttonCancel_.UIStyle = Xceed.UI.UIStyle.MSOffice2003;
			// 
			// UpdateLicenseForm
			// 
			this.AcceptButton = this.buttonUpdate_;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(224)))), ((int)(((byte)(226)))));
			this.CancelButton = this.buttonCancel_;
			this.ClientSize = new System.Drawing.Size(474, 563);
			this.Controls.Add(this.txtFingerprint_);
			this.Controls.Add(this.txtVesion_);
			this.Controls.Add(this.panelBottom_);
			this.Controls.Add(this.groupLicenseDetails_);
			this.Controls.Add(this.labelVesion_);
			this.Controls.Add(this.labelFingerprint_);
			this.Controls.Add(this.labelDescription_);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UpdateLicenseForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "UpdateLicenseForm";
			this.Load += new System.EventHandler(this.UpdateLicenseForm_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UpdateLicenseForm_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.layoutBottomPanel_)).EndInit();
			this.panelBottom_.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.layoutMain_)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutLicenseDetails_)).EndInit();
			this.groupLicenseDetails_.ResumeLayout(false);
			this.groupLicenseDetails_.PerformLayout();
			this.panelButtons_.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.layoutButtonsPanel_)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtLicenseKey_)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxEmail_)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxName_)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Private void

		/// <summary>
		/// Called once from the constructor. Update and Cancel get their captions from resources
		/// instead of the designer's literals.
		/// </summary>
		private void Localize_()
		{
			Text						= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_Title );
			labelFingerprint_.Text		= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_labelFingerprint );
			labelDescription_.Text		= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_labelDescription );
			labelVesion_.Text			= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_labelVesion );
			groupLicenseDetails_.Text	= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_groupLicenseDetails );
			lblEmail_.Text				= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_lblEmail );
			lblLicense_.Text			= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_lblLicense );
			lblUserName_.Text			= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_lblUserName );
			buttonCancel_.Text			= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_buttonCancel );
			btnConfirm_.Text			= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_btnConfirm );
			buttonUpdate_.Text			= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_buttonUpdate );
			btnImport_.Text				= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_btnImport );
			btnExport_.Text				= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_btnExport );
		}
		#endregion

		#region event handling methods
		/// <summary>
		/// Attached to TextChanged of all three inputs, so any edit voids an earlier validation.
		/// Name and email only need to be non-empty, but the key is trimmed first. For example,
		/// name "a", email "b" and key "   " give a trimmed key of "", so both buttons become
		/// disabled.
		/// </summary>
		private void EnableButtonConfirm_( object sender, EventArgs e )
		{
			licenseValidated_			= false;
			btnConfirm_.Enabled			= !textBoxName_.TextBoxArea.Text.Equals( string.Empty ) &&
										  !textBoxEmail_.TextBoxArea.Text.Equals( string.Empty ) &&
										  txtLicenseKey_.TextBoxArea.Text.Trim() != string.Empty;
			buttonUpdate_.Enabled		= btnConfirm_.Enabled;
		}

		/// <summary>
		/// Choosing Cancel in the file dialog returns silently. A valid file fills the three boxes,
		/// which fires TextChanged and so resets validation and re-evaluates the buttons. A file
		/// that fails to parse falls through to the error message after the using block.
		/// </summary>
		private void btnImport_Click_( object sender, EventArgs e )
		{
			using ( OpenFileDialog dlg = new OpenFileDialog() ) {
				dlg.CheckFileExists		= true;
				
				string fileDesc		= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_OpenFileDialogFileDesc );
				// With fileDesc "X" this yields the filter "X (*.lic)|*.lic|All files (*.*)|*.*".
				dlg.Filter				= string.Format( "{0} (*.{1})|*.{1}|All files (*.*)|*.*", fileDesc, "lic" );
				dlg.FilterIndex			= 0;			
				dlg.Multiselect			= false;
				dlg.ValidateNames		= true;
				dlg.Title				= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_OpenFileDialogTitle );

				if ( dlg.ShowDialog( Parent ) != DialogResult.OK ) {
					return;
				}

				// Only Valid and the three text properties of the parsed file are used here.
				LicFileParser lic		= new LicFileParser( dlg.FileName );

				if ( lic.Valid ) {
					textBoxName_.TextBoxArea.Text	= lic.UserName;
					textBoxEmail_.TextBoxArea.Text	= lic.Email;
					txtLicenseKey_.TextBoxArea.Text	= lic.LicenseKey;

					return;
				}
			}

			{
			// Reached only when the chosen file did not parse as valid.
			string caption	= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_LicenseValidation_Title );
			string msg		= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_InvalidLicense_Text );

			MessageBox.Show( msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
		}

		/// <summary>
		/// Selecting the whole value on click makes the read-only version easy to copy.
		/// </summary>
		private void txtVesion_MouseDown_( object sender, MouseEventArgs e )
		{
			txtVesion_.SelectAll();
		}

		/// <summary>
		/// Selecting the whole fingerprint on click makes it easy to copy.
		/// </summary>
		private void txtFingerprint_MouseDown_( object sender, MouseEventArgs e )
		{
			txtFingerprint_.SelectAll();
		}

		/// <summary>
		/// The explicit Confirm button is the only caller that asks for a success message.
		/// </summary>
		private void btnConfirm_Click_( object sender, EventArgs e )
		{
			ValidateLicenseDetails_( true );
		}

		/// <summary>
		/// Runs the handler in check-only mode with the trimmed texts and ignores what it returns.
		/// The flag is set and true returned only if the handler does not throw. Every failure is
		/// shown in a message box and yields false.
		/// </summary>
		private bool ValidateLicenseDetails_( bool showSuccessMessage )
		{
			string caption	= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_LicenseValidation_Title );
			string msg;

			try
			{
				validateLicenseHandler_( txtLicenseKey_.TextBoxArea.Text.Trim(), textBoxName_.TextBoxArea.Text.Trim(), textBoxEmail_.TextBoxArea.Text.Trim(), false );
								
				if ( showSuccessMessage )
				{
					msg				= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_ValidLicense_Text );
					MessageBoxUtils.ShowInformation( msg, caption );
				}

				licenseValidated_	= true;

				return true;
			}
			catch ( SOperationAbortedException ex )
			{
				// Invalid details get the plain invalid-license text, while other aborted
				// operations include the exception message in the text.
				if ( ex.Error == Errors.InvalidLicenseDetails )
				{
					msg				= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_InvalidLicense_Text );
				}
				else
				{
					msg				= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_ValidationError_Text, ExceptionUtils.GetMessage( ex ) );
				}
				
				MessageBoxUtils.ShowError( msg, caption );
			}
			catch ( Exception ex )
			{
				msg					= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_ValidationError_Text, ExceptionUtils.GetMessage( ex ) );
				MessageBoxUtils.ShowError( msg, caption );
			}

			return false;
		}

		/// <summary>
		/// Only an OK close is checked; Cancel and the close box pass straight through. The order
		/// is: refuse if the inputs are incomplete, validate unless already validated, then
		/// install. A failure at any step sets e.Cancel so the user can correct the details.
		/// </summary>
		private void UpdateLicenseForm_FormClosing( object sender, FormClosingEventArgs e )
		{
			if ( DialogResult != DialogResult.OK ) {
				return;
			}

			if ( !buttonUpdate_.Enabled ) {
				e.Cancel = true;

				return;
			}

			if ( !licenseValidated_ ) {
				if ( !ValidateLicenseDetails_( false ) ) {
					e.Cancel = true;

					return;
				}
			}

			string caption	= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_LicenseUpdate_Title );
			string msg;
			
			try
			{
				// This second handler call, with install true, is the one whose result is kept as
				// NewLicense.
				newLicense_		= validateLicenseHandler_( txtLicenseKey_.TextBoxArea.Text.Trim(), textBoxName_.TextBoxArea.Text.Trim(), textBoxEmail_.TextBoxArea.Text.Trim(), true );

				msg				= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_LicenseUpdated_Text );
				MessageBoxUtils.ShowInformation( msg, caption );
			}
			catch ( Exception ex )
			{
				msg				= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_UpdateError_Text, ExceptionUtils.GetMessage( ex ) );
				MessageBoxUtils.ShowError( msg, caption );

				// Cancelling here leaves newLicense_ without a new result and keeps the dialog
				// open.
				e.Cancel		= true;
			}
		}

		/// <summary>
		/// Export reads only the trimmed key, decoded against the current time and the machine
		/// fingerprint; name and email are not used and the validation handler is not called.
		/// </summary>
		private void btnExport_Click_( object sender, EventArgs e )
		{
			string programVersion	= System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

			try
			{
				ILicensingInfo licInfo = LicensingUtils.GetLicensingInfo( txtLicenseKey_.TextBoxArea.Text.Trim(), DateTime.Now, machineFingerprint_ );
				LicenseUiUtils.ExportLicenseInformation( licInfo, programVersion, machineFingerprint_ );
			}
			catch
			{
				tracer_.Info( "Failed to export license key since it is invalid" );

				string caption	= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_LicenseValidation_Title );
				string msg;
				
				msg				= LocalizationUtils.GetString( resourceManager_, Strings.UpdateLicenseForm_InvalidLicense_Text );
				MessageBoxUtils.ShowError( msg, caption );
			}
		}

		/// <summary>
		/// Zeroes the placeholders' design-time sizes so they add no width of their own, and sets
		/// the key box minimum to 300 by 250. The window is then sized to the main layout's minimum
		/// plus its margins. With the designer's margins of 10 on each side, a 454 by 520 minimum
		/// gives a client size of 474 by 540.
		/// </summary>
		private void UpdateLicenseForm_Load( object sender, EventArgs e )
		{
			layoutButtonsPanel_.SetMinimumSize( panelButtonsPlaceholder_, new Size( 0, 0 ) );
			layoutButtonsPanel_.SetPreferredSize( panelButtonsPlaceholder_, new Size( 0, 0 ) );

			layoutBottomPanel_.SetMinimumSize( panelBottomPlaceholder_, new Size( 0, 0 ) );
			layoutBottomPanel_.SetPreferredSize( panelBottomPlaceholder_, new Size( 0, 0 ) );

			layoutLicenseDetails_.SetMinimumSize( txtLicenseKey_, new Size( 300, 250 ) );
			layoutLicenseDetails_.SetPreferredSize( txtLicenseKey_, new Size( 300, 250 ) );

			Size layoutSize				= layoutMain_.MinimumLayoutSize();
			layoutSize.Width			+= layoutMain_.HorzFarMargin + layoutMain_.HorzNearMargin;
			layoutSize.Height			+= layoutMain_.TopMargin + layoutMain_.BottomMargin;

			ClientSize					= layoutSize;
		}

		/// <summary>
		/// Reports the button panel's size as the minimum of its own layout plus that layout's
		/// margins. Any other control is left unhandled, so it gets the default sizing.
		/// </summary>
		private void layoutLicenseDetails_ProvideLayoutInformation_( object sender, Syncfusion.Windows.Forms.Tools.ProvideLayoutInformationEventArgs e )
		{
			if ( e.Control != panelButtons_ ) {
				return;
			}

			Size layoutSize				= layoutButtonsPanel_.MinimumLayoutSize();
			layoutSize.Width			+= layoutButtonsPanel_.HorzFarMargin + layoutButtonsPanel_.HorzNearMargin;
			layoutSize.Height			+= layoutButtonsPanel_.TopMargin + layoutButtonsPanel_.BottomMargin;

			e.Size						= layoutSize;
			e.Handled					= true;
		}

		/// <summary>
		/// Does the same for the main layout's two nested containers. The group box size comes from
		/// layoutLicenseDetails_, which in turn asks the handler above for the button panel, so
		/// sizes are computed from the inside out.
		/// </summary>
		private void layoutMain_ProvideLayoutInformation_( object sender, Syncfusion.Windows.Forms.Tools.ProvideLayoutInformationEventArgs e )
		{
			Size layoutSize;

			if ( e.Control == panelBottom_ ) {
				layoutSize				= layoutBottomPanel_.MinimumLayoutSize();
				layoutSize.Width		+= layoutBottomPanel_.HorzFarMargin + layoutBottomPanel_.HorzNearMargin;
				layoutSize.Height		+= layoutBottomPanel_.TopMargin + layoutBottomPanel_.BottomMargin;

				e.Size					= layoutSize;
				e.Handled				= true;

				return;
			}

			if ( e.Control == groupLicenseDetails_ ) {
				layoutSize				= layoutLicenseDetails_.MinimumLayoutSize();
				layoutSize.Width		+= layoutLicenseDetails_.HorzFarMargin + layoutLicenseDetails_.HorzNearMargin;
				layoutSize.Height		+= layoutLicenseDetails_.TopMargin + layoutLicenseDetails_.BottomMargin;

				e.Size					= layoutSize;
				e.Handled				= true;

				return;
			}
		}
		#endregion

		/// <summary>
		/// Treat events that occur in the License text box
		/// </summary>
		private void TreatKeyDown_(object sender, KeyEventArgs e)
		{
			// Only Ctrl+A is handled; other keys reach the box unchanged.
			if(e.Control && (e.KeyCode == Keys.A))
			{
				txtLicenseKey_.TextBoxArea.SelectAll();
			}
		}
	}
}
