using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

using Caltavex.UI.Common.Utils;


namespace Caltavex.UI.Common.Controls.Basic
{
    /// <summary>
    /// Adds a Label with a line of dots following it
    /// </summary>
    public class DotsLabel : UserControl
    {
        #region Fields
        /// <summary>
        /// Dots font Name
        /// </summary>
        private const string DOTS_FONT_NAME = "Verdana";
        /// <summary>
        /// Dots font size
        /// </summary>
        private const int DOTS_FONT_SIZE = 6;
        /// <summary>
        /// Dots string for drawing
        /// </summary>
        private string _dots = "..........................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................";
        
        /// <summary>
        /// The String to draw
        /// </summary>
        private String _text;
        /// <summary>
        /// Graphic DrawText string Format
        /// </summary>
        private StringFormat _stringFormat;
        /// <summary>
        /// Draw text brush
        /// </summary>
        private Brush _textBrush;
        /// <summary>
        /// Text dimensions rectangle
        /// </summary>
        private RectangleF _textRect;
        /// <summary>
        /// Dosts brush
        /// </summary>
        private Brush _dotsBrush;
        /// <summary>
        /// Dots string font
        /// </summary>
        private Font _dotsFont;
        /// <summary>
        /// Dots dimension rectangle
        /// </summary>
        private RectangleF _dotsRect;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public DotsLabel()
        {
            InitializeComponent();
        }
        #endregion // Constructors
        #region Properties

        /// <summary>
        /// Caption (String to draw)
        /// </summary>
        [Browsable(true), Description("Specifies caption of the panel")]
        [Category("Properties")]
        public String Caption
        {
            get { return _text; }
            set
            {
                _text = value;               
                // Measurements, brushes and the dots font are rebuilt only here, so the current
                // Font and ForeColor are captured when Caption is set. Changing either afterwards
                // keeps the old colour and text width until Caption is assigned again.
                _InitGraphicsMembers();
            }
        }
        #endregion // Properties      
        #region Private Methods

        /// <summary>
        /// Called upon caption change to update the various measurement member objects
        /// </summary>
        private void _InitGraphicsMembers()
        {
            // Text drawing format
            _stringFormat = new StringFormat();
            // With no wrapping and no trimming, the long dot string runs past the right edge and
            // is clipped by the control, rather than moving to a second line or ending in an
            // ellipsis.
            _stringFormat.FormatFlags = StringFormatFlags.NoWrap;
            _stringFormat.Trimming = StringTrimming.None;

            // Set brushes
            _textBrush = new SolidBrush(this.ForeColor);
            // The dots use a fixed grey and a fixed small Verdana font, whatever the control's
            // ForeColor and Font are.
            _dotsBrush = new SolidBrush(Color.FromArgb(149, 156, 164));

            _dotsFont = new Font(DOTS_FONT_NAME, DOTS_FONT_SIZE);

            // Create temporary graphics object to work with.
            using (System.Drawing.Graphics g = this.CreateGraphics())
            {
                // Use GDI compatible functions if not in design-mode
                if (this.Site == null || !this.Site.DesignMode)
                {
                    // Measure new string size
                    _textRect = ControlUtils.MeasureDisplayStringWidth(g, _text, this.Font);
                    _dotsRect = ControlUtils.MeasureDisplayStringWidth(g, _dots, _dotsFont);
                }
                else // Use managed versions in design-time as the debugger is too slow with exceptions
                {
                    SizeF wSize = g.MeasureString(_text, this.Font);
                    _textRect = new RectangleF(0, 0, wSize.Width, wSize.Height);

                    wSize = g.MeasureString(_dots, _dotsFont);
                    // The dots are then moved to start 5 pixels after the caption's measured
                    // width, so a 40-pixel caption puts them at X 45.
                    _dotsRect = new RectangleF(0, 0, wSize.Width, wSize.Height);
                }
            }
            // Update dots rect to start at the end of the text rect
            _dotsRect.X = _textRect.Width + 5;
            _dotsRect.Y = _dotsRect.Y + 3;
        }
        #endregion  // Private Methods
        #region Class overrides

        /// <summary>
        /// Override the OnPaint to prevent default drawing
        /// and draw yourself.
        /// </summary>
        /// <param name="e">Paint Event Parameters</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Nothing to draw before a caption was set
            if (_dotsFont == null)
            {
                // Every drawing member stays null until Caption is first assigned, so an
                // unassigned label paints nothing. Past this check, each string is centred on its
                // own font height: a 16-pixel control with a 13-pixel font draws the caption at Y
                // 1.5.
                return;
            }

            // Draw string + dots
            try
            {                
                // Draw text
                e.Graphics.DrawString(_text,this.Font , _textBrush, 0, ((float)(this.Height - this.Font.Height) / 2), _stringFormat);
                
                // Draw dots
                e.Graphics.DrawString(_dots, _dotsFont, _dotsBrush, _dotsRect.X, ((float)(this.Height - _dotsFont.Height) / 2), _stringFormat);
                
            }
            // prevent the control from crushing in case one of the strings has failed to draw
            catch (ExternalException) { }
        }

        /// <summary>
        /// Override to dispose allocated resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion  // Class overrides

        #region Control Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // DotsLabel
            // 
            Name = "DotsLabel";
            Size = new System.Drawing.Size(80, 16);
        }

        #endregion
        #endregion // Control Designer generated code
    }
}
