/*
 * Shows a dialog where the user chooses where a policy applies: to users and computers, to users
 * only, or to computers only. The choice is read and written through the ApplyTo property as a
 * PolicyOptions value. The constructor builds the controls, selects users-and-computers, and sets
 * the help topic and icon. Localize is a separate call that replaces the placeholder captions with
 * resource strings and resizes the buttons and the form. The OK and Cancel buttons close the form
 * with DialogResult.OK or Cancel, and ApplyTo is read afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using Caltavex.Utils.Resources;
using Caltavex.Common.Policy;
using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Utils;


namespace Caltavex.UI.Common.Controls.Basic
{
	public class PolicyOptionsDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Lays out the form as a grid. The group box spans all four columns of row 0, and row 1
		/// holds the help button, a spacer panel and the OK and Cancel buttons. The spacer has the
		/// only horizontal weight, so it takes any extra width and keeps both buttons at the right
		/// edge.
		/// </summary>
		private Syncfusion.Windows.Forms.Tools.GridBagLayout dialogLayout_;

        private HelpButton helpButton_;
		private LayoutXPButton okButton_;
		private LayoutXPButton cancelButton_;
        private LayoutPanel placeholderPanel_;
        private LayoutGroupBox optionsGroupBox_;
        private AutoSizeLabel headLabel_;

        /// <summary>
        /// Stacks the head label, the three radio buttons and the bottom label in rows 0 to 4 of
        /// the group box's single column. The radio buttons are indented 20 pixels.
        /// </summary>
        private Syncfusion.Windows.Forms.Tools.GridBagLayout groupBoxLayout_;
        private LayoutRadioButton usersAndComputerOption_;
        private LayoutRadioButton usersOptions_;
        private LayoutRadioButton computersOption_;
        private AutoSizeLabel bottomLabel_;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Holds the resource keys that Localize looks up. DialogWidth and DialogHeight are numbers
        /// stored as strings, not captions.
        /// </summary>
        private abstract class Strings
        {
            public const string DialogTitle     = "DialogTitle";
            public const string GroupBoxTitle   = "GroupBoxTitle";
            public const string HeadLabelText   = "HeadLabelText";
            public const string UsersAndComputersText = "UsersAndComputersText";
            public const string UsersText       = "UsersText";
            public const string ComputersText   = "ComputersText";
            public const string BottomLabelText = "BottomLabelText";
            public const string DialogWidth = "DialogWidth";
            public const string DialogHeight = "DialogHeight";
            public const string OkButtonText = "OK";
            public const string CancelButtonText = "Cancel";
        }

        public PolicyOptionsDialog()
        {
            InitializeComponent();

            // Because of this default, a dialog shown without setting ApplyTo opens with the
            // users-and-computers option selected.
            ApplyTo = PolicyOptions.ApplyToMachineAndUser;
            helpButton_.HelpTopic = HelpTopics.CommonControls.PolicyOptions;

            // Set icon
            this.Icon = ControlUtils.CompanyIcon;
        }

        public void Localize()
        {
            // Loads the string table named after the executing assembly, with ".Strings" appended.
            Localize(LocalizationUtils.OpenResource(
                Assembly.GetExecutingAssembly().GetName().Name + ".Strings"));
        }

        public void Localize(ResourceManager resources)
        {
            // Form strings
            this.Text = LocalizationUtils.GetString(resources, Strings.DialogTitle);
            optionsGroupBox_.Text = LocalizationUtils.GetString(resources, Strings.GroupBoxTitle);

            // Label strings
            headLabel_.Text = LocalizationUtils.GetString(resources, Strings.HeadLabelText);
            usersAndComputerOption_.Text = LocalizationUtils.GetString(resources, Strings.UsersAndComputersText);
            computersOption_.Text = LocalizationUtils.GetString(resources, Strings.ComputersText);
            usersOptions_.Text = LocalizationUtils.GetString(resources, Strings.UsersText);
            bottomLabel_.Text = LocalizationUtils.GetString(resources, Strings.BottomLabelText);
            okButton_.Text = LocalizationUtils.GetString(resources, Strings.OkButtonText);
            cancelButton_.Text = LocalizationUtils.GetString(resources, Strings.CancelButtonText);

            // Adjust button widths
            string[] allButtonStrings = new string[]{okButton_.Text, cancelButton_.Text};
            // Measures both captions with the form's font and gives each button the larger width,
            // so the two buttons always match. Reading Handle creates the window handle if it does
            // not exist yet.
            int allButtonWidth = LayoutXPButton.SetStringsWidthToMax(this.Handle, allButtonStrings, this.Font);
            okButton_.AutoSize = false;
            okButton_.Width = allButtonWidth;
            cancelButton_.AutoSize = false;
            cancelButton_.Width = allButtonWidth;

            //Change dialog size
            int height = int.Parse(LocalizationUtils.GetString(resources, Strings.DialogHeight));
            // The form size comes from localized strings. int.Parse throws a FormatException if
            // either value is not a plain integer, which leaves the captions set but the size
            // unchanged.
            int width = int.Parse(LocalizationUtils.GetString(resources, Strings.DialogWidth));
            this.Size = new Size(width, height);
        }

        public PolicyOptions ApplyTo
        {
            // Checks the options in a fixed order: users-and-computers, then computers, then
            // users. It returns 0 when no option is checked.
            get
            {
                // First check which option is enabled
                if (usersAndComputerOption_.Checked == true)
                    return PolicyOptions.ApplyToMachineAndUser;

                if (computersOption_.Checked == true)
                    return PolicyOptions.ApplyToMachine;

                else if (usersOptions_.Checked == true)
                    return PolicyOptions.ApplyToUser;

                else
                    return 0;
            }
            // The combined value is matched first by equality. After that, any other value with
            // the ApplyToMachine bit set selects the computers option. A value with neither the
            // machine nor the user bit, including 0, throws an ArgumentOutOfRangeException that
            // carries the rejected value.
            set
            {
                if (value == PolicyOptions.ApplyToMachineAndUser)
                {
                    usersAndComputerOption_.Checked = true;
                    computersOption_.Checked = false;
                    usersOptions_.Checked = false;
                }
                else if ((value & PolicyOptions.ApplyToMachine) != 0)
                {
                    usersAndComputerOption_.Checked = false;
                    computersOption_.Checked = true;
                    usersOptions_.Checked = false;
                }
                else if ((value & PolicyOptions.ApplyToUser) != 0)
                {
                    usersAndComputerOption_.Checked = true;
                    computersOption_.Checked = false;
                    usersOptions_.Checked = true;
                }
                else
                    throw new ArgumentOutOfRangeException(
                        "value",
                        value,
                        string.Format("Cannot be {0}", value));
            }
        }




		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The components container owns the two grid layouts. They are released only on an
			// explicit dispose, while base.Dispose runs in both cases.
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PolicyOptionsDialog));
			this.dialogLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.helpButton_ = new Caltavex.UI.Common.Controls.Basic.HelpButton();
			this.okButton_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			this.cancelButton_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			this.placeholderPanel_ = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
			this.optionsGroupBox_ = new Caltavex.UI.Common.Controls.Layout.LayoutGroupBox();
			this.bottomLabel_ = new Caltavex.UI.Common.Controls.Layout.AutoSizeLabel();
			this.computersOption_ = new Caltavex.UI.Common.Controls.Layout.LayoutRadioButton();
			this.usersOptions_ = new Caltavex.UI.Common.Controls.Layout.LayoutRadioButton();
			this.usersAndComputerOption_ = new Caltavex.UI.Common.Controls.Layout.LayoutRadioButton();
			this.headLabel_ = new Caltavex.UI.Common.Controls.Layout.AutoSizeLabel();
			this.groupBoxLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			((System.ComponentModel.ISupportInitialize)(this.dialogLayout_)).BeginInit();
			this.optionsGroupBox_.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.groupBoxLayout_)).BeginInit();
			this.SuspendLayout();
			// 
			// dialogLayout_
			// 
			this.dialogLayout_.BottomMargin = 10;
			this.dialogLayout_.ContainerControl = this;
			this.dialogLayout_.HorzFarMargin = 5;
			this.dialogLayout_.HorzNearMargin = 5;
			this.dialogLayout_.TopMargin = 5;
			this.dialogLayout_.SetConstraints(this.helpButton_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.helpButton_.Disable = ((System.Drawing.Image)(resources.GetObject("_helpButton.Disable")));
			this.helpButton_.Location = new System.Drawing.Point(5, 179);
			this.helpButton_.MouseOver = ((System.Drawing.Image)(resources.GetObject("_helpButton.MouseOver")));
			this.helpButton_.Name = "_helpButton";
			this.helpButton_.Normal = ((System.Drawing.Image)(resources.GetObject("_helpButton.Normal")));
			this.helpButton_.Pressed = false;
			this.helpButton_.Selected = ((System.Drawing.Image)(resources.GetObject("_helpButton.Selected")));
			this.helpButton_.Size = new System.Drawing.Size(26, 26);
			this.helpButton_.TabIndex = 3;
			this.dialogLayout_.SetConstraints(this.okButton_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.okButton_.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton_.HGap = 15;
			this.okButton_.Location = new System.Drawing.Point(234, 180);
			this.okButton_.Name = "_okButton";
			this.okButton_.Size = new System.Drawing.Size(49, 23);
			this.okButton_.TabIndex = 2;
			this.okButton_.Text = "Ok";
			this.okButton_.UIStyle = Xceed.UI.UIStyle.Office2003;
			// 
			// cancelButton_
			// 
			this.dialogLayout_.SetConstraints(this.cancelButton_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(3, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.cancelButton_.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton_.HGap = 15;
			this.cancelButton_.Location = new System.Drawing.Point(283, 180);
			this.cancelButton_.Name = "_cancelButton";
			this.cancelButton_.Size = new System.Drawing.Size(72, 23);
			this.cancelButton_.TabIndex = 1;
			this.cancelButton_.Text = "Cancel";
			this.cancelButton_.UIStyle = Xceed.UI.UIStyle.Office2003;
			// 
			// placeholderPanel_
			// 
			this.dialogLayout_.SetConstraints(this.placeholderPanel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.None, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.placeholderPanel_.Location = new System.Drawing.Point(31, 188);
            this.dialogLayout_.SetMinimumSize(this.placeholderPanel_, new System.Drawing.Size(203, 8));
			this.placeholderPanel_.Name = "_placeholderPanel";
            this.dialogLayout_.SetPreferredSize(this.placeholderPanel_, new System.Drawing.Size(203, 8));
			this.placeholderPanel_.PreferredSize = new System.Drawing.Size(203, 8);
			this.placeholderPanel_.Size = new System.Drawing.Size(203, 8);
			this.placeholderPanel_.TabIndex = 4;
			// 
			// optionsGroupBox_
			// 
			this.dialogLayout_.SetConstraints(this.optionsGroupBox_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 4, 1, 0, 1, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 10), 0, 0, false));
			this.optionsGroupBox_.Controls.Add(this.bottomLabel_);
			this.optionsGroupBox_.Controls.Add(this.computersOption_);
			this.optionsGroupBox_.Controls.Add(this.usersOptions_);
			this.optionsGroupBox_.Controls.Add(this.usersAndComputerOption_);
			this.optionsGroupBox_.Controls.Add(this.headLabel_);
			this.optionsGroupBox_.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(33)), ((System.Byte)(93)), ((System.Byte)(215)));
			this.optionsGroupBox_.Location = new System.Drawing.Point(5, 5);
            this.dialogLayout_.SetMinimumSize(this.optionsGroupBox_, new System.Drawing.Size(350, 164));
			this.optionsGroupBox_.Name = "_optionsGroupBox";
			this.optionsGroupBox_.PreferredSize = new System.Drawing.Size(350, 164);
            this.dialogLayout_.SetPreferredSize(this.optionsGroupBox_, new System.Drawing.Size(350, 164));
			this.optionsGroupBox_.Size = new System.Drawing.Size(350, 164);
			this.optionsGroupBox_.TabIndex = 0;
			this.optionsGroupBox_.TabStop = false;
			this.optionsGroupBox_.Text = "_optionsGroupBox";
			// 
			// groupBoxLayout_
			// 
			this.groupBoxLayout_.SetConstraints(this.bottomLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 4, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.bottomLabel_.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bottomLabel_.Location = new System.Drawing.Point(11, 133);
			this.bottomLabel_.Name = "_bottomLabel";
			this.bottomLabel_.Size = new System.Drawing.Size(328, 14);
			this.bottomLabel_.TabIndex = 4;
			this.bottomLabel_.TabStop = false;
			// 
			// computersOption_
			// 
			this.computersOption_.AutoSize = true;
			this.groupBoxLayout_.SetConstraints(this.computersOption_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 3, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(20, 0, 0, 10), 0, 0, false));
			this.computersOption_.ForeColor = System.Drawing.SystemColors.ControlText;
			this.computersOption_.Location = new System.Drawing.Point(31, 99);
			this.computersOption_.Name = "_computersOption";
			this.computersOption_.Size = new System.Drawing.Size(129, 24);
			this.computersOption_.TabIndex = 3;
			this.computersOption_.TabStop = true;
			this.computersOption_.Text = "_computersOption";
			// 
			// usersOptions_
			// 
			this.usersOptions_.AutoSize = true;
			this.groupBoxLayout_.SetConstraints(this.usersOptions_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(20, 0, 0, 5), 0, 0, false));
			this.usersOptions_.ForeColor = System.Drawing.SystemColors.ControlText;
			this.usersOptions_.Location = new System.Drawing.Point(31, 70);
			this.usersOptions_.Name = "_usersOptions";
			this.usersOptions_.Size = new System.Drawing.Size(109, 24);
			this.usersOptions_.TabIndex = 2;
			this.usersOptions_.TabStop = true;
			this.usersOptions_.Text = "_usersOptions";
			// 
			// usersAndComputerOption_
			// 
			this.usersAndComputerOption_.AutoSize = true;
			this.groupBoxLayout_.SetConstraints(this.usersAndComputerOption_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(20, 0, 0, 5), 0, 0, false));
			this.usersAndComputerOption_.ForeColor = System.Drawing.SystemColors.ControlText;
			this.usersAndComputerOption_.Location = new System.Drawing.Point(31, 41);
			this.usersAndComputerOption_.Name = "_usersAndComputerOption";
			this.usersAndComputerOption_.Size = new System.Drawing.Size(175, 24);
			this.usersAndComputerOption_.TabIndex = 1;
			this.usersAndComputerOption_.TabStop = true;
			this.usersAndComputerOption_.Text = "_usersAndComputerOption";
			// 
			// headLabel_
			// 
			this.groupBoxLayout_.SetConstraints(this.headLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 10), 0, 0, false));
			this.headLabel_.ForeColor = System.Drawing.SystemColors.ControlText;
			this.headLabel_.Location = new System.Drawing.Point(11, 17);
			this.headLabel_.Name = "_headLabel";
			this.headLabel_.Size = new System.Drawing.Size(328, 14);
			this.headLabel_.TabIndex = 0;
			this.headLabel_.TabStop = false;
			this.groupBoxLayout_.ContainerControl = this.optionsGroupBox_;
			// 
			// PolicyOptionsDialog
			// 
			this.AcceptButton = this.okButton_;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.cancelButton_;
			this.ClientSize = new System.Drawing.Size(360, 215);
			this.Controls.Add(this.optionsGroupBox_);
			this.Controls.Add(this.placeholderPanel_);
			this.Controls.Add(this.cancelButton_);
			this.Controls.Add(this.okButton_);
			this.Controls.Add(this.helpButton_);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PolicyOptionsDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Policy Association Options";
			((System.ComponentModel.ISupportInitialize)(this.dialogLayout_)).EndInit();
			this.optionsGroupBox_.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.groupBoxLayout_)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
