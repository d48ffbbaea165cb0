// Stand-in for Qios DevSuite's colour scheme (Qios.DevSuite.Components; paid library): named colours
// holding a value per theme; an explorer bar paints with the colours of its current theme.
using System.Collections.Generic;
using System.Drawing;

namespace Qios.DevSuite.Components
{
    /// <summary>A colour with a value per theme name.</summary>
    public class QColor
    {
        private readonly Dictionary<string, Color> colors_ = new Dictionary<string, Color>();

        public void SetColor(string theme, Color color, bool isSystemColor)
        {
            colors_[theme] = color;
        }

        /// <summary>The colour of the theme, else of "Default", else Color.Empty.</summary>
        internal Color Get(string theme)
        {
            Color color;
            if (theme != null && colors_.TryGetValue(theme, out color)) return color;
            return colors_.TryGetValue("Default", out color) ? color : Color.Empty;
        }
    }

    public class QColorScheme
    {
        public QColorScheme()
        {
            CurrentTheme = "Default";
            InheritCurrentThemeFromGlobal = true;
            MainMenuBorder = new QColor();
            TextColor = new QColor();
            ExplorerBarBackground1 = new QColor();
            ExplorerBarBackground2 = new QColor();
            ExplorerBarBorder = new QColor();
            ExplorerBarCheckedGroupItemBackground1 = new QColor();
            ExplorerBarCheckedGroupItemBackground2 = new QColor();
            ExplorerBarCheckedGroupItemBorder = new QColor();
            ExplorerBarCheckedItemBackground1 = new QColor();
            ExplorerBarCheckedItemBackground2 = new QColor();
            ExplorerBarCheckedItemBorder = new QColor();
            ExplorerBarDepersonalizeImageBackground = new QColor();
            ExplorerBarDepersonalizeImageForeground = new QColor();
            ExplorerBarExpandedGroupItemBackground2 = new QColor();
            ExplorerBarExpandedGroupItemBorder = new QColor();
            ExplorerBarExpandedItemBackground1 = new QColor();
            ExplorerBarExpandedItemBackground2 = new QColor();
            ExplorerBarExpandedItemBorder = new QColor();
            ExplorerBarGroupItemBackground2 = new QColor();
            ExplorerBarGroupItemBorder = new QColor();
            ExplorerBarGroupPanelBackground1 = new QColor();
            ExplorerBarGroupPanelBackground2 = new QColor();
            ExplorerBarGroupPanelBorder = new QColor();
            ExplorerBarHasMoreChildItemsColor = new QColor();
            ExplorerBarHotGroupItemBackground1 = new QColor();
            ExplorerBarHotGroupItemBackground2 = new QColor();
            ExplorerBarHotGroupItemBorder = new QColor();
            ExplorerBarHotItemBackground1 = new QColor();
            ExplorerBarHotItemBackground2 = new QColor();
            ExplorerBarHotItemBorder = new QColor();
            ExplorerBarPressedGroupItemBackground1 = new QColor();
            ExplorerBarPressedGroupItemBackground2 = new QColor();
            ExplorerBarPressedGroupItemBorder = new QColor();
            ExplorerBarPressedItemBackground1 = new QColor();
            ExplorerBarPressedItemBackground2 = new QColor();
            ExplorerBarPressedItemBorder = new QColor();
            ExplorerBarSeparator = new QColor();
            ExplorerBarText = new QColor();
            ExplorerBarTextDisabled = new QColor();
            ExplorerBarTextExpanded = new QColor();
            ExplorerBarTextHot = new QColor();
            ExplorerBarTextPressed = new QColor();
        }

        /// <summary>The theme whose colours are used.</summary>
        public string CurrentTheme { get; set; }

        /// <summary>When set, an item uses the theme of its bar instead of its own CurrentTheme.</summary>
        public bool InheritCurrentThemeFromGlobal { get; set; }

        public QColor MainMenuBorder { get; private set; }
        public QColor TextColor { get; private set; }
        public QColor ExplorerBarBackground1 { get; private set; }
        public QColor ExplorerBarBackground2 { get; private set; }
        public QColor ExplorerBarBorder { get; private set; }
        public QColor ExplorerBarCheckedGroupItemBackground1 { get; private set; }
        public QColor ExplorerBarCheckedGroupItemBackground2 { get; private set; }
        public QColor ExplorerBarCheckedGroupItemBorder { get; private set; }
        public QColor ExplorerBarCheckedItemBackground1 { get; private set; }
        public QColor ExplorerBarCheckedItemBackground2 { get; private set; }
        public QColor ExplorerBarCheckedItemBorder { get; private set; }
        public QColor ExplorerBarDepersonalizeImageBackground { get; private set; }
        public QColor ExplorerBarDepersonalizeImageForeground { get; private set; }
        public QColor ExplorerBarExpandedGroupItemBackground2 { get; private set; }
        public QColor ExplorerBarExpandedGroupItemBorder { get; private set; }
        public QColor ExplorerBarExpandedItemBackground1 { get; private set; }
        public QColor ExplorerBarExpandedItemBackground2 { get; private set; }
        public QColor ExplorerBarExpandedItemBorder { get; private set; }
        public QColor ExplorerBarGroupItemBackground2 { get; private set; }
        public QColor ExplorerBarGroupItemBorder { get; private set; }
        public QColor ExplorerBarGroupPanelBackground1 { get; private set; }
        public QColor ExplorerBarGroupPanelBackground2 { get; private set; }
        public QColor ExplorerBarGroupPanelBorder { get; private set; }
        public QColor ExplorerBarHasMoreChildItemsColor { get; private set; }
        public QColor ExplorerBarHotGroupItemBackground1 { get; private set; }
        public QColor ExplorerBarHotGroupItemBackground2 { get; private set; }
        public QColor ExplorerBarHotGroupItemBorder { get; private set; }
        public QColor ExplorerBarHotItemBackground1 { get; private set; }
        public QColor ExplorerBarHotItemBackground2 { get; private set; }
        public QColor ExplorerBarHotItemBorder { get; private set; }
        public QColor ExplorerBarPressedGroupItemBackground1 { get; private set; }
        public QColor ExplorerBarPressedGroupItemBackground2 { get; private set; }
        public QColor ExplorerBarPressedGroupItemBorder { get; private set; }
        public QColor ExplorerBarPressedItemBackground1 { get; private set; }
        public QColor ExplorerBarPressedItemBackground2 { get; private set; }
        public QColor ExplorerBarPressedItemBorder { get; private set; }
        public QColor ExplorerBarSeparator { get; private set; }
        public QColor ExplorerBarText { get; private set; }
        public QColor ExplorerBarTextDisabled { get; private set; }
        public QColor ExplorerBarTextExpanded { get; private set; }
        public QColor ExplorerBarTextHot { get; private set; }
        public QColor ExplorerBarTextPressed { get; private set; }
    }
}
