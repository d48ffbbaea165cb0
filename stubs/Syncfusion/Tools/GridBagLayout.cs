// Stand-in for Syncfusion's GridBagLayout (Syncfusion.Windows.Forms.Tools; a paid library that no
// registry serves). It lays the container's controls out in a grid by their GridBagConstraints: each
// column and row is as wide as the minimum or preferred sizes of its controls (plus insets and
// padding) need, extra space goes to the columns and rows by weight (or the grid is centred when
// no weight is set), too little space shrinks them from preferred toward minimum, and each control
// is filled or anchored in its cell. It lays them out again whenever the container lays out.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    public class GridBagLayout : LayoutManager
    {
        private readonly Dictionary<Control, GridBagConstraints> constraints_ = new Dictionary<Control, GridBagConstraints>();
        private Rectangle customLayoutBounds_ = Rectangle.Empty;

        public GridBagLayout(IContainer container)
            : base(container)
        {
        }

        /// <summary>When not empty, the area laid out instead of the container's display area.</summary>
        public Rectangle CustomLayoutBounds
        {
            get { return customLayoutBounds_; }
            set { customLayoutBounds_ = value; RequestLayout(); }
        }

        public void SetConstraints(Control control, GridBagConstraints constraints)
        {
            constraints_[control] = constraints;
            RequestLayout();
        }

        /// <summary>The control's constraints, or null when it has none.</summary>
        public GridBagConstraints GetConstraints(Control control)
        {
            GridBagConstraints constraints;
            constraints_.TryGetValue(control, out constraints);
            return constraints;
        }

        public override Size MinimumLayoutSize()
        {
            List<Cell_> cells = Cells_();
            return new Size(Sum_(Measure_(cells, true).Minimum), Sum_(Measure_(cells, false).Minimum));
        }

        public override Size PreferredLayoutSize()
        {
            List<Cell_> cells = Cells_();
            return new Size(Sum_(Measure_(cells, true).Preferred), Sum_(Measure_(cells, false).Preferred));
        }

        protected override Rectangle LayoutBounds
        {
            get { return customLayoutBounds_.IsEmpty ? base.LayoutBounds : customLayoutBounds_; }
        }

        protected override void Arrange(Rectangle area)
        {
            List<Cell_> cells = Cells_();
            int[] left = Solve_(Measure_(cells, true), area.X, area.Width);
            int[] top = Solve_(Measure_(cells, false), area.Y, area.Height);
            foreach (Cell_ cell in cells)
            {
                GridBagConstraints c = cell.Constraints;
                Rectangle box = Rectangle.FromLTRB(left[c.GridX] + c.Insets.Left, top[c.GridY] + c.Insets.Top,
                    left[c.GridX + c.GridWidth] - c.Insets.Right, top[c.GridY + c.GridHeight] - c.Insets.Bottom);
                box.Width = Math.Max(0, box.Width);
                box.Height = Math.Max(0, box.Height);
                bool fillX = c.Fill == FillType.Both || c.Fill == FillType.Horizontal;
                bool fillY = c.Fill == FillType.Both || c.Fill == FillType.Vertical;
                int width = fillX ? box.Width : Math.Min(cell.Preferred.Width, box.Width);
                int height = fillY ? box.Height : Math.Min(cell.Preferred.Height, box.Height);
                int x = Align_(c.Anchor, AnchorTypes.West, AnchorTypes.East, box.X, box.Width, width);
                int y = Align_(c.Anchor, AnchorTypes.North, AnchorTypes.South, box.Y, box.Height, height);
                Place(cell.Control, new Rectangle(x, y, width, height));
            }
        }

        // The near side wins when both sides are set.
        private static int Align_(AnchorTypes anchor, AnchorTypes near, AnchorTypes far, int start, int room, int size)
        {
            if ((anchor & near) != 0)
            {
                return start;
            }
            if ((anchor & far) != 0)
            {
                return start + room - size;
            }
            return start + (room - size) / 2;
        }

        private sealed class Cell_
        {
            public Control Control;
            public GridBagConstraints Constraints;
            public Size Minimum, Preferred;
        }

        private sealed class Track_
        {
            public int[] Minimum, Preferred;
            public double[] Weight;
        }

        private List<Cell_> Cells_()
        {
            List<Cell_> cells = new List<Cell_>();
            foreach (KeyValuePair<Control, GridBagConstraints> entry in constraints_)
            {
                if (!IsLaidOut(entry.Key) || entry.Value.IsExcluded)
                {
                    continue;
                }
                GridBagConstraints c = entry.Value;
                Size pad = new Size(c.IPadX, c.IPadY);
                cells.Add(new Cell_
                {
                    Control = entry.Key,
                    Constraints = c,
                    Minimum = GetMinimumSize(entry.Key) + pad,
                    Preferred = GetPreferredSize(entry.Key) + pad,
                });
            }
            // Single cells are measured before the spans that cross them.
            cells.Sort((a, b) => (a.Constraints.GridWidth + a.Constraints.GridHeight).CompareTo(b.Constraints.GridWidth + b.Constraints.GridHeight));
            return cells;
        }

        private static Track_ Measure_(List<Cell_> cells, bool columns)
        {
            int count = 0;
            foreach (Cell_ cell in cells)
            {
                GridBagConstraints c = cell.Constraints;
                count = Math.Max(count, columns ? c.GridX + c.GridWidth : c.GridY + c.GridHeight);
            }
            Track_ track = new Track_ { Minimum = new int[count], Preferred = new int[count], Weight = new double[count] };
            foreach (Cell_ cell in cells)
            {
                GridBagConstraints c = cell.Constraints;
                int start = columns ? c.GridX : c.GridY;
                int span = columns ? c.GridWidth : c.GridHeight;
                double weight = columns ? c.WeightX : c.WeightY;
                double have = 0;
                for (int i = start; i < start + span; i++)
                {
                    have += track.Weight[i];
                }
                if (weight > have)
                {
                    track.Weight[start + span - 1] += weight - have;
                }
            }
            foreach (Cell_ cell in cells)
            {
                GridBagConstraints c = cell.Constraints;
                int start = columns ? c.GridX : c.GridY;
                int span = columns ? c.GridWidth : c.GridHeight;
                int around = columns ? c.Insets.Left + c.Insets.Right : c.Insets.Top + c.Insets.Bottom;
                Spread_(track.Minimum, track.Weight, start, span, around + (columns ? cell.Minimum.Width : cell.Minimum.Height));
                Spread_(track.Preferred, track.Weight, start, span, around + (columns ? cell.Preferred.Width : cell.Preferred.Height));
            }
            for (int i = 0; i < count; i++)
            {
                track.Preferred[i] = Math.Max(track.Preferred[i], track.Minimum[i]);
            }
            return track;
        }

        // Grows the spanned tracks until together they hold the size: by weight, else evenly.
        private static void Spread_(int[] sizes, double[] weights, int start, int span, int size)
        {
            int extra = size;
            double weight = 0;
            for (int i = start; i < start + span; i++)
            {
                extra -= sizes[i];
                weight += weights[i];
            }
            if (extra <= 0)
            {
                return;
            }
            int given = 0;
            for (int i = start; i < start + span - 1; i++)
            {
                int part = weight > 0 ? (int)(extra * weights[i] / weight) : extra / span;
                sizes[i] += part;
                given += part;
            }
            sizes[start + span - 1] += extra - given;
        }

        // The edges of the tracks (count + 1 of them) in the room given.
        private static int[] Solve_(Track_ track, int start, int room)
        {
            int count = track.Minimum.Length;
            int minimum = Sum_(track.Minimum);
            int preferred = Sum_(track.Preferred);
            int[] sizes = (int[])track.Preferred.Clone();
            if (room >= preferred)
            {
                double weight = 0;
                foreach (double w in track.Weight)
                {
                    weight += w;
                }
                if (weight > 0)
                {
                    Spread_(sizes, track.Weight, 0, count, room);
                }
                else
                {
                    start += (room - preferred) / 2;
                }
            }
            else if (room > minimum)
            {
                int given = 0;
                for (int i = 0; i < count; i++)
                {
                    sizes[i] = track.Minimum[i] + (int)((long)(track.Preferred[i] - track.Minimum[i]) * (room - minimum) / (preferred - minimum));
                    given += sizes[i];
                }
                if (count > 0)
                {
                    sizes[count - 1] += room - given;
                }
            }
            else
            {
                sizes = (int[])track.Minimum.Clone();
            }
            int[] edges = new int[count + 1];
            edges[0] = start;
            for (int i = 0; i < count; i++)
            {
                edges[i + 1] = edges[i] + sizes[i];
            }
            return edges;
        }

        private static int Sum_(int[] sizes)
        {
            int sum = 0;
            foreach (int size in sizes)
            {
                sum += size;
            }
            return sum;
        }
    }
}
