// Stand-in for Qios DevSuite's QContextMenu and QMainMenu (Qios.DevSuite.Components; paid library):
// a context menu carried by a WinForms ContextMenuStrip (shown for the controls and tray icons it
// listens to, or at a point) and a main menu carried by a MenuStrip; both raise MenuShowing (which
// may cancel) and MenuItemActivated.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Qios.DevSuite.Components
{
    public class QContextMenu : Component, IMessageFilter, IQMenuContainer
    {
        private readonly ContextMenuStrip strip_ = new ContextMenuStrip();

        public QContextMenu()
        {
            ColorScheme = new QColorScheme();
            MenuItems = new QMenuItemCollection(this, strip_.Items);
            strip_.Opening += Opening_;
        }

        public QContextMenu(IContainer container)
            : this()
        {
            if (container != null) container.Add(this);
        }

        /// <summary>Raised before the menu shows; Cancel keeps it closed.</summary>
        public event QMenuCancelEventHandler MenuShowing;

        /// <summary>Raised when any item of the menu is chosen.</summary>
        public event QMenuEventHandler MenuItemActivated;

        public QColorScheme ColorScheme { get; private set; }

        public QMenuItemCollection MenuItems { get; private set; }

        /// <summary>Shows the menu when the control or tray icon is right-clicked.</summary>
        public void AddListener(Component listener)
        {
            NotifyIcon icon = listener as NotifyIcon;
            if (icon != null)
            {
                icon.ContextMenuStrip = strip_;
                return;
            }
            Control control = listener as Control;
            if (control != null) control.ContextMenuStrip = strip_;
        }

        /// <summary>Shows the menu at a point of the screen.</summary>
        public void ShowMenu(Point screenLocation, Control owner)
        {
            strip_.Show(screenLocation);
        }

        public bool PreFilterMessage(ref Message m)
        {
            return false;
        }

        bool IQMenuContainer.OnActivating(QMenuItem item)
        {
            return true;
        }

        void IQMenuContainer.OnActivated(QMenuItem item)
        {
            if (MenuItemActivated != null) MenuItemActivated(this, new QMenuEventArgs(item));
        }

        void IQMenuContainer.OnItemChanged(QMenuItem item)
        {
            strip_.Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) strip_.Dispose();
            base.Dispose(disposing);
        }

        private void Opening_(object sender, CancelEventArgs e)
        {
            if (MenuShowing == null) return;
            QMenuCancelEventArgs args = new QMenuCancelEventArgs(null);
            MenuShowing(this, args);
            e.Cancel = args.Cancel;
        }
    }

    /// <summary>How a main menu may be handled by the user.</summary>
    public class QMainMenuConfiguration
    {
        private readonly MenuStrip strip_;

        internal QMainMenuConfiguration(MenuStrip strip)
        {
            strip_ = strip;
            CanClose = CanCustomize = CanFloat = CanMove = ShowCustomizeBar = true;
        }

        public bool CanClose { get; set; }

        public bool CanCustomize { get; set; }

        public bool CanFloat { get; set; }

        /// <summary>A movable menu shows a grip to drag it by.</summary>
        public bool CanMove
        {
            get { return strip_.GripStyle == ToolStripGripStyle.Visible; }
            set { strip_.GripStyle = value ? ToolStripGripStyle.Visible : ToolStripGripStyle.Hidden; }
        }

        public bool ShowCustomizeBar { get; set; }

        /// <summary>A stretched menu takes the whole width of its row.</summary>
        public bool Stretched
        {
            get { return strip_.Stretch; }
            set { strip_.Stretch = value; }
        }
    }

    public class QMainMenu : UserControl, IMessageFilter, IQMenuContainer
    {
        private readonly MenuStrip strip_ = new MenuStrip { Dock = DockStyle.Fill };

        public QMainMenu()
        {
            ColorScheme = new QColorScheme();
            Configuration = new QMainMenuConfiguration(strip_);
            MenuItems = new QMenuItemCollection(this, strip_.Items);
            Controls.Add(strip_);
            Dock = DockStyle.Top;
            Height = strip_.PreferredSize.Height;
        }

        public QColorScheme ColorScheme { get; private set; }

        public QMainMenuConfiguration Configuration { get; private set; }

        public QMenuItemCollection MenuItems { get; private set; }

        public bool PreFilterMessage(ref Message m)
        {
            return false;
        }

        bool IQMenuContainer.OnActivating(QMenuItem item)
        {
            return true;
        }

        void IQMenuContainer.OnActivated(QMenuItem item)
        {
        }

        void IQMenuContainer.OnItemChanged(QMenuItem item)
        {
            strip_.Invalidate();
        }
    }
}
