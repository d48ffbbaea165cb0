using System.Collections.Generic;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;

namespace Caltavex
{
    /// <summary>
    /// Base of the e-mail channel pre-processors: it takes the e-mail channel only, and passes the
    /// message on as a context-only parent item with its parts (subject, body, attachments) as
    /// the children.
    /// </summary>
    public abstract class BaseEmailChannelPreProcessor : BaseChannelPreProcessor
    {
        protected BaseEmailChannelPreProcessor(SchedulerPriority priority)
            : base(priority)
        {
        }

        protected override bool ShouldProcess_(Channels channel, Context initialContext, IList<DataItemBag> initialItemsList)
        {
            return channel == Channels.Email;
        }

        protected override ItemData InternalProcess_(Context initialContext, Context.IDGenerator idGenerator,
            IRawBytesRepository rawBytesRepos, IList<DataItemBag> initialItemsList)
        {
            return new ItemData(initialContext.Id, initialContext.ParentId, null, initialContext);
        }
    }
}
