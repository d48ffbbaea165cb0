/*
 * Prepares an incident's items for inspection. ExtractIncidentData walks the incident's items and
 * skips null data, folders and paths that CheckIfTemporayFile rejects. It stamps each remaining
 * item's context from the channel and drains a TextExtractor iterator for it. The iterator's first
 * result becomes the item's own RawInfo, and later results become new items appended to the
 * incident. It fills ListRawInfo and Iterators, merges every produced context into the root
 * context it returns, and throws TextExtractionAbortedException when total text exceeds
 * maxTextSizeBytes. ExtractText is a later pass over ListRawInfo that extracts text for entries
 * with bytes but no text, then repeats the size check.
 */
using System;
using System.Collections.Generic;
using Caltavex.Common;
using Caltavex.Common.DataInspector;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Trace;


namespace Caltavex
{
    public class TextAndContextParser
    {


        /// <summary>
        /// Returns true if the file is a temporary file, a system installation file
        /// or another special system file that should not be inspected.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool CheckIfTemporayFile(string str, Tracer tracer)
        {
            // Every rule below is checked with no early return, so one path can log several
            // matches. A null path returns false.
            bool res = false;
            if (str == null)
            {
                return res;
            }
            // Upper-casing makes every test case-insensitive. The tests use backslashes only, so
            // paths written with forward slashes do not match the folder rules.
            str = str.ToUpper();
            tracer.Debug("CheckIfTemporayFile:testing:{0}", str);
            
            // local google (chrome is not there)
            if ((str.Contains("APPDATA\\LOCAL\\GOOGLE")) && !(str.Contains("LOCAL\\GOOGLE\\CHROME")))
            {
                tracer.Info("CheckIfTemporayFile: found APPDATA LOCAL GOOGLE & not CHROME");
                res = true;
            }
            if (str.Contains("APPDATA\\LOCAL\\MICROSOFT"))
            {
                tracer.Info("CheckIfTemporayFile: found APPDATA LOCAL MICROSOFT");
                res = true;
            }

            if (str.Contains("APPDATA\\ROAMING\\MICROSOFT"))
            {
                tracer.Info("CheckIfTemporayFile: found APPDATA ROAMING MICROSOFT");
                res=true;
            }

            if (str.Contains("APPDATA\\LOCAL\\MICROSOFT\\WINDOWS\\CACHES"))
            {
                tracer.Info("CheckIfTemporayFile: foundA APPDATA LOCAL MICROSOFT WINDOWS CACHES");
                res = true;
            }

            //  bios installations
            if (str.Contains("GOOGLE\\CHROME\\APPLICATION"))
            {
                tracer.Info("CheckIfTemporayFile: found GOOGLE CHROME APPLICATION");
                res = true;
            }

            if (str.Contains("WINDOWS\\REGISTRATION"))
            {
                tracer.Info("CheckIfTemporayFile: found WINDOWS REGISTRATION");
                
                res = true;
            }
            if (str.Contains("SORTING\\SORTDEFAULT.NLS"))
            {
                tracer.Info("CheckIfTemporayFile: found SORTING SORTDEFAULT.NLS");
                res = true;
            }

            //  another installation
            if (str.Contains("WINDOWS\\FONTS"))
            {
                tracer.Info("CheckIfTemporayFile: found WINDOWS FONT");
                res = true;
            }

            // Both conditions are required, so a .CAT file outside such a path is kept unless the
            // CATROOT rule below matches.
            if (str.EndsWith(".CAT") && str.Contains("MICROSOFT-WINDOWS"))
            {
                tracer.Info("CheckIfTemporayFile: found .CAT  and MICROSOFT-WINDOWS");
                res = true;
            }
            if (str.EndsWith(".CAT") && str.Contains("CATROOT"))
            {
                tracer.Info("CheckIfTemporayFile: found .CAT  and CatRoot");
                res = true;
            }
             
            
            if (str.EndsWith(".XLSB"))
            {
                tracer.Info("CheckIfTemporayFile: found .xlsb at end");
                res = true;
            }
           
            // Extension checks apply to any folder. For example, "C:\data\lib.dll" returns true
            // even though no folder rule matched.
            if (str.EndsWith(".DLL"))
            {
                tracer.Info("CheckIfTemporayFile: found .dll at end");
                res = true;
            }

            if (str.EndsWith(".BIN"))
            {
                tracer.Info("CheckIfTemporayFile: found .bin at end");
                res = true;
            }


            if (str.EndsWith(".EXE"))
            {
                tracer.Info("CheckIfTemporayFile: found .exe at end");
                res = true;

            }
            
            if (str.EndsWith(".SYS"))
            {
                tracer.Info("CheckIfTemporayFile: found .sys at end");
                res = true;
            }

            if (str.EndsWith(".JS"))
            {
                tracer.Info("CheckIfTemporayFile: found .js at end");
                res = true;
            }
            if (str.EndsWith(".JSON"))
            {
                tracer.Info("CheckIfTemporayFile: found .json at end");
                res = true;
            }
            if (str.EndsWith(".LNK"))
            {
                tracer.Info("CheckIfTemporayFile: found .lnk at end");
                res = true;
            }
            // The leading backslash limits this rule to a file named exactly INDEX with no
            // extension, so "MYINDEX" does not match.
            if (str.EndsWith("\\INDEX"))
            {
                tracer.Info("CheckIfTemporayFile: found INDEX at end");
                res = true;
            }
            if (str.EndsWith("\\HOSTS"))
            {
                tracer.Info("CheckIfTemporayFile: found hosts at end");
                res = true;
            }
            return res;
        }
        public static Context ExtractIncidentData(AgentIncidentInfo incidentInfo, TextExtractor textExtractor, ProcessedInspectionData inspectionData, int maxTextSizeBytes, bool filterText, Tracer tracer)
        {
            // The ListRawInfo and Iterators lists are replaced on every call, so results from an
            // earlier call are discarded.
            incidentInfo.ListRawInfo = new List<RawInfo>();
            Context rootCtx = new IncidentContext();
            List<ItemData> data = incidentInfo.Incident;
            // The first item's context is read before the try block, so an incident with no items
            // throws here instead of being logged.
            Context channelCtx = data[0].Context;
            incidentInfo.Iterators = new List<DataIterator>();

            int successCtr = 0;
            int failedCtr = 0;
            try
            {
                // The root context is seeded from the first item's context and later passed as the
                // channel context for every item.
                rootCtx.MergeInfo(channelCtx, false);
                List<ItemData> newItems = new List<ItemData>();
                // Each item has its own try block, so one failing item is logged and the loop
                // moves on to the next.
                foreach (ItemData item in data)
                {
                    try
                    {
                        ItemData currItemData = item;
                        // Null data and folder items are skipped without counting as success or
                        // failure.
                        if (currItemData.Data == null || currItemData.IsFolderItem())
                            continue;

                        UpdateContextFromChannelContext_(currItemData.Context, rootCtx, incidentInfo.Channel, inspectionData);

                        tracer.Info("ExctractIncidentData: calling CreateIterato.Curitem.filepath={0}", currItemData.Data.FilePath);
                        // Temporary and system files are skipped before any iterator is created,
                        // so they add nothing to ListRawInfo or the counters.
                        bool tempfile = CheckIfTemporayFile(currItemData.Data.FilePath, tracer);
                        if (tempfile)
                        {
                            tracer.Info("exctractIncidentDataCreateIterator: NOT PROCESSING tempfile={0} file name: {1} ", tempfile,
                            currItemData.Data.FilePath); 
                            continue;
                        }

                        tracer.Info("ExctractIncidentData: before calling CreateIterato.Curitem and CreateIterator");
                        DataIterator currDataIterator = textExtractor.CreateIterator(currItemData.Data, currItemData.Context, incidentInfo.IDGenerator);
                        tracer.Info("ExctractIncidentData: after calling CreateIterato.Curitem and CreateIterator");

                        // With no iterator, the item is not added to ListRawInfo. Only its
                        // existing RawInfo context, if any, is merged into the root context.
                        if (currDataIterator == null)
                        {
                            if (string.IsNullOrEmpty(currItemData.Data.FilePath))
                            {
                                tracer.Info("xctractIncidentData:currDataIterator on file name: returns null and filepath is null. should pass (continue)");
                    
                            }
                            else
                            {
                                tracer.Info("xctractIncidentData:currDataIterator on file name: returns null (should pass- continue) and filepath is not={0}", currItemData.Data.FilePath);
                            }
                            if (currItemData.RawInfo.Context != null)
                            {
                                rootCtx.MergeInfo(currItemData.RawInfo.Context, false);
                            }
                            continue;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(currItemData.Data.FilePath))
                            {
                                tracer.Info("exctractIncidentData: CreateIterator() is not null. file name: is null");
                    
                            }
                        }
                        incidentInfo.Iterators.Add(currDataIterator);
                        bool updateRawInfoFromFIrstItem = false;
                        ExtractionResult extractResult;
                        // The loop runs until ReachedEnd or ReachedEndWithErrors. It also stops
                        // early on Failed or FailedToExtractBinary when the iterator has no
                        // current info. The same failures with current info keep looping.
                        do
                        {
                            int x, y;
                            extractResult = currDataIterator.ExtractNext(out x, out y);


                            // failedCtr counts extraction steps, not items. UnknownFormat and
                            // ReachedEndWithErrors each add one, and the loop continues after
                            // them.
                            if (extractResult != ExtractionResult.ReachedEnd &&
                                extractResult != ExtractionResult.Succeeded)
                            {
                                failedCtr++;
                                tracer.Info("ExtractIncidentData:failed:,numberoffails={0}",
                                            failedCtr.ToString());
                                string itemDataPath = "Item data is a memory object";
                                if (currItemData.Data != null)
                                {
                                    if (!String.IsNullOrEmpty(currItemData.Data.FilePath))
                                    {
                                        itemDataPath = " Item data is " + currItemData.Data.FilePath;
                                    }
                                    else
                                    {
                                        tracer.Info("ExtractIncidentData:second inside do:filepath is null. extractResult={0}.currDataIterator.CurrentInfo={1},should pass (continue)", extractResult, currDataIterator.CurrentInfo);
                                    }
                                }
                                else
                                    tracer.Info("ExctractIncidentData::(memory object)currItemData.Data is null.  cannot happen");
                                if (extractResult == ExtractionResult.Failed && currDataIterator.CurrentInfo==null)

                                {
                                    tracer.Error("ExtractIncidentData:Failed to extract from item {0},itemDataPath {1}",
                                        currDataIterator.CurrentInfo, itemDataPath);
                                    break;
                                }
                                 if (extractResult == ExtractionResult.FailedToExtractBinary && currDataIterator.CurrentInfo==null)
                                {
                                    tracer.Error("ExtractIncidentData:Failed to extract from item {0},itemDataPath {1}",
                                        currDataIterator.CurrentInfo, itemDataPath);
                                    break;
                                }
                              
                                if (extractResult == ExtractionResult.ReachedEndWithErrors)
                                {
                                    tracer.Warning("[{0}] : ExtractIncidentData:Reached extraction end with error from item data {1}", incidentInfo.JobCounter, itemDataPath);
                                }
                            }
                            else
                            {
                                if (extractResult == ExtractionResult.Succeeded)
                                {
                                    successCtr++;
                                    // Text is pulled into the current info only for successful
                                    // steps, and only when the caller asked for filtered text.
                                    if (filterText)
                                    {
                                        tracer.Info("ExctractIncidentData: calling Extractingtext from data item: {0}", x);
                                        currDataIterator.ExtractText();
                                    }
                                }
                            }
                            if (currDataIterator.CurrentInfo == null)
                            {
                                tracer.Info("ExctractIncidentData:currDataIterator.CurrentInf  = null.  continue  ");
                            }
                            else
                            {
                                // The first produced info is folded into the original item: its
                                // context, and its text bytes when non-empty. Later infos become
                                // new items. For example, an archive with three entries updates
                                // the original item once and adds two new items carrying their x
                                // and y values.
                                if (!updateRawInfoFromFIrstItem)
                                {
                                    currItemData.RawInfo.Context = currDataIterator.CurrentInfo.Context;
                                    if (currDataIterator.CurrentInfo.TextBytesList != null &&
                                        currDataIterator.CurrentInfo.TextBytesList.Count > 0)
                                        currItemData.RawInfo.TextBytesList = currDataIterator.CurrentInfo.TextBytesList;
                                    incidentInfo.ListRawInfo.Add(currItemData.RawInfo);
                                    updateRawInfoFromFIrstItem = true;
                                }
                                else
                                {
                                    incidentInfo.ListRawInfo.Add(currDataIterator.CurrentInfo);
                                    // currItemData now points at the new item, so the
                                    // UnknownFormat tag below goes on the item this step produced.
                                    currItemData = new ItemData(x, y, currDataIterator.CurrentInfo);
                                    newItems.Add(currItemData);
                                }
                                if (extractResult == ExtractionResult.UnknownFormat)
                                {
                                    // An unrecognised format is tagged as ASCII text on the item's
                                    // context.
                                    currItemData.Context.AddInfo("DataFormat", FileFormats.ASCII_Text_Fmt.ToString(), true);
                                }
                                if (currDataIterator.CurrentInfo.Context != null)
                                {
                                    rootCtx.MergeInfo(currDataIterator.CurrentInfo.Context, false);
                                }
                             
                            }
                        } while (extractResult != ExtractionResult.ReachedEnd && extractResult != ExtractionResult.ReachedEndWithErrors);
                       
                        currDataIterator.Close();
                    }
                    catch (Exception ex)
                    {
                        tracer.Error(ex, "ExtractIncidentData:failed on extraction of item during incident loop.");
                    }
                }
                // New items are appended only after the loop because data is the same list as
                // incidentInfo.Incident. Adding to it during the foreach would make the enumerator
                // throw.
                if (newItems.Count > 0)
                {
                    incidentInfo.Incident.AddRange(newItems);
                }

                if (failedCtr == 0)
                {
                    tracer.Info("DataInspector [{0}]:ExtractIncidentData: parsing results: successfully parsed {1} data items",
                                incidentInfo.JobCounter, successCtr);
                }
                else
                {
                    tracer.Info("DataInspector [{0}]: ExtractIncidentData:parsing results: failed parsing {1} out of {2} data items",
                                incidentInfo.JobCounter, failedCtr, failedCtr + successCtr);
                }
            }
            catch (Exception ex)
            {
                // A general failure is logged rather than rethrown, so the size check below still
                // runs on whatever was extracted.
                tracer.Error(ex, "YM:ExtractIncidentData:Data Parsing failed.");
            }
            // The size check sums every item, including the newly appended ones, and uses a strict
            // comparison. For example, with a limit of 1000, items of 600 and 500 total 1100 and
            // throw, while a total of exactly 1000 passes.
            if (IsTextLengthExceedMaximum_(data, maxTextSizeBytes))
            {
                throw new TextExtractionAbortedException(string.Format("overall size of inspected text is larger than threshold ({0} bytes)", maxTextSizeBytes));
            }

