using System;
using System.Resources;

using Xceed.Grid;
using Xceed.Grid.Viewers;
using Xceed.UI;

namespace Caltavex.UI.Common.Controls.Gridable
{
	/// <summary>
	/// Cell viewer for localized DateTime
	/// </summary>
	public class LocalizedTimeCellViewer : CustomBaseCellViewer
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public LocalizedTimeCellViewer():base(true)
		{
		}

		/// <summary>
		/// Intended to be overridden to provide custom drawing text for cell viewers.
		/// </summary>
		/// <param name="cellValue">cell value.</param>
		/// <returns>Cell text.</returns>
		protected override string GetText_(object cellValue)
		{
			// A value of Unspecified kind is treated as UTC by ToLocalTime; a Local value is left
			// unchanged.
			DateTime time = Convert.ToDateTime(cellValue).ToLocalTime();
			// Formatted with the current culture's default pattern.
			return time.ToString();
		} 
	}
}
