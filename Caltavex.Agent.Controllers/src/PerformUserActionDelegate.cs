/*
 * Callback taking a SimonUserActions kind plus any number of parameters.
 */
using Caltavex.Common.Policy;

namespace Caltavex
{
	public delegate void PerformUserActionDelegate(SimonUserActions actionType, params object[] actionParameters);
}
