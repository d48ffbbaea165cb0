namespace Caltavex
{
	/// <summary>
	/// Mechanism for updating unamanged channels (CD/DVD, Parallel Port, Modem, etc) policy
	/// </summary>
	internal interface IUnmanagedPolicyUpdater
	{
		/// <summary>
		/// Forces an update without waiting for the normal trigger.
		/// </summary>
		void ForceUpdate();
	}
}
