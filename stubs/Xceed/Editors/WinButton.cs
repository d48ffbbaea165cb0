// Stand-in for Xceed's WinButton and its ButtonType (Xceed.Editors; paid library): a plain WinForms
// button; a drop-down button type draws its arrow.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Xceed.UI;

namespace Xceed.Editors
{
    public enum ButtonBackgroundImageType
    {
        Office2007,
        UpOnly,
        DownOnly,
    }

    public enum ButtonImageType
    {
        Stretch,
        Office2007ComboButtonDown,
    }

    /// <summary>How a button draws its background and image.</summary>
    public class ButtonType
    {
        internal readonly ButtonBackgroundImageType Background;
        internal readonly ButtonImageType Image;

        public ButtonType(ButtonBackgroundImageType background, ButtonImageType image)
        {
            Background = background;
            Image = image;
        }
    }

    public class WinButton : Button
    {
        private ButtonType buttonType_;
        private bool canSelect_ = true;

        public WinButton()
        {
            UIStyle = UIStyle.System;
        }

        public UIStyle UIStyle { get; set; }

        public ButtonType ButtonType
        {
            get { return buttonType_; }
            set { buttonType_ = value; Invalidate(); }
        }

        /// <summary>False keeps the button from taking the focus when clicked (a drop-down button).</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool CanSelect
        {
            get { return canSelect_ && base.CanSelect; }
            set { canSelect_ = value; SetStyle(ControlStyles.Selectable, value); }
        }

        /// <summary>The button's image; setting it raises OnImageChanged.</summary>
        public new Image Image
        {
            get { return base.Image; }
            set
            {
                base.Image = value;
                OnImageChanged(EventArgs.Empty);
            }
        }

        protected virtual void OnImageChanged(EventArgs e)
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (buttonType_ != null && buttonType_.Image == ButtonImageType.Office2007ComboButtonDown && Image == null)
            {
                int x = Width / 2, y = Height / 2;
                using (Brush brush = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText))
                {
                    e.Graphics.FillPolygon(brush, new[] { new Point(x - 4, y - 2), new Point(x + 4, y - 2), new Point(x, y + 2) });
                }
            }
        }
    }
}
