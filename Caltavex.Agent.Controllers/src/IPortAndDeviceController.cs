/*
 * Controller contract extending ILegacyHelper: starts and stops Simon, sends integer commands,
 * runs policy and status operations returning SimonErrors, and raises error and unexpected-exit
 * events.
 */
namespace Caltavex
{
	public interface IPortAndDeviceController : ILegacyHelper
	{
		event SimonRunErrorEventHandler SimonRunError;
		event SimonExitedUnexpectedlyEventHandler SimonExitedUnexpectedly;

		void StartSimon();
		void StopSimon();
		bool SendCommand(int commandCode);
		Caltavex.Common.InspectorEntities.SimonErrors RefreshPolicy();
		Caltavex.Common.InspectorEntities.SimonErrors ReadPolicy();
		Caltavex.Common.InspectorEntities.SimonErrors InitOtp();
		Caltavex.Common.InspectorEntities.SimonErrors GetCIStatus();

		bool Started { get; }
	}
}
