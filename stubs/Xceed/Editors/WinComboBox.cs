// Stand-in for Xceed's WinComboBox and ComboBoxItem (Xceed.Editors; paid library): a text area and a
// drop-down button; the button (or a click on a read-only text, Alt+Down or F4) drops down a grid of
// the items, one row per item and a column per value (Column1, Column2, ...); choosing a row
// selects the item and shows it through DisplayFormat (%ColumnN% replaced by its values).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Xceed.Grid;
using Xceed.Grid.Collections;
using Xceed.UI;

namespace Xceed.Editors
{
    public enum DropDownDirection
    {
        Down,
        Up,
    }

    /// <summary>One choice of a combo box: its values, one per column.</summary>
    public class ComboBoxItem
    {
        public ComboBoxItem(params object[] values)
        {
            Values = values ?? new object[0];
        }

        public Array Values { get; private set; }
    }

    public class ComboBoxItemList
    {
        private readonly WinComboBox combo_;
        private readonly List<ComboBoxItem> items_ = new List<ComboBoxItem>();

        internal ComboBoxItemList(WinComboBox combo)
        {
            combo_ = combo;
        }

        public int Count
        {
            get { return items_.Count; }
        }

        internal ComboBoxItem this[int index]
        {
            get { return items_[index]; }
        }

        /// <summary>Adds a ComboBoxItem, or an item holding the value.</summary>
        public int Add(object item)
        {
            ComboBoxItem comboItem = item as ComboBoxItem ?? new ComboBoxItem(item);
            items_.Add(comboItem);
            combo_.AddRow(comboItem);
            return items_.Count - 1;
        }

        public void Clear()
        {
            items_.Clear();
            combo_.ClearRows();
        }

        /// <summary>True for an item of the list, or a value that is an item's first value.</summary>
        public bool Contains(object item)
        {
            return items_.Exists(i => i == item || (i.Values.Length > 0 && Equals(i.Values.GetValue(0), item)));
        }

        internal int IndexOf(ComboBoxItem item)
        {
            return items_.IndexOf(item);
        }
    }

    public class WinComboBox : UserControl, ISupportInitialize
    {
        private readonly TextBoxArea textBoxArea_ = new TextBoxArea();
        private readonly GridControl dropDown_ = new GridControl();
        private readonly DropDownForm host_;
        private readonly ComboBoxItemList items_;
        private WinButton dropDownButton_;
        private ComboBoxItem selected_;
        private bool allowFreeText_ = true;
        private int itemHeight_;
        private EnhancedBorderStyle borderStyle_ = EnhancedBorderStyle.Fixed3D;

        public WinComboBox()
        {
            items_ = new ComboBoxItemList(this);
            textBoxArea_.Dock = DockStyle.Fill;
            textBoxArea_.Click += TextClick_;
            textBoxArea_.KeyDown += TextKeyDown_;
            Controls.Add(textBoxArea_);
            DropDownButton = new WinButton { Width = 17, ButtonType = new ButtonType(ButtonBackgroundImageType.Office2007, ButtonImageType.Office2007ComboButtonDown) };
            dropDown_.ReadOnly = true;
            dropDown_.SelectionMode = SelectionMode.One;
            dropDown_.RowSelectorPane.Visible = false;
            dropDown_.HideSelection = false;
            dropDown_.Size = Size.Empty;
            dropDown_.MouseUp += DropDownMouseUp_;
            dropDown_.KeyDown += DropDownKeyDown_;
            host_ = new DropDownForm(dropDown_);
            BackColor = SystemColors.Window;
            Padding = new Padding(2);
            MaxDropDownItems = 8;
            UIStyle = UIStyle.System;
        }

        public event EventHandler SelectedItemChanged;

        public TextBoxArea TextBoxArea
        {
            get { return textBoxArea_; }
        }

        /// <summary>The button that drops the list down, at the right of the text.</summary>
        public WinButton DropDownButton
        {
            get { return dropDownButton_; }
            set
            {
                if (dropDownButton_ != null)
                {
                    dropDownButton_.Click -= ButtonClick_;
                    if (dropDownButton_ != value) Controls.Remove(dropDownButton_);
                }
                dropDownButton_ = value;
                if (value != null)
                {
                    value.Dock = DockStyle.Right;
                    value.Click += ButtonClick_;
                    if (value.Parent != this) Controls.Add(value);
                    textBoxArea_.BringToFront();
                }
            }
        }

        /// <summary>The grid shown when the list drops down.</summary>
        public GridControl DropDownControl
        {
            get { return dropDown_; }
        }

        public ColumnList Columns
        {
            get { return dropDown_.Columns; }
        }

        public ComboBoxItemList Items
        {
            get { return items_; }
        }

        public ComboBoxItem SelectedItem
        {
            get { return selected_; }
            set
            {
                if (value != null && items_.IndexOf(value) < 0) return;
                bool changed = value != selected_;
                selected_ = value;
                textBoxArea_.Text = value == null ? string.Empty : Display_(value);
                dropDown_.SelectedRows.Clear();
                if (value != null) dropDown_.SelectedRows.Add(dropDown_.DataRows[items_.IndexOf(value)]);
                if (changed && SelectedItemChanged != null) SelectedItemChanged(this, EventArgs.Empty);
            }
        }

