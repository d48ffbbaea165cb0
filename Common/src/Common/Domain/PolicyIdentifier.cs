/*
 * Identifies one version of a policy by id, version number, update time, name and a single policy
 * type, and can be copied or created as an empty placeholder.
 */
using System;
using Caltavex.Common.Policy;

namespace Caltavex.Common.Domain
{
    [Serializable()]
    public class PolicyIdentifier
    {
        /// <summary>
        /// Sets up the placeholder state used only by Empty: blank id and name, version 0, Unknown
        /// type, and the local time of creation.
        /// </summary>
        private PolicyIdentifier()
        {
            PolicyId = String.Empty;
            PolicyVersion = 0;
            LastUpdate = DateTime.Now;
            PolicyName = String.Empty;
            PolicyType = PolicyTypes.Unknown;            
        }
      
        /// <summary>
        /// User takes precedence over Machine, and both take precedence over Suspend. For example,
        /// User|Machine becomes User and Machine|Suspend becomes Machine, while a value with none
        /// of the three flags becomes Unknown.
        /// </summary>
        public PolicyIdentifier(string policyId, uint policyVersion, DateTime lastUpdate, string policyName, PolicyTypes type)
        {
            PolicyId = policyId;
            PolicyVersion = policyVersion;
            LastUpdate = lastUpdate;
            PolicyName = policyName;
            // make the policy type to be only user or machine not in combination with Suspend value.
            if ((type & PolicyTypes.User) != 0)
                PolicyType = PolicyTypes.User;
            else if ((type & PolicyTypes.Machine) != 0)
                PolicyType = PolicyTypes.Machine;
            else if ((type & PolicyTypes.Suspend) != 0)
            {
                /// we will not change policy type of PolicyTypes.Suspend
                PolicyType = PolicyTypes.Suspend;
            }
            else
            {
                PolicyType = PolicyTypes.Unknown;
            }
        }

        /// <summary>
        /// Copies every field as it is, including PolicyType, without repeating the flag reduction
        /// the other constructor applies; the source must not be null.
        /// </summary>
        public PolicyIdentifier(PolicyIdentifier policyIdentifier)
        {
            PolicyId = policyIdentifier.PolicyId;
            PolicyVersion = policyIdentifier.PolicyVersion;
            LastUpdate = policyIdentifier.LastUpdate;
            PolicyType = policyIdentifier.PolicyType;
            PolicyName = policyIdentifier.PolicyName;
        }

        public String PolicyId { get; set; }
        public UInt32 PolicyVersion { get; set; }
        public DateTime LastUpdate { get; set; }
        public String PolicyName { get; set; } 
        public PolicyTypes PolicyType { get; set; }

        /// <summary>
        /// Builds a fresh instance on every read, so changing the returned object never affects
        /// later callers, and two reads may carry different LastUpdate values.
        /// </summary>
        public static PolicyIdentifier Empty
        {
            get { return new PolicyIdentifier();}
        }
    }
}
