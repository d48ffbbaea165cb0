/*
 * Shows an exclamation icon beside a text label that grows with its message, arranged by a
 * grid-bag layout. Callers either replace the text with SetMessage or append to it with
 * AddMessage, which builds on SetMessage. Whenever the control's background color changes, it is
 * copied to the label. The control's minimum and preferred sizes come from the layout, not from
 * the base control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

namespace Caltavex.UI.Common.Controls.Layout
{
    public class ExclamationMessage : UserControl, Syncfusion.Windows.Forms.Tools.IProvideLayoutInformation
    {
        public ExclamationMessage()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
            if (DesignMode)
                _messageAutoLbl.Visible = false;
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Places the icon in column 0 at its own size and the label in column 1 with weight 1 and
        /// horizontal fill, so any extra width goes to the label.
        /// </summary>
        private Syncfusion.Windows.Forms.Tools.GridBagLayout _mainGridBagLayout;
        private System.Windows.Forms.PictureBox _pictureBox;
        private AutoSizeLabel _messageAutoLbl;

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
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ExclamationMessage));
            this._mainGridBagLayout = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this._pictureBox = new System.Windows.Forms.PictureBox();
            this._messageAutoLbl = new Caltavex.UI.Common.Controls.Layout.AutoSizeLabel();
            ((System.ComponentModel.ISupportInitialize)(this._mainGridBagLayout)).BeginInit();
            this.SuspendLayout();
            // 
            // _mainGridBagLayout
            // 
            this._mainGridBagLayout.ContainerControl = this;
            this._mainGridBagLayout.SetConstraints(this._pictureBox, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(0, 0, 1, 1, 0, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.None, new Syncfusion.Windows.Forms.Tools.Insets(0, 0, 0, 0), 0, 0, false));
            // 
            // _pictureBox
            // 
            this._pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("_pictureBox.Image")));
            this._pictureBox.Location = new System.Drawing.Point(0, 16);
            this._pictureBox.Name = "_pictureBox";
            this._pictureBox.Size = new System.Drawing.Size(32, 32);
            this._pictureBox.TabIndex = 6;
            this._pictureBox.TabStop = false;
            // 
            // _messageAutoLbl
            // 
            this._messageAutoLbl.BackColor = System.Drawing.SystemColors.Control;
            this._messageAutoLbl.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._mainGridBagLayout.SetConstraints(this._messageAutoLbl, new Syncfusion.Windows.Forms.Tools.GridBagConstraints(1, 0, 1, 1, 1, 0, Syncfusion.Windows.Forms.Tools.AnchorTypes.West, Syncfusion.Windows.Forms.Tools.FillType.Horizontal, new Syncfusion.Windows.Forms.Tools.Insets(5, 0, 0, 0), 0, 0, false));
            this._messageAutoLbl.Cursor = System.Windows.Forms.Cursors.Default;
            this._messageAutoLbl.Location = new System.Drawing.Point(37, 23);
            this._mainGridBagLayout.SetMinimumSize(this._messageAutoLbl, new System.Drawing.Size(307, 18));
            this._messageAutoLbl.Name = "_messageAutoLbl";
            this._mainGridBagLayout.SetPreferredSize(this._messageAutoLbl, new System.Drawing.Size(307, 18));
            this._messageAutoLbl.Size = new System.Drawing.Size(307, 18);
            this._messageAutoLbl.TabIndex = 7;
            this._messageAutoLbl.TabStop = false;
            this._messageAutoLbl.Text = "";
            // 
            // ExclamationMessage
            // 
            this.Controls.Add(this._messageAutoLbl);
            this.Controls.Add(this._pictureBox);
            this.Name = "ExclamationMessage";
            this.Size = new System.Drawing.Size(344, 64);
            this.BackColorChanged += new System.EventHandler(this.ExclamationMessage_BackColorChanged);
            ((System.ComponentModel.ISupportInitialize)(this._mainGridBagLayout)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Separates messages with a blank line. With "A" shown, AddMessage("B") shows A, an empty
        /// line, then B. With no text yet, only the new message is shown.
        /// </summary>
        public void AddMessage(string message)
        {
            StringBuilder sb = new StringBuilder();
            if (_messageAutoLbl.Text != "")
            {
                sb.Append(_messageAutoLbl.Text);
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
            }
            sb.Append(message);
            SetMessage(sb.ToString());
        }

        public void SetMessage(string message)
        {
            _messageAutoLbl.Text = message;
        }

        private void ExclamationMessage_BackColorChanged(object sender, EventArgs e)
        {
            _messageAutoLbl.BackColor = BackColor;
        }

        /// <summary>
        /// Hides the base MinimumSize with a read-only value that the layout computes from its
        /// children's constraints.
        /// </summary>
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public new Size MinimumSize
        {
            get { return _mainGridBagLayout.MinimumLayoutSize(); }
        }

        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public new Size PreferredSize
        {
            get { return _mainGridBagLayout.PreferredLayoutSize(); }
        }
    }
}
