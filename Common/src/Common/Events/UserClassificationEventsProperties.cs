using Caltavex.Utils;

namespace Caltavex.Common.Events
{
	/// <summary>
	/// Properties defined for a user classification event.
	/// </summary>
	public enum UserClassificationEventsProperties
	{
		/// <summary>
		/// Implicitly numbered from 0, so order is significant.
		/// </summary>
		Id,
		EventId,
		EventType,
		EventScope,
		ClassificationId,
		ClassificationName,
		ClassificationEvaluated,
		AutomaticResult,
		UserDecision,
		User,
		Channel,
		EventTimeGMT
	}
}
