/*
 * Prepares cloud-storage incidents for inspection. It accepts only the CloudStorage channel and
 * copies the incident destination into the DataLocation of both the incident context and its first
 * item. It then hands the first item's file path and that destination to the injected
 * cloud-storage encryptor. The returned ItemData wraps the initial context.
 */
using System.Collections.Generic;

using Caltavex.Common.DataInspector;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;

namespace Caltavex
{
    public class CloudStorageChannelPreProcessor : BaseChannelPreProcessor
    {
        private static readonly Utils.Trace.Tracer TRACER =
            Utils.Trace.TracerFactory.GetTracer(typeof (CloudStorageChannelPreProcessor));

        private readonly CloudStorageDataEncryptor dataEncryptor_;

        public CloudStorageChannelPreProcessor(IDataEncryptor dataEncryptor)
            : base(SchedulerPriority.Highest)
        {
            // The `as` cast yields null for any other IDataEncryptor type, so the guard below
            // rejects a wrong type as well as a null argument.
            dataEncryptor_ = dataEncryptor as CloudStorageDataEncryptor;
            ArgumentGuard.NotNull(dataEncryptor_, "dataEncryptor");
        }

        protected override bool ShouldProcess_(Channels channel, Context initialContext, IList<DataItemBag> initialItemsList)
        {
            return channel == Channels.CloudStorage;
        }

        protected override ItemData InternalProcess_(Context initialContext, Context.IDGenerator idGenerator, IRawBytesRepository rawBytesRepos,
            IList<DataItemBag> initialItemsList)
        {
            // Takes the first IncidentDestination value. The key must be present and the item list
            // must be non-empty, since both are indexed without checks.
            string dest = initialContext["IncidentDestination"][0];

            initialContext.AddInfo("DataLocation", dest, true);

            string srcName = initialItemsList[0].Bytes.FilePath;
            initialItemsList[0].Context.AddInfo("DataLocation", dest, true);
            // Stores the source-and-destination pair on the shared encryptor instance, and each
            // processed incident overwrites the previous pair.
            dataEncryptor_.TempAndDestinationPaths = new KeyValuePair<string, string>(srcName, dest);

            return new ItemData(initialContext.Id, initialContext.ParentId, null, initialContext);
        }
    }
}
