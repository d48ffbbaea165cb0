using Caltavex.Common.Domain;

namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// OpenSelectObjectFormDelegate.
	/// </summary>
	public delegate void OpenSelectObjectFormDelegate(OpenSelectObjectFormArgs args);
	/// <summary>
	/// SelectObjectFormClosedDelegate.
	/// </summary>
	public delegate void SelectObjectFormClosedDelegate(DirectoryObject[] objs);
	/// <summary>
	/// ApplyClickedDelegate.
	/// </summary>
	public delegate void ApplyClickedDelegate(DirectoryObject[] objs);

}
