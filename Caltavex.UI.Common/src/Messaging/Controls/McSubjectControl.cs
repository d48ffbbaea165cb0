/*
 * Builds a single-row WinForms control with an icon, a static text label and a link, arranged by a
 * Syncfusion GridBagLayout. The parameterized constructor fills these parts, hides any whose text
 * is null, and puts a tooltip on the link. MinimumSize and PreferredSize report the layout's own
 * sizes plus its margins. A click on the link is raised again as LinkClicked, with this control as
 * the sender.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Caltavex.UI.Common.Controls.Layout;
using Syncfusion.Windows.Forms.Tools;


namespace Caltavex.UI.Common.Messaging.Controls
{
    public class McSubjectControl : UserControl, IProvideLayoutInformation
    {
        private IContainer components = null;
        private GridBagLayout gridBagLayout;

        private PictureBox pbIcon;
        private LinkLabel lblLink;
        private AutoHeightLabel lblAutoHeightLabel;
        private Label lblLabel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.gridBagLayout = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.pbIcon = new System.Windows.Forms.PictureBox();
            this.lblLink = new System.Windows.Forms.LinkLabel();
            this.lblAutoHeightLabel = new Caltavex.UI.Common.Controls.Layout.AutoHeightLabel();
            this.lblLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.gridBagLayout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // gridBagLayout
            // 
            this.gridBagLayout.ContainerControl = this;
            // 
            // pbIcon
            // 
            this.pbIcon.BackColor = System.Drawing.Color.Transparent;
            this.gridBagLayout.SetConstraints(this.pbIcon, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left | Syncfusion.Windows.Forms.Tools.AnchorTypes.Horizontal | Syncfusion.Windows.Forms.Tools.AnchorTypes.Top, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.pbIcon.Location = new System.Drawing.Point(0, 20);
            this.pbIcon.Name = "pbIcon";
            this.pbIcon.Size = new System.Drawing.Size(100, 50);
            this.pbIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pbIcon.TabIndex = 0;
            this.pbIcon.TabStop = false;
            // 
            // lblLink
            // 
            this.lblLink.AutoSize = true;
            this.lblLink.BackColor = System.Drawing.Color.Transparent;
            this.gridBagLayout.SetConstraints(this.lblLink, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left | Syncfusion.Windows.Forms.Tools.AnchorTypes.Horizontal | Syncfusion.Windows.Forms.Tools.AnchorTypes.Top, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.lblLink.Location = new System.Drawing.Point(300, 38);
            this.lblLink.Name = "lblLink";
            this.lblLink.Size = new System.Drawing.Size(37, 13);
            this.lblLink.TabIndex = 2;
            this.lblLink.TabStop = true;
            this.lblLink.Text = "lblLink";
            this.lblLink.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblLink_LinkClicked);
            // 
            // lblAutoHeightLabel
            // 
            this.lblAutoHeightLabel.AutoSize = true;
            this.lblAutoHeightLabel.BackColor = System.Drawing.Color.Transparent;
            this.gridBagLayout.SetConstraints(this.lblAutoHeightLabel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left | Syncfusion.Windows.Forms.Tools.AnchorTypes.Horizontal | Syncfusion.Windows.Forms.Tools.AnchorTypes.Top, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.lblAutoHeightLabel.Location = new System.Drawing.Point(100, 24);
            this.gridBagLayout.SetMinimumSize(this.lblAutoHeightLabel, new System.Drawing.Size(200, 28));
            this.lblAutoHeightLabel.Name = "lblAutoHeightLabel";
            this.gridBagLayout.SetPreferredSize(this.lblAutoHeightLabel, new System.Drawing.Size(200, 28));
            this.lblAutoHeightLabel.Size = new System.Drawing.Size(200, 28);
            this.lblAutoHeightLabel.TabIndex = 1;
            // 
            // lblLabel
            // 
            this.lblLabel.AutoSize = true;
            this.gridBagLayout.SetConstraints(this.lblLabel, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Left | Syncfusion.Windows.Forms.Tools.AnchorTypes.Horizontal | Syncfusion.Windows.Forms.Tools.AnchorTypes.Top, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            this.lblLabel.Location = new System.Drawing.Point(100, 38);
            this.gridBagLayout.SetMinimumSize(this.lblLabel, new System.Drawing.Size(43, 13));
            this.lblLabel.Name = "lblLabel";
            this.gridBagLayout.SetPreferredSize(this.lblLabel, new System.Drawing.Size(43, 13));
            this.lblLabel.Size = new System.Drawing.Size(43, 13);
            this.lblLabel.TabIndex = 4;
            this.lblLabel.Text = "lblLabel";
            // 
            // McSubjectControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.lblLabel);
            this.Controls.Add(this.lblLink);
            this.Controls.Add(this.lblAutoHeightLabel);
            this.Controls.Add(this.pbIcon);
            this.Name = "McSubjectControl";
            this.Size = new System.Drawing.Size(337, 91);
            ((System.ComponentModel.ISupportInitialize)(this.gridBagLayout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public event System.EventHandler LinkClicked;


        /// <summary>
        /// Created in the default constructor and owned by components, so it is disposed along with
        /// them.
        /// </summary>
        private readonly ToolTip tooltip_ = null;

        readonly string tooltipSource_;
        readonly string tooltipSourceDescription_;
        readonly string linkTooltipText_;

        public McSubjectControl()
        {
            // Must run before the tooltip is created, because components is only assigned inside
            // InitializeComponent.
            this.InitializeComponent();


            tooltip_ = new ToolTip(this.components);
            tooltip_.ShowAlways = true;
        }

        /// <summary>
        /// Chains to the default constructor, so the child controls and the tooltip already exist
        /// when the fields below are set.
        /// </summary>
        public McSubjectControl(Image icon, string staticText, string linkText, string linkTooltipText, string tooltipSource, string tooltipSourceDescription, bool isAutoHeight)
            : this()
        {
            linkTooltipText_ = linkTooltipText;

            pbIcon.Image = icon;

            Control textLabel;
            // Both labels sit in grid cell (1,0), so only the chosen one is left visible.
            if (isAutoHeight)
            {
                textLabel = lblAutoHeightLabel;
                lblLabel.Visible = false;
            }
            else
            {
                textLabel = lblLabel;
                lblAutoHeightLabel.Visible = false;
            }

            // Only null hides the label; an empty string keeps it visible but blank.
            textLabel.Visible = staticText != null;
            textLabel.Text = staticText ?? string.Empty;

            lblLink.Visible = linkText != null;
            lblLink.Text = linkText ?? string.Empty;
            // With a null tooltip text, the link gets no tooltip.
            if (linkTooltipText != null)
            {
                tooltip_.SetToolTip(lblLink, linkTooltipText);
            }

            tooltipSource_ = tooltipSource;
            tooltipSourceDescription_ = tooltipSourceDescription;
        }

        #region IProvideLayoutInformation Members

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public new System.Drawing.Size MinimumSize
        {
            get
            {
                // Adds the near and far margins to the layout's minimum. For example, a layout
                // width of 300 with margins of 2 and 2 gives 304.
                int width = gridBagLayout.MinimumLayoutSize().Width + gridBagLayout.HorzFarMargin + gridBagLayout.HorzNearMargin;
                int height = gridBagLayout.MinimumLayoutSize().Height + gridBagLayout.TopMargin + gridBagLayout.BottomMargin;

                return new Size(width, height);
            }
        }

        [Browsable(true)][DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public new System.Drawing.Size PreferredSize
        {
            get
            {
                int width = gridBagLayout.PreferredLayoutSize().Width + gridBagLayout.HorzFarMargin + gridBagLayout.HorzNearMargin;
                int height = gridBagLayout.PreferredLayoutSize().Height + gridBagLayout.TopMargin + gridBagLayout.BottomMargin;

                return new Size(width, height);
            }
        }

        #endregion

        public string TooltipSource
        {
            get
            {
                return tooltipSource_;
            }
        }

        public string TooltipSourceDescription
        {
            get
            {
                return tooltipSourceDescription_;
            }
        }

        /// <summary>
        /// Re-raises the click with this control as the sender, passing the original link event
        /// args through.
        /// </summary>
        private void lblLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (LinkClicked != null)
            {
                LinkClicked(this, e);
            }
            // Sets the link tooltip again from the text stored at construction. This is skipped
            // when that text was null.
            if (linkTooltipText_ != null)
            {
                tooltip_.SetToolTip(lblLink, linkTooltipText_);
            }
        }
    }
}
