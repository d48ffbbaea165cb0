using System;
using System.Collections;
using System.Globalization;

using Caltavex.Utils.Config;


namespace Caltavex.Common.Policy
{
    /// <summary>
    /// Chooses which publish format a publisher writes.
    /// </summary>
    public enum PolicyPublishTypes
    {
        DLP, Legacy,
        /// <summary>The gateway's name (DirectDBPolicyReader) for the chains that PolicyEncoder reads as DLP.</summary>
        Broadcast = DLP,
        /// <summary>An agent's publishing of its policies to its own protection engine.</summary>
        Agent = 3
    }

	/// <summary>
	/// Performs the actual writes to publish targets on behalf of IPolicyManager.PolicyPublisher.
	/// </summary>
	public interface IPolicyPublisher: IDisposable
	{
        /// <summary>
        /// Publishes using the default culture. The returned dictionary holds per-target results,
        /// and persist receives configuration to keep for later use.
        /// </summary>
        IDictionary PublishPolicy(IConfiguration config, PolicyPublishTypes type, DlpPolicy policy, out IConfiguration persist);

        /// <summary>
        /// Same as the overload above, but renders the policy for the given culture.
        /// </summary>
        IDictionary PublishPolicy(IConfiguration config, PolicyPublishTypes type, DlpPolicy policy, CultureInfo targetColture, out IConfiguration persist);

        /// <summary>
        /// Reverses a publish. The same persist configuration output is produced.
        /// </summary>
        IDictionary UnpublishPolicy(IConfiguration config, PolicyPublishTypes type, DlpPolicy metadata, out IConfiguration persist);
	}
}
