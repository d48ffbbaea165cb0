using System;
using Caltavex.Common.Domain;
using Caltavex.Common.Policy;

namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// Interface for a form used to select directory objects.
	/// </summary>
	public interface ISelectObjectForm : IDisposable
	{
		/// <summary>
		/// Raised without the objects; read CheckedObjects or SelectedObject afterwards.
		/// </summary>
		event EventHandler ApplyClicked;

		DirectoryObject[] CheckedObjects { get; }

		DirectoryObject SelectedObject { get; }

		void OpenSelectObjectForm(OpenSelectObjectFormArgs args);

		/// <summary>
		/// Returns a Technician for the given search text.
		/// </summary>
		Technician OpenSearchObjectForm(string searchText);

		DirectoryObject.ObjectType AvailableFilters { get; set; }
	}
}