            return rootCtx;
        }


        public static void ExtractText(AgentIncidentInfo incidentInfo, TextExtractor textExtractor, int maxTextSizeBytes, Tracer tracer)
        {
            foreach (RawInfo currRI in incidentInfo.ListRawInfo)
            {
                // Only entries that hold bytes but no text yet are extracted. Entries that already
                // have text are left untouched.
                if ((currRI != null) && (currRI.Bytes != null) && (!currRI.HasText))
                {
                    try
                    {
                        textExtractor.ExtractInfoText(currRI, incidentInfo.IDGenerator);
                    }
                    catch (TextExtractionFailedException ex)
                    {
                        tracer.Error(ex);
                    }
                    // If extraction left no text bytes, the entry gets empty text, so it still
                    // counts toward the total below as a text item.
                    if (currRI.TextBytesList == null)
                    {
                        currRI.SetText(string.Empty);
                        tracer.Error("Failed [{0}]: Can't extract text from item data", incidentInfo.JobCounter);
                    }
                }
            }
            // The total is accumulated as a long so many large entries cannot overflow before the
            // comparison with the int limit.
            long textLengthCtr = 0;
            foreach (RawInfo currRI in incidentInfo.ListRawInfo)
            {
                textLengthCtr += currRI.GetTotalTextLength();
            }
            if (textLengthCtr > maxTextSizeBytes)
            {
                throw new TextExtractionAbortedException(
                    string.Format("overall size of inspected text is larger than threshold ({0} bytes)", maxTextSizeBytes));
            }
        }

