/*
 * Selects network-share incidents for the inherited folder-based preprocessing by accepting only
 * the NetworkShare channel; all other processing comes from FolderDataItemsPreProcessor.
 */
using System.Collections.Generic;

using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;

namespace Caltavex
{
    public class NetworkSharesChannelPreProcessor : FolderDataItemsPreProcessor
    {
        #region Constructor

        public NetworkSharesChannelPreProcessor()
        {
        }

        #endregion

        #region Protected (FolderDataItemsPreProcessor)

        protected override bool ShouldProcess_(Channels channel, Context initialContext, IList<DataItemBag> initialItemsList)
        {
            return channel == Channels.NetworkShare;
        }

        #endregion
    }
}
