/*
 * Handles items only for the Web and Webmail channels, at the lowest scheduler priority. It turns
 * the first item bag into a context-only ItemData and removes that bag from the list.
 */
using System.Collections.Generic;
using Caltavex.Utils;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.DataInspector;
using Caltavex.Common.InspectorEntities;
using Caltavex.Utils.Trace;

namespace Caltavex
{
	public class WebChannelPreProcessor : BaseChannelPreProcessor
	{
		public WebChannelPreProcessor()
			: base(SchedulerPriority.Lowest)
		{
		}

		#region abstract
		protected override bool ShouldProcess_(Channels channel, Context initialContext, IList<DataItemBag> initialItemsList)
		{
			return (channel == Channels.Web || channel == Channels.Webmail);
		}

		/// <summary>
		/// The new ItemData takes the initial context's ids and the first bag's bytes, merges in
		/// that bag's context, then drops the DataSize, FileSize and DataFormat entries. With an
		/// empty list nothing is built and null is returned.
		/// </summary>
		protected override ItemData InternalProcess_(Context initialContext, Context.IDGenerator idGenerator, IRawBytesRepository rawBytesRepos, IList<DataItemBag> initialItemsList)
		{
			ItemData itemDataToReturn = null;
			if (initialItemsList.Count > 0)
			{
				itemDataToReturn = new ItemData(initialContext.Id, initialContext.ParentId, initialItemsList[0].Bytes, initialContext);
				itemDataToReturn.ContextOnly = true;

				itemDataToReturn.Context.MergeInfo(initialItemsList[0].Context, true);
				itemDataToReturn.Context.RemoveInfo("DataSize");
				itemDataToReturn.Context.RemoveInfo("FileSize");
				itemDataToReturn.Context.RemoveInfo("DataFormat");

				initialItemsList.RemoveAt(0);
			}

			return itemDataToReturn;
		}
		#endregion
	}
}
