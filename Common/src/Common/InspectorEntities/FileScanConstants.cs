namespace Caltavex.Common.InspectorEntities
{
	/// <summary>
	/// Summary description for FileScanConstants.
	/// </summary>
	public abstract class FileScanConstants
	{
		#region Public Constants

		/// <summary>
		/// A limit of -1 means no limit on files scanned; counters start from 0.
		/// </summary>
		public const int UNLIMITED_FILE_SCAN = -1;
		public const int BASE_FILE_COUNTER   = 0;

		#endregion
	}
}
