/*
 * Draws the label's text itself on one line, without wrapping, across the whole control, cut short
 * according to the chosen StringTrimming mode.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Controls.Basic
{
   public class TrimLabel : Label
   {
      private   StringTrimming _stringTrimming;

      public StringTrimming StringTrimming
      {
         get { return _stringTrimming; }
         set
         {
            _stringTrimming = value;

            // Refresh label
            Refresh();
         }
      }

      /// <summary>
      /// Base painting is not called, so the text is drawn from the top-left of the full bounds and
      /// any overflow is trimmed rather than wrapped.
      /// </summary>
      protected override void OnPaint(PaintEventArgs e)
      {
         SolidBrush   Brush = new SolidBrush(ForeColor);
         RectangleF   Rectangle = new RectangleF(0, 0, Width, Height);
         StringFormat Format = new StringFormat();
         Format.FormatFlags = StringFormatFlags.NoWrap;
         Format.Trimming = _stringTrimming;

         // Draw string
         e.Graphics.DrawString(Text, Font, Brush, Rectangle, Format);
      }
   }
}
