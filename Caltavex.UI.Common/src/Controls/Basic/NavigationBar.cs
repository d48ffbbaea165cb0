using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;
using Qios.DevSuite.Components;

namespace Caltavex.UI.Common.Controls.Basic
{
	public partial class NavigationBar : UserControl, IProvideLayoutInformation
	{
	}
}
