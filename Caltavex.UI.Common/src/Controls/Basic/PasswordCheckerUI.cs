/*
 * A user control for editing password rules: five checkboxes for required character kinds and an
 * optional minimum length set by a number box. The constructor that takes a PasswordChecker copies
 * its settings into the controls, and GetPasswordChecker builds a new PasswordChecker from the
 * current control state, so the control never changes the object it was loaded from. A minimum
 * length of 0 means no minimum on both sides. Each change handler sets a dirty flag that IsDirty
 * exposes. Localize replaces the placeholder captions with strings from the assembly's resources.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using Caltavex.Utils.Resources;
using Caltavex.UI.Common.Controls.XP;
using Caltavex.Utils.PasswordChecker;

namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// Summary description for PasswordCheckerUI.
	/// </summary>
	public class PasswordCheckerUI : UserControl
	{
		#region Fields

		/// <summary>
		/// Set by every change handler; the loading constructor clears it at the end, so it reports
		/// only edits made after construction.
		/// </summary>
		private bool _isDirty = false;
		private ResourceManager _resourceManager;
		private Syncfusion.Windows.Forms.Tools.GridBagLayout gridBagLayout1;
		private Caltavex.UI.Common.Controls.Layout.LayoutCheckBox chkRequireChars;
		private Caltavex.UI.Common.Controls.Layout.LayoutCheckBox chkRequireDigits;
		private Caltavex.UI.Common.Controls.Layout.LayoutCheckBox chkRequireUpperCase;
		private Caltavex.UI.Common.Controls.Layout.LayoutCheckBox chkRequireLowerCase;
		private Caltavex.UI.Common.Controls.Layout.LayoutCheckBox chkRequireNonAlphaNumeric;
		private Caltavex.UI.Common.Controls.Layout.LayoutCheckBox chkMinimumLength;
		private Caltavex.UI.Common.Controls.Layout.LayoutUpDownBox nudMinimumLength;
		private System.Windows.Forms.Panel pnlMinimumLength;
		private Syncfusion.Windows.Forms.Tools.FlowLayout flowLayout1;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Last value accepted from the number box; it starts at 1 to match the box's initial Value
		/// and Min.
		/// </summary>
		private long _nudMinimumLengthValue = 1;
		#endregion Fields

		public PasswordCheckerUI()
		{
			InitializeComponent();
			// The minimum-length checkbox starts unchecked, so the number box starts disabled to
			// match.
			nudMinimumLength.Enabled = false;
			Localize();
		}

		public PasswordCheckerUI(PasswordChecker checker)
		{
			InitializeComponent();

			//load
			chkRequireChars.Checked = checker.RequireChars;
			chkRequireDigits.Checked = checker.RequireDigits;
			chkRequireUpperCase.Checked = checker.RequireUpperCase;
			chkRequireLowerCase.Checked = checker.RequireLowerCase;
			chkRequireNonAlphaNumeric.Checked = checker.RequireNonAlphaNumericChars;
			int minimumLength = checker.MinimumLength;
			// A stored 0 means no minimum; the box still shows 1 because its Min is 1, and it
			// stays disabled until the checkbox is ticked.
			if (minimumLength == 0)
			{
				chkMinimumLength.Checked = false;
				nudMinimumLength.Value = 1;
				nudMinimumLength.Enabled = false;
			}
			else
			{
				chkMinimumLength.Checked = true;
				nudMinimumLength.Value = minimumLength;
			}

			Localize();

			// Cleared after loading so that change events raised while filling the controls do not
			// count as user edits.
			_isDirty = false;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.gridBagLayout1 = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.chkRequireChars = new Caltavex.UI.Common.Controls.Layout.LayoutCheckBox();
			this.chkRequireDigits = new Caltavex.UI.Common.Controls.Layout.LayoutCheckBox();
			this.chkRequireUpperCase = new Caltavex.UI.Common.Controls.Layout.LayoutCheckBox();
			this.chkRequireLowerCase = new Caltavex.UI.Common.Controls.Layout.LayoutCheckBox();
			this.chkRequireNonAlphaNumeric = new Caltavex.UI.Common.Controls.Layout.LayoutCheckBox();
			this.pnlMinimumLength = new System.Windows.Forms.Panel();
			this.chkMinimumLength = new Caltavex.UI.Common.Controls.Layout.LayoutCheckBox();
			this.nudMinimumLength = new Caltavex.UI.Common.Controls.Layout.LayoutUpDownBox();
			this.flowLayout1 = new Syncfusion.Windows.Forms.Tools.FlowLayout(this.components);
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).BeginInit();
			this.pnlMinimumLength.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.flowLayout1)).BeginInit();
			this.SuspendLayout();
			// 
			// gridBagLayout1
			// 
			this.gridBagLayout1.ContainerControl = this;
			this.gridBagLayout1.HorzFarMargin = 1;
			this.gridBagLayout1.HorzNearMargin = 1;
			// 
			// chkRequireChars
			// 
			this.chkRequireChars.Checked = false;
			this.chkRequireChars.CheckState = System.Windows.Forms.CheckState.Unchecked;
			this.gridBagLayout1.SetConstraints(this.chkRequireChars, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 2, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.chkRequireChars.HGap = 6;
			this.chkRequireChars.Location = new System.Drawing.Point(8, 0);
			this.chkRequireChars.Name = "chkRequireChars";
			this.chkRequireChars.Size = new System.Drawing.Size(280, 24);
			this.chkRequireChars.TabIndex = 0;
			this.chkRequireChars.Text = "chkRequireChars";
			this.chkRequireChars.UIStyle = Xceed.UI.UIStyle.System;
			this.chkRequireChars.CheckedChanged += new System.EventHandler(this.chkRequireChars_CheckedChanged);
			// 
			// chkRequireDigits
			// 
			this.chkRequireDigits.Checked = false;
			this.chkRequireDigits.CheckState = System.Windows.Forms.CheckState.Unchecked;
			this.gridBagLayout1.SetConstraints(this.chkRequireDigits, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 2, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.chkRequireDigits.HGap = 6;
			this.chkRequireDigits.Location = new System.Drawing.Point(8, 24);
			this.chkRequireDigits.Name = "chkRequireDigits";
			this.chkRequireDigits.Size = new System.Drawing.Size(280, 24);
			this.chkRequireDigits.TabIndex = 1;
			this.chkRequireDigits.Text = "chkRequireDigits";
			this.chkRequireDigits.UIStyle = Xceed.UI.UIStyle.System;
			this.chkRequireDigits.CheckedChanged += new System.EventHandler(this.chkRequireDigits_CheckedChanged);
			// 
			// chkRequireUpperCase
			// 
			this.chkRequireUpperCase.Checked = false;
			this.chkRequireUpperCase.CheckState = System.Windows.Forms.CheckState.Unchecked;
			this.gridBagLayout1.SetConstraints(this.chkRequireUpperCase, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 4, 2, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.chkRequireUpperCase.HGap = 6;
			this.chkRequireUpperCase.Location = new System.Drawing.Point(8, 96);
			this.chkRequireUpperCase.Name = "chkRequireUpperCase";
			this.chkRequireUpperCase.Size = new System.Drawing.Size(280, 24);
			this.chkRequireUpperCase.TabIndex = 4;
			this.chkRequireUpperCase.Text = "chkRequireUpperCase";
			this.chkRequireUpperCase.UIStyle = Xceed.UI.UIStyle.System;
			this.chkRequireUpperCase.CheckedChanged += new System.EventHandler(this.chkRequireUpperCase_CheckedChanged);
			
			// 
			// chkRequireLowerCase
			// 
			this.chkRequireLowerCase.Checked = false;
			this.chkRequireLowerCase.CheckState = System.Windows.Forms.CheckState.Unchecked;
			this.gridBagLayout1.SetConstraints(this.chkRequireLowerCase, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 3, 2, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.chkRequireLowerCase.HGap = 6;
			this.chkRequireLowerCase.Location = new System.Drawing.Point(8, 72);
			this.chkRequireLowerCase.Name = "chkRequireLowerCase";
			this.chkRequireLowerCase.Size = new System.Drawing.Size(280, 24);
			this.chkRequireLowerCase.TabIndex = 3;
			this.chkRequireLowerCase.Text = "chkRequireLowerCase";
			this.chkRequireLowerCase.UIStyle = Xceed.UI.UIStyle.System;
			this.chkRequireLowerCase.CheckedChanged += new System.EventHandler(this.chkRequireLowerCase_CheckedChanged);
			// 
			// chkRequireNonAlphaNumeric
			// 
			this.chkRequireNonAlphaNumeric.Checked = false;
			this.chkRequireNonAlphaNumeric.CheckState = System.Windows.Forms.CheckState.Unchecked;
			this.gridBagLayout1.SetConstraints(this.chkRequireNonAlphaNumeric, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 2, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.chkRequireNonAlphaNumeric.HGap = 6;
			this.chkRequireNonAlphaNumeric.Location = new System.Drawing.Point(8, 48);
			this.chkRequireNonAlphaNumeric.Name = "chkRequireNonAlphaNumeric";
			this.chkRequireNonAlphaNumeric.Size = new System.Drawing.Size(280, 24);
			this.chkRequireNonAlphaNumeric.TabIndex = 2;
			this.chkRequireNonAlphaNumeric.Text = "chlRequireNonAlphaNumeric";
			this.chkRequireNonAlphaNumeric.UIStyle = Xceed.UI.UIStyle.System;
			this.chkRequireNonAlphaNumeric.CheckedChanged += new System.EventHandler(this.chkRequireNonAlphaNumeric_CheckedChanged);
			// 
			// pnlMinimumLength
			// 
			this.gridBagLayout1.SetConstraints(this.pnlMinimumLength, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 6, 2, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.pnlMinimumLength.Controls.Add(this.chkMinimumLength);
			this.pnlMinimumLength.Controls.Add(this.nudMinimumLength);
			this.pnlMinimumLength.Location = new System.Drawing.Point(8, 120);
			this.pnlMinimumLength.Name = "pnlMinimumLength";
			this.pnlMinimumLength.Size = new System.Drawing.Size(280, 24);
			this.pnlMinimumLength.TabIndex = 5;
			// 
			// chkMinimumLength
			// 
			this.chkMinimumLength.Checked = false;
			this.chkMinimumLength.CheckState = System.Windows.Forms.CheckState.Unchecked;
			this.chkMinimumLength.HGap = 6;
			this.chkMinimumLength.Location = new System.Drawing.Point(0, 0);
			this.chkMinimumLength.MinimumSize = new System.Drawing.Size(180, 19);
			this.flowLayout1.SetMinimumSize(this.chkMinimumLength, new System.Drawing.Size(200, 19));
			this.chkMinimumLength.Name = "chkMinimumLength";
			this.flowLayout1.SetPreferredSize(this.chkMinimumLength, new System.Drawing.Size(200, 19));
			this.chkMinimumLength.Size = new System.Drawing.Size(200, 19);
			this.chkMinimumLength.TabIndex = 0;
			this.chkMinimumLength.Text = "chkMinimumLength";
			this.chkMinimumLength.UIStyle = Xceed.UI.UIStyle.System;
			this.chkMinimumLength.CheckedChanged += new System.EventHandler(this.chkMinimumLength_CheckedChanged);
			// 
			// nudMinimumLength
			// 
			this.nudMinimumLength.BackColor = System.Drawing.Color.White;
			this.nudMinimumLength.EnableUnlimited = false;
			this.nudMinimumLength.Location = new System.Drawing.Point(205, 0);
			this.nudMinimumLength.Max = ((long)(99999));
			this.nudMinimumLength.Min = ((long)(1));
			this.nudMinimumLength.Name = "nudMinimumLength";
			this.nudMinimumLength.Size = new System.Drawing.Size(48, 20);
			this.nudMinimumLength.TabIndex = 1;
			this.nudMinimumLength.UnlimitedText = "unlimited";
			this.nudMinimumLength.Value = ((long)(1));
			this.nudMinimumLength.OnValueChange += new System.EventHandler(this.nudMinimumLength_OnValueChange);
			// 
			// flowLayout1
			// 
			this.flowLayout1.Alignment = Syncfusion.Windows.Forms.Tools.FlowAlignment.Near;
			this.flowLayout1.ContainerControl = this.pnlMinimumLength;
			// 
			// PasswordCheckerUI
			// 
			this.Controls.Add(this.pnlMinimumLength);
			this.Controls.Add(this.chkRequireNonAlphaNumeric);
			this.Controls.Add(this.chkRequireLowerCase);
			this.Controls.Add(this.chkRequireUpperCase);
			this.Controls.Add(this.chkRequireDigits);
			this.Controls.Add(this.chkRequireChars);
			this.Name = "PasswordCheckerUI";
			this.Size = new System.Drawing.Size(296, 144);
			((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).EndInit();
			this.pnlMinimumLength.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.flowLayout1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Loads the localization strings.
		/// </summary>
		private void Localize()
		{
			// The resource name is the executing assembly's name plus ".Strings"; for example,
			// "Caltavex.UI.Common" becomes "Caltavex.UI.Common.Strings".
			_resourceManager = LocalizationUtils.OpenResource( System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".Strings");

			this.chkRequireChars.Text = LocalizationUtils.GetString(_resourceManager, "PasswordRequireChars");
			this.chkRequireDigits.Text =  LocalizationUtils.GetString(_resourceManager, "PasswordRequireDigits");
			this.chkRequireNonAlphaNumeric.Text = LocalizationUtils.GetString(_resourceManager, "PasswordRequireNonAlphaNumeric");
			this.chkRequireUpperCase.Text = LocalizationUtils.GetString(_resourceManager, "PasswordRequireUpperCase");
			this.chkRequireLowerCase.Text = LocalizationUtils.GetString(_resourceManager, "PasswordRequireLowerCase");
			// The colon is added because this caption sits directly before the number box.
			this.chkMinimumLength.Text = LocalizationUtils.GetString(_resourceManager, "PasswordMinimumPasswordLength") + ":";
		}

		/// <summary>
		/// return the selected password checker.
		/// </summary>
		/// <returns></returns>
		public PasswordChecker GetPasswordChecker()
		{
			PasswordChecker ret = new PasswordChecker();

			ret.RequireChars = this.chkRequireChars.Checked;
			ret.RequireDigits = this.chkRequireDigits.Checked;
			ret.RequireUpperCase = this.chkRequireUpperCase.Checked;
			ret.RequireLowerCase = this.chkRequireLowerCase.Checked;
			ret.RequireNonAlphaNumericChars = this.chkRequireNonAlphaNumeric.Checked;
			// The number box is read only when the checkbox is ticked; for example, ticked with 8
			// gives 8, and unticked gives 0 whatever the box shows.
			if (this.chkMinimumLength.Checked)
			{
				ret.MinimumLength = Convert.ToInt32(this.nudMinimumLength.Value);
			}
			else
			{
				ret.MinimumLength = 0;
			}

			return ret;
		}

		private void chkMinimumLength_CheckedChanged(object sender, System.EventArgs e)
		{
			// Keeps the number box editable only while a minimum length is required.
			this.nudMinimumLength.Enabled = this.chkMinimumLength.Checked;
			_isDirty = true;
		}

		private void chkRequireUpperCase_CheckedChanged(object sender, System.EventArgs e)
		{
			_isDirty = true;
		}

		private void chkRequireLowerCase_CheckedChanged(object sender, System.EventArgs e)
		{
			_isDirty = true;
		}

		private void chkRequireNonAlphaNumeric_CheckedChanged(object sender, System.EventArgs e)
		{
			_isDirty = true;
		}

		private void chkRequireDigits_CheckedChanged(object sender, System.EventArgs e)
		{
			_isDirty = true;
		}

		private void chkRequireChars_CheckedChanged(object sender, System.EventArgs e)
		{
			_isDirty = true;
		}

		private void nudMinimumLength_ValueChanged(object sender, System.EventArgs e)
		{
			_isDirty = true;
		}

		private void nudMinimumLength_OnValueChange(object sender, System.EventArgs e)
		{
			// Acts only when the value differs from the last accepted one; a value below Min, such
			// as 0, is pushed back to Min (1) before it is recorded.
			if (_nudMinimumLengthValue != this.nudMinimumLength.Value)
			{
				if (this.nudMinimumLength.Value < this.nudMinimumLength.Min)
				{
					this.nudMinimumLength.Value = this.nudMinimumLength.Min;
				}
				_nudMinimumLengthValue = this.nudMinimumLength.Value;
			}
			// Any change event from the box marks the control dirty, even when the value matches
			// the last accepted one.
			_isDirty = true;
		}

		/// <summary>
		/// True once any checkbox or the length box has raised a change event since construction.
		/// </summary>
		public bool IsDirty
		{
			get { return _isDirty; }
		}
	}
}
