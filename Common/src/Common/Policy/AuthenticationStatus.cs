/*
 * Lists authentication states with explicit values from 0 through 5.
 */
namespace Caltavex.Common.Policy
{
	public enum AuthenticationStatus
	{
		NotAuthenticated	= 0,
		Authenticated		= 1,
		Blocked				= 2,
		Pending				= 3,
		Approved			= 4,
		LockedDown			= 5
	}
}
