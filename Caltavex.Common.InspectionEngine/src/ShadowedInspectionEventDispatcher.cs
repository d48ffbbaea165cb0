/*
 * Stores copies of an incident's data in the dispatcher's shadow repository, and sends the
 * resulting list with the event. AddToEvent_ builds the list from the incident's monitoring level
 * and keeps it in shadowList_. Dispatch_ later sends whatever that field holds, so for one
 * incident AddToEvent_ must come first. Shadow copies every file or in-memory item under the root
 * of the item tree, TextOnly copies each item's UTF-8 text, and other levels give a null list.
 * Copy failures are reported through separate events.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Caltavex.Utils;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Files;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Policy;
using Caltavex.Common.Events;


namespace Caltavex
{
    public abstract class ShadowedInspectionEventDispatcher : BaseInspectionEventDispatcher
    {
        // 'mem' extention signifies that this file contains an in-memory shadowed data
        // this information will be used at the shadow repository end, to decide where to store the file, and how to access it
        private const string MEMORY_SHADOWED_EXTENSION = "mem";

        private readonly IRawBytesRepository rawBytesRepository_;
        /// <summary>
        /// This is replaced on each AddToEvent_ call. It is null when the level is neither Shadow
        /// nor TextOnly, or when the repository was full.
        /// </summary>
        protected List<RawBytes> shadowList_;

        protected ShadowedInspectionEventDispatcher(IEventsDispatcher eventDispatcher, IRawBytesRepository rawBytesRepository, Tracer tracer) : base(eventDispatcher, tracer)
        {
            rawBytesRepository_ = rawBytesRepository;
        }

        protected override void AddToEvent_(AgentIncidentInfo incident, Event eve)
        {
            shadowList_ = BuildShadowList_(incident);
        }

        private List<RawBytes> BuildShadowList_(IncidentInfo incident)
        {
            var shadowedItemList = new List<RawBytes>();

            if (incident.SecurityDecision.MonLevel == MonitoringLevels.Shadow)
            {
                // Root items are those whose parent id is 0.
                CollectShadowedContents_(incident.Incident, 0, shadowedItemList);
                return SaveShadowDataToRepository_(shadowedItemList);
            }
            if (incident.SecurityDecision.MonLevel == MonitoringLevels.TextOnly)
            {
                foreach (ItemData item in incident.Incident)
                {
                    if (item.RawInfo.HasText)
                    {
                        // The item's byte id is switched to that of the encoded text, so the item
                        // refers to the text copy. An item whose GetEncodedText gives null is left
                        // unchanged and not shadowed.
                        var encodedBytes = item.RawInfo.GetEncodedText(Encoding.UTF8, rawBytesRepository_); // RawBytes
                        if (encodedBytes != null)
                        {
                            item.RawInfo.Bytes.Id = encodedBytes.Id;
                            shadowedItemList.Add(encodedBytes);
                        }
                    }
                }
                return SaveShadowDataToRepository_(shadowedItemList);
            }

            return null;
        }

        /// <summary>
        /// Each call scans the whole collection for children of parentID. Folders recurse with
        /// their own IID, and other items add their Data when it is not null. Example: folder 1
        /// under 0, file 2 under 1, file 3 under 0 gives data of 2, then 3. Items whose parent
        /// chain never reaches 0 are skipped.
        /// </summary>
        private static void CollectShadowedContents_(ICollection<ItemData> incidentItemslist, int parentID, ICollection<RawBytes> dataToShadowList)
        {
            foreach (ItemData incidentItem in incidentItemslist)
            {
                if (incidentItem.PIID == parentID)
                {
                    if (incidentItem.IsFolderItem())
                        CollectShadowedContents_(incidentItemslist, incidentItem.IID, dataToShadowList);

                    else if (incidentItem.Data != null)
                        dataToShadowList.Add(incidentItem.Data);
                }
            }
        }

        /// <summary>
        /// For each item in File or Bytes state, this creates a repository file, stores the data id
        /// under key 1u, copies the content, and adds a RawBytes for the new path. Items in other
        /// states are skipped. Only successful copies are returned, so the result is not aligned
        /// with the input by index.
        /// </summary>
        private List<RawBytes> SaveShadowDataToRepository_(IEnumerable<RawBytes> dataList)
        {
            List<RawBytes> shadowedFilePathList = new List<RawBytes>();
            StringBuilder errorMessage = new StringBuilder();
            bool shadowError = false;

            foreach (RawBytes data in dataList)
            {
                if (data.State == RawBytes.RawState.File)
                {
                    try
                    {
                        // Only the file name is kept and the directory is dropped.
                        IFileRepositoryFile shadowedRepositoryFile = eventDispatcher_.ShadowRepository.CreateFile(System.IO.Path.GetFileName(data.FilePath));
                        tracer_.Debug("Going to shadow the file: " + data.FilePath);
                        shadowedRepositoryFile[1u] = data.Id;

                        FileUtils.Copy(data.FilePath, shadowedRepositoryFile);

                        tracer_.Debug("Shadowed the file: {0} successfully", data.FilePath);
                        shadowedFilePathList.Add(new RawBytes(shadowedRepositoryFile.Path, rawBytesRepository_));
                    }
                    catch (OverflowException ex)
                    {
                        // A full repository ends the whole save: the remaining items are not
                        // copied, files already copied stay in the repository, and the caller gets
                        // null.
                        SendRepositoryFullEvent_(ex);
                        return null;
                    }
                    catch (Exception ex)
                    {
                        tracer_.Error(ex, "Failed to shadow data (path = '{0}')", data.FilePath);
                        errorMessage.AppendLine("Failed to shadow in-memory data, error: " + ex.Message);
                        // Other errors skip only this item. Their messages are gathered into one
                        // error event after the loop.
                        shadowError = true;
                    }
                }
                else if (data.State == RawBytes.RawState.Bytes) // in-memory shadow
                {
                    try
                    {
                        string fileName = null;
                        IFileRepositoryFile shadowRepositoryFile;

                        // Nameless in-memory data gets empty name parts and the "mem" extension.
                        // Named data reuses only its file name.
                        if (data.FilePath == null)
                        {
                            shadowRepositoryFile = eventDispatcher_.ShadowRepository.CreateFile(string.Empty, string.Empty, MEMORY_SHADOWED_EXTENSION);
                            tracer_.Debug("Going to shadow data in memory");
                        }
                        else // data.FilePath != null - means that we try to shadow data in memory with available file name (for user credibility purpose)
                        {
                            fileName = System.IO.Path.GetFileName(data.FilePath);
                            shadowRepositoryFile = eventDispatcher_.ShadowRepository.CreateFile(System.IO.Path.GetFileName(data.FilePath));
                            tracer_.Debug("Going to shadow data in memory with name: " + fileName);
                        }

                        shadowRepositoryFile[1u] = data.Id;

                        FileUtils.Copy(data.GetBytes(), shadowRepositoryFile);

                        if (data.FilePath == null)
                            tracer_.Debug("Shadowed the data in memory successfully");
                        else
                            tracer_.Debug("Shadowed the data in memory successfully, with name:" + fileName);

                        shadowedFilePathList.Add(new RawBytes(shadowRepositoryFile.Path, rawBytesRepository_));
                    }
                    catch (OverflowException ex)
                    {
                        SendRepositoryFullEvent_(ex);
                        return null;
                    }
                    catch (Exception ex)
                    {
                        tracer_.Error(ex, "Failed to shadow data in memory!");
                        errorMessage.AppendLine("Failed to shadow in-memory data, error: " + ex.Message);
                        shadowError = true;
                    }
                }
            }

            // One event covers every failed item, even when several failed.
            if (shadowError)
                SendShadowErrorEvent_(errorMessage.ToString());

            return shadowedFilePathList;
        }

        private void SendRepositoryFullEvent_(OverflowException ex)
        {
            Event eventToDispatch = new Event(Event.Ids.ClientDiskSizeExceeded, Event.Scopes.FileShadowing);
            eventToDispatch[Event.Attributes.Details] = ex.Message;
            eventDispatcher_.Dispatch(eventToDispatch);
        }

        private void SendShadowErrorEvent_(string message)
        {
            Event eventToDispatch = new Event(Event.Ids.ClientDataShadowError, Event.Scopes.FileShadowing);
            eventToDispatch[Event.Attributes.Details] = message;
            eventDispatcher_.Dispatch(eventToDispatch);
        }

        protected override void Dispatch_(Event eve, string userName, EventActions action)
        {
            // shadowList_ may be null here, in which case the event goes out without shadow data.
            eventDispatcher_.Dispatch(eve, shadowList_, action, userName);
        }
    }
}
