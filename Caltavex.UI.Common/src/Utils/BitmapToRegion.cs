/*
 * Builds a Region from a bitmap by scanning each row for runs of pixels belonging to the shape and
 * adding each run as a one-pixel-high rectangle to a path. In ColorKeyOpaque mode, pixels equal to
 * the key color form the region; in any other mode, every pixel except the key color does.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Caltavex.UI.Common.Utils
{
	public class BitmapToRegion
	{
        private BitmapToRegion()
        {
		}

		public static Region Convert(Bitmap bitmap, Color transparencyKey, TransparencyMode mode)
		{
			if(null == bitmap)
				throw new ArgumentNullException("Bitmap" , "Bitmap cannot be null!");

            bool considerOpaqueForTransparency = mode == TransparencyMode.ColorKeyOpaque;
            
            GraphicsUnit pixel = GraphicsUnit.Pixel;
			RectangleF bitmapArea = bitmap.GetBounds(ref pixel);
            Rectangle bitmapRect = new Rectangle((int)bitmapArea.Left, (int) bitmapArea.Top, (int)bitmapArea.Width, (int)bitmapArea.Height);

			// The key is packed as 0xAARRGGBB so it compares directly with the 32-bit ARGB pixels
			// that LockBits returns. For example, opaque magenta gives 0xFFFF00FF.
			uint transparencyKeyARGB = ((uint)(transparencyKey.A) << 24) |
				((uint)(transparencyKey.R) << 16) |
				((uint)(transparencyKey.G) << 8) |
				((uint)(transparencyKey.B));
            
            BitmapData data = bitmap.LockBits(bitmapRect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            
            unsafe
			{
				uint * pixelRow = (uint *)data.Scan0.ToPointer();

				int bitmapHeight = (int)bitmapArea.Height;
				int bitmapWidth = (int)bitmapArea.Width;

				GraphicsPath graphicsPath = new GraphicsPath();

				for (int yPixel = 0; yPixel < bitmapHeight; yPixel++)
				{
					byte* pixel2 = (byte*)pixelRow;
					for (int xPixel = 0; xPixel < bitmapWidth; )
					{
					    if (!(considerOpaqueForTransparency ^ (*pixelRow == transparencyKeyARGB)))
					    {
					        int startPosition = xPixel;
					        while (xPixel < bitmapWidth &&
					               !(considerOpaqueForTransparency ^ (*pixelRow == transparencyKeyARGB)))
					        {
					            ++xPixel;
					            ++pixelRow;
					        }
					        graphicsPath.AddRectangle(new Rectangle(startPosition, yPixel, xPixel - startPosition, 1));
					    }
					    // Steps past the pixel just found to be outside the region.
					    ++xPixel;
						++pixelRow;
					}
					// Each row restarts from its saved start plus Stride, because rows can be
					// padded and the run loop may overshoot the row end.
					pixelRow = (uint*)(pixel2 + data.Stride);
				}

                Region region = new Region(graphicsPath);
			    graphicsPath.Dispose();

                bitmap.UnlockBits(data);

				return region;
			}
		}
	}
}
