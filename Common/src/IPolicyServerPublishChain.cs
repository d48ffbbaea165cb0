/*
 * Publishes a policy, given by id or as an object, for a client agent version, publish type,
 * machine flag and configuration; GetPolicyToPublish fetches it by id.
 */
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Utils.Config;

namespace Caltavex
{
    public interface IPolicyServerPublishChain
    {
        PublishedPolicy Publish(AgentVersion clientVersion, object policyId, PolicyPublishTypes type, bool machine, IConfiguration config);

        PublishedPolicy Publish(AgentVersion clientVersion, DlpPolicy policy, PolicyPublishTypes type, bool machine, IConfiguration config);

        DlpPolicy GetPolicyToPublish(object policyId);
    }
}
