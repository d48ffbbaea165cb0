/*
 * Prepares external-storage incidents and accepts only the ExternalStorage channel. It splits a
 * combined GroupName value into one context value per group, and copies IncidentDestination into
 * the DataLocation of the first item. The returned ItemData wraps the modified initial context.
 */
using System;
using System.Collections.Generic;

using Caltavex.Common.DataInspector;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    public class ExternalStorageChannelPreProcessor : BaseChannelPreProcessor
    {
        public ExternalStorageChannelPreProcessor()
            : base(SchedulerPriority.Highest)
        {
        }

        protected override bool ShouldProcess_(Channels channel, Context initialContext,
            IList<DataItemBag> initialItemsList)
        {
            return channel == Channels.ExternalStorage;
        }

        protected override ItemData InternalProcess_(Context initialContext, Context.IDGenerator idGenerator,
            IRawBytesRepository rawBytesRepos, IList<DataItemBag> initialItemsList)
        {
            if (initialContext.Contains("GroupName"))
            {
                var groupName = initialContext["GroupName"][0];

                // Remove the combined value so that the group names can be added one by one
                initialContext.RemoveInfo("GroupName");

                // Only the first GroupName value is split; e.g. "A;s=B;s=" yields "A" and "B",
                // because empty pieces are dropped.
                string[] groups = groupName.Split(new[] {";s="}, StringSplitOptions.RemoveEmptyEntries);
                foreach (var group in groups)
                {
                    initialContext.AddInfo("GroupName", group, false);
                }
            }

            if (initialContext.Contains("IncidentDestination"))
            {
                // Use the incident destination as the data location of the first item
                string dest = initialContext["IncidentDestination"][0];
                // Assumes at least one item, since an empty list would throw when indexed here.
                initialItemsList[0].Context.AddInfo("DataLocation", dest, true);
            }

            return new ItemData(initialContext.Id, initialContext.ParentId, null, initialContext);
        }
    }
}
