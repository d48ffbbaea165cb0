/*
 * Event data carrying one LayoutCheckBox, supplied to the constructor and exposed read-only
 * through CheckBox.
 */
using System;

namespace Caltavex.UI.Common.Controls.Layout
{
	public class CheckBoxCheckedEventArgs : EventArgs
	{
		LayoutCheckBox _checkBox;

		public CheckBoxCheckedEventArgs(LayoutCheckBox checkBox)
		{
			_checkBox = checkBox;
		}

		public LayoutCheckBox CheckBox
		{
			get{return _checkBox;}
		}
}
}
