namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// Interface for containers holding a single object.
	/// </summary>
	public interface ISingleObjectContainer
	{
		/// <summary>
		/// Tells whether the held object may be dragged out of the container.
		/// </summary>
		bool CanDrag { get; }
	}
}
