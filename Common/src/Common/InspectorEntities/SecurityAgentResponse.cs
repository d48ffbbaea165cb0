/*
 * Bundles an error code with an untyped result object; the constructor stores both unchanged in
 * public, writable fields.
 */
namespace Caltavex.Common.InspectorEntities
{
	public class SecurityAgentResponse
	{
		//--- Fields -------------------------------
		// data
		public SecurityAgentErrors Error;

		// response value
		public object ReturnValue;
		//--- Methods ------------------------------------
		public SecurityAgentResponse(SecurityAgentErrors error, object returnValue)
		{
			this.Error = error;
			this.ReturnValue = returnValue;
		}
	}
}
