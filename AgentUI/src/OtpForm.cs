/*
 * Collects a one-time password typed across five text boxes of four characters each and returns it
 * uppercased through Otp. Each box's Tag points to the next box, and the last box's Tag points to
 * the OK button. When a box gets more than four characters, the surplus moves into the next box,
 * so pasted text spreads across the boxes. After every change the OK button is enabled only when
 * all twenty characters are filled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Windows.Forms;

using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Utils;
using Caltavex.Utils.Resources;

using Syncfusion.Windows.Forms.Tools;

namespace Agent.UI
{
	/// <summary>
	/// Retrieve an OTP password from the user
	/// </summary>
	public class OtpForm : System.Windows.Forms.Form
	{
		private class Strings
		{
			/// <summary>
			/// Resource keys looked up in the supplied ResourceManager by Localize_.
			/// </summary>
			internal const string OtpForm_btnCancel_Text = "BtnCancel";
			internal const string OtpForm_btnOK_Text = "BtnOK";
			internal const string OtpForm_lblDescription_Text = "OtpForm_lblDescription_Text";
			internal const string OtpForm_lblEnterPassword_Text = "OtpForm_lblEnterPassword_Text";
			internal const string OtpForm_lblHostName_Text = "OtpForm_lblHostName_Text";
			internal const string OtpForm_otpValidationError = "OtpForm_otpValidationError";
		}

		/// <summary>
		/// Characters per box; five boxes times four gives the twenty characters that enable OK.
		/// </summary>
		private const int MAX_TEXTBOX_LENGTH = 4;

		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// Content pane layout
		/// </summary>
		private GridBagLayout gblForm_;

		/// <summary>
		/// "Enter password..." label
		/// </summary>
		private LayoutLabel lblEnterPassword_;

		private System.Windows.Forms.TextBox txtBox2_;

		private System.Windows.Forms.TextBox txtBox1_;

		/// <summary>
		/// Container panel for buttons pane
		/// Default height - 40
		/// </summary>
		private LayoutPanel panelButtons_;

		private System.Windows.Forms.TextBox txtBox5_;
		
		private System.Windows.Forms.TextBox txtBox4_;

		private System.Windows.Forms.TextBox txtBox3_;

		/// <summary>
		/// Left-right label spacers
		/// </summary>
		private LayoutLabel lblSpacer2_;

		private LayoutLabel lblSpacer1_;

		/// <summary>
		/// Buttons pane layout
		/// </summary>
		private GridBagLayout gblButtons_;

		/// <summary>
		/// Expanding label occupies all free space between buttons
		/// </summary>
		private LayoutLabel lblSpacer3_;

		/// <summary>
		/// OK and Cancel buttons
		/// </summary>
		private LayoutXPButton btnOK_;
		
		private LayoutXPButton btnCancel_;

		private System.Windows.Forms.Label lblDescription_;
		
		private LayoutLabel lblHostName_;

		private ResourceManager resourceManager_;

		private TextBox[] textBoxes_;

		private string computerName_;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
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
			this.gblForm_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.lblEnterPassword_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.txtBox1_ = new System.Windows.Forms.TextBox();
			this.txtBox2_ = new System.Windows.Forms.TextBox();
			this.txtBox3_ = new System.Windows.Forms.TextBox();
			this.txtBox4_ = new System.Windows.Forms.TextBox();
			this.txtBox5_ = new System.Windows.Forms.TextBox();
			this.panelButtons_ = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
			this.lblSpacer3_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.btnOK_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			this.btnCancel_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			this.lblSpacer1_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.lblSpacer2_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.lblDescription_ = new System.Windows.Forms.Label();
			this.lblHostName_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
			this.gblButtons_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			((System.ComponentModel.ISupportInitialize)(this.gblForm_)).BeginInit();
			this.panelButtons_.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gblButtons_)).BeginInit();
			this.SuspendLayout();
			// 
			// gblForm_
			// 
			this.gblForm_.ContainerControl = this;
			// 
			// lblEnterPassword_
			// 
			this.lblEnterPassword_.AutoSize = true;
			this.gblForm_.SetConstraints(this.lblEnterPassword_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 7, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(5, 10, 5, 10), 0, 0, false));
			this.lblEnterPassword_.Location = new System.Drawing.Point(5, 73);
			this.lblEnterPassword_.Name = "_lblEnterPassword";
			this.lblEnterPassword_.Size = new System.Drawing.Size(94, 13);
			this.lblEnterPassword_.TabIndex = 8;
			this.lblEnterPassword_.Text = "_lblEnterPassword";
			// 
			// txtBox1_
			// 
			this.gblForm_.SetConstraints(this.txtBox1_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 3, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 0), 0, 0, false));
			this.txtBox1_.Location = new System.Drawing.Point(27, 96);
			this.txtBox1_.Name = "_txtBox1";
			this.txtBox1_.Size = new System.Drawing.Size(51, 20);
			this.txtBox1_.TabIndex = 0;
			this.txtBox1_.TextChanged += new System.EventHandler(this.txtBox_TextChanged_);
			// 
			// txtBox2_
			// 
			this.gblForm_.SetConstraints(this.txtBox2_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 3, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 0), 0, 0, false));
			this.txtBox2_.Location = new System.Drawing.Point(88, 96);
			this.txtBox2_.Name = "_txtBox2";
			this.txtBox2_.Size = new System.Drawing.Size(51, 20);
			this.txtBox2_.TabIndex = 1;
			this.txtBox2_.TextChanged += new System.EventHandler(this.txtBox_TextChanged_);
			// 
			// txtBox3_
			// 
			this.gblForm_.SetConstraints(this.txtBox3_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(3, 3, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 0), 0, 0, false));
			this.txtBox3_.Location = new System.Drawing.Point(149, 96);
			this.gblForm_.SetMinimumSize(this.txtBox3_, new System.Drawing.Size(51, 20));
			this.txtBox3_.Name = "_txtBox3";
			this.gblForm_.SetPreferredSize(this.txtBox3_, new System.Drawing.Size(51, 20));
			this.txtBox3_.Size = new System.Drawing.Size(51, 20);
			this.txtBox3_.TabIndex = 2;
			this.txtBox3_.TextChanged += new System.EventHandler(this.txtBox_TextChanged_);
			// 
			// txtBox4_
			// 
			this.gblForm_.SetConstraints(this.txtBox4_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(4, 3, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 0), 0, 0, false));
			this.txtBox4_.Location = new System.Drawing.Point(210, 96);
			this.txtBox4_.Name = "_txtBox4";
			this.txtBox4_.Size = new System.Drawing.Size(51, 20);
			this.txtBox4_.TabIndex = 3;
			this.txtBox4_.TextChanged += new System.EventHandler(this.txtBox_TextChanged_);
			// 
			// txtBox5_
			// 
			this.gblForm_.SetConstraints(this.txtBox5_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(5, 3, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.txtBox5_.Location = new System.Drawing.Point(271, 96);
			this.txtBox5_.Name = "_txtBox5";
			this.txtBox5_.Size = new System.Drawing.Size(51, 20);
			this.txtBox5_.TabIndex = 4;
			this.txtBox5_.TextChanged += new System.EventHandler(this.txtBox_TextChanged_);
			// 
			// panelButtons_
			// 
			this.gblForm_.SetConstraints(this.panelButtons_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 5, 7, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 10, 0, 0), 0, 0, false));
			this.panelButtons_.Controls.Add(this.lblSpacer3_);
			this.panelButtons_.Controls.Add(this.btnOK_);
			this.panelButtons_.Controls.Add(this.btnCancel_);
			this.panelButtons_.Location = new System.Drawing.Point(0, 126);
			this.gblForm_.SetMinimumSize(this.panelButtons_, new System.Drawing.Size(351, 40));
			this.panelButtons_.Name = "_panelButtons";
			this.gblForm_.SetPreferredSize(this.panelButtons_, new System.Drawing.Size(351, 40));
			this.panelButtons_.PreferredSize = new System.Drawing.Size(351, 40);
			this.panelButtons_.Size = new System.Drawing.Size(351, 40);
			this.panelButtons_.TabIndex = 10;
			// 
			// lblSpacer3_
			// 
			this.lblSpacer3_.AutoSize = true;
			this.gblButtons_.SetConstraints(this.lblSpacer3_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.lblSpacer3_.Location = new System.Drawing.Point(0, 0);
			this.lblSpacer3_.Name = "_lblSpacer3";
			this.lblSpacer3_.Size = new System.Drawing.Size(0, 13);
			this.lblSpacer3_.TabIndex = 10;
			// 
			// btnOK_
			// 
			this.btnOK_.AutoSize = true;
			this.gblButtons_.SetConstraints(this.btnOK_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 0), 0, 0, false));
			this.btnOK_.Enabled = false;
			this.btnOK_.HGap = 15;
			this.btnOK_.Location = new System.Drawing.Point(166, 7);
			this.btnOK_.Name = "_btnOK";
			this.btnOK_.Size = new System.Drawing.Size(75, 26);
			this.btnOK_.TabIndex = 5;
			this.btnOK_.Text = "_btnOK";
			this.btnOK_.Click += new System.EventHandler(this.btnOK_Click_);
			// 
			// btnCancel_
			// 
			this.btnCancel_.AutoSize = true;
			this.gblButtons_.SetConstraints(this.btnCancel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 10, 0), 0, 0, false));
			this.btnCancel_.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel_.HGap = 15;
			this.btnCancel_.Location = new System.Drawing.Point(246, 7);
			this.btnCancel_.Name = "_btnCancel";
			this.btnCancel_.Size = new System.Drawing.Size(95, 26);
			this.btnCancel_.TabIndex = 6;
			this.btnCancel_.Text = "_btnCancel";
			// 
			// lblSpacer1_
			// 
			this.lblSpacer1_.AutoSize = true;
			this.gblForm_.SetConstraints(this.lblSpacer1_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 3, 1, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.lblSpacer1_.Location = new System.Drawing.Point(0, 0);
			this.lblSpacer1_.Name = "_lblSpacer1";
			this.lblSpacer1_.Size = new System.Drawing.Size(0, 13);
			this.lblSpacer1_.TabIndex = 10;
			// 
			// lblSpacer2_
			// 
			this.lblSpacer2_.AutoSize = true;
			this.gblForm_.SetConstraints(this.lblSpacer2_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(6, 3, 1, 1, 1D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
			this.lblSpacer2_.Location = new System.Drawing.Point(0, 0);
			this.lblSpacer2_.Name = "_lblSpacer2";
			this.lblSpacer2_.Size = new System.Drawing.Size(0, 13);
			this.lblSpacer2_.TabIndex = 10;
			// 
			// lblDescription_
			// 
			this.lblDescription_.AutoEllipsis = true;
			this.gblForm_.SetConstraints(this.lblDescription_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 7, 1, 1D, 1D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Both, new Syncfusion.Windows.Forms.Tools.Insets(5, 5, 5, 0), 0, 0, false));
			this.lblDescription_.Location = new System.Drawing.Point(5, 5);
			this.gblForm_.SetMinimumSize(this.lblDescription_, new System.Drawing.Size(340, 70));
			this.lblDescription_.Name = "_lblDescription";
			this.gblForm_.SetPreferredSize(this.lblDescription_, new System.Drawing.Size(340, 70));
			this.lblDescription_.Size = new System.Drawing.Size(341, 40);
			this.lblDescription_.TabIndex = 7;
			this.lblDescription_.Text = "_lblDescription";
			// 
			// lblHostName_
			// 
			this.lblHostName_.AutoSize = true;
			this.gblForm_.SetConstraints(this.lblHostName_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 7, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(5, 5, 5, 0), 0, 0, false));
			this.lblHostName_.Location = new System.Drawing.Point(5, 50);
			this.lblHostName_.Name = "_lblHostName";
			this.lblHostName_.Size = new System.Drawing.Size(73, 13);
			this.lblHostName_.TabIndex = 9;
			this.lblHostName_.Text = "_lblHostName";
			// 
			// gblButtons_
			// 
			this.gblButtons_.ContainerControl = this.panelButtons_;
			// 
			// OtpForm
			// 
			this.AcceptButton = this.btnOK_;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel_;
			this.ClientSize = new System.Drawing.Size(350, 166);
			this.Controls.Add(this.lblHostName_);
			this.Controls.Add(this.lblDescription_);
			this.Controls.Add(this.lblSpacer2_);
			this.Controls.Add(this.lblSpacer1_);
			this.Controls.Add(this.panelButtons_);
			this.Controls.Add(this.txtBox5_);
			this.Controls.Add(this.txtBox4_);
			this.Controls.Add(this.txtBox3_);
			this.Controls.Add(this.txtBox2_);
			this.Controls.Add(this.txtBox1_);
			this.Controls.Add(this.lblEnterPassword_);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OtpForm";
			this.Text = "OtpForm";
			((System.ComponentModel.ISupportInitialize)(this.gblForm_)).EndInit();
			this.panelButtons_.ResumeLayout(false);
			this.panelButtons_.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.gblButtons_)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Create a new instance
		/// </summary>
		public OtpForm(string title, ResourceManager resourceManager, string computerName)
		{
			InitializeComponent();

			Icon = ControlUtils.AgentIcon;
			Text = title;
			resourceManager_ = resourceManager;
			computerName_ = computerName;

			Localize_();

			// The localized host-name text is used as a format template that receives the computer
			// name, so Localize_ has to run before this line.
			lblHostName_.Text = string.Format(lblHostName_.Text, computerName_);

			textBoxes_ = new TextBox[] { txtBox1_, txtBox2_, txtBox3_, txtBox4_, txtBox5_ };

			// Chains each box to its successor through Tag, which txtBox_TextChanged_ follows to
			// move overflow forward.
			for (int i = 0; i < textBoxes_.Length - 1; ++i)
			{
				textBoxes_[i].Tag = textBoxes_[i + 1];
			}

			// Overflow from the last box only moves focus to OK; the button is not a TextBox, so
			// the extra characters are dropped.
			textBoxes_[textBoxes_.Length - 1].Tag = btnOK_;

			ControlUtils.AdjustButtonsWidths(btnCancel_, btnOK_);
		}

		/// <summary>
		/// Get the retreived OTP
		/// </summary>
		public string Otp
		{
			get
			{
				StringBuilder otp = new StringBuilder();
				foreach (TextBox textBox in textBoxes_)
				{
					otp.Append(textBox.Text);
				}

				// Uppercasing makes the entered case irrelevant to the result.
				return otp.ToString().ToUpperInvariant();
			}
		}

		/// <summary>
		/// Localize controls
		/// </summary>
		private void Localize_()
		{
			btnCancel_.Text = LocalizationUtils.GetString(resourceManager_, Strings.OtpForm_btnCancel_Text);
			btnOK_.Text = LocalizationUtils.GetString(resourceManager_, Strings.OtpForm_btnOK_Text);
			lblDescription_.Text = LocalizationUtils.GetString(resourceManager_, Strings.OtpForm_lblDescription_Text);
			lblEnterPassword_.Text = LocalizationUtils.GetString(resourceManager_, Strings.OtpForm_lblEnterPassword_Text);
			lblHostName_.Text = LocalizationUtils.GetString(resourceManager_, Strings.OtpForm_lblHostName_Text);
		}

		/// <summary>
		/// Ok pressed
		/// </summary>
		private void btnOK_Click_(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		private void txtBox_TextChanged_(object sender, EventArgs e)
		{
			TextBox txtBox = sender as TextBox;
			if (txtBox != null)
			{
				// Dashes are stripped, so a pasted "ABCD-EFGH" counts as eight characters.
				string content = txtBox.Text.Replace("-", "");
				if (content.Length > MAX_TEXTBOX_LENGTH)
				{
					// Worked example for "ABCDEFGH" pasted into box 1: box 1 keeps "ABCD" and box
					// 2 receives "EFGH". Setting box 2's Text raises its own TextChanged, so
					// longer pastes cascade down the chain.
					string firstHalf = content.Substring(0, MAX_TEXTBOX_LENGTH);
					string secondHalf = content.Substring(MAX_TEXTBOX_LENGTH);

					// Reassigning Text raises this handler again for the same box, which then
					// takes the four-or-fewer branch.
					txtBox.Text = firstHalf;
					Control nextTextBox = txtBox.Tag as Control;

					if (nextTextBox != null)
					{
						nextTextBox.Focus();
						TextBox secondTextBox = nextTextBox as TextBox;
						if (secondTextBox != null)
						{
							secondTextBox.Text = secondHalf;
						}
					}
				}
				else
				{
					if (txtBox.Text != content)
					{
						// Assigning only when text differs avoids raising TextChanged again when
						// there is nothing to strip.
						txtBox.Text = content;
					}

					// Reassigning Text moves the caret to the start, so it is put back after the
					// at-most-four characters.
					txtBox.SelectionStart = MAX_TEXTBOX_LENGTH;
				}

				// Checked after any redistribution, so a box that cascades still ends in the right
				// enabled state.
				if (Otp.Length == MAX_TEXTBOX_LENGTH * textBoxes_.Length)
				{
					btnOK_.Enabled = true;
				}
				else
				{
					btnOK_.Enabled = false;
				}
			}
		}
	}
}
