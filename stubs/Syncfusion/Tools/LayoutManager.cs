// Stand-in for Syncfusion's LayoutManager (Syncfusion.Windows.Forms.Tools; a paid library that no
// registry serves). The base of the layout components: it hooks the container's Layout event, keeps
// the margins and each control's minimum and preferred size, and places the controls on plain WinForms.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    public abstract class LayoutManager : Component, ISupportInitialize
    {
        private readonly Dictionary<Control, Size> minimum_ = new Dictionary<Control, Size>();
        private readonly Dictionary<Control, Size> preferred_ = new Dictionary<Control, Size>();
        private readonly Dictionary<Control, Size> natural_ = new Dictionary<Control, Size>();
        private readonly Dictionary<Control, Size> assigned_ = new Dictionary<Control, Size>();
        private Control container_;
        private int horzNearMargin_, horzFarMargin_, topMargin_, bottomMargin_;
        private bool autoLayout_ = true;
        private bool initializing_;
        private bool laying_;

        protected LayoutManager(IContainer container)
        {
            if (container != null)
            {
                container.Add(this);
            }
        }

        /// <summary>Asks the program for a control's size before the layout works it out itself.</summary>
        public event ProvideLayoutInformationEventHandler ProvideLayoutInformation;

        /// <summary>The control whose children this layout places.</summary>
        public Control ContainerControl
        {
            get { return container_; }
            set
            {
                if (container_ != null)
                {
                    container_.Layout -= ContainerLayout_;
                }
                container_ = value;
                if (container_ != null)
                {
                    container_.Layout += ContainerLayout_;
                }
                RequestLayout();
            }
        }

        /// <summary>When set, the container's Layout event (resizes, added controls) lays the children out again.</summary>
        public bool AutoLayout
        {
            get { return autoLayout_; }
            set { autoLayout_ = value; RequestLayout(); }
        }

        /// <summary>Left margin.</summary>
        public int HorzNearMargin
        {
            get { return horzNearMargin_; }
            set { horzNearMargin_ = value; RequestLayout(); }
        }

        /// <summary>Right margin.</summary>
        public int HorzFarMargin
        {
            get { return horzFarMargin_; }
            set { horzFarMargin_ = value; RequestLayout(); }
        }

        public int TopMargin
        {
            get { return topMargin_; }
            set { topMargin_ = value; RequestLayout(); }
        }

        public int BottomMargin
        {
            get { return bottomMargin_; }
            set { bottomMargin_ = value; RequestLayout(); }
        }

        public void SetMinimumSize(Control control, Size size)
        {
            minimum_[control] = size;
            RequestLayout();
        }

        public void SetPreferredSize(Control control, Size size)
        {
            preferred_[control] = size;
            RequestLayout();
        }

        /// <summary>The minimum size the layout gives the control.</summary>
        public Size GetMinimumSize(Control control)
        {
            return SizeOf_(control, true);
        }

        /// <summary>The size the layout gives the control when there is room.</summary>
        public Size GetPreferredSize(Control control)
        {
            return SizeOf_(control, false);
        }

        /// <summary>The smallest size of the laid out area, margins left out.</summary>
        public abstract Size MinimumLayoutSize();

        /// <summary>The size the laid out area wants, margins left out.</summary>
        public abstract Size PreferredLayoutSize();

        /// <summary>Places the container's children now.</summary>
        public void LayoutContainer()
        {
            if (container_ == null || laying_)
            {
                return;
            }
            laying_ = true;
            try
            {
                Rectangle area = LayoutBounds;
                area = new Rectangle(area.X + horzNearMargin_, area.Y + topMargin_,
                    System.Math.Max(0, area.Width - horzNearMargin_ - horzFarMargin_),
                    System.Math.Max(0, area.Height - topMargin_ - bottomMargin_));
                Arrange(area);
            }
            finally
            {
                laying_ = false;
            }
        }

        /// <summary>The area the children are laid out in, before the margins.</summary>
        protected virtual Rectangle LayoutBounds
        {
            get { return container_.DisplayRectangle; }
        }

        protected abstract void Arrange(Rectangle area);

        /// <summary>True for a control that is a child of the container.</summary>
        protected bool IsLaidOut(Control control)
        {
            return container_ != null && control.Parent == container_;
        }

        protected void Place(Control control, Rectangle bounds)
        {
            assigned_[control] = bounds.Size;
            control.Bounds = bounds;
            assigned_[control] = control.Size;
        }

        protected void RequestLayout()
        {
            if (!initializing_ && autoLayout_ && container_ != null)
            {
                container_.PerformLayout();
            }
        }

        void ISupportInitialize.BeginInit()
        {
            initializing_ = true;
        }

        void ISupportInitialize.EndInit()
        {
            initializing_ = false;
            RequestLayout();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && container_ != null)
            {
                container_.Layout -= ContainerLayout_;
                container_ = null;
            }
            base.Dispose(disposing);
        }

        private void ContainerLayout_(object sender, LayoutEventArgs e)
        {
            if (autoLayout_ && !initializing_)
            {
                LayoutContainer();
            }
        }

        // The program's answer comes first, then the control's own layout information, then the sizes
        // set on this layout, then the control's own size (the size it had before the layout last
        // changed it, or its auto size).
        private Size SizeOf_(Control control, bool minimum)
        {
            ProvideLayoutInformationEventHandler handler = ProvideLayoutInformation;
            if (handler != null)
            {
                ProvideLayoutInformationEventArgs args = new ProvideLayoutInformationEventArgs(control);
                handler(this, args);
                if (args.Handled)
                {
                    return args.Size;
                }
            }
            IProvideLayoutInformation info = control as IProvideLayoutInformation;
            if (info != null)
            {
                return minimum ? info.MinimumSize : info.PreferredSize;
            }
            Size size;
            if ((minimum ? minimum_ : preferred_).TryGetValue(control, out size))
            {
                return size;
            }
            // A text box's AutoSize sets only its height (to its font's); its width is its own.
            if (control.AutoSize && !(control is TextBoxBase))
            {
                return control.PreferredSize;
            }
            Size assigned;
            if (!natural_.ContainsKey(control) || !assigned_.TryGetValue(control, out assigned) || assigned != control.Size)
            {
                natural_[control] = control.Size;
            }
            return natural_[control];
        }
    }
}
