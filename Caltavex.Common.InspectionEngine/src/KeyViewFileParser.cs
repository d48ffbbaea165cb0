/*
 * Parses a document and every file nested inside it, depth-first, yielding one item per file
 * through a filter library. StartParse_ opens the root document and pushes it on a stack. Each
 * InternalMoveNext_ pops one node, loads its file, and builds its context with location, size,
 * format and document properties. When extraction is required, it writes the node's sub files to
 * the temp folder and pushes them as new nodes. The shared filter_ and currentFile_ describe the
 * node popped last, so InternalGetContext_ and InternalGetText_ must be used before the next
 * MoveNext. Text comes from a separate short-lived filter writing to a temp file, and locked
 * containers are retried with passwords obtained through ParserHelper.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Lorrono.API.Filter;
using Lorrono.API;
using Caltavex.Utils;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.Wrappers;

namespace Caltavex
{
    [Serializable]
    public class KeyViewFileParser : BaseDataParser
    {

        #region Constants

        /// <summary>
        /// Keys the host supplies in the InternalInit_ arguments. KeyViewLibraryPath names the
        /// directory that every filter created here loads its libraries from.
        /// </summary>
        public static class InitArgs
        {
            public const string KeyViewLibraryPath = "KeyViewLibraryPath";
        }


        public const string PARSER_NAME = "KeyViewFileParser";
        /// <summary>
        /// Charset name given to the filters used for detection and container extraction. Text
        /// filtering picks its own charset in GetFilterAndEncoding_.
        /// </summary>
        private const string FILTER_DEFAULT_ENCODING = "KVCS_UNKNOWN";
        private const uint FILTER_FLAGS = 0x8B952000;

        // keyview returns contained files with a ROOT/ prefix.
        private const string ROOT_PREFIX = "root/";

        /// <summary>
        /// Both codes are matched as substrings of filter exception messages, not by exception
        /// type.
        /// </summary>
        private const string PASSWORD_PROTECTED_ERROR = "KVERR_PasswordProtected";
        private const string NO_READER_ERROR = "KVERR_NoReader";

        // the threshold for detecting hebrew may act on the keyviwe_lib.3.7.0.1 
        // this is for PDF docs. 
        private static readonly char UNICODE_HEBREW_FIRST_CHAR = System.Convert.ToChar(0x5d0);
        private static readonly char UNICODE_HEBREW_LAST_CHAR = System.Convert.ToChar(0x5e9);
        /// <summary>
        /// Minimum word length, in characters, for the Hebrew check that triggers a second PDF text
        /// pass in InternalGetText_.
        /// </summary>
        private const int HEBREW_MIN_WORD_LENGTH = 3;

        #endregion // Constants

        #region Types

        /// <summary>
        /// One pending file on fileTree_. The root has ParentId -1, an empty Path and its own
        /// context. A child has the extracted temp path and its container's context as
        /// ParentContext, which is cloned when the node is popped. SelfId is the document index for
        /// the root and the entry index for a child.
        /// </summary>
        private class FileTreeNode
        {
            private readonly int parentId_;
            private readonly int selfId_;
            private readonly Context parentContext_;
            private readonly Context currentContext_;
            private readonly string selfPath_;
            private readonly string fileName_;
            /// <summary>
            /// Set only on the root when the filter reported no reader for it, so no children are
            /// looked for.
            /// </summary>
            private bool noReader_;

            public FileTreeNode(int parentId, int selfId, Context currentCtx, Context parentContext, string path, string name)
            {
                parentId_ = parentId;
                selfId_ = selfId;
                parentContext_ = parentContext;

                selfPath_ = path;
                fileName_ = name;
                currentContext_ = currentCtx;
                noReader_ = false;
            }

            public bool NoReader
            {
                get { return noReader_; }
                set { noReader_ = value; }
            }

            public string FileName
            {
                get { return fileName_; }
            }

            public string Path
            {
                get { return selfPath_; }
            }

            public int ParentId
            {
                get { return parentId_; }
            }

            public int SelfId
            {
                get { return selfId_; }
            }

            public Context ParentContext
            {
                get { return parentContext_; }
            }

            public Context CurrentContext
            {
                get { return currentContext_; }
            }
        }

        /// <summary>
        /// State of the file returned by the latest MoveNext: its bytes, context, detected format
        /// and any credentials needed to reopen it as a container.
        /// </summary>
        private class FileDataBag
        {
            public RawBytes Data;
            public Context Context;
            public FileFormats FileFormat;
            /// <summary>
            /// Filled only after a password was obtained, and read by ExtractSubsFile_ when it
            /// reopens the document.
            /// </summary>
            public IDictionary<DataInfo, string> DataInfoTable;

            /// <summary>
            /// Closes the data stream and ignores any error, so switching nodes or disposing the
            /// parser never fails here.
            /// </summary>
            internal void Dispose()
            {
                if (Data != null)
                {
                    try
                    {
                        Data.CloseStream();
                    }
                    catch { }
                }
            }
        }


        /// <summary>
        /// Raised by ExtractSubsFile_ when one entry needs a password. SubFileIndex tells
        /// InternalMoveNext_ where to resume once a password is known.
        /// </summary>
        [Serializable]
        public class FilterPasswordProtectedException : FilterException
        {
            private int subFileIndex_;

            public FilterPasswordProtectedException(int subFileIndex)
            {
                subFileIndex_ = subFileIndex;
            }

            public int SubFileIndex
            {
                get { return subFileIndex_; }
                set { subFileIndex_ = value; }
            }
        }


        /// <summary>
        /// Decides from a file's format whether its sub files should be extracted.
        /// </summary>
        public delegate bool ExtractionRequiredCallback(FileFormats fileFormat);


        #endregion // Types

        #region Members

        /// <summary>
        /// Tried in order when the format reported by the filter does not parse to FileFormats.
        /// </summary>
        private List<IFileFormatDetector> customFormatDetectors_;
        private Filter filter_;
        /// <summary>
        /// Files waiting to be returned. The node pushed last is popped first, so sub files are
        /// visited depth-first, starting with the last sibling extracted.
        /// </summary>
        private Stack<FileTreeNode> fileTree_;
        private string filterLibDirectory_;
        /// <summary>
        /// Replaced for every child node and shared by the context, text and extraction code.
        /// </summary>
        private FileDataBag currentFile_;

        /// <summary>
        /// Null means the sub files of every format are extracted.
        /// </summary>
        private ExtractionRequiredCallback extractionRequiredCallback_;

        #endregion // Members


        #region C'tor

        public KeyViewFileParser()
            : base(PARSER_NAME)
        {
            Init_(null);
        }

        public KeyViewFileParser(ExtractionRequiredCallback getChildExtractionCallback)
            : base(PARSER_NAME)
        {
            Init_(getChildExtractionCallback);
        }

        /// <summary>
        /// Passes the sponsor to the base class and otherwise matches the callback overload.
        /// </summary>
        public KeyViewFileParser(ExtractionRequiredCallback getChildExtractionCallback,
                System.Runtime.Remoting.Lifetime.ISponsor sponsor)
            : base(PARSER_NAME, sponsor)
        {
            Init_(getChildExtractionCallback);
        }

        #endregion // C'tor

        #region Overrides Of BaseDataParser

        // MoveNext
        protected override ExtractionResult InternalMoveNext_(ref RawBytes bytes, out string avilableText, bool extractAll)
        {
            avilableText = null;

            // did we finish the file tree?
            if (fileTree_.Count == 0)
            {
                // The stack empties once the root and all extracted descendants have been
                // returned.
                return ExtractionResult.ReachedEnd;
            }

            FileTreeNode fileNode = fileTree_.Pop();

            try
            {
                // Only the root node has an empty path; it keeps the bytes given by the caller.
                // Each child is loaded from the temp file it was extracted to.
                if (!fileNode.Path.Equals(String.Empty))
                {
                    // extract the sub file into the bytes
                    // the 'true' is for CrashOnFailure
                    bytes = CreateRawBytes_(fileNode.Path, false, true);
                }

                Context ctx;
                // The root uses the base context as is. A child gets a clone of its container's
                // context with a fresh id, and IsContainer is reset because the container's own
                // value was true.
                if (fileNode.ParentContext == null)
                {
                    ctx = fileNode.CurrentContext;
                }
                else
                {
                    ctx = fileNode.ParentContext.Clone(idGenerator_);
                    ctx.AddInfo("IsContainer", Boolean.FalseString, true);
                }

                // Only children start a new bag. The root keeps the bag made in StartParse_, whose
                // filter input is already set.
                if (fileNode.ParentId >= 0)
                {
                    #region Init file context

                    if (currentFile_ != null)
                    {
                        currentFile_.Dispose();
                    }

                    // A child inherits its container's DataLocation through the clone, so
                    // locations nest. A container at C:\in\a.zip and a child named doc.txt give
                    // C:\in\a.zip/doc.txt.
                    if (ctx.Contains("DataLocation"))
                    {
                        // container
                        string path = ctx.GetSingleValue("DataLocation");
                        ctx.AddInfo("DataLocation", path + "/" + fileNode.FileName, true);
                    }
                    else
                    {
                        // root
                        ctx.AddInfo("DataLocation", fileNode.Path, true);
                    }

                    // Points the shared filter at the extracted file. Format detection, summary
                    // info and any reopen in ExtractSubsFile_ then act on the child rather than
                    // its container.
                    filter_.SetInputSource(fileNode.Path);


                    currentFile_ = new FileDataBag();
                    currentFile_.Data = bytes;
                    #endregion
                }

                if (ctx.Contains("DataLocation"))
                {
                    // The name is the last segment of DataLocation, so the nested example above
                    // yields doc.txt.
                    ctx.AddInfo("FileName", Path.GetFileName(ctx["DataLocation"][0]), true);
                }
                // DataSize and FileSize both start as the byte length. A FileSize document
                // property found later replaces FileSize through AddHintToContext_.
                ctx.AddInfo("DataSize", currentFile_.Data.Length.ToString(), true);
                ctx.AddInfo("FileSize", currentFile_.Data.Length.ToString(), true);
                tracer_.Info("InternalMoveNext(keyview):adding to context:size={0}", currentFile_.Data.Length.ToString());

                currentFile_.Context = ctx;

                FileFormats fileFormat = FileFormats.Unknown_Fmt;
                // Items already marked as textual skip detection: their format stays Unknown_Fmt
                // and no DataFormat is added.
                if (!ctx.Contains("TextualDataItem") || (ctx["TextualDataItem"][0] != Boolean.TrueString))
                {
                    string fileFormatString = filter_.GetDocFormatInfo().DocumentFormat;

                    // An empty format string returns UnknownFormat before any extraction. The
                    // finally block still closes the document and the stream.
                    if (string.IsNullOrEmpty(fileFormatString))
                    {
                        return ExtractionResult.UnknownFormat;
                    }

                    // If the filter's name does not map to FileFormats, the custom detectors get a
                    // chance on the raw bytes.
                    fileFormat = ParseFormat_(fileFormatString);
                    if (fileFormat == FileFormats.Unknown_Fmt)
                    {
                        fileFormat = GetCustomFormat_(currentFile_.Data, ctx);
                    }
                    currentFile_.FileFormat = fileFormat;
                    ctx.AddInfo("DataFormat", fileFormat.ToString(), true);
                }

                // Extraction runs when the caller asks for everything or the callback accepts this
                // format. Otherwise the file is reported as not being a container.
                bool extractionRequired = IsExtractionRequired_(fileFormat);
                if (extractAll || extractionRequired)
                {
                    // try to extract childrarn
                    if (!fileNode.NoReader)
                    {
                        try
                        {
                            // Extraction starts at entry 0, and children are pushed onto fileTree_
                            // as they are written.
                            ExtractSubsFile_(ctx, fileNode, 0);
                        }
                        catch (FilterPasswordProtectedException e)
                        {
                            // The exception holds the index of the locked entry, and the entries
                            // before it are already on the stack. Resuming at that index avoids
                            // pushing them twice: a lock on entry 3 keeps entries 0 to 2 and
                            // retries from 3.
                            try
                            {
                                // check if password is known
                                string password = GetPasswordForFile_(ctx);
                                if (password != null)
                                {
                                    // The table is created anew, so only the latest password is
                                    // offered when ExtractSubsFile_ reopens the document.
                                    currentFile_.DataInfoTable = new Dictionary<DataInfo, string>();
                                    currentFile_.DataInfoTable.Add(DataInfo.Password, password);
                                    ExtractSubsFile_(ctx, fileNode, e.SubFileIndex);
                                }
                                else
                                {
                                    ctx.AddInfo("IsContainer", Boolean.FalseString, true);
                                    tracer_.Error("Failed to retrieve password for container");
                                }
                            }
                            catch (Exception ex)
                            {
                                // If the retry hits the password code again, for instance because
                                // another entry has a different password, one more password is
                                // requested and the same index is retried. Errors from that last
                                // retry reach the outer catch and fail the item.
                                if (ex.Message.IndexOf(PASSWORD_PROTECTED_ERROR) > -1)
                                {
                                    // which password is needed this time (maybe file is multi password protected) & try
                                    string password = GetPasswordForFile_(ctx);
                                    if (password != null)
                                    {
                                        currentFile_.DataInfoTable = new Dictionary<DataInfo, string>();
                                        currentFile_.DataInfoTable.Add(DataInfo.Password, password);
                                        ExtractSubsFile_(ctx, fileNode, e.SubFileIndex);
                                    }
                                    else
                                    {
                                        ctx.AddInfo("IsContainer", Boolean.FalseString, true);
                                        tracer_.Error("Failed to retrieve password for container");
                                    }
                                }
                                else
                                {
                                    // Any other failure while getting a password or retrying ends
                                    // this item as Failed.
                                    tracer_.Error(ex, "Failed to retrieve password for container");
                                    ctx.AddInfo("IsContainer", Boolean.FalseString, true);
                                    return ExtractionResult.Failed;
                                }
                            }
                        }
                        catch (FilterException e)
                        {
                            // A missing reader is expected for files that are not containers and
                            // is not logged. In every case the file is treated as a leaf.
                            if (!e.Message.Contains(NO_READER_ERROR))
                            {
                                tracer_.Error("ExtractOpenDocument failed, error {0}", e);
                            }
                            ctx.AddInfo("IsContainer", Boolean.FalseString, true);
                        }
                        catch (Exception e)
                        {
                            // Other failures are traced only at debug level, and the file is still
                            // returned as a leaf.
                            tracer_.Debug(e, "Failed to retrieve extracted data from file");
                            ctx.AddInfo("IsContainer", Boolean.FalseString, true);
                        }
                    }
                    else
                    {
                        // A root that had no reader in StartParse_ is never opened for sub files.
                        ctx.AddInfo("IsContainer", Boolean.FalseString, true);
                    }
                }
                else
                {
                    ctx.AddInfo("IsContainer", Boolean.FalseString, true);
                }

                // fail or not,
                if (fileNode != null)
                {
                    // free the current file
                    try
                    {
                        // Releases the document handle for this node's index; failures are only
                        // logged.
                        filter_.ExtractCloseDocument((uint)fileNode.SelfId);
                    }
                    catch (Exception e)
                    {
                        tracer_.Error(e, "Failed to call filter ExtractCloseDocument");
                    }
                }
                #region release temporary data
                try
                {
                    currentFile_.Data.CloseStream();
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Failed to close raw bytes stream");
                }
                #endregion

                #region add document properties to the context
                // Properties reported by the filter become context hints. When it reports none and
                // the data is backed by a file, metadata is read from that file instead.
                var summaryInfo = filter_.GetSummaryInfo();
                if (summaryInfo != null)
                {
                    foreach (Lorrono.API.Filter.SummaryInfoElement summaryInfoElement in summaryInfo)
                    {
                        // Elements with a null or empty name or value are skipped.
                        if (summaryInfoElement.ElementName != null
                            && summaryInfoElement.Data != null
                            && summaryInfoElement.ElementName.Length > 0
                            && summaryInfoElement.Data.Length > 0)
                        {
                            AddHintToContext_(summaryInfoElement.ElementName, summaryInfoElement.Data, ctx);
                        }
                    }
                }
                else
                {
                    if (null != currentFile_.Data.FilePath)
                    {
                        DocumentPropertiesExtractor.GetFileMetadata(tracer_, currentFile_.Data.FilePath, ctx);
                    }
                }
                #endregion
                
                return ExtractionResult.Succeeded;
            }
            catch (Exception fe)
            {
                // Any unexpected error, including one from the password retries, makes this item
                // Failed. The next call continues with the rest of the stack.
                tracer_.Error(fe);
                return ExtractionResult.Failed;
            }
            finally
            {
                try
                {
                    if (fileNode != null)
                    {
                        filter_.ExtractCloseDocument((uint)fileNode.SelfId);
                    }
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Failed to call filter ExtractCloseDocument");
                }
                #region release temporary data
                try
                {
                    currentFile_.Data.CloseStream();
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Failed to close raw bytes stream");
                }
                #endregion
            }
        }

        // GetContext
        protected override Context InternalGetContext_()
        {
            // Holds the base context right after StartParse_, then the context of the file from
            // the latest MoveNext.
            return currentFile_.Context;
        }

        // Dispose
        protected override void InternalDispose_(bool dispose)
        {
            // Nodes still on the stack were never popped, so their handles are closed before the
            // filter shuts down. Nulling the fields makes a repeated call skip this block.
            if (filter_ != null)
            {
                if (fileTree_ != null)
                {
                    foreach (FileTreeNode node in fileTree_)
                    {
                        try
                        {
                            filter_.ExtractCloseDocument((uint)node.SelfId);
                        }
                        catch { }
                    }
                }

                filter_.ShutdownFilter();
                fileTree_ = null;
                filter_ = null;
            }
            // The current data stream is closed only on an explicit dispose.
            if (dispose)
            {
                if (currentFile_ != null)
                {
                currentFile_.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns textual representation of the file
        /// </summary>
        /// <returns></returns>
        protected override RawBytes InternalGetText_()
        {
            // Without data there is nothing to filter. A filter that cannot handle the data also
            // returns null, after the temporary filter is shut down in finally.
            if (currentFile_.Data == null)
            {
                return null;
            }

            Filter tempFilter = null;
            RawBytes rawBytes;
            string textFilePath = null;

            try
            {
                Encoding encoding;
                // A new filter per call leaves the shared filter_ and its open documents
                // untouched.
                tempFilter = GetFilterAndEncoding_(out encoding);

                tempFilter.FilterDirectory = filterLibDirectory_;
                KeyViewFilterUtils.SetFilterInputSource(tempFilter, currentFile_.Data);

                // read content from file
                if (!tempFilter.CanFilter())
                {
                    return null;
                }

                // create unique file name in tempFilesFolder
                do
                {
                    // A new GUID name is drawn until one is unused. FileMode.CreateNew below
                    // throws rather than overwrite if a file appears in between.
                    textFilePath = Path.Combine(TempFilesFolder, Guid.NewGuid().ToString());
                } while (File.Exists(textFilePath));

                // create text file
                using (FileStream textStream = new FileStream(textFilePath, FileMode.CreateNew))
                {
                    if (currentFile_.Data.FilePath != null)
                    {
                        tracer_.Info("InternalGetText(keyview):going to filter text from:{0},textFilePath={1} ", currentFile_.Data.FilePath, textFilePath);
                    }
                    // The text is written straight into textFilePath; the stream opened above only
                    // creates the file.
                    KeyViewFilterUtils.DoFilter(tempFilter, currentFile_.Data, textFilePath);
                }

                // Workaround the keyview bug while filtering PDF files that contain Hebrew Unicode chars (they are returned incorrectly when PDFLogicalOrder==1).
                // Reset the Filter in PDFLogicalOrder=2. We do it only if the extracted text contains such Hebrew words.
                if (currentFile_.FileFormat == FileFormats.PDF_Fmt 
                    && TextUtils.ContainsWordsInUnicodeRange(textFilePath, UNICODE_HEBREW_FIRST_CHAR, UNICODE_HEBREW_LAST_CHAR, HEBREW_MIN_WORD_LENGTH))
                {
                    // The second pass writes to the same path and replaces the first text. Only
                    // PDFs whose text contains Hebrew words of three letters or more take this
                    // pass.
                    tempFilter.PDFLogicalOrder = (int)PdfLogicalOrderOptions.LogicalOrderExtractText;
                    KeyViewFilterUtils.DoFilter(tempFilter, currentFile_.Data, textFilePath);
                }
                // end PDFLogicalOrder workaround
                
                rawBytes = CreateRawBytes_(textFilePath, false, true);
                // The encoding chosen along with the filter charset travels with the bytes, so the
                // consumer decodes the text file the way it was written.
                rawBytes.Encoding = encoding;
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                // The message carries the full exception text, prefixed with the source path when
                // the data is backed by a file.
                string fileName = e.ToString();
                if (currentFile_.Data.FilePath != null)
                  fileName = "failed to filter file at: " + currentFile_.Data.FilePath + " due to Exception: \n" + fileName;
                // A partly written text file is deleted before the error is rethrown; failures to
                // delete are ignored.
                if (textFilePath != null && File.Exists(textFilePath))
                {
                    tracer_.Warning("Text extraction Failed: deleting temp file {0}.", textFilePath);
                    try { File.Delete(textFilePath); }
                    catch (Exception) { }
                }
                throw new TextExtractionFailedException(fileName);
            }
            finally
            {
                if (tempFilter != null)
                {
                    // Runs on every path, including the early null return.
                    tempFilter.ShutdownFilter();
                }
            }

            return rawBytes;
            
        }

        #endregion // Overrides Of BaseDataParser


        #region Private methods

        
        /// <summary>
        /// Picks the charset the filter writes and the .NET encoding that reads it back. An
        /// explicit CodePage in the context wins: CodePage 1255 gives Encoding.GetEncoding(1255)
        /// and the filter charset mapped from it. Plain text, HTML, XML and PPT 2007 give UTF-8
        /// with an unknown filter charset. Anything else is UCS-2 little endian, read back as
        /// Encoding.Unicode. A non-numeric or unsupported code page throws, and InternalGetText_
        /// reports that as TextExtractionFailedException.
        /// </summary>
        private Filter GetFilterAndEncoding_(out Encoding encoding)
        {
            KeyViewEncodings keyviewEncoding;
            if (currentFile_.Context.Contains("CodePage"))
            {
                int codepage = Convert.ToInt32(currentFile_.Context.GetSingleValue("CodePage"));
                keyviewEncoding = KeyViewFilterUtils.GetEncodingByCodePage(codepage);
                encoding = Encoding.GetEncoding(codepage);
            }
            else if ((currentFile_.FileFormat == FileFormats.ASCII_Text_Fmt) ||
                (currentFile_.FileFormat == FileFormats.HTML_Fmt) ||
                (currentFile_.FileFormat == FileFormats.XML_Fmt) ||
                (currentFile_.FileFormat == FileFormats.MS_PPT_2007_Fmt))
            {
                encoding = Encoding.UTF8;
                keyviewEncoding = KeyViewEncodings.KVCS_UNKNOWN;
            }
            else
            {
                encoding = Encoding.Unicode;
                keyviewEncoding = KeyViewEncodings.KVCS_ISO10646UCS2LSB;
            }

            return new Filter(keyviewEncoding.ToString(), FILTER_FLAGS);

        }

        /// <summary>
        /// Resets the per-parse state: a new bag for the root data, a new shared filter and an
        /// empty stack. Opening the root gives its document index. A missing reader is remembered
        /// on the node, while other open errors are only logged and leave the index at 0. The root
        /// node is then pushed and Succeeded returned; only errors outside the open call give
        /// Failed.
        /// </summary>
        protected override ExtractionResult StartParse_(RawBytes data, Context baseCtx)
        {
            currentFile_ = new FileDataBag();
            currentFile_.Data = data;

            try
            {
                filter_ = new Filter(FILTER_DEFAULT_ENCODING, FILTER_FLAGS);

                filter_.FilterDirectory = filterLibDirectory_;
                KeyViewFilterUtils.SetFilterInputSource(filter_, data);

                fileTree_ = new Stack<FileTreeNode>();

                ExtractOpenDocConfig extractConfig = new ExtractOpenDocConfig();
                extractConfig.UserName = null;
                extractConfig.Password = null;
                extractConfig.UserIDFile = null;
                extractConfig.CreateRootNode = true; // this will allow use to ignore the root file (we want the sub files)
                // Sub files of every container are written under TempFilesFolder.
                extractConfig.ExtractDirectory = TempFilesFolder;

                bool noReader = false;
                int mainFileIndex = 0;
                try
                {
                    mainFileIndex = KeyViewFilterUtils.ExtractOpenDocument(filter_, currentFile_.Data, extractConfig);
                }
                catch (FilterException e)
                {
                    if (e.Message.Contains(NO_READER_ERROR))
                    {
                        noReader = true;
                    }
                    else
                    {
                        tracer_.Error("ExtractOpenDocument failed, error {0}", e);
                    }
                }
                catch (Exception e)
                {
                    tracer_.Error("ExtractOpenDocument failed, error {0}", e);
                }

                FileTreeNode node = new FileTreeNode(-1, mainFileIndex, baseCtx, null, string.Empty, string.Empty);
                node.NoReader = noReader;
                // Gives InternalGetContext_ the base context before the first MoveNext.
                if (currentFile_.Context == null)
                {
                    currentFile_.Context = baseCtx;
                }
                fileTree_.Push(node);
                return ExtractionResult.Succeeded;
            }
            catch (FilterException fe)
            {
                TraceError_(fe, "    failed to complete due to unknown error");
                return ExtractionResult.Failed;
            }
            catch (Exception e)
            {
                TraceError_(e, "StartParse failed to complete due to unknown error");
                return ExtractionResult.Failed;
            }
        }

        /// <summary>
        /// Decides with a throwaway filter. The answer is yes if the filter can handle the data, or
        /// if the reported format parses to FileFormats, or if a custom detector recognises the
        /// bytes; an empty format string means no. Filter errors surface as
        /// TextExtractionFailedException, other errors are rethrown, and the filter is shut down on
        /// every path.
        /// </summary>
        protected override bool CanParse_(RawBytes data, Context ctx)
        {
            Filter tempFilter = null;
            try
            {
                tempFilter = new Filter(FILTER_DEFAULT_ENCODING, FILTER_FLAGS);

                tempFilter.FilterDirectory = filterLibDirectory_;
                KeyViewFilterUtils.SetFilterInputSource(tempFilter, data);
                if (tempFilter.CanFilter())
                {
                    return true;
                }

                string fmtStr = tempFilter.GetDocFormatInfo().DocumentFormat;
                if (string.IsNullOrEmpty(fmtStr))
                {
                    return false;
                }

                FileFormats fileFormat = ParseFormat_(fmtStr);
                if (fileFormat != FileFormats.Unknown_Fmt)
                {
                    return true;
                }
                return (GetCustomFormat_(data, ctx) != FileFormats.Unknown_Fmt);
            }
            catch (FilterException fe)
            {
                TraceError_(fe, "CanParse failed to complete due to unknown error");
                throw new TextExtractionFailedException("CanParse failed to complete due to KeyView Exception: " + fe.Message);
            }
            catch (Exception e)
            {
                TraceError_(e, "CanParse failed to complete due to unknown error");
                throw;
            }
            finally
            {
                if (tempFilter != null)
                {
                    try
                    {
                        tempFilter.ShutdownFilter();
                    }
                    catch (Exception ex)
                    {
                        // A failed shutdown is only a warning and never replaces the result.
                        tracer_.Warning(ex);
                    }
                }
            }
        }


        protected override void InternalInit_(IDictionary<string, string> initArgs)
        {
            // The directory read here is applied to every filter created afterwards in
            // StartParse_, CanParse_ and InternalGetText_.
            filterLibDirectory_ = initArgs[KeyViewFileParser.InitArgs.KeyViewLibraryPath];
        }

        private void Init_(ExtractionRequiredCallback getChildExtractionCallback)
        {
            extractionRequiredCallback_ = getChildExtractionCallback;

            customFormatDetectors_ = new List<IFileFormatDetector>();
            // The single detector registered here is consulted only after the filter's own format
            // name fails to parse.
            customFormatDetectors_.Add(new ScramblsFileDetector());
        }


        /// <summary>
        /// Reopens the current document with any known credentials to get a fresh index. It then
        /// extracts each entry from startIndex onward into the temp folder and pushes it as a child
        /// node. IsContainer follows the entry count and is cleared when every entry scanned is a
        /// folder or external. A password error on an entry stops the loop with
        /// FilterPasswordProtectedException carrying that entry's index, and the reopened document
        /// is closed in finally.
        /// </summary>
        private void ExtractSubsFile_(Context currentCtx, FileTreeNode currentNode, int startIndex)
        {
            int mainIndex = currentNode.SelfId;
            bool reopenDuringDecode = false;
            try
            {
                if (currentNode.ParentId >= -1)
                {
                    // this file is not the root file (at lease one level container)
                    // need to decode
                    string userIdFile = null;
                    string userName = null;
                    string password = null;
                    // Credentials come only from DataInfoTable. Without it the document is
                    // reopened with none.
                    if (currentFile_.DataInfoTable != null)
                    {
                        if (currentFile_.DataInfoTable.ContainsKey(DataInfo.Password))
                        {
                            password = currentFile_.DataInfoTable[DataInfo.Password];
                        }

                        if (currentFile_.DataInfoTable.ContainsKey(DataInfo.User))
                        {
                            userName = currentFile_.DataInfoTable[DataInfo.User];
                        }

                        if (currentFile_.DataInfoTable.ContainsKey(DataInfo.UserIdFile))
                        {
                            userIdFile = currentFile_.DataInfoTable[DataInfo.UserIdFile];
                        }
                    }


                    ExtractOpenDocConfig extractConfig = new ExtractOpenDocConfig();
                    extractConfig.UserName = userName;
                    extractConfig.Password = password;
                    extractConfig.UserIDFile = userIdFile;
                    extractConfig.CreateRootNode = true; // this will allow use to ignore the root file (we want the sub files)
                    extractConfig.ExtractDirectory = TempFilesFolder;

                    // The new index is used for all entry calls below and closed in finally.
                    mainIndex = KeyViewFilterUtils.ExtractOpenDocument(filter_, currentFile_.Data, extractConfig);
                    reopenDuringDecode = true;
                }

                // process the children
                ExtractMainFileInfo mainFileInfo = filter_.ExtractGetMainFileInfo(mainIndex);

                int numSubFiles = (int)mainFileInfo.NumSubFiles;
                if (numSubFiles > 0)
                {
                    currentCtx.AddInfo("IsContainer", Boolean.TrueString, true);
                }
                else
                {
                    currentCtx.AddInfo("IsContainer", Boolean.FalseString, true);
                    return;
                }

                bool onlyFoldersFound = true;
                // Starts at startIndex, so a retry after a password prompt does not push earlier
                // siblings again.
                for (int i = startIndex; i < numSubFiles; i++)
                {
                    try
                    {
                        ExtractSubFileInfo subFileInfo = filter_.ExtractGetSubFileInfo(mainIndex, i);
                        if (subFileInfo.Folder || subFileInfo.External)
                        {
                            continue;
                        }

                        onlyFoldersFound = false;
                        ExtractSubFileExtractConfig extractConfig = new ExtractSubFileExtractConfig();

                        string fileName = subFileInfo.SubFileName;
                        // The prefix is removed regardless of case: 'ROOT/docs/a.txt' becomes
                        // 'docs/a.txt', and GetFileName_ below reduces that to 'a.txt'.
                        if (fileName.StartsWith(ROOT_PREFIX, true, null))
                        {
                            fileName = fileName.Remove(0, ROOT_PREFIX.Length);
                        }
                        string filePath = Path.Combine(TempFilesFolder, GetFileName_(fileName));
                        // The combined path is resolved and checked against the temp folder before
                        // anything is written. Entries that resolve elsewhere are skipped.
                        if (!IsInsideTempFolder_(filePath))
                        {
                            tracer_.Error("Sub file {0} resolves outside the temp folder, skipping", fileName);
                            continue;
                        }
                        if (File.Exists(filePath))
                        {
                            // A name clash, such as two entries named a.txt in different folders,
                            // gets a numeric suffix instead of overwriting the earlier file.
                            filePath = GetUniqueFileName_(filePath);
                        }

                        extractConfig.FilePath = filePath;
                        extractConfig.ExtractDirectory = TempFilesFolder;
                        extractConfig.CreateDirectory = true;
                        extractConfig.OverWrite = true;
                        extractConfig.ExcludeMailHeader = false;
                        extractConfig.GetFormattedBody = false;
                        extractConfig.SourceCharset = null;
                        extractConfig.TargetCharset = null;
                        extractConfig.LittleEndian = false;

                        ExtractSubFileExtractInfo extractInfo;
                        try
                        {
                            extractInfo = filter_.ExtractSubFile(mainIndex, i, extractConfig);
                        }
                        catch (FilterException fe)
                        {
                            // Only the password code becomes the typed exception with index i; any
                            // other filter error becomes TextExtractionFailedException.
                            if (fe.Message.IndexOf(PASSWORD_PROTECTED_ERROR) > -1)
                            {
                                throw new FilterPasswordProtectedException(i);
                            }
                            else
                            {
                                throw new TextExtractionFailedException("ExtractSubFiles failed due to KeyView Exception: " + fe.Message);
                            }
                        }
                        string resFilePath = null;
                        // A path reported by the filter is taken as the file's location.
                        if (null != extractInfo.FilePath)
                        {
                            resFilePath = extractInfo.FilePath;
                        }
                        else if (null != extractInfo.FileName)
                        {
                            // When only a name is returned, the path the sub file was written
                            // to is used, and checked again.
                            resFilePath = filePath;
                            if (!IsInsideTempFolder_(resFilePath))
                            {
                                tracer_.Error("Sub file {0} resolves outside the temp folder, skipping", fileName);
                                resFilePath = null;
                            }
                        }
                        if (null != resFilePath)
                        {
                            // Children carry the container's context as parent and have no context
                            // of their own. ParentId is the reopened index and SelfId the entry
                            // index.
                            fileTree_.Push(new FileTreeNode(mainIndex, i, null, currentCtx, resFilePath, fileName));
                        }
                    }
                    catch (FilterPasswordProtectedException)
                    {
                        // Rethrown ahead of the FilterException handler so InternalMoveNext_ can
                        // ask for a password.
                        throw;
                    }
                    catch (FilterException fe)
                    {
                        // Filter errors while reading one entry are logged, and the loop moves on
                        // to the next entry.
                        TraceError_(fe, "Failed to extract subfile");
                    }
                } // for

                // Every entry scanned was a folder or external, so nothing was pushed from this
                // container.
                if (onlyFoldersFound)
                {
                    currentCtx.AddInfo("IsContainer", Boolean.FalseString, true);
                }
            }
            finally
            {
                try
                {
                    // Only a document reopened here is closed. If the reopen itself threw, there
                    // is nothing to close.
                    if (reopenDuringDecode)
                    {
                        filter_.ExtractCloseDocument((uint)mainIndex);
                    }
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Failed to call filter ExtractCloseDocument");
                }
            }
        }


        /// <summary>
        /// Asks the parser helper to fill a request holding only a Password slot, and returns
        /// whatever the helper left there. Null therefore means no helper, no answer or a helper
        /// error. The logging call is wrapped so that building its message cannot raise from here.
        /// </summary>
        private string GetPasswordForFile_(Context ctx)
        {
            Dictionary<DataInfo, string> passData = new Dictionary<DataInfo, string>();
            passData.Add(DataInfo.Password, null);
            if (ParserHelper != null)
            {
                try
                {
                    ParserHelper.GetMoreDataInfo(ctx, passData);
                }
                catch (Exception e)
                {
                    try { tracer_.Error(e, "Failed to get password using GetMoreInfoDelegate for file {0}", ctx.GetSingleValue("DataLocation")); }
                    catch { }
                }
                return passData[DataInfo.Password];
            }
            return null;
        }

        /// <summary>
        /// Returns the part after the last '/' or '\'. 'docs\a.txt' gives 'a.txt', while a name
        /// with no separator or a trailing one, such as 'docs/', comes back unchanged.
        /// </summary>
        private static string GetFileName_(string str)
        {
            int pos = str.LastIndexOfAny(new char[] { '/', '\\' });
            if (pos == -1 || str.Length - 1 <= pos)
            {
                return str;
            }
            else
            {
                return str.Substring(pos + 1, str.Length - pos - 1);
            }
        }

        private bool IsInsideTempFolder_(string path)
        {
            try
            {
                // A trailing separator is forced so that C:\tmp does not accept C:\tmp2\x. An
                // empty temp folder setting means the current directory.
                string baseDir = Path.GetFullPath(string.IsNullOrEmpty(TempFilesFolder) ? "." : TempFilesFolder)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Both sides are full paths, so '..' segments are resolved before the prefix test,
                // which ignores case.
                return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // A path that cannot be resolved counts as outside.
                return false;
            }
        }

        /// <summary>
        /// Appends _0, _1 and so on until the name is free. If a.txt and a.txt_0 exist, the result
        /// is a.txt_1.
        /// </summary>
        private static string GetUniqueFileName_(string filePath)
        {
            int i = 0;
            string newFullPath = filePath + "_" + i.ToString();
            while (File.Exists(newFullPath))
            {
                i++;
                newFullPath = filePath + "_" + i.ToString();
            }
            return newFullPath;
        }

        private void AddHintToContext_(string hint, string value, Context ctx)
        {
            string key = MetaDataHints.ToContextParam(hint);
            // Only FileSize replaces an existing value, so a size reported by the document
            // supersedes the byte length set earlier. Other keys are added with override off.
            bool overrideVal = (key == "FileSize");
            ctx.AddInfo(key, value, overrideVal);
            // Records each property key under AllFileProperties, so the context lists which
            // properties the document supplied.
            ctx.AddInfo("AllFileProperties", key, false);
        }

        private bool IsExtractionRequired_(FileFormats fmt)
        {
            // A null callback means extraction is always required.
            return (extractionRequiredCallback_ == null || extractionRequiredCallback_(fmt));
        }

        private FileFormats ParseFormat_(string fmtStr)
        {
            try
            {
                // Spaces become underscores before a case-sensitive lookup, so 'ASCII Text Fmt'
                // would map to ASCII_Text_Fmt. A name that matches no member is logged and gives
                // Unknown_Fmt, after which callers try the custom detectors.
                return (FileFormats)Enum.Parse(typeof(FileFormats), fmtStr.Replace(' ', '_'));
            }
            catch (Exception e)
            {
                tracer_.Error(e, "File format {0} unrecognized, returning Unknown_Fmt", fmtStr);
                return FileFormats.Unknown_Fmt;
            }
        }

        private FileFormats GetCustomFormat_(RawBytes fileData, Context context)
        {
            foreach (IFileFormatDetector detector in customFormatDetectors_)
            {
                try
                {
                    // The first detector reporting a known format wins. A detector that throws is
                    // logged, and the next one is tried.
                    FileFormats recognizedFileFormat = detector.Detect(fileData, context);
                    if (recognizedFileFormat != FileFormats.Unknown_Fmt)
                    {
                        return recognizedFileFormat;
                    }
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Error while attempting to recognize custom file format.");
                }
            }
            return FileFormats.Unknown_Fmt;
        }

        #region constants

        public static class KeyViewConsts 
        {
            public const string KeyViewLibDir = "kv_lib";
        }

        #endregion

        #endregion // Private methods


    }
}
