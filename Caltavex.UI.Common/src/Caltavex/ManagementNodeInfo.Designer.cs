namespace Caltavex
{
    partial class ManagementNodeInfo
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.titleLabel_ = new System.Windows.Forms.Label();
            this.authLabel_ = new System.Windows.Forms.Label();
            this.otpLabel_ = new System.Windows.Forms.Label();
            this.logsLabel_ = new System.Windows.Forms.Label();
            this.secretLabel_ = new System.Windows.Forms.Label();
            this.policyLabel_ = new System.Windows.Forms.Label();
            this.formLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.installURLValue_ = new Xceed.Editors.WinTextBox();
            this.installURLLabel_ = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this.secretURL_ = new Caltavex.UI.Common.Controls.Layout.LayoutLinkLabel();
            this.policyURL_ = new Caltavex.UI.Common.Controls.Layout.LayoutLinkLabel();
            this.otpURL_ = new Caltavex.UI.Common.Controls.Layout.LayoutLinkLabel();
            this.logsURL_ = new Caltavex.UI.Common.Controls.Layout.LayoutLinkLabel();
            this.authURL_ = new Caltavex.UI.Common.Controls.Layout.LayoutLinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.formLayout_)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.installURLValue_)).BeginInit();
            this.SuspendLayout();
            // 
            // titleLabel_
            // 
            this.formLayout_.SetConstraints(this.titleLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 2, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 8), 0, 0, false));
            this.titleLabel_.Location = new System.Drawing.Point(10, 10);
            this.formLayout_.SetMinimumSize(this.titleLabel_, new System.Drawing.Size(263, 13));
            this.titleLabel_.Name = "titleLabel_";
            this.formLayout_.SetPreferredSize(this.titleLabel_, new System.Drawing.Size(263, 13));
            this.titleLabel_.Size = new System.Drawing.Size(377, 13);
            this.titleLabel_.TabIndex = 0;
            this.titleLabel_.Text = "Management Server Web Services:";
            // 
            // authLabel_
            // 
            this.authLabel_.AutoSize = true;
            this.formLayout_.SetConstraints(this.authLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 4), 0, 0, false));
            this.authLabel_.Location = new System.Drawing.Point(10, 31);
            this.authLabel_.Name = "authLabel_";
            this.authLabel_.Size = new System.Drawing.Size(93, 13);
            this.authLabel_.TabIndex = 1;
            this.authLabel_.Text = "Authentication:";
            // 
            // otpLabel_
            // 
            this.otpLabel_.AutoSize = true;
            this.formLayout_.SetConstraints(this.otpLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 3, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 4), 0, 0, false));
            this.otpLabel_.Location = new System.Drawing.Point(10, 65);
            this.otpLabel_.Name = "otpLabel_";
            this.otpLabel_.Size = new System.Drawing.Size(35, 13);
            this.otpLabel_.TabIndex = 5;
            this.otpLabel_.Text = "OTP:";
            // 
            // logsLabel_
            // 
            this.logsLabel_.AutoSize = true;
            this.formLayout_.SetConstraints(this.logsLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 4), 0, 0, false));
            this.logsLabel_.Location = new System.Drawing.Point(10, 48);
            this.logsLabel_.Name = "logsLabel_";
            this.logsLabel_.Size = new System.Drawing.Size(38, 13);
            this.logsLabel_.TabIndex = 3;
            this.logsLabel_.Text = "Logs:";
            // 
            // secretLabel_
            // 
            this.secretLabel_.AutoSize = true;
            this.formLayout_.SetConstraints(this.secretLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 5, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 4), 0, 0, false));
            this.secretLabel_.Location = new System.Drawing.Point(10, 99);
            this.secretLabel_.Name = "secretLabel_";
            this.secretLabel_.Size = new System.Drawing.Size(114, 13);
            this.secretLabel_.TabIndex = 9;
            this.secretLabel_.Text = "Secrets Exchange:";
            // 
            // policyLabel_
            // 
            this.policyLabel_.AutoSize = true;
            this.formLayout_.SetConstraints(this.policyLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 4, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 5, 4), 0, 0, false));
            this.policyLabel_.Location = new System.Drawing.Point(10, 82);
            this.policyLabel_.Name = "policyLabel_";
            this.policyLabel_.Size = new System.Drawing.Size(54, 13);
            this.policyLabel_.TabIndex = 7;
            this.policyLabel_.Text = "Policies:";
            // 
            // formLayout_
            // 
            this.formLayout_.BottomMargin = 10;
            this.formLayout_.ContainerControl = this;
            this.formLayout_.HorzFarMargin = 10;
            this.formLayout_.HorzNearMargin = 10;
            // 
            // installURLValue_
            // 
            this.formLayout_.SetConstraints(this.installURLValue_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 7, 2, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.installURLValue_.DropDownButton = null;
            this.installURLValue_.Location = new System.Drawing.Point(10, 139);
            this.formLayout_.SetMinimumSize(this.installURLValue_, new System.Drawing.Size(377, 20));
            this.installURLValue_.Name = "installURLValue_";
            this.formLayout_.SetPreferredSize(this.installURLValue_, new System.Drawing.Size(377, 20));
            this.installURLValue_.Size = new System.Drawing.Size(377, 20);
            this.installURLValue_.TabIndex = 12;
            this.installURLValue_.TabStop = true;
            this.installURLValue_.TextBoxArea.Name = "";
            this.installURLValue_.TextBoxArea.ReadOnly = true;
            this.installURLValue_.TextBoxArea.TabIndex = 0;
            this.installURLValue_.UIStyle = Xceed.UI.UIStyle.System;
            // 
            // installURLLabel_
            // 
            this.installURLLabel_.AutoSize = true;
            this.formLayout_.SetConstraints(this.installURLLabel_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 6, 2, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 8, 0, 2), 0, 0, false));
            this.installURLLabel_.Location = new System.Drawing.Point(10, 124);
            this.installURLLabel_.Name = "installURLLabel_";
            this.installURLLabel_.Size = new System.Drawing.Size(105, 13);
            this.installURLLabel_.TabIndex = 11;
            this.installURLLabel_.Text = "lblInstallationURL";
            // 
            // secretURL_
            // 
            this.secretURL_.AutoSize = true;
            this.formLayout_.SetConstraints(this.secretURL_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 5, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 4), 0, 0, false));
            this.secretURL_.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline);
            this.secretURL_.ForeColor = System.Drawing.Color.Blue;
            this.secretURL_.Location = new System.Drawing.Point(129, 99);
            this.secretURL_.Name = "secretURL_";
            this.secretURL_.Size = new System.Drawing.Size(48, 13);
            this.secretURL_.TabIndex = 10;
            this.secretURL_.Text = "<secret>";
            // 
            // policyURL_
            // 
            this.policyURL_.AutoSize = true;
            this.formLayout_.SetConstraints(this.policyURL_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 4, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 4), 0, 0, false));
            this.policyURL_.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline);
            this.policyURL_.ForeColor = System.Drawing.Color.Blue;
            this.policyURL_.Location = new System.Drawing.Point(129, 82);
            this.policyURL_.Name = "policyURL_";
            this.policyURL_.Size = new System.Drawing.Size(46, 13);
            this.policyURL_.TabIndex = 8;
            this.policyURL_.Text = "<policy>";
            // 
            // otpURL_
            // 
            this.otpURL_.AutoSize = true;
            this.formLayout_.SetConstraints(this.otpURL_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 3, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 4), 0, 0, false));
            this.otpURL_.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline);
            this.otpURL_.ForeColor = System.Drawing.Color.Blue;
            this.otpURL_.Location = new System.Drawing.Point(129, 65);
            this.otpURL_.Name = "otpURL_";
            this.otpURL_.Size = new System.Drawing.Size(34, 13);
            this.otpURL_.TabIndex = 6;
            this.otpURL_.Text = "<otp>";
            // 
            // logsURL_
            // 
            this.logsURL_.AutoSize = true;
            this.formLayout_.SetConstraints(this.logsURL_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 2, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 4), 0, 0, false));
            this.logsURL_.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline);
            this.logsURL_.ForeColor = System.Drawing.Color.Blue;
            this.logsURL_.Location = new System.Drawing.Point(129, 48);
            this.logsURL_.Name = "logsURL_";
            this.logsURL_.Size = new System.Drawing.Size(38, 13);
            this.logsURL_.TabIndex = 4;
            this.logsURL_.Text = "<logs>";
            // 
            // authURL_
            // 
            this.authURL_.AutoSize = true;
            this.formLayout_.SetConstraints(this.authURL_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 4), 0, 0, false));
            this.authURL_.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline);
            this.authURL_.ForeColor = System.Drawing.Color.Blue;
            this.authURL_.Location = new System.Drawing.Point(129, 31);
            this.authURL_.Name = "authURL_";
            this.authURL_.Size = new System.Drawing.Size(40, 13);
            this.authURL_.TabIndex = 2;
            this.authURL_.Text = "<auth>";
            // 
            // ManagementNodeInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.installURLValue_);
            this.Controls.Add(this.installURLLabel_);
            this.Controls.Add(this.authURL_);
            this.Controls.Add(this.logsURL_);
            this.Controls.Add(this.otpURL_);
            this.Controls.Add(this.policyURL_);
            this.Controls.Add(this.secretURL_);
            this.Controls.Add(this.policyLabel_);
            this.Controls.Add(this.secretLabel_);
            this.Controls.Add(this.logsLabel_);
            this.Controls.Add(this.otpLabel_);
            this.Controls.Add(this.authLabel_);
            this.Controls.Add(this.titleLabel_);
            this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MinimumSize = new System.Drawing.Size(397, 180);
            this.Name = "ManagementNodeInfo";
            this.Size = new System.Drawing.Size(397, 180);
            ((System.ComponentModel.ISupportInitialize)(this.formLayout_)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.installURLValue_)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label titleLabel_;
        private System.Windows.Forms.Label authLabel_;
        private System.Windows.Forms.Label otpLabel_;
        private System.Windows.Forms.Label logsLabel_;
        private System.Windows.Forms.Label secretLabel_;
        private System.Windows.Forms.Label policyLabel_;
        private Syncfusion.Windows.Forms.Tools.GridBagLayout formLayout_;
        private Caltavex.UI.Common.Controls.Layout.LayoutLinkLabel authURL_;
        private Caltavex.UI.Common.Controls.Layout.LayoutLinkLabel logsURL_;
        private Caltavex.UI.Common.Controls.Layout.LayoutLinkLabel otpURL_;
        private Caltavex.UI.Common.Controls.Layout.LayoutLinkLabel policyURL_;
        private Caltavex.UI.Common.Controls.Layout.LayoutLinkLabel secretURL_;
        private Xceed.Editors.WinTextBox installURLValue_;
        private Caltavex.UI.Common.Controls.Layout.LayoutLabel installURLLabel_;
    }
}
