/*
 * Provides an Xceed text box whose editing area is an IPArea, and hands IP validity checks to that
 * area. The control's width is fitted to the measured width of MaxString each time that property
 * is set. Layout code sees the current size as both the minimum and the preferred size, through
 * IProvideLayoutInformation.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;
using Xceed.Editors;
using Caltavex.UI.Common.Utils;

namespace Caltavex.UI.Common.Controls.Layout
{
    public class LayoutIPControl : Xceed.Editors.WinTextBox, IProvideLayoutInformation
    {
        const string PROPERTIES_CATEGORY = "Layout Info";
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;
        private string _maxString;

        #region constructors
        public LayoutIPControl()
            : base() {

            InitializeComponent();
        }
        #endregion constructors
        /// <summary>
        /// The base control calls this to build its editing area. IsValidIP casts TextBoxArea back
        /// to IPArea, so the two must stay in step.
        /// </summary>
        protected override TextBoxArea CreateTextBoxArea()
        {
            return new IPArea();
        }


        #region IDisposable Implementation

        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }


        #endregion IDisposable Implementation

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

        #region properties
        [Browsable(true)]
        [Category(PROPERTIES_CATEGORY)]
        [Description("Specifies the string which will be used to calculate the control width")]
        public string MaxString
        {
            get
            {
                return this._maxString;
            }
            set
            {
                this._maxString = value;
                this._SetSize();
            }
        }
        #endregion properties
        #region public methods
        public bool IsValidIP()
        {
            return ((IPArea)this.TextBoxArea).IsValidIP();
        }
        #endregion public methods

        #region IProvideLayoutInformation Members
        /// <summary>
        /// Both sizes return the current Size, so layout code is asked for neither less nor more
        /// room than the control now has.
        /// </summary>
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Size MinimumSize
        {
            get { return this.Size; }
        }
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Size PreferredSize
        {
            get { return this.Size; }

        }
        #endregion

        private void _SetSize()
        {
            // Measuring is skipped when the text already equals MaxString. Otherwise the width is
            // the measured string width truncated to an int plus 5; for example, a measured 87.6
            // gives 87 + 5 = 92. Reading Handle creates the window handle if it does not exist
            // yet.
            if (this.Text != this._maxString)
            {
                using (Graphics graphics = Graphics.FromHwnd(this.Handle))
                    this.Width = (int)ControlUtils.MeasureDisplayStringWidth(graphics, this._maxString, this.Font).Width + 5;
            }
        }
    }


}
