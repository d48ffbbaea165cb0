/*
 * Reuses FolderDataItemsPreProcessor's processing unchanged, but ShouldProcess_ returns true only
 * for the WPD channel.
 */
using System.Collections.Generic;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
	public class WPDChannelPreProcessor : FolderDataItemsPreProcessor
	{
		public WPDChannelPreProcessor()
			: base()
		{
		}

		protected override bool ShouldProcess_(Channels channel, Context initialContext, IList<DataItemBag> initialItemsList)
		{
			return (Channels.WPD == channel);
		}
	}
}
