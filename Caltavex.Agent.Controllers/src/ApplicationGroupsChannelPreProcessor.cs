/*
 * Prepares items arriving on the ApplicationGroup channel before inspection, running at the
 * highest scheduler priority. When the list holds exactly one item with a file path, the path is
 * recorded as DataLocation on that item and as IncidentSource on the initial context. When the
 * initial context's ItemType is RunningApplication, the context is marked to show one data item
 * only, and the list's contents are replaced in place by a copy without duplicates. The result is
 * always an ItemData with null data that carries the initial context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Caltavex.Common;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;

namespace Caltavex
{
    public class ApplicationGroupsChannelPreProcessor : BaseChannelPreProcessor
    {
        public ApplicationGroupsChannelPreProcessor()
            : base(Utils.SchedulerPriority.Highest)
        {
        }

        protected override bool ShouldProcess_(Channels channel, Context initialContext,
            IList<DataItemBag> initialItemsList)
        {
            return channel == Channels.ApplicationGroup;
        }

        protected override ItemData InternalProcess_(Context initialContext, Context.IDGenerator idGenerator,
            IRawBytesRepository rawBytesRepos, IList<DataItemBag> initialItemsList)
        {
            // We must have only one process data item in the list
            if (initialItemsList.Count == 1 && initialItemsList[0].Bytes != null && initialItemsList[0].Bytes.FilePath != null)
            {
                initialItemsList[0].Context.AddInfo("DataLocation", initialItemsList[0].Bytes.FilePath, true);
                initialContext.AddInfo("IncidentSource", initialItemsList[0].Bytes.FilePath, false);
            }

            // Only the first ItemType value is checked, and Enum.Parse throws if it is not a name
            // of ItemTypes.
            if (initialContext.Contains("ItemType") && (Common.InspectorEntities.ItemTypes)Enum.Parse(typeof(Common.InspectorEntities.ItemTypes), initialContext["ItemType"][0]) == Common.InspectorEntities.ItemTypes.RunningApplication)
            {
                initialContext.AddInfo("ShowOneDataItemOnly", true.ToString(), true);
            
                var itemsWithoutDuplicates = RemoveDuplicates_(initialItemsList);
                // The list is cleared and refilled rather than reassigned because the caller holds
                // this same list object and must see the reduced contents.
                initialItemsList.Clear();
                foreach (var item in itemsWithoutDuplicates)
                {
                    initialItemsList.Add(item);
                }
            }

            return new ItemData(initialContext.Id, initialContext.ParentId, null, initialContext);
        }

        private static IEnumerable<DataItemBag> RemoveDuplicates_(IEnumerable<DataItemBag> initialItemsList)
        {
            var result = new List<DataItemBag>();
            // Used as a set of keys already seen; the bool values are never read.
            var existingItems = new Dictionary<string, bool>();

            foreach (var item in initialItemsList)
            {
                // The key is the item's Text, or its bytes decoded as UTF-16 when Text is null.
                var s = item.Text ?? Encoding.Unicode.GetString(item.Bytes.GetBytes());
                // Items with an empty key are dropped, not kept. The first item with a given key
                // wins and order is preserved: keys "a", "b", "a", "" leave the items for "a" and
                // "b".
                if (string.IsNullOrEmpty(s) || existingItems.ContainsKey(s))
                {
                    continue;
                }

                existingItems.Add(s, true);
                result.Add(item);
            }

            return result;
        }
    }
}
