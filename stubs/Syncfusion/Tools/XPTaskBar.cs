// Stand-in for Syncfusion's XPTaskBar and XPTaskBarBox (Syncfusion.Windows.Forms.Tools; paid
// library): a panel that stacks its shown boxes from the top, full width, VerticalPadding apart; each
// box draws a header (colours, image, text, collapse button) above a child area of
// PreferredChildPanelHeight holding its controls, and collapses to its header.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    public class XPTaskBar : Panel, ISupportInitialize
    {
        private int verticalPadding_;

        /// <summary>Designer code brackets its settings with these; the layout follows each setting.</summary>
        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        /// <summary>Space beside the items inside the boxes.</summary>
        public int HorizontalPadding { get; set; }

        /// <summary>Space between two boxes.</summary>
        public int VerticalPadding
        {
            get { return verticalPadding_; }
            set { verticalPadding_ = value; PerformLayout(); }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            Point scroll = AutoScrollPosition;
            int width = ClientSize.Width - Padding.Horizontal;
            int y = Padding.Top;
            foreach (Control control in Controls)
            {
                XPTaskBarBox box = control as XPTaskBarBox;
                if (box == null || !box.Shown) continue;
                box.SetBounds(Padding.Left + scroll.X, y + scroll.Y, Math.Max(0, width), box.FullHeight);
                y += box.FullHeight + verticalPadding_;
            }
            AutoScrollMinSize = new Size(0, y - verticalPadding_ + Padding.Bottom);
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            e.Control.VisibleChanged += ChildChanged_;
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            e.Control.VisibleChanged -= ChildChanged_;
        }

        private void ChildChanged_(object sender, EventArgs e)
        {
            PerformLayout();
        }
    }

    public class XPTaskBarBox : Panel
    {
        private const int BUTTON_SIZE = 16;
        private int childHeight_ = 100;
        private bool collapsed_;
        private bool shown_ = true;
        private bool showCollapseButton_ = true;
        private Color headerBackColor_ = SystemColors.ActiveCaption;
        private Color headerForeColor_ = SystemColors.ActiveCaptionText;
        private int headerImageIndex_ = -1;
        private ImageList headerImageList_;

        public XPTaskBarBox()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.SupportsTransparentBackColor, true);
        }

        public event EventHandler CollapsedStateChanged;

        public bool Collapsed
        {
            get { return collapsed_; }
            set
            {
                if (collapsed_ == value) return;
                collapsed_ = value;
                Changed_();
                if (CollapsedStateChanged != null) CollapsedStateChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>The height of the area under the header that holds the box's controls.</summary>
        public int PreferredChildPanelHeight
        {
            get { return childHeight_; }
            set { childHeight_ = Math.Max(0, value); Changed_(); }
        }

        public bool ShowCollapseButton
        {
            get { return showCollapseButton_; }
            set { showCollapseButton_ = value; Changed_(); }
        }

        /// <summary>When set, a click anywhere on the header collapses or expands; else only the button does.</summary>
        public bool HitTaskBoxArea { get; set; }

        public Color HeaderBackColor
        {
            get { return headerBackColor_; }
            set { headerBackColor_ = value; Invalidate(); }
        }

        public Color HeaderForeColor
        {
            get { return headerForeColor_; }
            set { headerForeColor_ = value; Invalidate(); }
        }

        public ImageList HeaderImageList
        {
            get { return headerImageList_; }
            set { headerImageList_ = value; Invalidate(); }
        }

        /// <summary>The header image's index in HeaderImageList; -1 for none.</summary>
        public int HeaderImageIndex
        {
            get { return headerImageIndex_; }
            set { headerImageIndex_ = value; Invalidate(); }
        }

        /// <summary>The images of the box's items.</summary>
        public ImageList ImageList { get; set; }

        /// <summary>The background of the child area.</summary>
        public Color ItemBackColor { get; set; }

        /// <summary>Milliseconds between two steps of the collapse animation (the stand-in collapses at once).</summary>
        public int AnimationDelay { get; set; }

        public int AnimationPositionsCount { get; set; }

        internal bool Shown
        {
            get { return shown_; }
        }

        internal int HeaderHeight
        {
            get { return Math.Max(showCollapseButton_ ? 28 : 26, Font.Height + 12); }
        }

        internal int FullHeight
        {
            get { return HeaderHeight + (collapsed_ ? 0 : childHeight_ + 2); }
        }

        public override Rectangle DisplayRectangle
        {
            get { return new Rectangle(2, HeaderHeight, Math.Max(0, Width - 4), collapsed_ ? 0 : childHeight_); }
        }

        protected override void SetVisibleCore(bool value)
        {
            shown_ = value;
            base.SetVisibleCore(value);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            Rectangle area = DisplayRectangle;
            int y = area.Top;
            int count = 0;
            foreach (Control control in Controls) if (control.Dock == DockStyle.None) count++;
            foreach (Control control in Controls)
            {
                if (control.Dock != DockStyle.None) continue;
                int height = --count == 0 ? Math.Max(0, area.Bottom - y) : control.Height;
                control.SetBounds(area.Left, y, area.Width, height);
                y += height;
            }
            base.OnLayout(levent);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle header = new Rectangle(0, 0, Width, HeaderHeight);
            using (Brush brush = new SolidBrush(headerBackColor_)) e.Graphics.FillRectangle(brush, header);
            if (!collapsed_ && !ItemBackColor.IsEmpty && ItemBackColor.A > 0)
            {
                using (Brush brush = new SolidBrush(ItemBackColor)) e.Graphics.FillRectangle(brush, DisplayRectangle);
            }
            int x = 6;
            if (headerImageList_ != null && headerImageIndex_ >= 0 && headerImageIndex_ < headerImageList_.Images.Count)
            {
                Image image = headerImageList_.Images[headerImageIndex_];
                e.Graphics.DrawImage(image, x, (header.Height - image.Height) / 2, image.Width, image.Height);
                x += image.Width + 4;
            }
            using (Font bold = new Font(Font, FontStyle.Bold))
            {
                Rectangle title = new Rectangle(x, 0, Math.Max(0, Width - x - (showCollapseButton_ ? BUTTON_SIZE + 8 : 4)), header.Height);
                TextRenderer.DrawText(e.Graphics, Text, bold, title, headerForeColor_,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            }
            if (showCollapseButton_)
            {
                Rectangle button = Button_();
                using (Pen pen = new Pen(headerForeColor_, 2))
                {
                    int cx = button.X + button.Width / 2, cy = button.Y + button.Height / 2, d = collapsed_ ? 1 : -1;
                    e.Graphics.DrawLines(pen, new[] { new Point(cx - 4, cy - 2 * d), new Point(cx, cy + 2 * d), new Point(cx + 4, cy - 2 * d) });
                }
                e.Graphics.DrawEllipse(new Pen(headerForeColor_), button);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (showCollapseButton_ && e.Y < HeaderHeight && (HitTaskBoxArea || Button_().Contains(e.Location)))
            {
                Collapsed = !Collapsed;
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        private Rectangle Button_()
        {
            return new Rectangle(Width - BUTTON_SIZE - 6, (HeaderHeight - BUTTON_SIZE) / 2, BUTTON_SIZE, BUTTON_SIZE);
        }

        private void Changed_()
        {
            Height = FullHeight;
            PerformLayout();
            Invalidate();
            if (Parent != null) Parent.PerformLayout();
        }
    }
}
