using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Caltavex.UI.Common.Utils
{
	/// <summary>
	/// Sizes of the image borders that are not stretched.
	/// </summary>
	public class StretchBorders
	{
		#region Fields

		/// <summary>
		/// Left margin.
		/// </summary>
		private int _leftMargin;
		
		/// <summary>
		/// Right margin.
		/// </summary>
		private int _rightMargin;
		
		/// <summary>
		/// Bottom margin.
		/// </summary>
		private int _bottomMargin;
		
		/// <summary>
		/// Top margin.
		/// </summary>
		private int _topMargin;

		#endregion	//	Fields

		#region Constructors

		/// <summary>
		/// Constructor with one size for all borders.
		/// </summary>
		/// <param name="all">Size of all borders.</param>
		public StretchBorders(int all)
		{
			// All four margins are set to the same value. Example: StretchBorders(4) keeps a
			// 4-pixel frame on every side.
			_leftMargin = _rightMargin = _bottomMargin = _topMargin = all;
		}

		/// <summary>
		/// Constructor with four sizes for borders.
		/// </summary>
		/// <param name="leftMargin">Left margin.</param>
		/// <param name="rightMargin">Right margin.</param>
		/// <param name="bottomMargin">Bottom margin.</param>
		/// <param name="topMargin">Top margin.</param>
		public StretchBorders(int leftMargin, int rightMargin, int bottomMargin, int topMargin)
		{
			_leftMargin = leftMargin;
			_rightMargin = rightMargin;
			_bottomMargin = bottomMargin;
			_topMargin = topMargin;
		}

		#endregion	//	Constructors

		#region Properties

		/// <summary>
		/// Gets or sets left margin.
		/// </summary>
		public int LeftMargin
		{
			get { return _leftMargin; }
			set { _leftMargin = value; }
		}

		/// <summary>
		/// Gets or sets right margin.
		/// </summary>
		public int RightMargin
		{
			get { return _rightMargin; }
			set { _rightMargin = value; }
		}

		/// <summary>
		/// Gets or sets bottom margin.
		/// </summary>
		public int BottomMargin
		{
			get { return _bottomMargin; }
			set { _bottomMargin = value; }
		}

		/// <summary>
		/// Gets or sets top margin.
		/// </summary>
		public int TopMargin
		{
			get { return _topMargin; }
			set { _topMargin = value; }
		}

		#endregion	//	Properties
	}

	/// <summary>
	/// Helper class to stretch images.
	/// </summary>
	public class ImageStretcher
	{
		#region Helper enum

		/// <summary>
		/// Enum helping with image's parts identification.
		/// </summary>
		private enum RectanglePart
		{
			TopLeft = 0,
			TopRight,
			Top,
			BottomLeft,
			BottomRight,
			Bottom,
			Left,
			Right,
			Middle
		}

		#endregion	//	Helper enum

		#region Public Methods

		/// <summary>
		/// Stretches the given image to the given size, without stretching the image borders.
		/// </summary>
		/// <param name="source">Source image.</param>
		/// <param name="newSize">Required result size.</param>
		/// <param name="borders">Borders to not stretched.</param>
		/// <returns>Stretched image representing the source, in the specified size.</returns>
		static public Bitmap GetStretchedImage(Image source, Size newSize, StretchBorders borders)
		{
			return GetStretchedImage(source, newSize, borders, null);
		}

		/// <summary>
		/// Stretches the given image to the given size, without stretching the image borders.
		/// </summary>
		/// <param name="source">Source image.</param>
		/// <param name="newSize">Required result size.</param>
		/// <param name="borders">Borders to not stretched.</param>
		/// <param name="attributes">Image manipulation properties attributes.</param>
		/// <returns>Stretched image representing the source, in the specified size.</returns>
		static public Bitmap GetStretchedImage(
			Image source,
			Size newSize,
			StretchBorders borders,
			ImageAttributes attributes)
		{
			// Create image and graphics
			Bitmap bmp = new Bitmap(newSize.Width, newSize.Height);
			// The Graphics object is not disposed here, and the caller owns the returned bitmap.
			Graphics g = Graphics.FromImage(bmp);

			// Retrieve image bounds
			Rectangle bounds = new Rectangle(new Point(0, 0), source.Size);
			Rectangle destinationBounds = new Rectangle(new Point(0, 0), newSize);
			Rectangle tempBounds = Rectangle.Empty;
			// Each of the nine RectanglePart values, from 0 to 8, maps a source part onto the
			// matching destination part. Only Top, Bottom, Left, Right and Middle change size, so
			// the corners are drawn unscaled.
			for (int i = 0; i < 9; i++)
			{
				tempBounds = _GetRectanglePart(bounds, borders, (RectanglePart) i);
				g.DrawImage(  
					source,
					_GetRectanglePart(destinationBounds, borders, (RectanglePart) i),
					tempBounds.X,
					tempBounds.Y,
					tempBounds.Width,
					tempBounds.Height,
					GraphicsUnit.Pixel,
					attributes);
			}										

			return bmp;
		}

		#endregion	//	Public Methods

		#region Helpers

		/// <summary>
		/// Returns the specified rectangle part according to the given size of borders.
		/// </summary>
		/// <param name="bounds">Complete rectangle.</param>
		/// <param name="borders">Size of borders.</param>
		/// <param name="part">Part to get.</param>
		/// <returns>The specified part rectangle.</returns>
		static private Rectangle _GetRectanglePart(Rectangle bounds, StretchBorders borders, RectanglePart part)
		{
			switch (part)
			{
				case RectanglePart.TopLeft:
					// Corners keep their margin size in both source and destination, so they are
					// never stretched.
					return new Rectangle(bounds.X, bounds.Y, borders.LeftMargin, borders.TopMargin);

				case RectanglePart.TopRight:
					return new Rectangle(
						bounds.X + bounds.Width - borders.RightMargin,
						bounds.Y,
						borders.RightMargin,
						borders.TopMargin);

				case RectanglePart.Top:
					// Top and Bottom stretch only horizontally. Example: a 30-wide source with
					// 5-pixel side margins gives a 20-wide strip, which fills 90 of a 100-wide
					// destination.
					return new Rectangle(
						bounds.X + borders.LeftMargin,
						bounds.Y,
						bounds.Width - borders.LeftMargin - borders.RightMargin,
						borders.TopMargin);

				case RectanglePart.BottomLeft:
					return new Rectangle(
						bounds.X,
						bounds.Y + bounds.Height - borders.BottomMargin,
						borders.LeftMargin,
						borders.BottomMargin);

				case RectanglePart.BottomRight:
					return new Rectangle(
						bounds.X + bounds.Width - borders.RightMargin,
						bounds.Y + bounds.Height - borders.BottomMargin,
						borders.RightMargin,
						borders.BottomMargin);

				case RectanglePart.Bottom:
					return new Rectangle(
						bounds.X + borders.LeftMargin,
						bounds.Y + bounds.Height - borders.BottomMargin,
						bounds.Width - borders.LeftMargin - borders.RightMargin,
						borders.BottomMargin);

				case RectanglePart.Left:
					// Left and Right stretch only vertically, taking the height left after the top
					// and bottom margins.
					return new Rectangle(
						bounds.X,
						bounds.Y + borders.TopMargin,
						borders.LeftMargin,
						bounds.Height - borders.TopMargin - borders.BottomMargin);

				case RectanglePart.Right:
					return new Rectangle(
						bounds.X + bounds.Width - borders.RightMargin,
						bounds.Y + borders.TopMargin,
						borders.RightMargin,
						bounds.Height - borders.TopMargin - borders.BottomMargin);

				case RectanglePart.Middle:
					// Middle scales in both directions. If the margins add up to more than the
					// image width or height, its width or height becomes negative.
					return new Rectangle(
						bounds.X + borders.LeftMargin,
						bounds.Y + borders.TopMargin,
						bounds.Width - borders.LeftMargin - borders.RightMargin,
						bounds.Height - borders.TopMargin - borders.BottomMargin);
			}

			// This line is only reached for a value outside the enum, and then the whole bounds
			// are returned.
			return bounds;
		}

		#endregion	//	Helpers
	}
}
