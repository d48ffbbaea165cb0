// Stand-in for Qios DevSuite's menu items and menu events (Qios.DevSuite.Components; a paid library
// that no registry serves): a menu item carried by a WinForms ToolStripMenuItem (or a separator),
// with its title, icon, state, sub-items and the events raised when it is chosen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Qios.DevSuite.Components
{
    public delegate void QMenuEventHandler(object sender, QMenuEventArgs e);

    public delegate void QMenuCancelEventHandler(object sender, QMenuCancelEventArgs e);

    public class QMenuEventArgs : EventArgs
    {
        internal QMenuEventArgs(QMenuItem menuItem)
        {
            MenuItem = menuItem;
        }

        public QMenuItem MenuItem { get; private set; }
    }

    /// <summary>Raised before a menu shows or an item acts; setting Cancel stops it.</summary>
    public class QMenuCancelEventArgs : EventArgs
    {
        internal QMenuCancelEventArgs(QMenuItem menuItem)
        {
            MenuItem = menuItem;
        }

        public QMenuItem MenuItem { get; private set; }

        public bool Cancel { get; set; }
    }

    /// <summary>What a changed item asks its container to redraw.</summary>
    public enum QCommandUIRequest
    {
        InvalidateAll,
    }

    /// <summary>Arguments of an item's paint event.</summary>
    public class QPaintMenuItemEventArgs : EventArgs
    {
    }

    public class QMenuItem : Component
    {
        private ToolStripItem item_;
        private string title_ = string.Empty;
        private bool enabled_ = true;
        private bool visible_ = true;
        private bool checked_;
        private bool isSeparator_;
        private Icon icon_;
        private Icon checkedIcon_;
        internal QMenuItemCollection Owner;
        internal IQMenuContainer Container;

        public QMenuItem()
            : this(false)
        {
        }

        public QMenuItem(string title)
            : this(false)
        {
            Title = title;
        }

        public QMenuItem(bool isSeparator)
        {
            isSeparator_ = isSeparator;
            MenuItems = new QMenuItemCollection(this);
            Build_();
        }

        /// <summary>Raised when the item is chosen (clicked).</summary>
        public event QMenuEventHandler MenuItemActivated;

        public string Title
        {
            get { return title_; }
            set { title_ = value ?? string.Empty; item_.Text = title_; Changed(); }
        }

        /// <summary>The name the program knows the item by.</summary>
        public string ItemName { get; set; }

        public bool Enabled
        {
            get { return enabled_; }
            set { enabled_ = value; item_.Enabled = value; Changed(); }
        }

        public bool Visible
        {
            get { return visible_; }
            set { visible_ = value; item_.Available = value; Changed(); }
        }

        public bool Checked
        {
            get { return checked_; }
            set { checked_ = value; ShowIcon_(); Changed(); }
        }

        public Icon Icon
        {
            get { return icon_; }
            set { icon_ = value; ShowIcon_(); Changed(); }
        }

        /// <summary>The icon shown instead of Icon while the item is checked.</summary>
        public Icon CheckedIcon
        {
            get { return checkedIcon_; }
            set { checkedIcon_ = value; ShowIcon_(); Changed(); }
        }

        /// <summary>The icon colour drawn transparent (Color.Empty: none).</summary>
        public Color IconColorToReplace { get; set; }

        public Color CheckedIconColorToReplace { get; set; }

        public bool IsSeparator
        {
            get { return isSeparator_; }
            set
            {
                if (value == isSeparator_) return;
                isSeparator_ = value;
                ToolStripItem old = item_;
                Build_();
                if (Owner != null) Owner.Replace(old, item_);
                old.Dispose();
            }
        }

        public QMenuItemCollection MenuItems { get; private set; }

        /// <summary>The item this one is a sub-item of, or null.</summary>
        public QMenuItem ParentMenuItem
        {
            get { return Owner == null ? null : Owner.Parent; }
        }

        /// <summary>The list this item is in.</summary>
        public QMenuItemCollection ParentMenuItemCollection
        {
            get { return Owner; }
        }

        /// <summary>Tells the menu, bar or list that shows the item to draw it again.</summary>
        public void NotifyParentContainerOfChange(QCommandUIRequest request)
        {
            Changed();
        }

        internal ToolStripItem ToolStripItem
        {
            get { return item_; }
        }

        internal IQMenuContainer RootContainer
        {
            get
            {
                for (QMenuItem item = this; item != null; item = item.ParentMenuItem)
                {
                    if (item.Owner != null && item.Owner.Container != null) return item.Owner.Container;
                }
                return null;
            }
        }

        /// <summary>Acts as a click: asks the container (which may cancel), then raises the events.</summary>
        internal void Activate()
        {
            IQMenuContainer container = RootContainer;
            if (container != null && !container.OnActivating(this)) return;
            if (MenuItemActivated != null) MenuItemActivated(this, new QMenuEventArgs(this));
            OnActivated();
            if (container != null) container.OnActivated(this);
        }

        internal virtual void OnActivated()
        {
        }

        internal void Changed()
        {
            IQMenuContainer container = RootContainer;
            if (container != null) container.OnItemChanged(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) item_.Dispose();
            base.Dispose(disposing);
        }

        private void Build_()
        {
            if (isSeparator_)
            {
                item_ = new ToolStripSeparator();
            }
            else
            {
                ToolStripMenuItem menuItem = new ToolStripMenuItem(title_);
                menuItem.Click += (s, e) => { if (menuItem.DropDownItems.Count == 0) Activate(); };
                item_ = menuItem;
                MenuItems.Target = menuItem.DropDownItems;
                ShowIcon_();
            }
            item_.Enabled = enabled_;
            item_.Available = visible_;
        }

        private void ShowIcon_()
        {
            ToolStripMenuItem menuItem = item_ as ToolStripMenuItem;
            if (menuItem == null) return;
            Icon icon = checked_ && checkedIcon_ != null ? checkedIcon_ : icon_;
            menuItem.Image = icon == null ? null : icon.ToBitmap();
            menuItem.Checked = checked_ && checkedIcon_ == null;
        }
    }

    /// <summary>What holds a menu's items: told when one is chosen or changes.</summary>
    internal interface IQMenuContainer
    {
        bool OnActivating(QMenuItem item);

        void OnActivated(QMenuItem item);

        void OnItemChanged(QMenuItem item);
    }

    /// <summary>The items of a menu, bar or item, shown in the WinForms item list behind it.</summary>
    public class QMenuItemCollection : IEnumerable<QMenuItem>
    {
        private readonly List<QMenuItem> items_ = new List<QMenuItem>();
        internal readonly QMenuItem Parent;
        internal IQMenuContainer Container;
        private ToolStripItemCollection target_;

        internal QMenuItemCollection(QMenuItem parent)
        {
            Parent = parent;
        }

        internal QMenuItemCollection(IQMenuContainer container, ToolStripItemCollection target)
        {
            Container = container;
            target_ = target;
        }

        public int Count
        {
            get { return items_.Count; }
        }

        public QMenuItem this[int index]
        {
            get { return items_[index]; }
        }

        public void Add(QMenuItem item)
        {
            items_.Add(item);
            item.Owner = this;
            if (target_ != null) target_.Add(item.ToolStripItem);
            Changed_();
        }

        public void AddRange(QMenuItem[] items)
        {
            foreach (QMenuItem item in items) Add(item);
        }

        public void Clear()
        {
            foreach (QMenuItem item in items_) item.Owner = null;
            items_.Clear();
            if (target_ != null) target_.Clear();
            Changed_();
        }

        public IEnumerator<QMenuItem> GetEnumerator()
        {
            return items_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal ToolStripItemCollection Target
        {
            set
            {
                target_ = value;
                foreach (QMenuItem item in items_) target_.Add(item.ToolStripItem);
            }
        }

        internal void Replace(ToolStripItem old, ToolStripItem item)
        {
            if (target_ == null) return;
            int at = target_.IndexOf(old);
            if (at < 0) return;
            target_.RemoveAt(at);
            target_.Insert(at, item);
        }

        private void Changed_()
        {
            IQMenuContainer container = Container ?? (Parent != null ? Parent.RootContainer : null);
            if (container != null) container.OnItemChanged(Parent);
        }
    }
}
