using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Controls.Layout
{
    public class LayoutLinkLabel : LayoutLabel
    {
        #region fields

        private event EventHandler LinkClickedDelegate;
        private bool _onMouseEnter = false;
        private Font _regularFont;
        private Font _underlinedFont;
        private System.ComponentModel.IContainer components;
        #endregion fields

        #region properties
        public event EventHandler LinkClicked { add { LinkClickedDelegate += value; } remove { LinkClickedDelegate -= value;} }

        public override Font Font
        {
            get
            {
                // The regular font is returned only while the flag is raised during OnMouseEnter.
                // At every other time the getter reports the underlined font, or the base font
                // while the base constructor (AutoSize) measures the text before it exists.
                if (_onMouseEnter)
                    return _regularFont;
                else
                    return _underlinedFont ?? base.Font;
            }
            set
            {
                // While hovering, the incoming value is ignored. The stored regular font is shown
                // and the underlined font is kept for later.
                if (_onMouseEnter)
                {
                    base.Font = _regularFont;
                    return;
                }
                // Any other assignment replaces the owned underlined font with an underlined copy
                // of the value, so every font set from outside displays underlined.
                if (value != _underlinedFont)
                    _regularFont = value;
                if (_underlinedFont != null)
                    _underlinedFont.Dispose();
                _underlinedFont = new Font(value, FontStyle.Underline);
                base.Font = _underlinedFont;
            }
        }
        #endregion properties
      
        #region constructors
        public LayoutLinkLabel() : base()
        {
            InitializeComponent();
              
            this.ForeColor = Color.Blue;
            // The plain base font must be captured before the next line underlines it, because it
            // becomes the hover font.
            _regularFont = base.Font;
            this.Font = base.Font;
        }

        #endregion constructors

        #region methods

        protected override void OnClick(EventArgs e)
        {
            // Ordinary Click handlers run before LinkClicked subscribers.
            base.OnClick(e);
            if (LinkClickedDelegate != null)
                LinkClickedDelegate(this,EventArgs.Empty);
        }

        private void _SetCursorAndFont(Cursor cursor, Font font)
        {
            this.Cursor = cursor;
            this.Font = font;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // The flag is raised only around this call, so the Font setter applies the regular
            // font instead of underlining it.
            _onMouseEnter = true;
            this._SetCursorAndFont(Cursors.Hand, _regularFont);
            _onMouseEnter = false;
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            this._SetCursorAndFont(Cursors.Default, _underlinedFont);
        }
        #endregion methods
        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) 
                {
                    components.Dispose();
                }
                // Only the underlined font is created by this control. The regular font was supplied
                // from outside.
                if (_underlinedFont != null)
                    _underlinedFont.Dispose();
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion Component Designer generated code
    }
}
