// Stand-in for Xceed's SmartUI tool bar (Xceed.SmartUI, Xceed.SmartUI.Controls.ToolBar; paid
// library): a tool bar carried by a WinForms ToolStrip, whose tools raise Click when pressed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Xceed.SmartUI
{
    public delegate void SmartItemClickEventHandler(object sender, EventArgs e);

    /// <summary>An item of a SmartUI control, carried by a ToolStrip item.</summary>
    public abstract class SmartItem
    {
        internal abstract ToolStripItem Item { get; }
    }
}

namespace Xceed.SmartUI.Controls.ToolBar
{
    public class Tool : SmartItem
    {
        private readonly ToolStripButton button_;

        public Tool(string text)
        {
            button_ = new ToolStripButton(text) { DisplayStyle = ToolStripItemDisplayStyle.ImageAndText };
            button_.Click += (s, e) => { if (Click != null) Click(this, e); };
        }

        public event SmartItemClickEventHandler Click;

        public string Text
        {
            get { return button_.Text; }
            set { button_.Text = value; }
        }

        public Image Image
        {
            get { return button_.Image; }
            set { button_.Image = value; }
        }

        internal override ToolStripItem Item
        {
            get { return button_; }
        }
    }

    public class SeparatorTool : SmartItem
    {
        private readonly ToolStripSeparator separator_ = new ToolStripSeparator();

        internal override ToolStripItem Item
        {
            get { return separator_; }
        }
    }

    public class SmartItemList
    {
        private readonly List<SmartItem> items_ = new List<SmartItem>();
        private readonly ToolStrip strip_;

        internal SmartItemList(ToolStrip strip)
        {
            strip_ = strip;
        }

        public int Count
        {
            get { return items_.Count; }
        }

        public void Add(SmartItem item)
        {
            items_.Add(item);
            strip_.Items.Add(item.Item);
        }
    }

    public class SmartToolBar : UserControl, System.ComponentModel.ISupportInitialize
    {
        /// <summary>Designer code brackets its settings with these; nothing waits for the end.</summary>
        void System.ComponentModel.ISupportInitialize.BeginInit()
        {
        }

        void System.ComponentModel.ISupportInitialize.EndInit()
        {
        }

        private readonly ToolStrip strip_ = new ToolStrip { Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden };

        public SmartToolBar(IContainer container)
        {
            Items = new SmartItemList(strip_);
            Controls.Add(strip_);
            if (container != null) container.Add(this);
        }

        public SmartItemList Items { get; private set; }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            strip_.Font = Font;
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            strip_.BackColor = BackColor;
        }
    }
}
