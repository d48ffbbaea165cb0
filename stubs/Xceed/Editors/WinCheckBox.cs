// Stand-in for Xceed's WinCheckBox (Xceed.Editors; paid library): a plain WinForms check box.
using System.Windows.Forms;
using Xceed.UI;

namespace Xceed.Editors
{
    public class WinCheckBox : CheckBox
    {
        public WinCheckBox()
        {
            UIStyle = UIStyle.System;
        }

        public UIStyle UIStyle { get; set; }
    }
}