        /// <summary>
        /// Sums each item's RawInfo text length and reports true only when the sum is strictly
        /// greater than limit.
        /// </summary>
        private static bool IsTextLengthExceedMaximum_(IEnumerable<ItemData> itemsList, int limit)
        {
            long currTextLen = 0;
            foreach (ItemData currItem in itemsList)
            {
                currTextLen += currItem.RawInfo.GetTotalTextLength();
            }
            return (currTextLen > limit);
        }

        /// <summary>
        /// Copies InspectionPriority from the channel context, or uses the agent standard priority
        /// when the channel has none. It also records FilePropertiesRequired as the text "True" or
        /// "False", depending on the channel and the item's ApplicationGroupId values. A null
        /// context or channel context leaves the item unchanged.
        /// </summary>
        private static void UpdateContextFromChannelContext_(Context context, Context channelContext, Channels channel, ProcessedInspectionData inspectionData)
        {
            if (context == null || channelContext == null)
                return;
            if (channelContext.Contains("InspectionPriority"))
            {
                // Only the first value stored under InspectionPriority is copied.
                context.AddInfo("InspectionPriority", channelContext["InspectionPriority"][0], true);
            }
            else
            {
                context.AddInfo("InspectionPriority", SchedulerPriority.AgentStandard.ToString(), true);
            }
            string[] appGroupId = context["ApplicationGroupId"];
            context.AddInfo("FilePropertiesRequired", (inspectionData.ChannelRequiresFilePropertiesExtraction(channel, appGroupId)).ToString(), true);
        }
        
    }
}
