using System;
using System.Windows.Forms;
using Caltavex.Utils;
using Caltavex.Common;
using Caltavex.Common.Cluster;
using Caltavex.Common.Domain;
using Syncfusion.Windows.Forms.Tools;
using Caltavex.Common.Policy;

namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// GlobalPolicySettingsPanelBase - should be used as a base class for all panels in GlobalPolicy page
	/// </summary>
	public class GlobalPolicySettingsPanelBase : UserControl
	{	
		/// <summary>
		/// Raised by derived panels when the user changes a setting, with the changing control as
		/// sender.
		/// </summary>
		public event EventHandler GlobalPolicyChanged;

		protected void OnGlobalPolicyChanged(object sender, EventArgs e)
		{
			// No subscribers is allowed; the event is then not raised.
			if (GlobalPolicyChanged != null)
			{
				GlobalPolicyChanged(sender, e);
			}
		}

		protected void OnGlobalPolicyChanged(object sender)
		{
			OnGlobalPolicyChanged(sender, EventArgs.Empty);
		}

	}
}
