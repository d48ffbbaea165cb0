/*
 * Possible outcomes of validating a challenge, one success and two failures.
 */
using Caltavex.Utils.Config;

namespace Caltavex.Common.Secrets
{
	public enum ChallengeValidationResult
	{
		Success,
		InvalidBlockFormat,
		InvalidChecksum,
	}
}
