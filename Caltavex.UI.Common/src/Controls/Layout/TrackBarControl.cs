/*
 * Presents a vertical track bar with a caption and an explanation at its top and bottom ends,
 * arranged by a grid-bag layout. Callers push caption text and the value range through write-only
 * properties, then read or set the position through Value, which keeps it within the range. The
 * layout interface's preferred size forwards to the control's own.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

namespace Caltavex.UI.Common.Controls.Layout
{
    public class TrackBarControl : UserControl, IProvideLayoutInformation
    {
        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Puts the track bar in column 1 spanning both rows. The max caption and its explanation
        /// go in the top row and the min ones in the bottom row, with captions in column 0 and
        /// explanations in column 2. Only the bottom explanation has horizontal weight.
        /// </summary>
        private Syncfusion.Windows.Forms.Tools.GridBagLayout gblMain_;
        private LayoutLabel lblHigh_;
        private LayoutLabel lblBasicExplanation_;
        private LayoutLabel lblHighExplanation_;
        private System.Windows.Forms.TrackBar tbBar_;
        private LayoutLabel lblBasic_;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.gblMain_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.tbBar_ = new System.Windows.Forms.TrackBar();
            this.lblBasicExplanation_ = new LayoutLabel();
            this.lblHighExplanation_ = new LayoutLabel();
            this.lblBasic_ = new LayoutLabel();
            this.lblHigh_ = new LayoutLabel();
            ((System.ComponentModel.ISupportInitialize)(this.gblMain_)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbBar_)).BeginInit();
            this.SuspendLayout();
            // 
            // gblMain_
            // 
            this.gblMain_.ContainerControl = this;
            this.gblMain_.SetConstraints(this.tbBar_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 2, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            // 
            // tbBar_
            // 
            this.tbBar_.Location = new System.Drawing.Point(49, 15);
            this.tbBar_.Name = "tbBar_";
            this.tbBar_.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.tbBar_.Size = new System.Drawing.Size(45, 70);
            this.tbBar_.TabIndex = 2;
            // 
            // lblBasicExplanation_
            // 
            this.lblBasicExplanation_.AutoSize = true;
            this.gblMain_.SetConstraints(this.lblBasicExplanation_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 1, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.SouthWest, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 7), 0, 0, false));
            this.lblBasicExplanation_.Location = new System.Drawing.Point(94, 65);
            this.lblBasicExplanation_.Name = "lblBasicExplanation_";
            this.lblBasicExplanation_.Size = new System.Drawing.Size(104, 13);
            this.lblBasicExplanation_.TabIndex = 4;
            this.lblBasicExplanation_.Text = "lblBasicExplanation_";
            // 
            // lblHighExplanation_
            // 
            this.lblHighExplanation_.AutoSize = true;
            this.gblMain_.SetConstraints(this.lblHighExplanation_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(2, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 7, 0, 0), 0, 0, false));
            this.lblHighExplanation_.Location = new System.Drawing.Point(94, 22);
            this.lblHighExplanation_.Name = "lblHighExplanation_";
            this.lblHighExplanation_.Size = new System.Drawing.Size(100, 13);
            this.lblHighExplanation_.TabIndex = 3;
            this.lblHighExplanation_.Text = "lblHighExplanation_";
            // 
            // lblBasic_
            // 
            this.lblBasic_.AutoSize = true;
            this.gblMain_.SetConstraints(this.lblBasic_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 1, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.South, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 7), 0, 0, false));
            this.lblBasic_.Location = new System.Drawing.Point(0, 65);
            this.lblBasic_.Name = "lblBasic_";
            this.lblBasic_.Size = new System.Drawing.Size(49, 13);
            this.lblBasic_.TabIndex = 1;
            this.lblBasic_.Text = "lblBasic_";
            // 
            // lblHigh_
            // 
            this.lblHigh_.AutoSize = true;
            this.gblMain_.SetConstraints(this.lblHigh_, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.Center, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 7, 0, 0), 0, 0, false));
            this.lblHigh_.Location = new System.Drawing.Point(2, 22);
            this.lblHigh_.Name = "lblHigh_";
            this.lblHigh_.Size = new System.Drawing.Size(45, 13);
            this.lblHigh_.TabIndex = 0;
            this.lblHigh_.Text = "lblHigh_";
            // 
            // TrackBarControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblBasicExplanation_);
            this.Controls.Add(this.lblHighExplanation_);
            this.Controls.Add(this.tbBar_);
            this.Controls.Add(this.lblBasic_);
            this.Controls.Add(this.lblHigh_);
            this.Name = "TrackBarControl";
            this.Size = new System.Drawing.Size(400, 100);
            ((System.ComponentModel.ISupportInitialize)(this.gblMain_)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbBar_)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public TrackBarControl()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        public string MaxLabel
        {
            set
            {
                lblHigh_.Text = value;
            }
        }

        public string MinLabel
        {
            set
            {
                lblBasic_.Text = value;
            }
        }

        public string MaxExplanation
        {
            set
            {
                lblHighExplanation_.Text = value;
            }
        }

        public string MinExplanation
        {
            set
            {
                lblBasicExplanation_.Text = value;
            }
        }

        /// <summary>
        /// Passed straight to TrackBar.Minimum; together with MaxTrackbarValue it sets the bounds
        /// that Value clamps against.
        /// </summary>
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int MinTrackbarValue
        {
            set
            {
                tbBar_.Minimum = value;
            }
        }

        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int MaxTrackbarValue
        {
            set
            {
                tbBar_.Maximum = value;
            }
        }

        public int Value
        {
            get
            {
                return tbBar_.Value;
            }
            // Clamps instead of failing, since TrackBar.Value throws for values outside
            // Minimum..Maximum. With a range of 0 to 10, 15 becomes 10 and -3 becomes 0.
            set
            {
                if (value > tbBar_.Maximum)
                {
                    tbBar_.Value = tbBar_.Maximum;
                    return;
                }

                if (value < tbBar_.Minimum)
                {
                    tbBar_.Value = tbBar_.Minimum;
                    return;
                }

                tbBar_.Value = value;
            }
        }

        #region IProvideLayoutInformation Members
        /// <summary>
        /// Explicit implementation returning the inherited Control.PreferredSize, not a size
        /// computed by the grid-bag layout.
        /// </summary>
        Size IProvideLayoutInformation.PreferredSize
        {
            get { return this.PreferredSize; }
        }
        #endregion
    }
}
