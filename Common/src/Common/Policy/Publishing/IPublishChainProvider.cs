/*
 * Declares one lookup that returns a list of IPublishSink instances for a given policy and
 * PolicyPublishTypes value.
 */
using System.Collections;
using System.Collections.Generic;

using Caltavex.Utils.Config;
using Caltavex.Common.Policy.Publishing;


namespace Caltavex.Common.Policy.Publishing
{
    public interface IPublishChainProvider
    {
        IList<IPublishSink> GetPublishChain(DlpPolicy policy, PolicyPublishTypes type);
    }
}
