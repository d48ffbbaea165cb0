/*
 * Fetches policies and definitions and then post-processes them, with each step returning a
 * ProviderReturnValues; the properties expose the user and machine policy lists, the definition
 * data, and flags telling which side was updated, received or had its provider changed.
 */
using System.Collections.Generic;

using Caltavex.Utils;
using Caltavex.Utils.Config;

using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex {
    public interface IPolicyUpdateProvider {
        ProviderReturnValues GetPoliciesAndDefinitions();
        ProviderReturnValues PostProcess();

        IList<DlpPolicy> UserDlpPolicies { get; }
        IList<DlpPolicy> MachineDlpPolicies { get; }
        List<object> DefinitionsToFlush { get; }
        List<RawBytes> DefinitionDeltas { get; }
        List<PolicyDefinition> FullDefinitions { get; }
        bool MachinePoliciesUpdated { get; }
        bool UserPoliciesUpdated { get; }
        bool UserPoliciesRecieved { get; }
        bool MachinePoliciesProviderChanged { get; }
        bool UserPoliciesProviderChanged { get; }
        IConfiguration PublishConfig { get; }
    }
}
