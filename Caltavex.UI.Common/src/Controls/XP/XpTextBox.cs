using System.Windows.Forms;

namespace Caltavex.UI.Common.Controls.XP
{
	/// <summary>
	/// Text box with the flat, single-line border of the XP look.
	/// </summary>
	public class XpTextBox : TextBox
	{
		public XpTextBox()
		{
			BorderStyle = BorderStyle.FixedSingle;
		}
	}
}
