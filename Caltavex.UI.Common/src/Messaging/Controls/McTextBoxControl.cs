/*
 * A text box input control that keeps its single-line height fitted to the current font and border
 * style. It exposes its text and a stored default as untyped values through the input-control
 * interface. Height is recomputed whenever the font or border style changes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Caltavex.UI.Common.Messaging.Controls
{
    public class McTextBoxControl : Xceed.Editors.WinTextBox, IMcInputControl
    {
        // --------------------------------------------------------------------
        #region Event overrides

	    protected override void OnFontChanged(EventArgs e)
        {
			base.OnFontChanged(e);
            // Runs after the base call so the measurement uses the font just applied.
            SetHeight_();
        }

		protected override void OnBorderStyleChanged(EventArgs e)
		{
			base.OnBorderStyleChanged(e);
            SetHeight_();
		}

        #endregion   // Event handlers
        // --------------------------------------------------------------------
        #region Private methods

        protected void SetHeight_()
        {
            // A multiline box keeps whatever height it was given.
            if (TextBoxArea.Multiline)
                return;

            // Measures one character to get a line height; for example, a 13-pixel text height
            // with a FixedSingle border gives a height of 15.
            Size sizeText = TextRenderer.MeasureText("X",Font);
            int borderThickness = 0; //border around the textbox
            switch (BorderStyle)
            {
                case Xceed.Editors.EnhancedBorderStyle.Fixed3D:
                    Size size3d = SystemInformation.Border3DSize;
                    borderThickness = size3d.Width * 2;
                    break;
                case Xceed.Editors.EnhancedBorderStyle.FixedSingle:
                    borderThickness = 2;
                    break;
                case Xceed.Editors.EnhancedBorderStyle.None:
                    borderThickness = 0;
                    break;
                case Xceed.Editors.EnhancedBorderStyle.WindowsStyle:
                    borderThickness = SystemInformation.BorderSize.Width * 2;
                    break;
            }
            Height = sizeText.Height + borderThickness;
        }
        #endregion

        #region IMcInputControl Members

        public string Id
        {
            get
            {
                return id_;
            }
            set
            {
                id_ = value;
            }
        }

        public object Value
        {
            get
            {
                return TextBoxArea.Text;
            }
            set
            {
                // The value must be a string or null; any other type makes the cast throw
                // InvalidCastException.
                TextBoxArea.Text = (string)value;
            }
        }

        public object DefaultValue
        {
            get
            {
                return defaultValue_;
            }
            set
            {
                // Same rule as Value: only a string or null can be stored.
                defaultValue_ = (string)value;
            }
        }
        #endregion
        // --------------------------------------------------------------------
        #region Fields
        string id_;
        string defaultValue_;
        #endregion   // Fields
        // --------------------------------------------------------------------
    }
}
