namespace Caltavex.UI.Common.Controls.Layout
{
    partial class LayoutMiddleLinkLabel
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._linkLabel = new Caltavex.UI.Common.Controls.Basic.HelpLink();
            this.GB_control = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this._lblPostText = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this._lblPreText = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            this._labelDummy = new Caltavex.UI.Common.Controls.Layout.LayoutLabel();
            ((System.ComponentModel.ISupportInitialize)(this.GB_control)).BeginInit();
            this.SuspendLayout();
            // 
            // _linkLabel
            // 
            this._linkLabel.AutoSize = true;
            this.GB_control.SetConstraints(this._linkLabel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this._linkLabel.Location = new System.Drawing.Point(98, 5);
            this._linkLabel.Name = "_linkLabel";
            this._linkLabel.Size = new System.Drawing.Size(70, 13);
            this._linkLabel.TabIndex = 2;
            this._linkLabel.TabStop = true;
            this._linkLabel.Text = "LINK_LABEL";
            this._linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._linkLabel_LinkClicked);
            // 
            // GB_control
            // 
            this.GB_control.ContainerControl = this;
            // 
            // _lblPostText
            // 
            this._lblPostText.AutoSize = true;
            this.GB_control.SetConstraints(this._lblPostText, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this._lblPostText.Location = new System.Drawing.Point(168, 5);
            this._lblPostText.Name = "_lblPostText";
            this._lblPostText.Size = new System.Drawing.Size(101, 13);
            this._lblPostText.TabIndex = 1;
            this._lblPostText.Text = "Text after label........";
            // 
            // _lblPreText
            // 
            this._lblPreText.AutoSize = true;
            this.GB_control.SetConstraints(this._lblPreText, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this._lblPreText.Location = new System.Drawing.Point(0, 5);
            this._lblPreText.Name = "_lblPreText";
            this._lblPreText.Size = new System.Drawing.Size(98, 13);
            this._lblPreText.TabIndex = 0;
            this._lblPreText.Text = "Text before the link";
            // 
            // _labelDummy
            // 
            this._labelDummy.AutoSize = true;
            this.GB_control.SetConstraints(this._labelDummy, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(3, 0, 1, 1, 2D, 0D, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this._labelDummy.Location = new System.Drawing.Point(269, 5);
            this.GB_control.SetMinimumSize(this._labelDummy, new System.Drawing.Size(0, 13));
            this._labelDummy.Name = "_labelDummy";
            this.GB_control.SetPreferredSize(this._labelDummy, new System.Drawing.Size(0, 13));
            this._labelDummy.Size = new System.Drawing.Size(0, 13);
            this._labelDummy.TabIndex = 3;
            // 
            // LayoutMiddleLinkLabel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this._labelDummy);
            this.Controls.Add(this._linkLabel);
            this.Controls.Add(this._lblPostText);
            this.Controls.Add(this._lblPreText);
            this.Name = "LayoutMiddleLinkLabel";
            this.Size = new System.Drawing.Size(272, 23);
            ((System.ComponentModel.ISupportInitialize)(this.GB_control)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Caltavex.UI.Common.Controls.Layout.LayoutLabel _lblPreText;
        private Caltavex.UI.Common.Controls.Layout.LayoutLabel _lblPostText;
        private Caltavex.UI.Common.Controls.Basic.HelpLink _linkLabel;
        private Syncfusion.Windows.Forms.Tools.GridBagLayout GB_control;
        private LayoutLabel _labelDummy;
    }
}
