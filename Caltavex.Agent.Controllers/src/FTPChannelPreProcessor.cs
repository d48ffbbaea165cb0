/*
 * Applies the inherited folder expansion of FolderDataItemsPreProcessor only to items on the FTP
 * channel; all processing logic comes from the base class.
 */
using System.Collections.Generic;
using Caltavex.Common;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;

namespace Caltavex
{
    public class FTPChannelPreProcessor : FolderDataItemsPreProcessor
    {
        public FTPChannelPreProcessor()
        : base()
        {
        }

        protected override bool ShouldProcess_(Channels channel, Context initialContext,
            IList<DataItemBag> initialItemsList)
        {
            return channel == Channels.FTP;
        }
    }
}
