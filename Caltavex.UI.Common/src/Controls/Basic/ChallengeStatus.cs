namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// Status of an entered challenge.
	/// </summary>
	public enum ChallengeStatus
	{
		/// <summary>
		/// Zero is Empty, so an unset value means no challenge was entered.
		/// </summary>
		Empty = 0,
		Valid = 1,
		Invalid = 2,
		Partial = 3,
	}
}
