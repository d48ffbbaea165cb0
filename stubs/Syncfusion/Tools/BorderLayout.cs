// Stand-in for Syncfusion's BorderLayout and FlowLayout (Syncfusion.Windows.Forms.Tools; paid
// library): BorderLayout puts controls along the container's north, south, west and east sides at
// their preferred sizes and gives the centre what is left, with gaps between; FlowLayout lines the
// container's children up from the left in rows, wrapping when a row is full.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    public enum BorderPosition
    {
        Center,
        North,
        South,
        East,
        West,
        Top = North,
    }

    public class BorderLayout : LayoutManager
    {
        private readonly Dictionary<Control, BorderPosition> positions_ = new Dictionary<Control, BorderPosition>();
        private int hGap_, vGap_;

        public BorderLayout(IContainer container)
            : base(container)
        {
        }

        /// <summary>Space between the west, centre and east controls.</summary>
        public int HGap
        {
            get { return hGap_; }
            set { hGap_ = value; RequestLayout(); }
        }

        /// <summary>Space between the north, middle and south controls.</summary>
        public int VGap
        {
            get { return vGap_; }
            set { vGap_ = value; RequestLayout(); }
        }

        public void SetPosition(Control control, BorderPosition position)
        {
            positions_[control] = position;
            RequestLayout();
        }

        public override Size MinimumLayoutSize()
        {
            return Measure_(true);
        }

        public override Size PreferredLayoutSize()
        {
            return Measure_(false);
        }

        protected override void Arrange(Rectangle area)
        {
            Control north = At_(BorderPosition.North), south = At_(BorderPosition.South);
            Control west = At_(BorderPosition.West), east = At_(BorderPosition.East), center = At_(BorderPosition.Center);
            int top = area.Top, bottom = area.Bottom, left = area.Left, right = area.Right;
            if (north != null)
            {
                int height = GetPreferredSize(north).Height;
                Place(north, new Rectangle(left, top, area.Width, height));
                top += height + vGap_;
            }
            if (south != null)
            {
                int height = GetPreferredSize(south).Height;
                Place(south, new Rectangle(left, bottom - height, area.Width, height));
                bottom -= height + vGap_;
            }
            int middle = Math.Max(0, bottom - top);
            if (west != null)
            {
                int width = GetPreferredSize(west).Width;
                Place(west, new Rectangle(left, top, width, middle));
                left += width + hGap_;
            }
            if (east != null)
            {
                int width = GetPreferredSize(east).Width;
                Place(east, new Rectangle(right - width, top, width, middle));
                right -= width + hGap_;
            }
            if (center != null)
            {
                Place(center, new Rectangle(left, top, Math.Max(0, right - left), middle));
            }
        }

        private Control At_(BorderPosition position)
        {
            foreach (KeyValuePair<Control, BorderPosition> entry in positions_)
            {
                if (entry.Value == position && IsLaidOut(entry.Key) && entry.Key.Visible) return entry.Key;
            }
            foreach (KeyValuePair<Control, BorderPosition> entry in positions_)
            {
                if (entry.Value == position && IsLaidOut(entry.Key)) return entry.Key;
            }
            return null;
        }

        private Size Measure_(bool minimum)
        {
            Func<BorderPosition, Size> size = p =>
            {
                Control c = At_(p);
                return c == null ? Size.Empty : (minimum ? GetMinimumSize(c) : GetPreferredSize(c));
            };
            Size north = size(BorderPosition.North), south = size(BorderPosition.South);
            Size west = size(BorderPosition.West), east = size(BorderPosition.East), center = size(BorderPosition.Center);
            int middleWidth = west.Width + center.Width + east.Width
                + (At_(BorderPosition.West) != null ? hGap_ : 0) + (At_(BorderPosition.East) != null ? hGap_ : 0);
            int height = Math.Max(center.Height, Math.Max(west.Height, east.Height)) + north.Height + south.Height
                + (At_(BorderPosition.North) != null ? vGap_ : 0) + (At_(BorderPosition.South) != null ? vGap_ : 0);
            return new Size(Math.Max(middleWidth, Math.Max(north.Width, south.Width)), height);
        }
    }

    public enum FlowAlignment
    {
        Near,
    }

    public class FlowLayout : LayoutManager
    {
        private const int GAP = 4;

        public FlowLayout(IContainer container)
            : base(container)
        {
        }

        /// <summary>Near: each row starts at the left.</summary>
        public FlowAlignment Alignment { get; set; }

        public override Size MinimumLayoutSize()
        {
            int width = 0, height = 0;
            foreach (Control control in Children_())
            {
                Size size = GetMinimumSize(control);
                width = Math.Max(width, size.Width);
                height = Math.Max(height, size.Height);
            }
            return new Size(width, height);
        }

        public override Size PreferredLayoutSize()
        {
            int width = 0, height = 0;
            foreach (Control control in Children_())
            {
                Size size = GetPreferredSize(control);
                width += (width > 0 ? GAP : 0) + size.Width;
                height = Math.Max(height, size.Height);
            }
            return new Size(width, height);
        }

        protected override void Arrange(Rectangle area)
        {
            int x = area.Left, y = area.Top, rowHeight = 0;
            foreach (Control control in Children_())
            {
                Size size = GetPreferredSize(control);
                if (x > area.Left && x + size.Width > area.Right)
                {
                    x = area.Left;
                    y += rowHeight + GAP;
                    rowHeight = 0;
                }
                Place(control, new Rectangle(new Point(x, y), size));
                x += size.Width + GAP;
                rowHeight = Math.Max(rowHeight, size.Height);
            }
        }

        private IEnumerable<Control> Children_()
        {
            foreach (Control control in ContainerControl.Controls)
            {
                yield return control;
            }
        }
    }
}
