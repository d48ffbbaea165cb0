/*
 * A PictureBox that shows one of two designer-set images depending on its enabled state. Image is
 * swapped only when Enabled changes, so setting EnabledImage or DisabledImage leaves the shown
 * picture untouched until Enabled next flips.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Caltavex.UI.Common.Controls.Basic
{
	public class PictureBoxDisabled : PictureBox
	{
		Image _enabledImage;
		Image _disabledImage;
		public PictureBoxDisabled()
		{
		}

		[Category("Images"), Browsable(true),Description("Enabled Image")]
		public Image EnabledImage
		{
		get
			{
				return _enabledImage;
			}
		set
			{
				_enabledImage	= value;
			}
		}

		[Category("Images"),Description("Disabled Image"), Browsable(true)]
		public Image DisabledImage
		{
		get
			{
				return _disabledImage;
			}
		set
			{
				_disabledImage	= value;
			}
		}

		protected override void OnEnabledChanged(System.EventArgs e)
		{
			if(this.Enabled)
			{
				this.Image=_enabledImage;
			}
			else
			{
				this.Image=_disabledImage;
			}
		}
	}
}
