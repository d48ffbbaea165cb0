// Stand-in for Syncfusion's GridBagConstraints, AnchorTypes, FillType and Insets
// (Syncfusion.Windows.Forms.Tools; paid library): where a control sits in a GridBagLayout.
namespace Syncfusion.Windows.Forms.Tools
{
    /// <summary>Where a control sits in its cell when it is smaller than the cell (flags: North 1, East 2, South 4, West 8).</summary>
    public enum AnchorTypes
    {
        Center = 0,
        None = 0,
        North = 1,
        East = 2,
        South = 4,
        West = 8,
        NorthEast = North | East,
        SouthEast = South | East,
        SouthWest = South | West,
        NorthWest = North | West,
        Top = North,
        Bottom = South,
        Left = West,
        Right = East,
        TopLeft = NorthWest,
        UpperLeft = NorthWest,
        TopRight = NorthEast,
        BottomLeft = SouthWest,
        BottomRight = SouthEast,
        BaselineLeft = West,
        Horizontal = West | East,
    }

    /// <summary>Which way a control stretches to fill its cell.</summary>
    public enum FillType
    {
        None = 0,
        Both = 1,
        Horizontal = 2,
        Vertical = 3,
        Horizontally = Horizontal,
        VerticallyAndHorizontally = Both,
    }

    /// <summary>Space kept free around a control inside its cell.</summary>
    public class Insets
    {
        internal readonly int Left, Top, Right, Bottom;

        public Insets(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    /// <summary>
    /// A control's cell (column, row, spans), how extra space is shared (weights), its anchor and
    /// fill, the insets around it and the padding added to its size; an excluded control is left alone.
    /// </summary>
    public class GridBagConstraints
    {
        internal readonly int GridX, GridY, GridWidth, GridHeight, IPadX, IPadY;
        internal readonly double WeightX, WeightY;
        internal readonly FillType Fill;
        internal readonly Insets Insets;
        internal readonly bool IsExcluded;

        public GridBagConstraints(int gridX, int gridY, int gridWidth, int gridHeight, double weightX, double weightY,
            AnchorTypes anchor, FillType fill, Insets insets, int ipadX, int ipadY, bool isExcluded)
        {
            GridX = gridX;
            GridY = gridY;
            GridWidth = System.Math.Max(1, gridWidth);
            GridHeight = System.Math.Max(1, gridHeight);
            WeightX = weightX;
            WeightY = weightY;
            Anchor = anchor;
            Fill = fill;
            Insets = insets ?? new Insets(0, 0, 0, 0);
            IPadX = ipadX;
            IPadY = ipadY;
            IsExcluded = isExcluded;
        }

        public AnchorTypes Anchor { get; set; }
    }
}
