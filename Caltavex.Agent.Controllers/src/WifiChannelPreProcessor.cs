/*
 * Claims items on the Wifi channel at the highest scheduler priority without transforming them.
 */
using System.Collections.Generic;
using Caltavex.Common;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;

namespace Caltavex
{
    public class WifiChannelPreProcessor : BaseChannelPreProcessor
    {
        public WifiChannelPreProcessor()
            : base(Utils.SchedulerPriority.Highest)
        {
        }

        protected override bool ShouldProcess_(Channels channel, Context initialContext,
            IList<DataItemBag> initialItemsList)
        {
            return channel == Channels.Wifi;
        }

        protected override ItemData InternalProcess_(Context initialContext, Context.IDGenerator idGenerator,
            IRawBytesRepository rawBytesRepos, IList<DataItemBag> initialItemsList)
        {
            // The inspectors get only the initial context with null data; the item list is neither
            // changed nor extended.
            return new ItemData(initialContext.Id, initialContext.ParentId, null, initialContext);
        }
    }
}
