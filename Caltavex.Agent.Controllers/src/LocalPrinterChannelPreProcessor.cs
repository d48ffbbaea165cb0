/*
 * Prepares local and network printer incidents at normal priority. It rewrites the Port context
 * value into a port-and-printer pseudo name and copies the context's DataLocation to the first
 * item. It re-encodes every item's data as Unicode with a byte-order mark. When IncidentSource
 * names a spooled file, it appends an item for that file and marks the incident to show one data
 * item only. Because the steps run in this order, the appended spool item is not re-encoded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Collections;

namespace Caltavex
{
    public class LocalPrinterChannelPreProcessor : BaseChannelPreProcessor
    {
        public LocalPrinterChannelPreProcessor()
            : base(SchedulerPriority.Normal)
        {
        }

        protected override bool ShouldProcess_(Channels channel, Context initialContext, IList<DataItemBag> initialItemsList)
        {
            return channel == Channels.LocalPrinter || channel == Channels.NetworkPrinter;
        }

        protected override Common.DataInspector.ItemData InternalProcess_(Context initialContext,
                Context.IDGenerator idGenerator, IRawBytesRepository rawBytesRepos, IList<DataItemBag> initialItemsList)
        {
            #region Application destination print computes Path pseudo name
            var s = new StringBuilder();
            if (initialContext.Contains("Port") && initialContext["Port"][0] != string.Empty)
            {
                // Skips the first three characters of the port, so a shorter port value throws.
                // E.g. Port "xyzP1" with PrinterName "Q" gives "P1#Q", and with neither present
                // the value is just "#".
                s.Append(initialContext["Port"][0].Substring(0x03));
            }
            s.Append('#');
            if (initialContext.Contains("PrinterName") && initialContext["PrinterName"][0] != string.Empty)
            {
                s.Append(initialContext["PrinterName"][0]);
            }
            initialContext.AddInfo("Port", s.ToString(), true);
            #endregion Application destination print computes Path pseudo name

            if (initialItemsList.Count > 0)
            {
                // Falls back to an empty location, so the first item always gets a DataLocation
                // value.
                string dataLocation = initialContext.Contains("DataLocation")
                    ? initialContext["DataLocation"][0]
                    : string.Empty;
                initialItemsList[0].Context.AddInfo("DataLocation", dataLocation, true);
            }

            foreach (var item in initialItemsList)
            {
                if (item.Bytes != null)
                {
                    // The item's bytes are replaced, and for file-backed data the helper disposes
                    // the old RawBytes.
                    item.Bytes = CreateBytesWithUnicodePreamble_(rawBytesRepos, item.Bytes);
                }
            }

            #region Create a new context for the data which is held by the Spooler

            if (initialContext.Contains("IncidentSource"))
            {
                var locations = initialContext["IncidentSource"];
                // Only the part before the first ";s=" is used, e.g. "a;s=b" gives "a".
                var separated = locations[0].Split(new[] {";s="}, StringSplitOptions.RemoveEmptyEntries);
                if (separated.Length > 0 && separated[0] != string.Empty)
                {
                    var itemBag = new DataItemBag();
                    // The spool item starts from a copy of the incident context, made with
                    // idGenerator, and then gets the spool path as its DataLocation.
                    itemBag.Context = initialContext.Clone(idGenerator);
                    itemBag.Context.AddInfo("DataLocation", separated[0], true);
                    itemBag.Bytes = new RawBytes(separated[0], rawBytesRepos, false, false);
                    initialItemsList.Add(itemBag);

                    initialContext.AddInfo("DataLocation", separated[0], true);
                    initialContext.AddInfo("ShowOneDataItemOnly", bool.TrueString, true);
                    Console.WriteLine("InternalProcess_:A:locations[0]={0}", separated[0]);
                }
            }
            #endregion Create a new context for the data which is held by the Spooler

            return new Common.DataInspector.ItemData(initialContext.Id, initialContext.ParentId, null, initialContext);
        }

        private RawBytes CreateBytesWithUnicodePreamble_(IRawBytesRepository rawBytesRepos, RawBytes bytes)
        {
            byte[] preamble = Encoding.Unicode.GetPreamble();
            // An empty FilePath marks in-memory data, which is merged with the preamble into a new
            // array instead of being copied to a file.
            if (bytes.FilePath != string.Empty)
            {
                FileStream inStream = new FileStream(bytes.FilePath, FileMode.Open, FileAccess.Read);

                // Create a write stream to be the output file
                string outFilePath = bytes.FilePath + ".txt";
                // The converted copy sits next to the source with .txt appended, e.g. a.spl
                // becomes a.spl.txt, and FileMode.Create overwrites any existing copy.
                FileStream outStream = new FileStream(outFilePath, FileMode.Create, FileAccess.Write);

                // Write the unicode preamble (0xFF 0xFE)
                outStream.Write(preamble, 0, preamble.Length);

                FileUtils.WriteUnicodeStreamWithOutEOF(inStream, outStream);

                inStream.Close();
                outStream.Close();

                // Released only after both streams are closed, because the input file is read up
                // to that point.
                bytes.Dispose();

                return new RawBytes(outFilePath, rawBytesRepos, false, true);
            }

            // Merge byte array with the unicode preamble ("0xFF 0xFE")
            return new RawBytes(ListUtils.MergeBytes(preamble, bytes.GetBytes()), rawBytesRepos);
        }
    }
}
