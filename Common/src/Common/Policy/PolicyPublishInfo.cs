/*
 * Serializable carrier pairing a policy with the configuration used to publish it. Both properties
 * are plain get/set, unchecked, and start null from the empty constructor.
 */
using System;
using Caltavex.Utils.Config;

namespace Caltavex.Common.Policy
{
    [Serializable]
    public class PolicyPublishInfo
    {
        public PolicyPublishInfo()
        {
        }

        DlpPolicy policy_;
        public DlpPolicy Policy
        {
            get { return policy_; }
            set { policy_ = value;}
        }

        IConfiguration publishConfig_;
        public IConfiguration PublishConfig
        {
            get { return publishConfig_; }
            set { publishConfig_ = value;}
        }
    }
}
