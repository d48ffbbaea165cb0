using System.Windows.Forms;

namespace Caltavex.UI.Common.Controls.XP
{
	/// <summary>
	/// Combo box with the flat look of the XP controls.
	/// </summary>
	public class XpComboBox : ComboBox
	{
		public XpComboBox()
		{
			FlatStyle = FlatStyle.Flat;
		}
	}
}
