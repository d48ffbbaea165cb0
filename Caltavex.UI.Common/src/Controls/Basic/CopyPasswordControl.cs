/*
 * Shows a read-only password in a group box with two buttons. One button copies the shown text to
 * the clipboard. The other asks a caller-supplied EmailFormatter for a subject and body and passes
 * them to a MailLauncher. Clipboard failures are reported through OnError instead of being thrown.
 * Both buttons start disabled and follow the control's own Enabled state.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using Caltavex.Utils;
using Syncfusion.Windows.Forms.Tools;
using Caltavex.UI.Common.Controls.Layout;

namespace Caltavex.UI.Common.Controls.Basic
{
	public class CopyPasswordControl : System.Windows.Forms.UserControl
	{
		#region Event Definitions

		public delegate void EmailFormatterHandler(object sender, 
													out string emailSubject, 
													out string emailBody);

		public delegate void ErrorHandler(object sender, 
											ErrorEventArgs e);

		/// <summary>
		/// Carries the exception caught while copying to the clipboard to OnError subscribers.
		/// </summary>
		public class ErrorEventArgs : EventArgs
		{
			private Exception exception_;

			public ErrorEventArgs(Exception exception)
			{
				exception_ = exception;
			}

			public Exception InnerException
			{
				get
				{
					return exception_;
				}
			}
		}

		#endregion // Event Definitions
		
		/// <summary>
		/// Two percent-encoded line feeds, exposed for formatters that build a mail body.
		/// </summary>
		public const string EmailNewParagraph = "%0A%0A";

		private System.Windows.Forms.GroupBox pwdGroupBox_;

		private Xceed.Editors.WinTextBox pwdTextBox_;
		private LayoutXPButton copyPwdBtn_;
		private LayoutXPButton emailBtn_;
		private GridBagLayout centerGridBagLayout_;
		private BorderLayout mainBorderLayout_;
		private System.ComponentModel.IContainer components;
		private MailLauncher mailLauncher_;
		private EmailFormatterHandler EmailFormatter_ = null;

		public CopyPasswordControl()
		{	
			InitializeComponent();
			// Created once and reused for every email button click.
			this.mailLauncher_ = new MailLauncher(Caltavex.Utils.Trace.TracerFactory.GetDefaultTracer(), true);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Code for AutoEnabling controls

		/// <summary>
		/// Both buttons are created disabled, so enabling the control is what makes them clickable;
		/// the text box keeps its own disabled state.
		/// </summary>
		protected override void OnEnabledChanged(EventArgs e)
		{			
			base.OnEnabledChanged (e);

			copyPwdBtn_.Enabled = this.Enabled;
			emailBtn_.Enabled = this.Enabled;
		}

		#endregion 

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.pwdGroupBox_ = new System.Windows.Forms.GroupBox();
			this.pwdTextBox_ = new Xceed.Editors.WinTextBox();
			this.copyPwdBtn_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			this.emailBtn_ = new Caltavex.UI.Common.Controls.Layout.LayoutXPButton();
			this.centerGridBagLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
			this.mainBorderLayout_ = new Syncfusion.Windows.Forms.Tools.BorderLayout(this.components);
			this.pwdGroupBox_.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pwdTextBox_)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.centerGridBagLayout_)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mainBorderLayout_)).BeginInit();
			this.SuspendLayout();
			// 
			// pwdGroupBox_
			// 
			this.pwdGroupBox_.Controls.Add(this.pwdTextBox_);
			this.pwdGroupBox_.Controls.Add(this.copyPwdBtn_);
			this.pwdGroupBox_.Controls.Add(this.emailBtn_);
			this.pwdGroupBox_.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(73)), ((System.Byte)(123)), ((System.Byte)(225)));
			this.pwdGroupBox_.Location = new System.Drawing.Point(5, 5);
			this.pwdGroupBox_.Name = "_pwdGroupBox";
			this.mainBorderLayout_.SetPosition(this.pwdGroupBox_, Syncfusion.Windows.Forms.Tools.BorderPosition.Center);
			this.mainBorderLayout_.SetPreferredSize(this.pwdGroupBox_, new System.Drawing.Size(288, 90));
			this.pwdGroupBox_.Size = new System.Drawing.Size(318, 94);
			this.pwdGroupBox_.TabIndex = 3;
			this.pwdGroupBox_.TabStop = false;
			this.pwdGroupBox_.Text = "Suspend Password";
			// 
			// pwdTextBox_
			// 
			this.centerGridBagLayout_.SetConstraints(this.pwdTextBox_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 2, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 10, 0, 10), 0, 0, false));
			this.pwdTextBox_.Controls.Add(this.pwdTextBox_.TextBoxArea);
			this.pwdTextBox_.DropDownButton = null;
			this.pwdTextBox_.Enabled = false;
			this.pwdTextBox_.Location = new System.Drawing.Point(10, 25);
			this.centerGridBagLayout_.SetMinimumSize(this.pwdTextBox_, new System.Drawing.Size(40, 20));
			this.pwdTextBox_.Name = "_pwdTextBox";
			this.centerGridBagLayout_.SetPreferredSize(this.pwdTextBox_, new System.Drawing.Size(40, 20));
			this.pwdTextBox_.Size = new System.Drawing.Size(298, 20);
			this.pwdTextBox_.TabIndex = 0;
			this.pwdTextBox_.TabStop = true;
			this.pwdTextBox_.TextBoxArea.Multiline = true;
			this.pwdTextBox_.TextBoxArea.Name = "";
			this.pwdTextBox_.TextBoxArea.ReadOnly = true;
			this.pwdTextBox_.TextBoxArea.SelectOnFocus = true;
			this.pwdTextBox_.TextBoxArea.TabIndex = 0;
			this.pwdTextBox_.TextBoxArea.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.pwdTextBox_.UIStyle = Xceed.UI.UIStyle.Office2003;
			// 
			// copyPwdBtn_
			// 
			this.copyPwdBtn_.AutoSize = true;
			this.centerGridBagLayout_.SetConstraints(this.copyPwdBtn_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Right, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 0), 0, 0, false));
			this.copyPwdBtn_.Enabled = false;
			this.copyPwdBtn_.ForeColor = System.Drawing.SystemColors.ControlText;
			this.copyPwdBtn_.HGap = 15;
			this.copyPwdBtn_.Location = new System.Drawing.Point(40, 55);
			this.copyPwdBtn_.Name = "_copyPwdBtn";
			this.copyPwdBtn_.Size = new System.Drawing.Size(117, 23);
			this.copyPwdBtn_.TabIndex = 1;
			this.copyPwdBtn_.Text = "Copy Password";
			this.copyPwdBtn_.UIStyle = Xceed.UI.UIStyle.Office2003;
			this.copyPwdBtn_.Click += new System.EventHandler(this.copyPwdBtn_Click_);
			// 
			// emailBtn_
			// 
			this.emailBtn_.AutoSize = true;
			this.centerGridBagLayout_.SetConstraints(this.emailBtn_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(5, 0, 0, 0), 0, 0, false));
			this.emailBtn_.Enabled = false;
			this.emailBtn_.ForeColor = System.Drawing.SystemColors.ControlText;
			this.emailBtn_.HGap = 15;
			this.emailBtn_.Location = new System.Drawing.Point(167, 55);
			this.emailBtn_.Name = "_emailBtn";
			this.emailBtn_.Size = new System.Drawing.Size(111, 23);
			this.emailBtn_.TabIndex = 2;
			this.emailBtn_.Text = "Send by Email";
			this.emailBtn_.UIStyle = Xceed.UI.UIStyle.Office2003;
			this.emailBtn_.Click += new System.EventHandler(this.emailBtn_Click_);
			// 
			// centerGridBagLayout_
			// 
			this.centerGridBagLayout_.BottomMargin = 10;
			this.centerGridBagLayout_.ContainerControl = this.pwdGroupBox_;
			this.centerGridBagLayout_.HorzFarMargin = 10;
			this.centerGridBagLayout_.HorzNearMargin = 10;
			this.centerGridBagLayout_.TopMargin = 10;
			// 
			// mainBorderLayout_
			// 
			this.mainBorderLayout_.BottomMargin = 5;
			this.mainBorderLayout_.ContainerControl = this;
			this.mainBorderLayout_.HGap = 0;
			this.mainBorderLayout_.HorzFarMargin = 5;
			this.mainBorderLayout_.HorzNearMargin = 5;
			this.mainBorderLayout_.TopMargin = 5;
			this.mainBorderLayout_.VGap = 0;
			// 
			// CopyPasswordControl
			// 
			this.Controls.Add(this.pwdGroupBox_);
			this.Name = "CopyPasswordControl";
			this.Size = new System.Drawing.Size(328, 104);
			this.pwdGroupBox_.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pwdTextBox_)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.centerGridBagLayout_)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mainBorderLayout_)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void copyPwdBtn_Click_(object sender, EventArgs e)
		{
			try
			{
				// Any failure here goes to OnError, and if nobody has subscribed, the exception is
				// dropped.
				Clipboard.SetDataObject(pwdTextBox_.TextBoxArea.Text);
			}
			catch (System.Exception ex)
			{
				FireOnError_(ex);
			}
		}

		private void emailBtn_Click_(object sender, EventArgs e)
		{
			// Nothing happens on click until a formatter has been assigned.
			if (EmailFormatter_ != null)
			{
				string emailSubject;
				string emailBody;

				EmailFormatter_(this, out emailSubject, out emailBody);

				this.mailLauncher_.SendEMail(null, emailSubject, emailBody);
			}
		}

		#region Events

		public event ErrorHandler OnError;

		private void FireOnError_(Exception e)
		{
			if (OnError != null)
			{
				OnError(this, new ErrorEventArgs(e));
			}
		}
		#endregion // Events

		#region Properties

		/// <summary>
		/// This property is write-only and hidden from the designer's property grid, so it has to
		/// be assigned in code.
		/// </summary>
		[Browsable(false)]
		public EmailFormatterHandler EmailFormatter
		{
			set 
			{ 
				this.EmailFormatter_ = value; 
			}
		}

		public string Password
		{
			get { return (pwdTextBox_.TextBoxArea.Text); }
			set { pwdTextBox_.TextBoxArea.Text = value; }
		}

		public string Title 
		{ 
			get { return (pwdGroupBox_.Text); }  
			set { pwdGroupBox_.Text = value; } 
		}

		public string CopyText 
		{ 
			get { return (copyPwdBtn_.Text); }  
			set 
			{ 
				copyPwdBtn_.Text = value;
				// Both buttons are passed so they are re-sized as a pair after the caption
				// changes, and SendEmailText does the same.
				LayoutXPButton.SetButtonsWidthToMax(new LayoutXPButton[] {copyPwdBtn_, emailBtn_ });
			} 
		}

		public string SendEmailText 
		{ 
			get { return (emailBtn_.Text); }  
			set 
			{ 
				emailBtn_.Text = value; 
				LayoutXPButton.SetButtonsWidthToMax(new LayoutXPButton[] {copyPwdBtn_, emailBtn_ });
			} 
		}

		#endregion
	}
}
