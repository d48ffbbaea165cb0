// Stand-in for Qios DevSuite's QExplorerBar, QExplorerItem and their appearance and configuration
// values (Qios.DevSuite.Components; paid library): an owner-drawn WinForms bar listing its items as
// group headers, each followed by its sub-items while expanded, in the colours of the bar's colour
// scheme. Clicking a header or item raises MenuItemActivating (which may cancel), then a header
// expands or collapses and an item raises its MenuItemSelected and MenuItemActivated.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Qios.DevSuite.Components
{
    public enum QColorStyle
    {
        Flat,
    }

    /// <summary>Bold, italic, underline and strike-out of an item's text.</summary>
    public class QFontStyle
    {
        internal readonly FontStyle Style;

        public QFontStyle(bool bold, bool italic, bool underline, bool strikeout)
        {
            Style = (bold ? FontStyle.Bold : 0) | (italic ? FontStyle.Italic : 0) | (underline ? FontStyle.Underline : 0) | (strikeout ? FontStyle.Strikeout : 0);
        }
    }

    public class QMargin
    {
        internal readonly Padding Value;

        public QMargin(int left, int top, int right, int bottom)
        {
            Value = new Padding(left, top, right, bottom);
        }
    }

    public class QPadding
    {
        internal readonly Padding Value;

        public QPadding(int left, int top, int right, int bottom)
        {
            Value = new Padding(left, top, right, bottom);
        }
    }

    /// <summary>Space before and after an icon or title.</summary>
    public class QSpacing
    {
        internal readonly int Before, After;

        public QSpacing(int before, int after)
        {
            Before = before;
            After = after;
        }
    }

    public class QAppearance
    {
        public QColorStyle BackgroundStyle { get; set; }

        public bool ShowBorders { get; set; }

        public int GradientAngle { get; set; }
    }

    public class QExplorerBarConfiguration
    {
        public QExplorerBarConfiguration()
        {
            ExplorerBarPadding = new QPadding(4, 4, 4, 4);
        }

        public QPadding ExplorerBarPadding { get; set; }

        public bool FocusRectangleVisible { get; set; }
    }

    /// <summary>How the bar lays out and writes its group headers or its items.</summary>
    public class QExplorerItemConfiguration
    {
        public QExplorerItemConfiguration()
        {
            ItemAppearance = new QAppearance();
            PanelAppearance = new QAppearance();
            ActivatedItemAppearance = new QAppearance();
            IconSize = new Size(16, 16);
            IconSpacing = new QSpacing(2, 4);
            TitleSpacing = new QSpacing(0, 4);
            ItemMargin = new QMargin(0, 0, 0, 0);
            ItemPadding = new QPadding(2, 2, 2, 2);
            ItemSpacing = 4;
        }

        public bool AnimateGroupItem { get; set; }
        public QFontStyle FontStyle { get; set; }
        public QFontStyle FontStyleExpanded { get; set; }
        public QFontStyle FontStyleHot { get; set; }
        public QFontStyle FontStylePressed { get; set; }
        public bool HasChildItemsImageVisible { get; set; }
        public Size IconSize { get; set; }
        public QSpacing IconSpacing { get; set; }
        public QSpacing TitleSpacing { get; set; }
        public QAppearance ItemAppearance { get; private set; }
        public QAppearance PanelAppearance { get; private set; }
        public QAppearance ActivatedItemAppearance { get; private set; }
        public QMargin ItemMargin { get; set; }
        public QPadding ItemPadding { get; set; }
        public int ItemRoundedCornerSize { get; set; }
        public bool ItemRoundedCornerTopLeft { get; set; }
        public bool ItemRoundedCornerTopRight { get; set; }
        public int ItemSpacing { get; set; }
        public int MinimumItemHeight { get; set; }
        public int SeparatorRelativeStart { get; set; }
        public int SeparatorRelativeEnd { get; set; }
        public bool ShadeVisible { get; set; }
    }

    public class QExplorerItem : QMenuItem
    {
        private bool expanded_;

        public QExplorerItem(IContainer container)
        {
            ColorScheme = new QColorScheme();
            if (container != null) container.Add(this);
        }

        /// <summary>Raised when the item is chosen in the bar.</summary>
        public event QMenuEventHandler MenuItemSelected;

        public QColorScheme ColorScheme { get; private set; }

        /// <summary>Any object the program ties to the item.</summary>
        public object CommandObject { get; set; }

        /// <summary>A group header shows its sub-items while expanded.</summary>
        public bool Expanded
        {
            get { return expanded_; }
            set { expanded_ = value; Changed(); }
        }

        /// <summary>Drawn behind the sub-items of an expanded group.</summary>
        public Image GroupPanelBackgroundImage { get; set; }

        internal override void OnActivated()
        {
            if (MenuItemSelected != null) MenuItemSelected(this, new QMenuEventArgs(this));
        }
    }

    public class QExplorerBar : UserControl, IQMenuContainer
    {
        private readonly List<KeyValuePair<QMenuItem, Rectangle>> places_ = new List<KeyValuePair<QMenuItem, Rectangle>>();

        public QExplorerBar()
        {
            Appearance = new QAppearance();
            ColorScheme = new QColorScheme();
            Configuration = new QExplorerBarConfiguration();
            GroupItemConfiguration = new QExplorerItemConfiguration { MinimumItemHeight = 24 };
            ItemConfiguration = new QExplorerItemConfiguration();
            ExplorerItems = new QMenuItemCollection(this, null);
            AutoScroll = true;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        /// <summary>Raised before a header or item acts; Cancel stops it.</summary>
        public event QMenuCancelEventHandler MenuItemActivating;

        public QMenuItemCollection ExplorerItems { get; private set; }

        public QAppearance Appearance { get; private set; }

        public QColorScheme ColorScheme { get; private set; }

        public QExplorerBarConfiguration Configuration { get; private set; }

        public QExplorerItemConfiguration GroupItemConfiguration { get; private set; }

        public QExplorerItemConfiguration ItemConfiguration { get; private set; }

        /// <summary>The key under which the bar's state would be kept.</summary>
        public Guid PersistGuid { get; set; }

        bool IQMenuContainer.OnActivating(QMenuItem item)
        {
            QMenuCancelEventArgs args = new QMenuCancelEventArgs(item);
            if (MenuItemActivating != null) MenuItemActivating(this, args);
            if (args.Cancel) return false;
            QExplorerItem group = item as QExplorerItem;
            if (group != null && item.ParentMenuItem == null) group.Expanded = !group.Expanded;
            return true;
        }

        void IQMenuContainer.OnActivated(QMenuItem item)
        {
        }

        void IQMenuContainer.OnItemChanged(QMenuItem item)
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            string theme = ColorScheme.CurrentTheme;
            e.Graphics.Clear(Or_(ColorScheme.ExplorerBarBackground1.Get(theme), BackColor));
            e.Graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
            places_.Clear();
            Padding pad = Configuration.ExplorerBarPadding.Value;
            int width = ClientSize.Width - pad.Horizontal;
            int y = pad.Top;
            foreach (QMenuItem group in ExplorerItems)
            {
                if (!group.Visible) continue;
                int height = Math.Max(GroupItemConfiguration.MinimumItemHeight, Font.Height + 6);
                Rectangle header = new Rectangle(pad.Left, y, width, height);
                Color back = Or_(ColorScheme.ExplorerBarGroupItemBackground2.Get(theme), SystemColors.ControlDark);
                using (Brush brush = new SolidBrush(back)) e.Graphics.FillRectangle(brush, header);
                DrawItem_(e.Graphics, group, header, GroupItemConfiguration, true, theme);
                places_.Add(new KeyValuePair<QMenuItem, Rectangle>(group, header));
                y += height;
                QExplorerItem explorerGroup = group as QExplorerItem;
                if (explorerGroup == null || explorerGroup.Expanded)
                {
                    int top = y;
                    foreach (QMenuItem item in group.MenuItems)
                    {
                        if (!item.Visible) continue;
                        int itemHeight = item.IsSeparator ? 5 : Font.Height + 8;
                        Rectangle box = new Rectangle(pad.Left, y, width, itemHeight);
                        places_.Add(new KeyValuePair<QMenuItem, Rectangle>(item, box));
                        y += itemHeight;
                    }
                    Rectangle panel = new Rectangle(pad.Left, top, width, y - top);
                    using (Brush brush = new SolidBrush(Or_(ColorScheme.ExplorerBarGroupPanelBackground1.Get(theme), SystemColors.Window)))
                    {
                        e.Graphics.FillRectangle(brush, panel);
                    }
                    if (explorerGroup != null && explorerGroup.GroupPanelBackgroundImage != null) e.Graphics.DrawImage(explorerGroup.GroupPanelBackgroundImage, panel);
                    foreach (KeyValuePair<QMenuItem, Rectangle> place in places_)
                    {
                        if (place.Key.ParentMenuItem != group) continue;
                        if (place.Key.IsSeparator)
                        {
                            using (Pen pen = new Pen(Or_(ColorScheme.ExplorerBarSeparator.Get(theme), SystemColors.ControlDark)))
                            {
                                int line = place.Value.Top + 2;
                                e.Graphics.DrawLine(pen, place.Value.Left + 4, line, place.Value.Right - 4, line);
                            }
                        }
                        else
                        {
                            if (place.Key.Checked)
                            {
                                using (Brush brush = new SolidBrush(Or_(ColorScheme.ExplorerBarCheckedItemBackground1.Get(theme), SystemColors.Highlight)))
                                {
                                    e.Graphics.FillRectangle(brush, place.Value);
                                }
                            }
                            DrawItem_(e.Graphics, place.Key, place.Value, ItemConfiguration, false, theme);
                        }
                    }
                }
                y += GroupItemConfiguration.ItemSpacing;
            }
            AutoScrollMinSize = new Size(0, y + pad.Bottom);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            Point point = new Point(e.X - AutoScrollPosition.X, e.Y - AutoScrollPosition.Y);
            foreach (KeyValuePair<QMenuItem, Rectangle> place in places_.ToArray())
            {
                if (place.Value.Contains(point) && !place.Key.IsSeparator && place.Key.Enabled)
                {
                    place.Key.Activate();
                    return;
                }
            }
        }

        private void DrawItem_(Graphics graphics, QMenuItem item, Rectangle box, QExplorerItemConfiguration configuration, bool group, string theme)
        {
            int x = box.Left + configuration.IconSpacing.Before;
            Icon icon = item.Checked && item.CheckedIcon != null ? item.CheckedIcon : item.Icon;
            Size iconSize = configuration.IconSize;
            if (icon != null)
            {
                graphics.DrawIcon(icon, new Rectangle(x, box.Top + (box.Height - iconSize.Height) / 2, iconSize.Width, iconSize.Height));
            }
            x += iconSize.Width + configuration.IconSpacing.After + configuration.TitleSpacing.Before;
            QExplorerItem explorerItem = item as QExplorerItem;
            Color color = Color.Empty;
            if (explorerItem != null)
            {
                string own = explorerItem.ColorScheme.InheritCurrentThemeFromGlobal ? theme : explorerItem.ColorScheme.CurrentTheme;
                color = item.Enabled ? explorerItem.ColorScheme.TextColor.Get(own) : explorerItem.ColorScheme.ExplorerBarTextDisabled.Get(own);
            }
            color = Or_(color, Or_((item.Enabled ? ColorScheme.ExplorerBarText : ColorScheme.ExplorerBarTextDisabled).Get(theme),
                item.Enabled ? (group ? SystemColors.ControlLightLight : SystemColors.ControlText) : SystemColors.GrayText));
            QFontStyle style = configuration.FontStyle;
            using (Font font = new Font(Font, style != null ? style.Style : (group ? FontStyle.Bold : FontStyle.Regular)))
            {
                TextRenderer.DrawText(graphics, item.Title, font, new Rectangle(x, box.Top, Math.Max(0, box.Right - x), box.Height), color,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            }
        }

        private static Color Or_(Color color, Color fallback)
        {
            return color.IsEmpty ? fallback : color;
        }
    }
}