        public int SelectedIndex
        {
            get { return selected_ == null ? -1 : items_.IndexOf(selected_); }
            set { SelectedItem = value < 0 || value >= items_.Count ? null : items_[value]; }
        }

        /// <summary>When cleared, the text can only be chosen from the list.</summary>
        public bool AllowFreeText
        {
            get { return allowFreeText_; }
            set { allowFreeText_ = value; textBoxArea_.ReadOnly = !value; }
        }

        /// <summary>The text shown for the selected item: %FieldName% stands for the item's value in that column.</summary>
        public string DisplayFormat { get; set; }

        public DropDownDirection DropDownDirection { get; set; }

        public Size DropDownMinSize { get; set; }

        /// <summary>When set, the dropped list can be made larger by dragging its bottom right corner.</summary>
        public bool DropDownResizable { get; set; }

        /// <summary>When set, the list's height is a whole number of rows.</summary>
        public bool IntegralHeight { get; set; }

        public int MaxDropDownItems { get; set; }

        /// <summary>The height of a row of the list.</summary>
        public int ItemHeight
        {
            get { return itemHeight_ > 0 ? itemHeight_ : Font.Height + 4; }
            set
            {
                itemHeight_ = value;
                foreach (Xceed.Grid.DataRow row in dropDown_.DataRows) row.Height = value;
            }
        }

        public UIStyle UIStyle { get; set; }

        public EnhancedBorderStyle BorderStyle
        {
            get { return borderStyle_; }
            set
            {
                if (borderStyle_ == value) return;
                borderStyle_ = value;
                OnBorderStyleChanged(EventArgs.Empty);
            }
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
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
            if (borderStyle_ == EnhancedBorderStyle.FixedSingle) e.Graphics.DrawRectangle(SystemPens.WindowFrame, 0, 0, Width - 1, Height - 1);
            else if (borderStyle_ != EnhancedBorderStyle.None) ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Sunken);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) host_.Dispose();
            base.Dispose(disposing);
        }

        internal void AddRow(ComboBoxItem item)
        {
            for (int i = dropDown_.Columns.Count; i < item.Values.Length; i++)
            {
                dropDown_.Columns.Add(new Column("Column" + (i + 1), typeof(object)) { Width = Math.Max(Width, 20) });
            }
            Xceed.Grid.DataRow row = dropDown_.DataRows.AddNew();
            row.Height = ItemHeight;
            for (int i = 0; i < item.Values.Length; i++) row.Cells[i].Value = item.Values.GetValue(i);
            row.Tag = item;
            row.EndEdit();
        }

        internal void ClearRows()
        {
            dropDown_.DataRows.Clear();
            SelectedItem = null;
        }

        private string Display_(ComboBoxItem item)
        {
            string format = DisplayFormat;
            if (string.IsNullOrEmpty(format))
            {
                return item.Values.Length > 0 ? Convert.ToString(item.Values.GetValue(0)) : string.Empty;
            }
            for (int i = 0; i < dropDown_.Columns.Count && i < item.Values.Length; i++)
            {
                format = format.Replace("%" + dropDown_.Columns[i].FieldName + "%", Convert.ToString(item.Values.GetValue(i)));
            }
            return format;
        }

        private void DropDown_()
        {
            if (host_.Visible || items_.Count == 0) return;
            int rows = MaxDropDownItems > 0 ? Math.Min(items_.Count, MaxDropDownItems) : items_.Count;
            Size size = new Size(Math.Max(Math.Max(Width, dropDown_.Width), DropDownMinSize.Width),
                Math.Max(rows * ItemHeight + 2, DropDownMinSize.Height));
            dropDown_.Font = Font;
            dropDown_.ScrollBars = rows < items_.Count ? GridScrollBars.Vertical : GridScrollBars.None;
            host_.Show(this, new Point(0, DropDownDirection == DropDownDirection.Up ? -size.Height : Height), size);
            dropDown_.Focus();
        }

        private void Choose_()
        {
            if (dropDown_.SelectedRows.Count > 0) SelectedItem = (ComboBoxItem)((Xceed.Grid.DataRow)dropDown_.SelectedRows[0]).Tag;
            host_.Hide();
            textBoxArea_.Focus();
        }

        private void ButtonClick_(object sender, EventArgs e)
        {
            if (host_.Visible) host_.Hide(); else DropDown_();
        }

        private void TextClick_(object sender, EventArgs e)
        {
            if (!allowFreeText_) DropDown_();
        }

        private void TextKeyDown_(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F4 || (e.Alt && e.KeyCode == Keys.Down))
            {
                DropDown_();
                e.Handled = true;
            }
            else if ((e.KeyCode == Keys.Down || e.KeyCode == Keys.Up) && items_.Count > 0)
            {
                SelectedIndex = Math.Max(0, Math.Min(items_.Count - 1, SelectedIndex + (e.KeyCode == Keys.Down ? 1 : -1)));
                e.Handled = true;
            }
        }

        private void DropDownMouseUp_(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && dropDown_.GetVisualGridElementAtPoint(e.Location) != null) Choose_();
        }

        private void DropDownKeyDown_(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter) Choose_();
            else if (e.KeyCode == Keys.Escape) host_.Hide();
        }
    }
}
