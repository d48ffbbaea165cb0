// Stand-in for Xceed's WinTextBox, TextBoxArea and EnhancedBorderStyle (Xceed.Editors; paid
// library): a framed box around a plain WinForms TextBox (the text area), with an optional button
// at its right; a mask of '9' or '#' places takes digits only, up to the mask's length.
using System;
using System.Drawing;
using System.Windows.Forms;
using Xceed.UI;

namespace Xceed.Editors
{
    public enum EnhancedBorderStyle
    {
        None,
        FixedSingle,
        Fixed3D,
        ThreeDThin,
        ThreeDDeep,
        Etched,
        WindowsStyle,
    }

    /// <summary>The text box inside an editor.</summary>
    public class TextBoxArea : TextBox
    {
        private string mask_ = string.Empty;

        public TextBoxArea()
        {
            BorderStyle = System.Windows.Forms.BorderStyle.None;
            MaskPromptChar = '_';
        }

        /// <summary>Digit places ('9' or '#'); other mask characters take any character. Empty: no mask.</summary>
        public string Mask
        {
            get { return mask_; }
            set { mask_ = value ?? string.Empty; }
        }

        public char MaskPromptChar { get; set; }

        public bool HideCaret { get; set; }

        /// <summary>Selects the whole text when the box gets the focus.</summary>
        public bool SelectOnFocus { get; set; }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            if (SelectOnFocus)
            {
                SelectAll();
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.Handled || mask_.Length == 0 || char.IsControl(e.KeyChar))
            {
                return;
            }
            int at = SelectionStart;
            if (TextLength - SelectionLength >= mask_.Length || at >= mask_.Length
                || ((mask_[at] == '9' || mask_[at] == '#') && !char.IsDigit(e.KeyChar)))
            {
                e.Handled = true;
            }
        }
    }

    public class WinTextBox : UserControl, System.ComponentModel.ISupportInitialize
    {
        /// <summary>Designer code brackets its settings with these; nothing waits for the end.</summary>
        void System.ComponentModel.ISupportInitialize.BeginInit()
        {
        }

        void System.ComponentModel.ISupportInitialize.EndInit()
        {
        }

        private readonly TextBoxArea textBoxArea_;
        private WinButton dropDownButton_;
        private EnhancedBorderStyle borderStyle_ = EnhancedBorderStyle.Fixed3D;

        public WinTextBox()
        {
            textBoxArea_ = CreateTextBoxArea();
            textBoxArea_.Dock = DockStyle.Fill;
            Controls.Add(textBoxArea_);
            BackColor = SystemColors.Window;
            Padding = new Padding(2);
            UIStyle = UIStyle.System;
        }

        public TextBoxArea TextBoxArea
        {
            get { return textBoxArea_; }
        }

        /// <summary>A button shown at the right of the text (none when null).</summary>
        public WinButton DropDownButton
        {
            get { return dropDownButton_; }
            set
            {
                if (dropDownButton_ != null && dropDownButton_ != value)
                {
                    Controls.Remove(dropDownButton_);
                }
                dropDownButton_ = value;
                if (value != null)
                {
                    value.Dock = DockStyle.Right;
                    if (value.Parent != this)
                    {
                        Controls.Add(value);
                    }
                    textBoxArea_.BringToFront();
                }
            }
        }

        public UIStyle UIStyle { get; set; }

        public EnhancedBorderStyle BorderStyle
        {
            get { return borderStyle_; }
            set
            {
                if (borderStyle_ != value)
                {
                    borderStyle_ = value;
                    OnBorderStyleChanged(EventArgs.Empty);
                }
            }
        }

        public override string Text
        {
            get { return textBoxArea_.Text; }
            set { textBoxArea_.Text = value; }
        }

        protected virtual TextBoxArea CreateTextBoxArea()
        {
            return new TextBoxArea();
        }

        protected virtual void OnBorderStyleChanged(EventArgs e)
        {
            Padding = new Padding(borderStyle_ == EnhancedBorderStyle.None ? 0 : 2);
            Invalidate();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            textBoxArea_.Font = Font;
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            textBoxArea_.BackColor = BackColor;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle frame = new Rectangle(0, 0, Width - 1, Height - 1);
            switch (borderStyle_)
            {
                case EnhancedBorderStyle.None:
                    break;
                case EnhancedBorderStyle.FixedSingle:
                    e.Graphics.DrawRectangle(SystemPens.WindowFrame, frame);
                    break;
                case EnhancedBorderStyle.Etched:
                    ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Etched);
                    break;
                case EnhancedBorderStyle.ThreeDThin:
                    ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.SunkenOuter);
                    break;
                default:
                    ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Sunken);
                    break;
            }
        }
    }
}
