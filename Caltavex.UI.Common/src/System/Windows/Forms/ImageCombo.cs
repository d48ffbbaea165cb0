/*
 * Draws each ImageComboItem in an owner-drawn drop-down list with an optional 16x16 image from
 * Images (or DisabledImages while the control is disabled), its own text colour, and bold text
 * when the item is marked. Items of any other type are drawn as plain text, and an index of -1
 * draws the control's Text. EndToAddItems is meant to run after the items and images are in place,
 * and widens the drop-down to fit the widest text plus the widest image.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Caltavex.UI.Common.Controls.XP;
using Caltavex.UI.Common.Utils;

namespace System.Windows.Forms
{
    public class ImageCombo : XpComboBox
    {
        private const int IMAGE_COMBO_PADDING = 5;
        /// <summary>
        /// Indexed by ImageComboItem.ImageIndex; when DisabledImages is not empty it needs an entry
        /// at each index used.
        /// </summary>
        public ArrayList Images = new ArrayList();
        public ArrayList DisabledImages = new ArrayList();
        private int _maxTextWidth;
        private int _maxImageWidth;

        public ImageCombo() : base()
        {
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.DrawMode = DrawMode.OwnerDrawFixed;
        }

        /// <summary>
        /// Example: a widest text of 90 and a widest image of 16 give a drop-down width of 111. The
        /// maxima are kept between calls, so repeated calls can only widen it.
        /// </summary>
        public void EndToAddItems()
        {
            int currWidth = 0;
            foreach (ImageComboItem item in this.Items)
            {
                // Using Handle creates the window handle if it does not exist yet.
                using (Graphics graphics = Graphics.FromHwnd(this.Handle))
                    currWidth = (int) ControlUtils.MeasureDisplayStringWidth(graphics, item.Text, this.Font).Width;
                _maxTextWidth = Math.Max(_maxTextWidth, currWidth);
            }
            foreach (Image image in this.Images)
            {
                currWidth = image.Width;
                _maxImageWidth = Math.Max(_maxImageWidth, currWidth);
            }
            
            this.DropDownWidth = _maxTextWidth + _maxImageWidth + IMAGE_COMBO_PADDING;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            e.DrawFocusRectangle();

            // When disabled, every item is gray; item colours apply only while enabled.
            Color itemColor = this.Enabled ? e.ForeColor : SystemColors.GrayText;

            // The text starts 16 pixels in, leaving room where an item's image would be.
            if (e.Index < 0)
            {
                using (Brush brush = new SolidBrush(itemColor))
                {
                    e.Graphics.DrawString(this.Text, e.Font, brush, e.Bounds.Left+16, e.Bounds.Top);
                }
            }
            else if (this.Items[e.Index].GetType() == typeof(ImageComboItem))
            {
                ImageComboItem item = (ImageComboItem) this.Items[e.Index];
                if (this.Enabled)
                {
                    // Transparent is treated as "no colour set", so the default foreground is
                    // used.
                    itemColor = (item.ForeColor != Color.FromKnownColor(KnownColor.Transparent)) ? item.ForeColor
                                                                                                 : e.ForeColor;
                }

                // A bold font is created for each draw of a marked item and disposed below; the
                // shared e.Font is never disposed.
                Font textFont = item.Mark ? new Font(e.Font, FontStyle.Bold) : e.Font;
                Brush brush = new SolidBrush(itemColor);

                try
                {
                    if (item.ImageIndex != -1)
                    {
                        Image image = (Image) this.Images[item.ImageIndex];
                        if (this.DisabledImages.Count > 0 && !this.Enabled)
                        {
                            image = (Image) this.DisabledImages[item.ImageIndex];
                        }
                        // Images are scaled to 16x16 and the text shifted by 16. Items without an
                        // image start their text at the left edge.
                        e.Graphics.DrawImage(image, e.Bounds.Left, e.Bounds.Top, 16, 16);
                        e.Graphics.DrawString(item.Text, textFont, brush, e.Bounds.Left + 16, e.Bounds.Top);
                    }
                    else
                    {
                        e.Graphics.DrawString(item.Text, textFont, brush, e.Bounds.Left, e.Bounds.Top);
                    }
                }
                finally
                {
                    (brush as Brush).Dispose();
                }
                
                if (item.Mark)
                {
                    textFont.Dispose();
                }
            }
            else
            {
                Brush brush = new SolidBrush(itemColor);
                try
                {
                    e.Graphics.DrawString(this.Items[e.Index].ToString(), e.Font, brush, e.Bounds.Left, e.Bounds.Top);
                }
                finally
                {
                    (brush as Brush).Dispose();
                }
            }

            // The base handler runs after the custom drawing.
            base.OnDrawItem(e);
        }
    }
}
