// Stand-in for Syncfusion's IProvideLayoutInformation and ProvideLayoutInformation event types
// (Syncfusion.Windows.Forms.Tools; paid library): how a control or the program tells a layout
// manager the sizes a control needs.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    /// <summary>A control that works out its own minimum and preferred sizes for a layout manager.</summary>
    public interface IProvideLayoutInformation
    {
        Size MinimumSize { get; }

        Size PreferredSize { get; }
    }

    public delegate void ProvideLayoutInformationEventHandler(object sender, ProvideLayoutInformationEventArgs e);

    /// <summary>A layout manager asks for Control's size; a handler sets Size and Handled.</summary>
    public class ProvideLayoutInformationEventArgs : EventArgs
    {
        private readonly Control control_;

        internal ProvideLayoutInformationEventArgs(Control control)
        {
            control_ = control;
        }

        public Control Control
        {
            get { return control_; }
        }

        public Size Size { get; set; }

        public bool Handled { get; set; }
    }
}
