// Stand-in for Syncfusion's TabControlAdv, TabPageAdv, TabRendererIE7 and Office2007Theme
// (Syncfusion.Windows.Forms[.Tools]; paid library): a WinForms TabControl that draws its tab titles
// itself, the selected one in ActiveTabFont and the others in InactiveTabColor and their page's TabFont.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms
{
    public enum Office2007Theme
    {
        Silver,
    }
}

namespace Syncfusion.Windows.Forms.Tools
{
    /// <summary>The tab look of Internet Explorer 7; a TabControlAdv's TabStyle names it.</summary>
    public class TabRendererIE7
    {
    }

    public class TabPageAdv : TabPage
    {
        private Font tabFont_;

        /// <summary>The font of this page's tab title.</summary>
        public Font TabFont
        {
            get { return tabFont_ ?? Font; }
            set { tabFont_ = value; if (Parent != null) Parent.Invalidate(); }
        }

        public bool ThemesEnabled { get; set; }
    }

    public class TabControlAdv : TabControl, ISupportInitialize
    {
        private Font activeTabFont_;
        private Color inactiveTabColor_ = SystemColors.ControlText;

        public TabControlAdv()
        {
            DrawMode = TabDrawMode.OwnerDrawFixed;
        }

        /// <summary>The font of the selected tab's title.</summary>
        public Font ActiveTabFont
        {
            get { return activeTabFont_ ?? Font; }
            set { activeTabFont_ = value; Invalidate(); }
        }

        /// <summary>The colour of the titles of the tabs not selected.</summary>
        public Color InactiveTabColor
        {
            get { return inactiveTabColor_; }
            set { inactiveTabColor_ = value; Invalidate(); }
        }

        public BorderStyle BorderStyle { get; set; }

        public Office2007Theme Office2007ColorScheme { get; set; }

        public Color TabPanelBackColor { get; set; }

        /// <summary>The renderer type of the tabs' look (TabRendererIE7).</summary>
        public Type TabStyle { get; set; }

        public bool ThemesEnabled { get; set; }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            if (e.Index < 0 || e.Index >= TabPages.Count) return;
            TabPage page = TabPages[e.Index];
            bool selected = e.Index == SelectedIndex;
            TabPageAdv pageAdv = page as TabPageAdv;
            Font font = selected ? ActiveTabFont : (pageAdv != null ? pageAdv.TabFont : Font);
            e.Graphics.FillRectangle(selected ? SystemBrushes.Window : SystemBrushes.Control, e.Bounds);
            TextRenderer.DrawText(e.Graphics, page.Text, font, e.Bounds, selected ? ForeColor : inactiveTabColor_,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }
    }
}
