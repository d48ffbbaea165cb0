using System.Drawing;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Controls.XP
{
	/// <summary>
	/// Radio button of the XP controls, which tells where its round check box is drawn so that
	/// subclasses can size themselves around it.
	/// </summary>
	public class XpRadioButton : RadioButton
	{
		private const int BOX_SIZE = 13;

		/// <summary>
		/// The area of the round check box: 13 pixels square, at the left edge and centred
		/// vertically.
		/// </summary>
		public Rectangle BoxRectangle
		{
			get { return new Rectangle(0, (Height - BOX_SIZE) / 2, BOX_SIZE, BOX_SIZE); }
		}
	}
}
