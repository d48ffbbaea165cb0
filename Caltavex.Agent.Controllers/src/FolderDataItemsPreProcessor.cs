/*
 * Base for channel preprocessors that turn directory items into per-file items; subclasses pick
 * the channel through ShouldProcess_. Each item whose file path is an existing directory is walked
 * recursively. The walk appends one item per file and one per nested subdirectory. Each new item's
 * context is cloned from the context of its parent directory. The original directory item is not
 * added again. It is instead marked as Folder and flagged to delete its file and directory on
 * disposal. New items are appended to the caller's list after the scan, and an ItemData with no
 * data is returned.
 */
using System.Collections.Generic;
using System.IO;
using Caltavex.Common;
using Caltavex.Common.DataInspector;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;

namespace Caltavex
{
    public abstract class FolderDataItemsPreProcessor : BaseChannelPreProcessor
    {
        protected FolderDataItemsPreProcessor()
            : base(Utils.SchedulerPriority.Highest)
        {
        }

        protected override ItemData InternalProcess_(Context initialContext, Context.IDGenerator idGenerator,
            IRawBytesRepository rawBytesRepos, IList<DataItemBag> initialItemsList)
        {
            // New items are collected here first because adding to a List while foreach enumerates
            // it throws InvalidOperationException.
            var newItems = new List<DataItemBag>();

            foreach (var dataItemBag in initialItemsList)
            {
                if (dataItemBag.Bytes != null && !string.IsNullOrEmpty(dataItemBag.Bytes.FilePath) && Directory.Exists(dataItemBag.Bytes.FilePath))
                {
                    // The flag is false because the root directory is already represented by this
                    // item.
                    TreatDirectory_(dataItemBag.Bytes.FilePath, newItems, dataItemBag.Context, idGenerator,
                        rawBytesRepos, false);
                    dataItemBag.Context.AddInfo("DataFormat", FileFormats.Folder.ToString(), true);
                    // The directory item's bytes are flagged to delete the file and the directory
                    // when they are disposed.
                    dataItemBag.Bytes.DeleteFileDirectoryOnDisposal = true;
                    dataItemBag.Bytes.DeleteFileOnDisposal = true;
                }
            }

            foreach (var newItem in newItems)
            {
                initialItemsList.Add(newItem);
            }

            // build an empty item, with no data, to pass to the inspectors
            return new ItemData(initialContext.Id, initialContext.ParentId, null, initialContext);
        }

        private void TreatDirectory_(string directoryPath, IList<DataItemBag> initialItemsList, Context context,
            Context.IDGenerator idGenerator, IRawBytesRepository rawBytesRepos, bool addDirectoryItem)
        {
            if (addDirectoryItem)
            {
                // create the directory item
                var directoryItem = CreateDirectoryItem_(directoryPath, context, idGenerator);
                initialItemsList.Add(directoryItem);
                // Children of this subdirectory take their clones from the directory item's
                // context. For root R holding S/f.txt, S is cloned from R's context and f.txt from
                // S's.
                context = directoryItem.Context;
            }

            var directory = new DirectoryInfo(directoryPath);
            var fileSystemInfos = directory.GetFileSystemInfos();

            foreach (var fileSystemInfo in fileSystemInfos)
            {
                // An entry that is a directory recurses with the flag set, so each nested folder
                // gets its own item ahead of its contents.
                if (Directory.Exists(fileSystemInfo.FullName))
                {
                    // recursive call
                    TreatDirectory_(fileSystemInfo.FullName, initialItemsList, context, idGenerator, rawBytesRepos, true);
                }
                else
                {
                    initialItemsList.Add(createFileItem_(fileSystemInfo.FullName, context, idGenerator, rawBytesRepos));
                }
            }            
        }

        private DataItemBag CreateDirectoryItem_(string directoryPath, Context initialContext, Context.IDGenerator idGenerator)
        {
            var result = new DataItemBag();
            // Directory items carry no bytes, only context.
            result.Bytes = null;
            result.Context = initialContext.Clone(idGenerator);
            result.Context.AddInfo("DataLocation", directoryPath, true);
            result.Context.AddInfo("DataFormat", FileFormats.Folder.ToString(), true);
            return result;
        }

        private DataItemBag createFileItem_(string filePath, Context initialContext, Context.IDGenerator idGenerator, IRawBytesRepository rawBytesRepos)
        {
            var result = new DataItemBag();
            result.Bytes = new RawBytes(filePath, rawBytesRepos, saveRawBytes: false, deleteFile: true);
            result.Context = initialContext.Clone(idGenerator);
            result.Context.AddInfo("DataLocation", filePath, true);
            // FileSize and DataSize are both set to the same byte count of the file.
            result.Context.AddInfo("FileSize", result.Bytes.Size.ToString(), true);
            result.Context.AddInfo("DataSize", result.Bytes.Size.ToString(), true);
            result.Context.AddInfo("DataFormat", FileFormats.Unknown_Fmt.ToString(), true);
            return result;
        }
    }
}
