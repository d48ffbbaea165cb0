/*
 * A channel pre-processor, scheduled with NowRunnable priority, that accepts three one-way
 * channels and turns the initial context into item data without using the id generator, the
 * repository or the initial items.
 */
using System.Collections.Generic;

using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Common.DataInspector;

namespace Caltavex
{
    public class DefaultlChannelPreProcessor : BaseChannelPreProcessor
    {
        public DefaultlChannelPreProcessor()
            : base( SchedulerPriority.NowRunnable )
        {}

        protected override bool ShouldProcess_( Channels channel, Context initialContext, IList<DataItemBag> initialItemsList )
        {
			// Only these three channels return true; every other channel is skipped.
			switch( channel )
			{
				case Channels.RealTimeOneWay:
				case Channels.NonRealTimeOneWayIfInternalDataInspector:
                case Channels.RealTimeOneWayIfInternalDataInspector:
					return true;
			}

            return false;
        }

        protected override ItemData InternalProcess_( Context initialContext, Context.IDGenerator idGenerator, IRawBytesRepository rawBytesRepos, 
													  IList<DataItemBag> initialItemsList)
        {
            // Keeps the context's own id and parent id, and passes null as the third argument.
            return new ItemData( initialContext.Id, initialContext.ParentId, null, initialContext );
        }
    }
}
