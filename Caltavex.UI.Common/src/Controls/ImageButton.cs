/*
 * Turns a PictureBox into a button drawn from four images, swapping the shown image as mouse and
 * enabled-state events arrive. The constructor stores the images, sizes the control to the normal
 * image and hooks the handlers; the mouse handlers change the image only while the control is
 * enabled, and a flag set on Click is consumed by the next MouseUp.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Controls
{
    public class ImageButton : PictureBox 
    {
        private Image _normalImage;
        private Image _mouseOverImage;
        private Image _pressedImage;
        private Image _disabledImage;
        private bool _isClicked = false;

        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="mouseOverImage">The mouse-over image</param>
        /// <param name="pressedImage">The pressed image</param>
        public ImageButton(Image normalImage, Image mouseOverImage, Image pressedImage, Image disabledImage)
        {
            _normalImage = normalImage;
            _mouseOverImage = mouseOverImage;
            _pressedImage = pressedImage;
            _disabledImage = disabledImage;

            this.BackColor = Color.Transparent;
            // The control's size follows the normal image only, so the other images are drawn
            // within those bounds; a null normal image throws here.
            this.Size = _normalImage.Size;
            Image = _normalImage;
            this.MouseEnter += new EventHandler(_pictureBox_MouseEnter);
            this.MouseLeave += new EventHandler(_pictureBox_MouseLeave);
            this.MouseDown += new MouseEventHandler(_pictureBox_MouseDown);
            this.MouseUp += new MouseEventHandler(ImageButton_MouseUp);
            this.Click += new EventHandler(ImageButton_Click);
            this.EnabledChanged += new EventHandler(ImageButton_EnabledChanged);
        }

        private void _pictureBox_MouseEnter(object sender, EventArgs e)
        {
            if (this.Enabled)
            {
                Image = _mouseOverImage;
            }
        }

        private void _pictureBox_MouseLeave(object sender, EventArgs e)
        {
            if (this.Enabled)
            {
                Image = _normalImage;
            }
        }

        private void _pictureBox_MouseDown(object sender, MouseEventArgs e)
        {
            if (this.Enabled)
            {
                Image = _pressedImage;
            }
        }

        private void ImageButton_MouseUp(object sender, MouseEventArgs e)
        {
            if (this.Enabled)
            {
                // A click leaves this flag set; MouseUp clears it and returns without changing the
                // image, so each click affects just one MouseUp.
                if (_isClicked)
                {
                    _isClicked = false;
                    return;
                }
                Image = _mouseOverImage;
            }
        }

        private void ImageButton_EnabledChanged(object sender, EventArgs e)
        {
            // Runs whatever the mouse state: disabling always shows the disabled image, and
            // re-enabling resets to the normal image even with the pointer over the control.
            Image = this.Enabled ? _normalImage : _disabledImage;
        }

        private void ImageButton_Click(object sender, EventArgs e)
        {
            _isClicked = true;
        }
    }
}
