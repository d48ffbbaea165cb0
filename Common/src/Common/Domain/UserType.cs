namespace Caltavex.Common.Domain
{
	/// <summary>
	/// Types of users
	/// </summary>
	public enum UserType
	{
		/// <summary>
		/// Explicit values, kept for persisted data.
		/// </summary>
		Domain	= 0,
		Local	= 1
	}
}
