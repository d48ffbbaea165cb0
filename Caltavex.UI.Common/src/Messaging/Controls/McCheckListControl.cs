/*
 * Shows a list of check entries as one checkbox per row inside a scrolling, bordered panel that
 * fills the control. The entries constructor builds the boxes once, tags each box with its entry
 * and places it in its own grid row, and each box's change handler writes its checked state back
 * into that entry. Value reads and swaps the live entries, while DefaultValue hands out fresh
 * copies of the entries first given. On resize the grid is laid out at the summed size of the
 * boxes, so the panel scrolls when they do not fit, and AdjustHeight sizes the control to show at
 * most about five rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Xceed.Grid;
using Caltavex.UI.Common.Controls;
using Caltavex.UI.Common.Controls.Layout;
using Syncfusion.Windows.Forms.Tools;

namespace Caltavex.UI.Common.Messaging.Controls
{
    /// <summary>
    /// This control displays a check list, as in the McCheckListPanel. 
    /// The difference is that a scrollbar will be shown if necessary.
    /// </summary>
    /// <remarks>
    /// The difference from the CheckBoxesControl is that this control has a border, and an automatic
    /// scroll bar, and will be repositioned when the container is resized.
    /// </remarks>
	public class McCheckListControl : UserControl, IMcInputControl
	{
        #region static field

        /// <summary>
        /// Space around each box in its grid cell; the same values are added into every row height
        /// and width used for sizing.
        /// </summary>
        private const int LEFT_INSET = 5;
        private const int TOP_INSET = 5;
        private const int RIGHT_INSET = 5;
        private const int BOTTOM_INSET = 5;
        /// <summary>
        /// Rows that AdjustHeight_ leaves visible before the panel has to scroll.
        /// </summary>
        private const int MAX_VISIBLE_CHECKBOXES = 5;

        #endregion

        #region Control code

        protected override void Dispose( bool disposing )
        {
            if (disposing && (components!=null))
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private LayoutPanel layoutPanel_;
        private ToolTip toolTip_;
        private GridBagLayout gridBagLayout_;

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip_ = new System.Windows.Forms.ToolTip(this.components);
            this.layoutPanel_ = new Caltavex.UI.Common.Controls.Layout.LayoutPanel();
            this.gridBagLayout_ = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.gridBagLayout_)).BeginInit();
            this.SuspendLayout();
            // 
            // panelScrollable_
            // 
            this.layoutPanel_.AutoScroll = true;
            this.layoutPanel_.BorderStyle = Xceed.Editors.EnhancedBorderStyle.Etched;
            this.layoutPanel_.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutPanel_.Location = new System.Drawing.Point(0, 0);
            this.layoutPanel_.Name = "panelScrollable_";
            this.layoutPanel_.PreferredSize = new System.Drawing.Size(150, 150);
            this.layoutPanel_.Size = new System.Drawing.Size(150, 150);
            this.layoutPanel_.TabIndex = 0;
            this.gridBagLayout_.ContainerControl = this.layoutPanel_;
            // 
            // McCheckListControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.Controls.Add(this.layoutPanel_);
            this.Name = "McCheckListControl";
            ((System.ComponentModel.ISupportInitialize)(this.gridBagLayout_)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region Construction
        public McCheckListControl()
        {
            // Required for Windows.Forms Class Composition Designer support
            InitializeComponent();
        }

        /// <summary>
        /// Each entry gets one box in column 0, row by row in entry order. The box's Tag holds the
        /// same entry object kept in entries_, so checking a box changes the entry that Value
        /// returns.
        /// </summary>
        public McCheckListControl(IEnumerable<CheckListEntry> entries)
            : this()
        {
            entries_ = new List<CheckListEntry>(entries);
            // Kept as separate copies, so later checks written into entries_ leave the defaults
            // unchanged.
            defaultEntries_ = CopyEntries_(entries_);
            checkboxes_ = new List<LayoutCheckBox>();

            int checkboxIndex = 0;
            int totalHeight = 0;

            foreach (CheckListEntry entry in entries_)
            {
                LayoutCheckBox checkBox = new LayoutCheckBox();
                checkBox.Text = entry.Text;
                checkBox.Tag = entry;
                checkBox.Checked = entry.IsChecked;
                checkBox.CalculateSizeUsingBoldFont = false;
                checkBox.AutoSize = true;
                checkBox.UIStyle = Xceed.UI.UIStyle.Office11;

                checkBox.CheckedChanged += CheckBoxCheckedChanged_;

                checkboxes_.Add(checkBox);
                layoutPanel_.Controls.Add(checkBox);

                toolTip_.SetToolTip(checkBox, entry.ToolTipText);

                gridBagLayout_.SetConstraints(checkBox,
                    new GridBagConstraints(0, checkboxIndex++, 1, 1, 0, 0, AnchorTypes.Left, FillType.Horizontal,
                        new Insets(LEFT_INSET, TOP_INSET, RIGHT_INSET, BOTTOM_INSET), 0, 0, false));

                totalHeight += checkBox.Height + TOP_INSET + BOTTOM_INSET;
            }

            ResumeLayout();
        }

        public void AdjustHeight()
        {
            SuspendLayout();
            AdjustHeight_();
            ResumeLayout();
        }
        #endregion
        #endregion

        #region IMcInputControl implementation

        public string Id
        {
            get { return id_; }
            set { id_ = value; }
        }

        public object Value
        {
            get
            {
                // A new list, but it holds the same entry objects the boxes are tagged with.
                return new List<CheckListEntry>(entries_);
            }

            set
            {
                // The checkboxes, built once for the entries given first, now show and update the
                // new entries in order. A null or wrongly typed value makes the List constructor
                // throw.
                entries_ = new List<CheckListEntry>(value as IEnumerable<CheckListEntry>);
                for (int i = 0; i < checkboxes_.Count; i++)
                {
                    // Tag is set before Checked, so the CheckedChanged fired by the next line
                    // writes into the new entry, not the old one. Boxes are matched to entries by
                    // position; entries past the number of boxes are kept but get no box.
                    checkboxes_[i].Tag = entries_[i];
                    checkboxes_[i].Checked = entries_[i].IsChecked;
                }
            }
        }

        public object DefaultValue
        {
            get
            {
                // Copies of the entries as they were given, with their first checks; a window that
                // times out resets the list to them.
                return CopyEntries_(defaultEntries_);
            }

            set
            {
                throw new NotImplementedException("no default value for this control");
            }
        }
        #endregion

        #region Control events

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // The grid lays the boxes out in a rectangle of their own total size rather than the
            // panel's, which lets the auto-scrolling panel show scroll bars when that rectangle is
            // larger.
            Size size = CalcLayoutSize();
            gridBagLayout_.CustomLayoutBounds = new Rectangle(0, 0, size.Width, size.Height);
        }

        #endregion

        #region private methods
        private Size CalcLayoutSize()
        {
            // Resizes can arrive during InitializeComponent, before any boxes exist, so the
            // control's own size is used then.
            if (checkboxes_ == null)
            {
                return Size;
            }

            Size size = new Size(0, 0);

            foreach (LayoutCheckBox checkbox in checkboxes_)
            {
                // Rows stack, so heights add up; the width is the widest box plus its side insets.
                size.Height += checkbox.Height + TOP_INSET + BOTTOM_INSET;
                size.Width = Math.Max(size.Width, checkbox.Width + LEFT_INSET + RIGHT_INSET);
            }
            return size;
        }

        private void AdjustHeight_()
        {
            Size size = CalcLayoutSize();

            // Scales the total height to five rows' share of it, or keeps the full height if there
            // are fewer rows. For example, 8 boxes of height 17 give rows of 27 and a total of
            // 216; 216 * 5 / 8 = 135, the smaller of 216 and 135 is 135, plus 5 gives 140. With 3
            // such boxes the full 81 is smaller, giving 86.
            Height = Math.Min(size.Height, (int)(size.Height * (float)MAX_VISIBLE_CHECKBOXES / checkboxes_.Count)) + TOP_INSET;

            // A box wider than the control brings up a horizontal scroll bar, so its height is
            // added to keep the last visible row from being covered.
            if (size.Width > Width)
            {
                Height += SystemInformation.HorizontalScrollBarHeight;
            }
        }

        private static List<CheckListEntry> CopyEntries_(List<CheckListEntry> entries)
        {
            // New entry objects, so changes to IsChecked on either list never reach the other.
            return entries.ConvertAll(entry => new CheckListEntry(entry.Id, entry.Text, entry.ToolTipText, entry.IsChecked));
        }
        #endregion

        #region event handler

        void CheckBoxCheckedChanged_(Object sender, EventArgs e)
        {
            LayoutCheckBox checkBox = sender as LayoutCheckBox;
            CheckListEntry entry = checkBox.Tag as CheckListEntry;

            // The entry takes the box's state, so it stays in step when Value hands the box
            // another entry.
            entry.IsChecked = checkBox.Checked;
        }

        #endregion

        #region private data members

        private string id_;

        /// <summary>
        /// Shares its entry objects with the checkboxes' Tags; Value's setter replaces the list and
        /// retags the boxes.
        /// </summary>
        private List<CheckListEntry> entries_;
        private List<CheckListEntry> defaultEntries_;
        private List<LayoutCheckBox> checkboxes_;
        #endregion
    }
}
