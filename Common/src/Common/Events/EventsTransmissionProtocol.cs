namespace Caltavex.Common.Events
{
	/// <summary>
	/// Summary description for EventsTransmissionProtocol.
	/// </summary>
	public abstract class EventsTransmissionProtocol
	{
		/// <summary>
		/// Tags are bracketed strings that agents place in event postings; changing a value breaks
		/// agents that already send the old text.
		/// </summary>
		public const string TransmissionType = "[TransmissionType]";
		public const string TransmissionResult = "[Result]";

		// for checking the validity of the new protocol events posting action
		public const string ClientId = "[ClientId]";
		/// <summary>
		/// Client id and token are sent together so the receiver can check that an event posting is
		/// valid.
		/// </summary>
		public const string ClientToken = "[ClientToken]";
		public const string DemoToken = "[$$$DemoToken$$$]";

		// error handling tags
		public const string FailureDetails = "[FailureDetails]";

		/// <summary>
		/// this identifies which agent version sends the event
		/// </summary>
		public const string AgentVersion = "[AgentVersion]";

		/// <summary>
		/// Protected and abstract: the class only groups constants and is never created directly.
		/// </summary>
		protected EventsTransmissionProtocol()
		{
		}
	}
}
