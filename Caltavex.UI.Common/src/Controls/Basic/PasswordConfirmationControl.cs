/*
 * A Windows Forms user control that asks for a password twice, checks it and reports the result to
 * its host. Each text change in either box runs _ValidateArgs, which recomputes IsValidArgs from
 * the trimmed text and then raises TextBoxesChanged, so the host can set OKEnabledStatus. The OK
 * button or Enter in either box runs ValidatePassword, which compares the raw texts and then
 * applies the optional PasswordChecker. On failure it shows a message box; on success it raises
 * OK_Clicked. The bottom label shows either a generic format message or the checker's policy
 * description, depending on ShowPolicyDescription.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Utils;
using Caltavex.Utils.Crypto;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Resources;
using Syncfusion.Windows.Forms.Tools;

using Xceed.Editors;

namespace Caltavex.UI.Common.Controls.Basic
{
    public class PasswordConfirmationControl : UserControl
    {
        /// <summary>
        /// Minimum trimmed length that _ValidateArgs requires of each box on its own, so "abc1" (4
        /// characters) is never valid.
        /// </summary>
        private const int MIN_LETTERS_IN_PASSWORD = 5;
        private abstract class Strings
        {
            public const string UnconfirmedPasswordMsgText = "UnconfirmedPasswordMsgText";
            public const string UnconfirmedPasswordMsgTitle = "UnconfirmedPasswordMsgTitle";
            public const string IllegalPasswordFormatMsgText = "IllegalPasswordFormatMsgText";
            public const string IllegalPasswordFormatMsgTitle = "IllegalPasswordFormatMsgTitle";
        }


        private BorderLayout borderLayout1;

        #region Private members and properties
        private GridBagLayout gridBagLayout1;
        private BorderLayout borderLayout2;
        private GridBagLayout gridBagLayout2;

        #region controls
        private LayoutLabel _labelPassword;
        private LayoutLabel _labelConfirm;
        private AutoSizeLabel _topLabel;
        private AutoSizeLabel _labelBottom;

        private System.ComponentModel.IContainer components;
        private LayoutXPButton _buttonOK;
        private LayoutXPButton _buttonCancel;
        private LayoutPanel _buttonsPanel;
        private LayoutPanel _passwordConfirmPanel;
        private LayoutPanel _placeHolderPanel1;
        private WinTextBox _confirmPasswordTextBox;
        private WinTextBox _passwordTextBox;
        private HelpButton _buttonHelp;
        #endregion

        /// <summary>
        /// Optional policy checker. When it is null, ValidatePassword skips the policy step and
        /// _GetPasswordPolicyDescription returns an empty string.
        /// </summary>
        private Caltavex.Utils.PasswordChecker.PasswordChecker _checker;
        private bool _showPolicyDescription = false;
        /// <summary>
        /// Written only by _ValidateArgs, so it stays false until the first text change.
        /// </summary>
        private bool _isValidArgs;

        /// <summary>
        /// Opened in the constructor from the "&lt;assembly name&gt;.Strings" resource. Every
        /// localized lookup in the control goes through it.
        /// </summary>
        private ResourceManager _resourceManager;
        #endregion

        #region public members

        public bool ShowButtons
        {
            get { return _buttonsPanel.Visible; }
            // The height switches between 132 and 100, which matches the 100-pixel password panel
            // plus the 32-pixel buttons panel set up in InitializeComponent.
            set { _buttonsPanel.Visible = value; this.Size = new Size(this.Size.Width, (_buttonsPanel.Visible) ? 132 : 100); }
        }

        public string TopLabel
        {
            set { _topLabel.Text = value; }
        }

        /// <summary>
        /// Gets the Hash of the password.
        /// </summary>
        public string PasswordHash
        {
            get
            {
                // Hashes the untrimmed text of the first box only. It does not check the
                // confirmation box or the policy itself.
                return BasicCryptoUtils.ComputeHash64(this._passwordTextBox.TextBoxArea.Text);
            }
        }

        /// <summary>
        /// Gets the inputed password.
        /// </summary>
        public string Password
        {
            get
            {
                return this._passwordTextBox.TextBoxArea.Text;
            }
        }

        /// <summary>
        /// Raised after every text change, once IsValidArgs has been recomputed, with this control
        /// as sender.
        /// </summary>
        public System.EventHandler TextBoxesChanged;
        /// <summary>
        /// Raised by ValidatePassword only after both the match check and the policy check pass.
        /// </summary>
        public System.EventHandler OK_Clicked;
        public System.EventHandler Cancel_Clicked;
        public LayoutXPButton CancelButton
        {
            get { return _buttonCancel; }
        }

        public bool IsValidArgs
        {
            // Follows the local rule in _ValidateArgs (trimmed, at least 5 characters, equal,
            // letter plus digit) and is independent of _checker.
            get { return _isValidArgs; }
        }

        public bool OKEnabledStatus
        {
            set { _buttonOK.Enabled = value; }
        }

        public Caltavex.Utils.PasswordChecker.PasswordChecker PasswordCheckerObject
        {
            set
            {
                _checker = value;
                // The bottom label is refreshed because the policy description depends on the
                // checker.
                _UpdatePolicyDescription();
            }
        }
     

        public string HelpTopic
        {
            set
            {
                _buttonHelp.HelpTopic = value;
            }
        }

        /// <summary>
        /// Validates the password. Checks that the
        /// first password text box and the second (confirm)
        /// password text box have the same text.
        /// </summary>
        /// <returns></returns>
        public bool ValidatePassword()
        {
            //first check that the passwword is confirmed correctly.
            if (!_passwordTextBox.TextBoxArea.Text.Equals(_confirmPasswordTextBox.TextBoxArea.Text))
            {
                // Reached when the untrimmed texts differ under ordinal comparison. For example,
                // "abc12 " and "abc12" fail here even though _ValidateArgs, which trims, treats
                // them as equal.
                string message = LocalizationUtils.GetString(_resourceManager, "UnconfirmedPasswordMsgText");
                string title = LocalizationUtils.GetString(_resourceManager, "UnconfirmedPasswordMsgTitle");
                MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);		
                return false;
            }

            if (_checker != null)
            {
                // The checker reports a policy failure by throwing SOperationAbortedException. A
                // user-interrupt error is rethrown to the caller, and exceptions of other types
                // are not caught here.
                try
                {
                    _checker.ValidatePassword(_passwordTextBox.TextBoxArea.Text);
                }
                catch (SOperationAbortedException error)
                {
                    if (error.Error == Errors.ERROR_USER_INTERRUPT)
                    {
                        throw;
                    }

                    // The dialog lists the whole policy, not the single rule that failed.
                    string description = _GetPasswordPolicyDescription();
                    string title = LocalizationUtils.GetString(_resourceManager, "PasswordCheckError_Title");
                    MessageBox.Show(description, title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    return false;
                }
            }

            // OK_Clicked is raised only after both checks pass. The method returns true even if no
            // one subscribes.
            if (null != OK_Clicked)
            {
                OK_Clicked(this, new EventArgs());
            }

            return true;
        }

        public bool ShowPolicyDescription
        {
            get { return _showPolicyDescription; }

            set
            {
                _showPolicyDescription = value;
                _UpdatePolicyDescription();
            }
        }


        #endregion

        #region Construction and initialization

        public PasswordConfirmationControl()
        {
            _showPolicyDescription = false;

            InitializeComponent();
            ControlUtils.ReduceFlickering(this);
            // Keyboard focus starts in the first password box.
            this.ActiveControl = _passwordTextBox;

            // This must run before _SetLocalizedText, because that method and _SetButtonsWidth
            // look up their strings through _resourceManager.
            _resourceManager = LocalizationUtils.OpenResource(Assembly.GetExecutingAssembly().GetName().Name + ".Strings");
            _SetLocalizedText();
        }

        private void _UpdatePolicyDescription()
        {
            if (_showPolicyDescription)
            {
                _labelBottom.Text = _GetPasswordPolicyDescription();
            }
            else
            {
                _labelBottom.Text = LocalizationUtils.GetString(_resourceManager, "IllegalPasswordFormatMsgText");
            }
        }

        /// <summary>
        /// Builds multi-line text. The first line is the too-short message with MinimumLength as
        /// its argument when that is positive, otherwise the generic wrong-password message. Then
        /// comes one line per required class, in the order letters, digits, non-alphanumerics,
        /// lower case, upper case. For example, MinimumLength 8 with only RequireDigits gives two
        /// lines.
        /// </summary>
        private string _GetPasswordPolicyDescription()
        {
            if (_checker == null)
            {
                return string.Empty;
            }

            string description = string.Empty;

            if (_checker.MinimumLength > 0)
            {
                description = LocalizationUtils.GetString(_resourceManager, "PasswordCheckError_TooShort", _checker.MinimumLength.ToString());
            }
            else
            {
                description = LocalizationUtils.GetString(_resourceManager, "PasswordCheckError_WrongPassword");
            }

            if (_checker.RequireChars)
            {
                description += "\n" + LocalizationUtils.GetString(_resourceManager, "PasswordCheckError_NoChars");
            }

            if (_checker.RequireDigits)
            {
                description += "\n" + LocalizationUtils.GetString(_resourceManager, "PasswordCheckError_NoDigits");
            }

            if (_checker.RequireNonAlphaNumericChars)
            {
                description += "\n" + LocalizationUtils.GetString(_resourceManager, "PasswordCheckError_NoNonAlphaNumerical");
            }

            if (_checker.RequireLowerCase)
            {
                description += "\n" + LocalizationUtils.GetString(_resourceManager, "PasswordCheckError_NoLowerCase");
            }

            if (_checker.RequireUpperCase)
            {
                description += "\n" + LocalizationUtils.GetString(_resourceManager, "PasswordCheckError_NoUpperCase");
            }

            return description;
        }

        private void _TextBoxesChanged(object sender, EventArgs e)
        {
            if (TextBoxesChanged != null)
            {
                TextBoxesChanged(this, e);
            }
        }

        /// <summary>
        /// The return value is ignored here; success reaches the host only through OK_Clicked.
        /// </summary>
        private void _OK_Clicked(object sender, EventArgs e)
        {
            ValidatePassword();
        }


        private void _Cancel_Clicked(object sender, EventArgs e)
        {
            if (null != Cancel_Clicked)
                Cancel_Clicked(this, e);
        }

        #endregion

        #region Localization

        private void _SetLocalizedText()
        {
            // Widths are computed from the same localized captions that are assigned just below.
            _SetButtonsWidth();

            _buttonOK.Text = LocalizationUtils.GetString(_resourceManager, "OK");
            _buttonCancel.Text = LocalizationUtils.GetString(_resourceManager, "Cancel");

            _labelPassword.Text = LocalizationUtils.GetString(_resourceManager, "PasswordWithColon");
            _labelConfirm.Text = LocalizationUtils.GetString(_resourceManager, "ConfirmWithColon");

            _labelBottom.Text = LocalizationUtils.GetString(_resourceManager, "IllegalPasswordFormatMsgText");
        }

        /// <summary>
        /// Gives both buttons the width returned by LayoutXPButton.SetStringsWidthToMax for the
        /// localized OK and Cancel captions in the control's font. Reading this.Handle creates the
        /// window handle if it does not exist yet.
        /// </summary>
        private void _SetButtonsWidth()
        {
            // get the longest text of these 
            int maxWidthBetweenButtons = LayoutXPButton.SetStringsWidthToMax(this.Handle,
                new string[] {
                LocalizationUtils.GetString(_resourceManager, "Cancel"), 
                LocalizationUtils.GetString(_resourceManager, "OK") },
                this.Font);

            foreach (LayoutXPButton button in new LayoutXPButton[] { _buttonCancel, _buttonOK })
            {
                // The designer sets AutoSize to true, so it is turned off here to keep the shared
                // width from being overridden.
                button.AutoSize = false;
                button.Width = maxWidthBetweenButtons;
            }
        }



        #endregion

        /// <summary>
        /// Worked examples: "abc12" in both boxes is valid; " abc12 " trims to 5 characters and is
        /// also valid; "abcde" in both boxes fails _IsValidPassword because it has no digit; "ab1"
        /// is too short.
        /// </summary>
        private void _ValidateArgs(object sender, EventArgs e)
        {
            string newPassword1 = _passwordTextBox.TextBoxArea.Text.Trim();
            string newPassword2 = _confirmPasswordTextBox.TextBoxArea.Text.Trim();

            _isValidArgs = true;

            if (newPassword1.Length < MIN_LETTERS_IN_PASSWORD || newPassword2.Length < MIN_LETTERS_IN_PASSWORD)
            {
                _isValidArgs = false;
            }
            else
            {
                if (!newPassword1.Equals(newPassword2))
                {
                    _isValidArgs = false;
                }
                if (!_IsValidPassword(newPassword1))
                {
                    _isValidArgs = false;
                }
            }

            // Raised whether or not the input is valid, so the host can disable OK as well as
            // enable it.
            _TextBoxesChanged(sender, e);
        }

        /// <summary>
        /// Returns true only when the text has at least one digit and at least one letter; other
        /// characters are ignored. Char.IsDigit and Char.IsLetter accept Unicode digits and
        /// letters, so "a1!!!" passes and "12345" does not.
        /// </summary>
        private static bool _IsValidPassword(string text)
        {
            bool hasNumber = false;
            bool hasLetter = false;
            char[] chars = text.ToCharArray();
            foreach (char c in chars)
            {
                if (Char.IsDigit(c))
                {
                    hasNumber = true;
                }
                else if (Char.IsLetter(c))
                {
                    hasLetter = true;
                }
            }

            if (hasLetter)
            {
                return hasNumber;
            }
            return false;
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PasswordConfirmationControl));
            this.borderLayout1 = new Syncfusion.Windows.Forms.Tools.BorderLayout(this.components);
            this._passwordConfirmPanel = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
            this._placeHolderPanel1 = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
            this._labelBottom = new Caltavex.UI.Common.Controls.Layout.AutoSizeLabel();
            this._confirmPasswordTextBox = new Xceed.Editors.WinTextBox();
            this._topLabel = new Caltavex.UI.Common.Controls.Layout.AutoSizeLabel();
            this._passwordTextBox = new Xceed.Editors.WinTextBox();
            this._labelConfirm = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this._labelPassword = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this._buttonsPanel = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
            this._buttonHelp = new HelpButton();
            this._buttonOK = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
            this._buttonCancel = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
            this.gridBagLayout1 = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.borderLayout2 = new Syncfusion.Windows.Forms.Tools.BorderLayout(this.components);
            this.gridBagLayout2 = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.borderLayout1)).BeginInit();
            this._passwordConfirmPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._confirmPasswordTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._passwordTextBox)).BeginInit();
            this._buttonsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.borderLayout2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridBagLayout2)).BeginInit();
            this.SuspendLayout();
            // 
            // borderLayout1
            // 
            this.borderLayout1.ContainerControl = this;
            this.borderLayout1.HGap = 0;
            this.borderLayout1.VGap = 0;
            // 
            // _passwordConfirmPanel
            // 
            this._passwordConfirmPanel.Controls.Add(this._placeHolderPanel1);
            this._passwordConfirmPanel.Controls.Add(this._labelBottom);
            this._passwordConfirmPanel.Controls.Add(this._confirmPasswordTextBox);
            this._passwordConfirmPanel.Controls.Add(this._topLabel);
            this._passwordConfirmPanel.Controls.Add(this._passwordTextBox);
            this._passwordConfirmPanel.Controls.Add(this._labelConfirm);
            this._passwordConfirmPanel.Controls.Add(this._labelPassword);
            this._passwordConfirmPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._passwordConfirmPanel.Location = new System.Drawing.Point(0, 0);
            this._passwordConfirmPanel.Name = "_passwordConfirmPanel";
            this._passwordConfirmPanel.PreferredSize = new System.Drawing.Size(494, 100);
            this._passwordConfirmPanel.Size = new System.Drawing.Size(494, 100);
            this._passwordConfirmPanel.TabIndex = 2;
            // 
            // _placeHolderPanel1
            // 
            this.gridBagLayout2.SetConstraints(this._placeHolderPanel1, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 0, 1, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this._placeHolderPanel1.Location = new System.Drawing.Point(0, 0);
            this._placeHolderPanel1.Name = "_placeHolderPanel1";
            this._placeHolderPanel1.PreferredSize = new System.Drawing.Size(0, 0);
            this._placeHolderPanel1.Size = new System.Drawing.Size(0, 0);
            this._placeHolderPanel1.TabIndex = 4;
            // 
            // _labelBottom
            // 
            this.gridBagLayout2.SetConstraints(this._labelBottom, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 3, 3, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 10, 0, 0), 0, 0, false));
            this._labelBottom.Location = new System.Drawing.Point(0, 83);
            this.gridBagLayout2.SetMinimumSize(this._labelBottom, new System.Drawing.Size(494, 14));
            this._labelBottom.Name = "_labelBottom";
            this.gridBagLayout2.SetPreferredSize(this._labelBottom, new System.Drawing.Size(494, 14));
            this._labelBottom.Size = new System.Drawing.Size(494, 14);
            this._labelBottom.TabIndex = 1;
            this._labelBottom.Text = "set in runtime";
            this._labelBottom.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _confirmPasswordTextBox
            // 
            this.gridBagLayout2.SetConstraints(this._confirmPasswordTextBox, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 2, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.East, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(5, 0, 0, 0), 0, 0, false));
            this._confirmPasswordTextBox.DropDownButton = null;
            this._confirmPasswordTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._confirmPasswordTextBox.Location = new System.Drawing.Point(61, 52);
            this.borderLayout2.SetMinimumSize(this._confirmPasswordTextBox, new System.Drawing.Size(128, 21));
            this._confirmPasswordTextBox.Name = "_confirmPasswordTextBox";
            this.borderLayout2.SetPreferredSize(this._confirmPasswordTextBox, new System.Drawing.Size(128, 21));
            this._confirmPasswordTextBox.Size = new System.Drawing.Size(128, 21);
            this._confirmPasswordTextBox.TabIndex = 1;
            // 
            // _confirmPasswordTextBox.TextBoxArea
            // 
            this._confirmPasswordTextBox.TextBoxArea.Name = "";
            this._confirmPasswordTextBox.TextBoxArea.PasswordChar = '*';
            this._confirmPasswordTextBox.TextBoxArea.TabIndex = 0;
            this._confirmPasswordTextBox.TextBoxArea.TextChanged += new System.EventHandler(_ValidateArgs);
            this._confirmPasswordTextBox.TextBoxArea.KeyDown += new KeyEventHandler(this._TextBox_KeyDown);

            this._confirmPasswordTextBox.UIStyle = Xceed.UI.UIStyle.OfficeXP;
            // 
            // _topLabel
            // 
            this.gridBagLayout2.SetConstraints(this._topLabel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 3, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 10), 0, 0, false));
            this._topLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._topLabel.Location = new System.Drawing.Point(0, 2);
            this.gridBagLayout2.SetMinimumSize(this._topLabel, new System.Drawing.Size(416, 14));
            this._topLabel.Name = "_topLabel";
            this.gridBagLayout2.SetPreferredSize(this._topLabel, new System.Drawing.Size(416, 14));
            this._topLabel.Size = new System.Drawing.Size(416, 14);
            this._topLabel.TabIndex = 0;
            this._topLabel.Text = "set in runtime";
            this._topLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _passwordTextBox
            // 
            this.gridBagLayout2.SetConstraints(this._passwordTextBox, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.East, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(5, 0, 0, 5), 0, 0, false));
            this._passwordTextBox.DropDownButton = null;
            this._passwordTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._passwordTextBox.Location = new System.Drawing.Point(61, 26);
            this.borderLayout2.SetMinimumSize(this._passwordTextBox, new System.Drawing.Size(128, 21));
            this._passwordTextBox.Name = "_passwordTextBox";
            this.borderLayout2.SetPreferredSize(this._passwordTextBox, new System.Drawing.Size(128, 21));
            this._passwordTextBox.Size = new System.Drawing.Size(128, 21);
            this._passwordTextBox.TabIndex = 0;
            // 
            // _passwordTextBox.TextBoxArea
            //
            this._passwordTextBox.TextBoxArea.Name = "";
            this._passwordTextBox.TextBoxArea.PasswordChar = '*';
            this._passwordTextBox.TextBoxArea.TabIndex = 0;
            this._passwordTextBox.TextBoxArea.TextChanged += new System.EventHandler(_ValidateArgs);
            this._passwordTextBox.TextBoxArea.KeyDown += new KeyEventHandler(this._TextBox_KeyDown);
            this._passwordTextBox.UIStyle = Xceed.UI.UIStyle.OfficeXP;
            // 
            // _labelConfirm
            // 
            this._labelConfirm.AutoSize = true;
            this.gridBagLayout2.SetConstraints(this._labelConfirm, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this._labelConfirm.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._labelConfirm.Location = new System.Drawing.Point(0, 56);
            this._labelConfirm.Name = "_labelConfirm";
            this._labelConfirm.Size = new System.Drawing.Size(45, 13);
            this._labelConfirm.TabIndex = 1;
            this._labelConfirm.Text = "Confirm:";
            // 
            // _labelPassword
            // 
            this._labelPassword.AutoSize = true;
            this.gridBagLayout2.SetConstraints(this._labelPassword, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this._labelPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._labelPassword.Location = new System.Drawing.Point(0, 32);
            this._labelPassword.Name = "_labelPassword";
            this._labelPassword.Size = new System.Drawing.Size(56, 13);
            this._labelPassword.TabIndex = 0;
            this._labelPassword.Text = "Password:";
            // 
            // _buttonsPanel
            // 
            this._buttonsPanel.Controls.Add(this._buttonHelp);
            this._buttonsPanel.Controls.Add(this._buttonOK);
            this._buttonsPanel.Controls.Add(this._buttonCancel);
            this._buttonsPanel.Location = new System.Drawing.Point(0, 100);
            this._buttonsPanel.Name = "_buttonsPanel";
            this.borderLayout1.SetPosition(this._buttonsPanel, Syncfusion.Windows.Forms.Tools.BorderPosition.South);
            this._buttonsPanel.PreferredSize = new System.Drawing.Size(494, 32);
            this._buttonsPanel.Size = new System.Drawing.Size(494, 32);
            this._buttonsPanel.TabIndex = 1;
            // 
            // _buttonHelp
            // 
            this.gridBagLayout1.SetConstraints(this._buttonHelp, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this._buttonHelp.Disable = ((System.Drawing.Image)(resources.GetObject("_buttonHelp.Disable")));
            this._buttonHelp.HelpTopic = "HelpTopics_General_Base";
            this._buttonHelp.Location = new System.Drawing.Point(5, 4);
            this._buttonHelp.MouseOver = ((System.Drawing.Image)(resources.GetObject("_buttonHelp.MouseOver")));
            this._buttonHelp.Name = "_buttonHelp";
            this._buttonHelp.Normal = ((System.Drawing.Image)(resources.GetObject("_buttonHelp.Normal")));
            this._buttonHelp.Pressed = false;
            this._buttonHelp.Selected = ((System.Drawing.Image)(resources.GetObject("_buttonHelp.Selected")));
            this._buttonHelp.Size = new System.Drawing.Size(22, 22);
            this._buttonHelp.TabIndex = 2;
            // 
            // _buttonOK
            // 
            this._buttonOK.AutoSize = true;
            this.gridBagLayout1.SetConstraints(this._buttonOK, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this._buttonOK.HGap = 15;
            this._buttonOK.Location = new System.Drawing.Point(273, 4);
            this._buttonOK.Name = "_buttonOK";
            this._buttonOK.Size = new System.Drawing.Size(51, 23);
            this._buttonOK.TabIndex = 0;
            this._buttonOK.Text = "OK";
            this._buttonOK.UIStyle = Xceed.UI.UIStyle.OfficeXP;
            this._buttonOK.Click += new System.EventHandler(this._OK_Clicked);
            // 
            // _buttonCancel
            // 
            this._buttonCancel.AutoSize = true;
            this.gridBagLayout1.SetConstraints(this._buttonCancel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(15, 0, 0, 0), 0, 0, false));
            this._buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._buttonCancel.HGap = 15;
            this._buttonCancel.Location = new System.Drawing.Point(339, 4);
            this._buttonCancel.Name = "_buttonCancel";
            this._buttonCancel.Size = new System.Drawing.Size(72, 23);
            this._buttonCancel.TabIndex = 1;
            this._buttonCancel.Text = "Cancel";
            this._buttonCancel.UIStyle = Xceed.UI.UIStyle.OfficeXP;
            this._buttonCancel.Click += new System.EventHandler(this._Cancel_Clicked);
            // 
            // gridBagLayout1
            // 
            this.gridBagLayout1.ContainerControl = this._buttonsPanel;
            this.gridBagLayout1.HorzFarMargin = 5;
            this.gridBagLayout1.HorzNearMargin = 5;
            // 
            // borderLayout2
            // 
            this.borderLayout2.ContainerControl = this._passwordConfirmPanel;
            this.borderLayout2.HGap = 0;
            this.borderLayout2.VGap = 0;
            // 
            // gridBagLayout2
            // 
            this.gridBagLayout2.ContainerControl = this._passwordConfirmPanel;
            // 
            // PasswordConfirmationControl
            // 
            this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(222)), ((System.Byte)(224)), ((System.Byte)(226)));
            this.Controls.Add(this._passwordConfirmPanel);
            this.Controls.Add(this._buttonsPanel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.Name = "PasswordConfirmationControl";
            this.Size = new System.Drawing.Size(494, 132);
            ((System.ComponentModel.ISupportInitialize)(this.borderLayout1)).EndInit();
            this._passwordConfirmPanel.ResumeLayout(false);
            this._passwordConfirmPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._confirmPasswordTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._passwordTextBox)).EndInit();
            this._buttonsPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.borderLayout2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridBagLayout2)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Enter in either box takes the same path as the OK button. All other keys pass through
        /// unchanged.
        /// </summary>
        private void _TextBox_KeyDown(Object obj, KeyEventArgs args)
        {
            if (args.KeyCode == Keys.Enter)
            {
                // The key is marked handled so the text box does not process Enter any further.
                args.Handled = true;
                ValidatePassword();
            }
        }
    }
}
