namespace Caltavex.Common.Policy
{
	/// <summary>
	/// \brief this class is only used by the UI to count imported items
	/// </summary>
	public enum ExportImportType
	{
		/// <summary>
		/// Item is 0 here but 1 in ExportImportScope.
		/// </summary>
		Item,
		Definition,
		Policy
	}
}
