using System.Collections.Generic;
using Caltavex.Common.Policy.Inspector;
using System;
using Caltavex.Utils;
using Caltavex.Utils.Trace;
using Caltavex.Common.DataInspector;

namespace Caltavex
{
	/// <summary>
	/// Runs at low scheduler priority and handles only the Discovery channel.
	/// </summary>
	public class DiscoveryChannelPreProcessor : BaseChannelPreProcessor
	{
		public DiscoveryChannelPreProcessor()
			: base(SchedulerPriority.Lowest)
		{
		}

		protected override bool ShouldProcess_(Channels channel, Context initialContext,
			IList<DataItemBag> initialItemsList)
		{
			return Channels.Discovery == channel;
		}

		protected override ItemData InternalProcess_(
			Context initialContext, Context.IDGenerator idGenerator, IRawBytesRepository rawBytesRepos, IList<DataItemBag> initialItemsList)
		{
			// The file path is in the CIL repository, we need to extract it and add it as 
			// DataLocation to the Context.AdditionalInfoList
			if (initialContext.Contains("IncidentDestination"))
			{
				// Only the first destination value is used, and it is attached to the first item
				// bag only; an empty list fails.
				string destination = initialContext["IncidentDestination"][0];

				DataItemBag dataItemBag = initialItemsList[0];
				dataItemBag.Context.AddInfo("DataLocation", destination, true);
			}

			// Pass the data down without adding a new context to the pipe. Console will receive the
			// raw data. No reason to pass the same data twice.
			ItemData newData = new ItemData(
				initialContext.Id, initialContext.ParentId, null, initialContext);

			return newData;
		}
	}
}
