/*
 * Presents a layout combo box as a messaging input control identified by Id. It exposes the edit
 * text as Value and keeps a separate string default. Its height is recomputed from the font and
 * the border whenever either one changes.
 */
using System;
using System.Windows.Forms;
using Xceed.Editors;

namespace Caltavex.UI.Common.Messaging.Controls
{
	public class McDropDownControl : Caltavex.UI.Common.Controls.Layout.LayoutComboBox, IMcInputControl
	{
        private string id_;
        private string defaultValue_;

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            SetHeight_();
        }
        protected override void OnBorderStyleChanged(EventArgs e)
        {
            base.OnBorderStyleChanged(e);
            SetHeight_();
        }

        protected void SetHeight_()
        {
            int borderSize = 0;

            // Each border width counts twice, once for the top and once for the bottom, and styles
            // not listed add nothing. For example, a 13-pixel font with FixedSingle gives 13 + 4 +
            // 2 = 19.
            switch (this.BorderStyle)
            {
                case EnhancedBorderStyle.ThreeDDeep:
                    borderSize = SystemInformation.Border3DSize.Width * 2;
                    break;
                case EnhancedBorderStyle.FixedSingle:
                    borderSize = 2;
                    break;
                case EnhancedBorderStyle.None:
                    borderSize = 0;
                    break;
                case EnhancedBorderStyle.ThreeDThin:
                    borderSize = SystemInformation.BorderSize.Width * 2;
                    break;
            }

            this.Height = this.Font.Height + 4 + borderSize;
        }


        #region IMcInputControl Members

        public string Id
        {
            get
            {
                return this.id_;
            }
            set
            {
                this.id_ = value;
            }
        }

        public object Value
        {
            get
            {
                return this.TextBoxArea.Text;
            }
            set
            {
                // The cast accepts null or a string; any other type throws InvalidCastException,
                // as it does in DefaultValue's setter.
                this.TextBoxArea.Text = (string)value;
            }
        }

        public object DefaultValue
        {
            get
            {
                return this.defaultValue_;
            }
            set
            {
                this.defaultValue_ = (string)value;
            }
        }


        #endregion
    }
}
