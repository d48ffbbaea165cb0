/*
 * Runs a fixed sequence for one incident and leaves each subclass to decide whether to handle it
 * and to build the main item. Process reads the channel from the context's "Channel" value and
 * asks the subclass whether to go on. If so, it takes the subclass's item and stamps it with an
 * InspectionPriority. It then adds that item to the output, followed by one item per input bag.
 */
using System;
using System.Collections.Generic;
using Caltavex.Common.DataInspector;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;

namespace Caltavex
{
    public abstract class BaseChannelPreProcessor : IncidentPreProcessor
    {
        protected const string GROUPS_SEPARATOR = ";s=";

        private readonly SchedulerPriority priority_;

        public void Process(Context initialContext, Context.IDGenerator idGenerator, IRawBytesRepository rawBytesRepos, IList<DataItemBag> initialItemsList,
                            ICollection<ItemData> itemsList)
        {
            ArgumentGuard.NotNull(itemsList);

            // A false answer returns before anything is added, so the child bags are dropped as
            // well.
            if (false == ShouldProcess_(GetChannel_(initialContext), initialContext, initialItemsList))
            {
                return;
            }

            ItemData itemData = InternalProcess_(initialContext, idGenerator, rawBytesRepos, initialItemsList);

            // A priority already in the incoming context takes precedence over the one given to
            // the constructor.
            string inspectionPriority = GetInspectionPriority_(initialContext, priority_);
            itemData.Context.AddInfo("InspectionPriority", inspectionPriority, true);

            // The parent item goes in before its child items.
            itemsList.Add(itemData);
            AddItemsToList_(initialItemsList, itemsList);
        }

        protected Channels GetChannel_(Context initialContext)
        {
            Channels channel = Channels.Unrecognized;
            if (initialContext.Contains("Channel"))
            {
                string channelText = initialContext.GetSingleValue("Channel");
                // IsDefined with a string matches only exact member names, so a missing value, an
                // unknown name or a numeric text like "1" all give Unrecognized.
                if (Enum.IsDefined(typeof(Channels), channelText))
                {
                    channel = (Channels)Enum.Parse(typeof(Channels), channelText);
                }
            }
            return channel;
        }

        protected BaseChannelPreProcessor(SchedulerPriority priority)
        {
            this.priority_ = priority;
        }


        protected abstract bool ShouldProcess_(Channels channel, Context initialContext, IList<DataItemBag> initialItemsList);

        protected abstract ItemData InternalProcess_(Context initialContext, Context.IDGenerator idGenerator, IRawBytesRepository rawBytesRepos,
                                                     IList<DataItemBag> initialItemsList);


        protected void AddItemsToList_(IEnumerable<DataItemBag> initialItemsList, ICollection<ItemData> itemsList)
        {
            // use child DataBags and merge with parent
            foreach (DataItemBag childBag in initialItemsList)
            {
                RawInfo ri = new RawInfo(childBag.Bytes, childBag.Text, childBag.Context);
                // Each child keeps its own Id and ParentId from its context, so its link to the
                // parent comes from the bag, not from the item built above.
                itemsList.Add(new ItemData(childBag.Context.Id, childBag.Context.ParentId, ri));
            }
        }

        protected string GetInspectionPriority_(Context initialContext, SchedulerPriority priorityToSet)
        {
            if (initialContext != null && initialContext.Contains("InspectionPriority"))
            {
                // Only the first value is used when the key holds several.
                return initialContext["InspectionPriority"][0];
            }
            return priorityToSet.ToString();
        }
    }
}
