/*
 * Adds committing a provider's policies and definitions for a user SID, which returns strings,
 * together with raising updates on demand and setting the user.
 */
using System.Collections.Generic;

using Caltavex.Common.Policy;
using Caltavex.Utils.Config;

namespace Caltavex {
    public interface IReadWritePolicyRepository : IReadOnlyPolicyRepository {
        ICollection<string> CommitPoliciesAndDefinitions(IPolicyUpdateProvider provider, string userSID);
        void CallPolicyUpdated();
        void SetCurrentUser(string userSID, string userName);
    }
}
