/*
 * Extends the base email pre-processing step. After the base class builds the item data, it maps
 * each attachment's stored file path to its original name in the email data encryptor. It also
 * folds any Location item into the email body: the body bytes, a UTF-16 newline and the location
 * bytes are joined into one new body item. The caller's list is edited in place, so later stages
 * see only the merged item.
 */
using Caltavex.Common.DataInspector;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Collections;
using Caltavex.Utils.Trace;
using System;
using System.Collections.Generic;
using System.Text;

namespace Caltavex
{
    public class InspectorEmailChannelPreProcessor : BaseEmailChannelPreProcessor
    {
        private static readonly Tracer TRACER = TracerFactory.GetTracer(typeof(InspectorEmailChannelPreProcessor));

        private EmailDataEncryptor dataEncryptor_;

        public InspectorEmailChannelPreProcessor(IDataEncryptor dataEncryptor)
            : base(SchedulerPriority.AboveNormal)
        {
            // The cast yields null for any type other than EmailDataEncryptor, and the guard that
            // follows checks that result.
            dataEncryptor_ = dataEncryptor as EmailDataEncryptor;
            ArgumentGuard.NotNull(dataEncryptor_, "dataEncryptor");
        }

        protected override ItemData InternalProcess_(Context initialContext, Context.IDGenerator idGenerator, IRawBytesRepository rawBytesRepos, IList<DataItemBag> initialItemsList)
        {
            // The base result is returned unchanged. The encryptor map and the list edits are side
            // effects.
            ItemData itemData = base.InternalProcess_(initialContext, idGenerator, rawBytesRepos, initialItemsList);
            PopulateDataEncryptor_(initialItemsList);
            DataItemBag body = GetItem_(initialItemsList, ItemTypes.EmailBody);
            if (body != null)
            {
                AddLocationToBody_(rawBytesRepos, body, initialItemsList);
            }
            return itemData;
        }

        /// <summary>
        /// Rebuilt for every message: the map is cleared, then each item with a DataLocation
        /// context entry adds its file path as key and its first DataLocation value as name. A
        /// repeated path keeps the last name.
        /// </summary>
        private void PopulateDataEncryptor_(IList<DataItemBag> initialItemsList)
        {
            TRACER.Info("Checking for attachments in email message");
            dataEncryptor_.PathsAndOriginalNames.Clear();
            foreach (DataItemBag item in initialItemsList)
            {
                if (item.Context.Contains("DataLocation"))
                {
                    string originalName = item.Context["DataLocation"][0];
                    string filePath = item.Bytes.FilePath;
                    TRACER.Debug("detected email attachment: {0} in path {1}", originalName, filePath);
                    dataEncryptor_.PathsAndOriginalNames[filePath] = originalName;
                }
            }
        }

        private static void AddLocationToBody_(IRawBytesRepository rawBytesRepos, DataItemBag body, ICollection<DataItemBag> itemsList)
        {
            DataItemBag location = GetItem_(itemsList, ItemTypes.Location);
            if (location == null)
            {
                return;
            }

            byte[] bodyBytes = body.Bytes.GetBytes();
            byte[] locationBytes = location.Bytes.GetBytes();
            // Order is body, newline, location. The newline is encoded with Encoding.Unicode, so
            // on Windows CR LF becomes four bytes.
            byte[] mergedBytes = ListUtils.MergeBytes(new byte[][] { bodyBytes, Encoding.Unicode.GetBytes(Environment.NewLine), locationBytes });

            IList<DataItemBag> newItems = new List<DataItemBag>();
            foreach (DataItemBag item in itemsList)
            {
                // Items without an ItemType are kept as they are.
                if (!item.Context.Contains("ItemType"))
                {
                    newItems.Add(item);
                    continue;
                }

                // Enum.Parse throws on a value that is not an ItemTypes name. This happens before
                // anything is disposed or cleared, so the list is left untouched.
                ItemTypes itemType = (ItemTypes)Enum.Parse(typeof(ItemTypes), item.Context["ItemType"][0]);
                // Every EmailBody and Location item is dropped, not only the first pair that was
                // merged.
                if (itemType == ItemTypes.EmailBody || itemType == ItemTypes.Location)
                {
                    continue;
                }
                newItems.Add(item);
            }

            DataItemBag mergedBody = new DataItemBag();
            mergedBody.Context = body.Context;
            mergedBody.Bytes = new RawBytes(mergedBytes, rawBytesRepos);
            // DataSize is set from the merged byte count.
            mergedBody.Context.AddInfo("DataSize", mergedBody.Bytes.Size.ToString(), true);
            newItems.Add(mergedBody);

            // The original buffers are disposed only after their bytes were copied into
            // mergedBytes.
            location.Bytes.Dispose();
            body.Bytes.Dispose();

            // The list is cleared and refilled rather than replaced, because the caller holds this
            // same list.
            itemsList.Clear();
            foreach (DataItemBag item in newItems)
            {
                itemsList.Add(item);
            }
        }

        /// <summary>
        /// Returns the first item whose first ItemType value equals the enum name exactly (a
        /// case-sensitive string compare), or null.
        /// </summary>
        private static DataItemBag GetItem_(IEnumerable<DataItemBag> itemsList, ItemTypes itemType)
        {
            foreach (DataItemBag item in itemsList)
            {
                if (item.Context.Contains("ItemType") && item.Context["ItemType"][0] == itemType.ToString())
                {
                    return item;
                }
            }
            return null;
        }
    }
}
