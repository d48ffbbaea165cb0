using System.Drawing;
using System.Windows.Forms;
using Caltavex.UI.Common.Controls.Layout;

namespace Caltavex.UI.Common.Messaging.Controls
{
    /// <summary>
    /// A caption and a masked text box; the typed password is the input value.
    /// </summary>
    public class McPasswordControl : UserControl, IMcInputControl
    {
        private readonly LayoutLabel label_ = new LayoutLabel();
        private readonly McTextBoxControl textBox_ = new McTextBoxControl();
        private string id_;

        public McPasswordControl()
        {
            label_.AutoSize = true;
            label_.Dock = DockStyle.Left;
            label_.TextAlign = ContentAlignment.MiddleLeft;
            label_.BackColor = Color.Transparent;
            textBox_.TextBoxArea.PasswordChar = '*';
            textBox_.Dock = DockStyle.Fill;
            BackColor = Color.Transparent;
            Controls.Add(textBox_);
            Controls.Add(label_);
            Height = textBox_.Height;
        }

        /// <summary>The caption at the left of the box.</summary>
        public string Label
        {
            get { return label_.Text; }
            set { label_.Text = value; }
        }

        #region IMcInputControl Members

        public string Id
        {
            get { return id_; }
            set { id_ = value; }
        }

        public object Value
        {
            get { return textBox_.Value; }
            set { textBox_.Value = value; }
        }

        public object DefaultValue
        {
            get { return textBox_.DefaultValue; }
            set { textBox_.DefaultValue = value; }
        }

        #endregion
    }
}
