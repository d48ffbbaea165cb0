namespace Caltavex
{
    partial class SDTCommentsTool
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SDTCommentsTool));
            this.GridBagLayoutSDTCommentsTool_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.txtDescription_ = new System.Windows.Forms.TextBox();
            this.btClose_ = new System.Windows.Forms.Button();
            this.btSubmit_ = new System.Windows.Forms.Button();
            this.labDescription_ = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.GridBagLayoutSDTCommentsTool_)).BeginInit();
            this.SuspendLayout();
            // 
            // GridBagLayoutSDTCommentsTool_
            // 
            this.GridBagLayoutSDTCommentsTool_.ContainerControl = this;
            // 
            // txtDescription_
            // 
            this.GridBagLayoutSDTCommentsTool_.SetConstraints(this.txtDescription_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 2, 3, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.NorthWest, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(5, 8, 15, 0), 0, 0, false));
            this.txtDescription_.Location = new System.Drawing.Point(9, 76);
            this.GridBagLayoutSDTCommentsTool_.SetMinimumSize(this.txtDescription_, new System.Drawing.Size(438, 64));
            this.txtDescription_.Multiline = true;
            this.txtDescription_.Name = "txtDescription_";
            this.GridBagLayoutSDTCommentsTool_.SetPreferredSize(this.txtDescription_, new System.Drawing.Size(438, 64));
            this.txtDescription_.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDescription_.Size = new System.Drawing.Size(708, 64);
            this.txtDescription_.TabIndex = 1;
            this.txtDescription_.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtDescription__KeyDown);
            // 
            // btClose_
            // 
            this.GridBagLayoutSDTCommentsTool_.SetConstraints(this.btClose_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 4, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.SouthEast, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 5, 15, 5), 0, 0, false));
            this.btClose_.Location = new System.Drawing.Point(649, 148);
            this.btClose_.Name = "btClose_";
            this.btClose_.Size = new System.Drawing.Size(68, 23);
            this.btClose_.TabIndex = 4;
            this.btClose_.Text = "Close";
            this.btClose_.UseVisualStyleBackColor = true;
            this.btClose_.Click += new System.EventHandler(this.btCloseClick_);
            // 
            // btSubmit_
            // 
            this.GridBagLayoutSDTCommentsTool_.SetConstraints(this.btSubmit_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 4, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.East, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 8, 10, 5), 0, 0, false));
            this.btSubmit_.Location = new System.Drawing.Point(564, 148);
            this.btSubmit_.Name = "btSubmit_";
            this.btSubmit_.Size = new System.Drawing.Size(75, 23);
            this.btSubmit_.TabIndex = 5;
            this.btSubmit_.Text = "Submit";
            this.btSubmit_.UseVisualStyleBackColor = true;
            this.btSubmit_.Click += new System.EventHandler(this.btSubmitClick_);
            // 
            // labDescription_
            // 
            this.labDescription_.AutoSize = true;
            this.GridBagLayoutSDTCommentsTool_.SetConstraints(this.labDescription_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(5, 5, 0, 0), 0, 0, false));
            this.labDescription_.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.labDescription_.Location = new System.Drawing.Point(9, 8);
            this.labDescription_.Name = "labDescription_";
            this.labDescription_.Size = new System.Drawing.Size(640, 60);
            this.labDescription_.TabIndex = 6;
            this.labDescription_.Text = resources.GetString("labDescription_.Text");
            // 
            // SDTCommentsTool
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(736, 179);
            this.Controls.Add(this.labDescription_);
            this.Controls.Add(this.btSubmit_);
            this.Controls.Add(this.btClose_);
            this.Controls.Add(this.txtDescription_);
            this.MaximizeBox = false;
            this.Name = "SDTCommentsTool";
            this.Text = "SDT Comments Tool";
            this.Load += new System.EventHandler(this.SDTCommentsTool_Load);
            ((System.ComponentModel.ISupportInitialize)(this.GridBagLayoutSDTCommentsTool_)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Syncfusion.Windows.Forms.Tools.GridBagLayout GridBagLayoutSDTCommentsTool_;
        private System.Windows.Forms.Button btClose_;
        private System.Windows.Forms.TextBox txtDescription_;
        private System.Windows.Forms.Button btSubmit_;
        private System.Windows.Forms.Label labDescription_;
    }
}
