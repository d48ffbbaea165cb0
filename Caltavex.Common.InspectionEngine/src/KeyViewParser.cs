/*
 * Walks a document and the sub files the KeyView filter can unpack from it, taking one file per
 * InternalMoveNext_ call and extracting the current file's text on request. StartParse_ pushes a
 * root node for the given data onto a stack. Each InternalMoveNext_ pops one node, builds its
 * context and asks the filter for its format. When extraction is wanted, it writes the node's sub
 * files under TempFilesFolder and pushes a node for each, so containers are walked depth first and
 * each container's sub files come back in reverse index order. The fields filter_, fileTree_ and
 * currentFile_ carry this state between calls. StartParse_ must therefore run before
 * InternalMoveNext_, and InternalGetText_ and InternalGetContext_ act on the file popped last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Lorrono.API.Filter;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Trace;

namespace Caltavex
{
	[Serializable]
	public class KeyViewParser : BaseDataParser
	{
		#region consts

		public abstract class KeyViewConsts
		{
			//the name of the directory with all the KeyView libraries
			public const string KeyViewLibDir = "kv_lib";
		}
		
		/// <summary>
		/// KeyViewLibraryPath is the key InternalInit_ reads from the init arguments, and only
		/// while KeyViewFilter.KeyViewDir is still empty.
		/// </summary>
		public abstract class InitArgs
		{
			//path to the KeyView libraries
			public const string KeyViewLibraryPath = "KeyViewLibraryPath";
		}
		#endregion // consts

		public const string PARSER_NAME = "KeyViewParser";

		/// <summary>
		/// Stripped case-insensitively from the start of sub file names reported by the extractor,
		/// before the name is used for the temp path and for DataLocation.
		/// </summary>
		private const string ROOT_PREFIX = @"root/";

		/// <summary>
		/// Both are matched as substrings of exception messages. PASSWORD_PROTECTED_ERROR decides
		/// whether a failed password retry gets one more attempt, and NO_READER_ERROR keeps a file
		/// without a reader out of the error log.
		/// </summary>
		private const string PASSWORD_PROTECTED_ERROR = "KVERR_PasswordProtected";
		private const string NO_READER_ERROR = "KVERR_NoReader";

		/// <summary>
		/// Minimum length of a run of Hebrew letters that makes InternalGetText_ extract a Word 95
		/// file a second time, right to left.
		/// </summary>
		private const int HEBREW_MIN_WORD_LENGTH = 3;

        /// <summary>
        /// Asked per file format whether sub files must be extracted even when the caller did not
        /// ask for all of them. With no callback, IsExtractionRequired_ treats every format as
        /// requiring extraction.
        /// </summary>
        public delegate Boolean ExtractionRequiredCallback(FileFormats fileFormat);
		private readonly ExtractionRequiredCallback extractionRequiredCallback_;

		private KeyViewFilter filter_;
		/// <summary>
		/// Pending files, root first. ExtractSubsFile_ pushes children and each InternalMoveNext_
		/// pops one, so nested containers are finished before their siblings.
		/// </summary>
		private Stack<FileTreeNode> fileTree_;
		/// <summary>
		/// The file popped last: its raw bytes, context, format and any password. It is replaced,
		/// and the old one disposed, as each sub file is reached.
		/// </summary>
		private FileDataBag currentFile_;

		/// <summary>
		/// Bounds of the character range passed to TextUtils.ContainsWordsInUnicodeRange when
		/// deciding on the right-to-left retry.
		/// </summary>
		private readonly char UNICODE_HEBREW_FIRST_CHAR = Convert.ToChar(1488);
		private readonly char UNICODE_HEBREW_LAST_CHAR = Convert.ToChar(1513);

		public KeyViewParser() : base(PARSER_NAME)
		{
            extractionRequiredCallback_ = null;
        }

        public KeyViewParser(ExtractionRequiredCallback getChildExtractionCallback) : base(PARSER_NAME)
        {
            this.extractionRequiredCallback_ = getChildExtractionCallback;
        }

        /// <summary>
        /// The sponsor is handed to the base class. As with the other constructors, a null callback
        /// means every format is extracted.
        /// </summary>
        public KeyViewParser(ExtractionRequiredCallback getChildExtractionCallback, System.Runtime.Remoting.Lifetime.ISponsor sponsor) : base(PARSER_NAME, sponsor)
        {
            this.extractionRequiredCallback_ = getChildExtractionCallback;
        }

		#region IParser Members

		/// <summary>
		/// MemberwiseClone would share the filter, stack and current file with this parser, so they
		/// are cleared and the clone gets its own through StartParse_, which must be called before
		/// InternalMoveNext_. The extraction callback stays shared.
		/// </summary>
		public override IDataParser Clone()
		{
            // Note: member fields that are classes must be nullified in this function
            KeyViewParser retVal = (KeyViewParser)this.MemberwiseClone();
            retVal.filter_ = null; 
            retVal.fileTree_ = null;
            retVal.currentFile_ = null;
            return retVal;
		}
        #endregion

        /// <summary>
        /// Pops one pending file and prepares it as the current one: its context, DataFormat,
        /// container flag, pushed sub files and summary hints. It returns ReachedEnd when nothing
        /// is left, UnknownFormat when the filter gives no doc info, and Failed on an unhandled
        /// error or a failed password retry. Otherwise it returns Succeeded, even when sub file
        /// extraction failed.
        /// </summary>
        protected override ExtractionResult InternalMoveNext_(ref RawBytes bytes, out String avilableText, Boolean extractAll)
		{
			avilableText = null;
			if (fileTree_.Count == 0)
				return ExtractionResult.ReachedEnd;

			FileTreeNode current = fileTree_.Pop();
            Context newCtx;
            String fileToParsePath;
            ADDOCINFO? docInfo;
            FileFormats currentFileFormat;

            try 
            {
                //Create raw data of the file to parse
                if (!current.Path.Equals(String.Empty))
                {
                    // The root node has an empty path, so for it bytes stays as passed in and
                    // currentFile_ keeps the data StartParse_ stored. Each sub file is read from
                    // its extracted temp file.
                    bytes = CreateRawBytes_(current.Path, false, true);
                }

                #region Prepare the context for current file
                //Create the context of this file
                if (current.ParentContext == null)
                {
                    //This is the most out parent file
                    newCtx = current.CurrentContext;
                }
                else
                {
                    // A sub file starts from a clone of its parent's context as it stands when the
                    // child is popped, after the parent's own call has added its format, container
                    // flag and summary hints. IsContainer is reset because the copied value
                    // describes the parent.
                    newCtx = current.ParentContext.Clone(idGenerator_);
                    newCtx.AddInfo("IsContainer", bool.FalseString, true);
                }


                // SelfId values are sub file indexes, so every pushed child has a ParentId of zero
                // or more. Only the root, built with -1, skips this block.
                if (current.ParentId >= 0) // not the root (which has parent = -1)
                {
                    // The previous file's stream is closed before its bag is replaced.
                    if (currentFile_ != null)
                        currentFile_.Dispose();

                    // when we run across a new extracted sub file, change context values according to it,
                    if (newCtx.Contains("DataLocation"))
                    {
                        // Nested names chain onto the parent's location: a parent at C:\in\a.zip
                        // and a sub file named docs/b.doc give C:\in\a.zip/docs/b.doc. This keeps
                        // the inner folders that the flat temp file name drops.
                        string fullFileName = newCtx.GetSingleValue("DataLocation");
                        newCtx.AddInfo("DataLocation", fullFileName + "/" + current.FileName, true);
                    }
                    else
                        newCtx.AddInfo("DataLocation", current.Path, true);

                    currentFile_ = new FileDataBag();
                    currentFile_.Data = bytes;
                }
                //Add the file name to the context

                if (newCtx.Contains("DataLocation"))
                {
                    tracer_.Info("InternalMoveNext_:Context entering1: file= {0}", Path.GetFileName(newCtx["DataLocation"][0]));

                    //Add the file name to the context
                    newCtx.AddInfo("FileName", Path.GetFileName(newCtx["DataLocation"][0]), true);
                
                }

                //Add the data size to the context
                newCtx.AddInfo("DataSize", currentFile_.Data.Length.ToString(), true);

                //Add the file size to the context
                newCtx.AddInfo("FileSize", currentFile_.Data.Length.ToString(), true);

                tracer_.Info("InternalMoveNext_:Context entering1 :currentFile_.Data.filePath={0},length={1}",
                    currentFile_.Data.FilePath, currentFile_.Data.Length.ToString());

                // The context is attached here, before GetDocInfo, so InternalGetContext_ returns
                // it even when the call ends with UnknownFormat. FileSize, taken from the byte
                // length above, may later be replaced by a summary hint.
                currentFile_.Context = newCtx;
                #endregion

                //Check if file can be parsed by KV
                docInfo = filter_.GetDocInfo(currentFile_.Data);

                // With no doc info the call ends here without a DataFormat entry; the finally
                // block still closes the stream.
                if (!docInfo.HasValue)
                {
                    return ExtractionResult.UnknownFormat;
                }
                // The cast relies on FileFormats sharing the filter's numeric format values.
                currentFileFormat = (FileFormats)docInfo.Value.eFormat;
                currentFile_.FileFormat = currentFileFormat;
                newCtx.AddInfo("DataFormat", currentFileFormat.ToString(), true);

                // IsExtractionRequired_ returns true when no callback was given, so extractAll
                // only changes the outcome when a callback exists.
                Boolean extractionRequired = IsExtractionRequired_(currentFileFormat);

                //Try to parse sub files only if extractAll flag wants
                if (extractAll || extractionRequired)
                {
                    //Try to parse sub files only if the parent file is not locked
                    if (!current.NoReader)
                    {
                        // The first pass starts at index 0. A password-protected sub file stops it
                        // with an exception carrying the index to resume from.
                        try
                        {
                            //First attempt to get extracted data from file
                            ExtractSubsFile_(newCtx, current, 0);
                        }
                        catch (FilterPasswordProtectedException e)
                        {
                            //File protected with password
                            try
                            {
                                // The password comes from ParserHelper. It is stored on
                                // currentFile_, and the pass resumes at the index the exception
                                // carries.
                                String password = GetPasswordForFile_(newCtx);
                                if (password != null)
                                {
                                    currentFile_.DataInfoTable = new Dictionary<DataInfo, string>();
                                    currentFile_.DataInfoTable.Add(DataInfo.Password, password);

                                    ExtractSubsFile_(newCtx, current, e.SubFileIndex);
                                }
                                else
                                {
                                    newCtx.AddInfo("IsContainer", bool.FalseString, true);
                                    tracer_.Error("Failed to retrieve password for container");
                                }
                            }
                            catch (Exception exc)
                            {
                                // A retry that fails again with a password message gets one more
                                // attempt from the same index, with a freshly requested password.
                                // Any other failure marks the file as no container and ends the
                                // call with Failed. A failure inside this handler propagates to
                                // the outer catch, which also returns Failed.
                                if (exc.Message.IndexOf(PASSWORD_PROTECTED_ERROR) > -1)
                                {
                                    // protected container
                                    String password = GetPasswordForFile_(newCtx);
                                    if (password != null)
                                    {
                                        currentFile_.DataInfoTable = new Dictionary<DataInfo, string>();
                                        currentFile_.DataInfoTable.Add(DataInfo.Password, password);

                                        ExtractSubsFile_(newCtx, current, e.SubFileIndex);
                                    }
                                    else
                                    {
                                        newCtx.AddInfo("IsContainer", bool.FalseString, true);
                                        tracer_.Error("Failed to retrieve password for container");
                                    }
                                }
                                else
                                {
                                    tracer_.Error(exc, "Failed to retrieve password for container");
                                    // not a container
                                    newCtx.AddInfo("IsContainer", bool.FalseString, true);

                                    return ExtractionResult.Failed;
                                }
                            }
                        }
                        catch (FilterException filterEx)
                        {
                            // FilterPasswordProtectedException derives from FilterException and is
                            // caught above, so only other filter errors reach here. Files without
                            // a reader are not logged as errors.
                            if (!filterEx.Message.Contains(NO_READER_ERROR))
                            {
                                tracer_.Error("ExtractOpenDocument failed, error {0}", filterEx);
                            }
                            // not a container
                            newCtx.AddInfo("IsContainer", bool.FalseString, true);
                        }
                        catch (Exception exc)
                        {
                            tracer_.Error(exc, "Failed to retrieve extracted data from file");
                            // no extract data from container => mark as container false (this is a workaround for protected containers)
                            newCtx.AddInfo("IsContainer", bool.FalseString, true);
                        }
                    }
                    else
                    {
                        // not a container
                        newCtx.AddInfo("IsContainer", bool.FalseString, true);
                    }
                }
                else
                {
                    // not a container
                    newCtx.AddInfo("IsContainer", bool.FalseString, true);
                }

                try
                {
                    // The stream is closed before the summary info is read from the same RawBytes.
                    // The finally block closes it again on every exit.
                    currentFile_.Data.CloseStream();
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Failed to close raw bytes stream");
                }

                #region Get the file info of encryption and digital signature if exists
                // Summary elements become context entries after extraction, so sub files cloned
                // from this context later inherit these hints too.
                ICollection<KeyViewFilter.KVInfoElement> summaryInfo = filter_.GetSummaryInfo(currentFile_.Data);

                foreach (KeyViewFilter.KVInfoElement info in summaryInfo)
                {
                    tracer_.Debug("KeyViewParser:InternalMoveNext_:add context: info.type={0},info.value={1}", info.type, info.value);
                    AddHintToContext_(info.type, info.value, newCtx);
                }

                #endregion // Get the file info of encryption and digital signature if exists
            }
            catch (Exception e)
            {
                // Any error while preparing the file, a failed temp read included, ends with
                // Failed. The node is already popped, so the next call moves on to the next
                // pending file.
                tracer_.Error(e);
                return ExtractionResult.Failed;
            }
            finally
            {
                try
                {
                    currentFile_.Data.CloseStream();
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Failed to close raw bytes stream");
                }
            }

            return ExtractionResult.Succeeded;
		}


		/// <summary>
		/// Returns the context of the file popped last, or the base context when only StartParse_
		/// has run.
		/// </summary>
		protected override Context InternalGetContext_()
		{
            return currentFile_.Context;
		}

        /// <summary>
        /// The filter and the current file's stream are released only on an explicit dispose.
        /// </summary>
        protected override void InternalDispose_(Boolean dispose)
		{
            if (!dispose)
                return;

            if (filter_ != null)
                filter_.Dispose();

            if (currentFile_ != null)
                currentFile_.Dispose();
        }
        
        /// <summary>
        /// Writes the current file's text to a new GUID-named file under TempFilesFolder and
        /// returns it as RawBytes with the filter's output encoding. It returns null when there is
        /// no data or the filter cannot extract text. Every other failure deletes the partial temp
        /// file and becomes TextExtractionFailedException.
        /// </summary>
        protected override RawBytes InternalGetText_()
        {
            if (currentFile_.Data == null)
                return null;

            RawBytes retVal;
            string tempFileName = null;
            Encoding encoding;
            try
            {
                if (!filter_.CanExtractText(currentFile_.Data))
                    return null;

                // GetEncoding_ can throw on an unusable CodePage value; that too ends as
                // TextExtractionFailedException below.
                GetEncoding_(out encoding);

                filter_.SetSourceEncoding(encoding);
                filter_.SetPDFDirection(LPDF_DIRECTION.LPDF_AUTO);

                //generate name for temporary text file and check it doesn't already exist
                do
                {
                    tempFileName = Path.Combine(TempFilesFolder, Guid.NewGuid().ToString());
                }
                while (File.Exists(tempFileName));

                if (currentFile_.Data.FilePath != null)
                {
                    tracer_.Info("InternalGetTex(not keyview)t:going to filter text from{0},textFilePath={1}", currentFile_.Data.FilePath, tempFileName);
                }

                filter_.ExtractText(currentFile_.Data, tempFileName);

                // Only Word 95 files get the direction check. If the first extraction holds words
                // of at least HEBREW_MIN_WORD_LENGTH Hebrew letters, the text is extracted again
                // into the same file with the direction forced to right to left.
                if (currentFile_.FileFormat == FileFormats.MS_Word_95_Fmt &&
                    TextUtils.ContainsWordsInUnicodeRange(tempFileName, UNICODE_HEBREW_FIRST_CHAR, UNICODE_HEBREW_LAST_CHAR, HEBREW_MIN_WORD_LENGTH))
                {
                    filter_.SetPDFDirection(LPDF_DIRECTION.LPDF_RTL);
                    filter_.ExtractText(currentFile_.Data, tempFileName);
                }

                // The temp file goes to the caller inside the returned RawBytes; this method
                // deletes it only on failure.
                retVal = CreateRawBytes_(tempFileName, false, true);
                retVal.Encoding = filter_.GetOutputEncoding();
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                // The original exception survives only as text in the message, prefixed with the
                // source path when one is known.
                String errorMessage = e.ToString();
                if (currentFile_.Data.FilePath != null)
                {
                    errorMessage = "failed to filter file at: " + currentFile_.Data.FilePath + " due to Exception: \n" + errorMessage;
                }

                if (tempFileName != null && File.Exists(tempFileName))
                {
                    tracer_.Warning("Text extraction Failed: deleting temp file {0}.", tempFileName);
                    // A failed delete is ignored so the TextExtractionFailedException below is
                    // still thrown.
                    try
                    {
                        File.Delete(tempFileName);
                    }
                    catch (Exception)
                    {
                    }
                }

                throw new TextExtractionFailedException(errorMessage);
            }
            
            return retVal;
        }

        /// <summary>
        /// An explicit CodePage in the context wins; for example "1252" gives
        /// Encoding.GetEncoding(1252). The listed Word 2000, image and PowerPoint 97 formats get
        /// null, and every other format gets Encoding.Unicode, which is UTF-16 little endian.
        /// </summary>
        private void GetEncoding_(out Encoding encoding)
        {
            if (currentFile_.Context.Contains("CodePage"))
            {
                int codePage = Convert.ToInt32(currentFile_.Context.GetSingleValue("CodePage"));
                encoding = Encoding.GetEncoding(codePage);
            }
            else if (currentFile_.FileFormat == FileFormats.MS_Word_2000_Fmt || 
                     currentFile_.FileFormat == FileFormats.GIF_87a_Fmt || currentFile_.FileFormat == FileFormats.GIF_89a_Fmt || 
                     currentFile_.FileFormat == FileFormats.JPEG_File_Interchange_Fmt || 
                     currentFile_.FileFormat == FileFormats.TIFF_Fmt || 
                     currentFile_.FileFormat == FileFormats.PowerPoint_97_Fmt)
            {
                encoding = null;
            }
            else
            {
                // default to unicode
                encoding = Encoding.Unicode;
            }
        }

		#region protected methods
		/// <summary>
		/// Resets the per-document state: a fresh current-file bag holding data and baseCtx, a
		/// stack holding only the root node, and a filter created only if none exists yet. The
		/// filter is reused across documents; the bag and the stack are not. The root has parent
		/// -1, index 0, the base context and an empty path.
		/// </summary>
		protected override ExtractionResult StartParse_(RawBytes data, Context baseCtx)
		{
			//Initialize all the variables

			try
			{
                currentFile_ = new FileDataBag();
                currentFile_.Data = data;

                if (currentFile_.Context == null)
                {
                    currentFile_.Context = baseCtx;
                }

                currentFile_ = new FileDataBag();
                currentFile_.Data = data;

				if(filter_ == null)
					filter_ = new KeyViewFilter();

				fileTree_ = new Stack<FileTreeNode>();

				ExtractOpenDocConfig settings = new ExtractOpenDocConfig();
				settings.UserName = null;
				settings.Password = null;
				settings.UserIDFile = null;
				settings.CreateRootNode = true;

				settings.ExtractDirectory = TempFilesFolder;

				int parentId = -1;

                FileTreeNode root = new FileTreeNode(parentId, 0, baseCtx, null, String.Empty, String.Empty);
                root.NoReader = false;

				// The bag created just above has no context yet, so baseCtx is attached here.
				if (currentFile_.Context == null)
                {
                    currentFile_.Context = baseCtx;
                }

				fileTree_.Push(root);
				return ExtractionResult.Succeeded;
			}
			catch (Exception e)
			{
				TraceError_(e, "StartParse_ failed to complete due to unknown error");
				return ExtractionResult.Failed;
			}
		}

		/// <summary>
		/// Uses a short-lived filter that is disposed at once, so it works before StartParse_ and
		/// leaves filter_ untouched.
		/// </summary>
		protected override Boolean CanParse_(RawBytes data, Context ctx)
		{
			using(KeyViewFilter filter = new KeyViewFilter())
			{
				return filter.CanParse(data);
			}
		}

		/// <summary>
		/// KeyViewDir is static and is set only while empty, so the first parser initialised fixes
		/// the library path for all instances. A missing KeyViewLibraryPath argument throws
		/// KeyNotFoundException only while the directory is unset.
		/// </summary>
		protected override void InternalInit_(IDictionary<string, string> initArgs)
		{
			if (String.IsNullOrEmpty(KeyViewFilter.KeyViewDir))
				KeyViewFilter.KeyViewDir = initArgs[InitArgs.KeyViewLibraryPath];
		}
		#endregion

		#region private methods
		/// <summary>
		/// Opens an extractor on the current data and marks the context as a container or not. For
		/// each sub file from startIndex on, it writes the file under TempFilesFolder and pushes a
		/// child node whose parent context is currentCtx and whose own id is the sub file index.
		/// Password protection escapes to the caller; other per-file filter errors are logged and
		/// the loop continues.
		/// </summary>
		private void ExtractSubsFile_(Context currentCtx, FileTreeNode currentNode, int startIndex)
		{
			int currentFileId = currentNode.SelfId;

			KeyViewExtraction extract = filter_.CreateExtractor(TempFilesFolder, currentFile_.Data);
			try
			{

				int subFilesNum = extract.GetSubFilesNum();

				//Add to the context if the file is a container
				if (subFilesNum > 0)
				{
					currentCtx.AddInfo("IsContainer", bool.TrueString, true);
				}
				else
				{
                    currentCtx.AddInfo("IsContainer", bool.FalseString, true);
					return;
				}


				// we only want to try to recover from exceptions while there is an extracted subFile
				bool didntExtractFile = true;
				// startIndex is 0 on the first pass and the protected index on a password retry.
				for (int subFileIndex = startIndex; subFileIndex < subFilesNum; subFileIndex++)
				{
					try
					{
						//Get sub file info
						KeyViewExtraction.KVSubFileInfo subFileInfo = extract.GetSubFileInfo(subFileIndex);

						#region Ignore this sub file if it is a folder or an external file
						if ((KeyViewExtraction.KVSubFileType.Folder == subFileInfo.subFileType) || (KeyViewExtraction.KVSubFileInfoFlag.External == subFileInfo.infoFlag))
						{
							continue;
						}
						#endregion

						// Any entry that is neither a folder nor external counts here, even if it
						// is later skipped or fails to extract, so IsContainer stays true once one
						// has been seen.
						didntExtractFile = false;

						// extract the subFileName 
						String fileName = subFileInfo.subFileName;
						// remove the "root/" folder if exists in the extracted file name, this is not always the case, sometimes the root's foldername is the container data location
						if (fileName.StartsWith(ROOT_PREFIX, true, null))
						{
							fileName = fileName.Remove(0, ROOT_PREFIX.Length);
						}

						// Only the last name segment becomes the temp file name, so inner folders
						// never appear on disk. The check below skips a name that still resolves
						// outside TempFilesFolder, such as a final segment of "..".
						String subFilePath = Path.Combine(TempFilesFolder, GetFileName_(fileName));
						if (!IsUnderTempFolder_(subFilePath))
						{
							tracer_.Error("Sub file name {0} resolves outside the extraction folder, skipping", fileName);
							continue;
						}
						//if file already exists, need to generate another filename 
						if (File.Exists(subFilePath))
							subFilePath = GetUniqueFileName_(subFilePath);

						// Two entries named b.doc in different folders both map to
						// TempFilesFolder\b.doc, so the check above writes the second one as
						// b.doc_0.
						KeyViewExtraction.KVSubFileExtractInfo fileExtractInfo = extract.ExtractSubFile(subFileIndex, subFilePath);
						String outputFilePath = null;
						if (fileExtractInfo.filePath != null)
						{
							outputFilePath = fileExtractInfo.filePath;
						}
						else if (fileExtractInfo.fileName != null)
						{
							// The library reported just a name, so the path the sub file was
							// written to is used, and checked again.
							outputFilePath = subFilePath;
							if (!IsUnderTempFolder_(outputFilePath))
							{
								tracer_.Error("Sub file name {0} resolves outside the extraction folder, skipping", fileName);
								outputFilePath = null;
							}
						}

						// When neither a path nor a name is reported, or the name failed the
						// check, nothing is pushed for this index.
						if (outputFilePath != null) // have an extracted as a physical file
						{
							// add new sub file to node tree
							fileTree_.Push(new FileTreeNode(currentFileId, subFileIndex, null, currentCtx, outputFilePath, fileName));
						}
					}
					catch (FilterPasswordProtectedException)
					{
						// Rethrown so InternalMoveNext_ asks for a password and calls again from
						// the protected index.
						throw;
					}
					catch (FilterException e)
					{
						// Other filter errors only skip this index.
						TraceError_(e, "Failed to extract subfile");
					}
				}

				if (didntExtractFile)
				{
					// not a container
                    currentCtx.AddInfo("IsContainer", bool.FalseString, true);
				}
			}
			finally
			{
				try
				{
					// The extractor is disposed on every exit, including the early return for zero
					// sub files and a rethrown password exception.
					if (extract != null)
						extract.Dispose();
				}
				catch (Exception e)
				{
					tracer_.Error(e, "Failed to call filter ExtractCloseDocument");
				}
			}
		}

        /// <summary>
        /// Asks ParserHelper to fill a one-entry request whose Password value starts as null, and
        /// returns whatever the helper left there. That is null when the helper set nothing before
        /// finishing or failing, and null when there is no helper at all.
        /// </summary>
        private String GetPasswordForFile_(Context ctx)
		{
			#region Prepare GetMoreInfoDelegate for callback
            //Prepare the data for the delegate
			Dictionary<DataInfo, String> dataInfo = new Dictionary<DataInfo, String>();
			dataInfo.Add(DataInfo.Password, null);
			#endregion

            if (ParserHelper != null)
            {
                try
                {
                    //Call the delegate
                    ParserHelper.GetMoreDataInfo(ctx, dataInfo);
                }
                catch (Exception e)
                {
                    // Building the log message reads DataLocation. A failure there is swallowed
                    // too, so the method still returns.
                    try
                    {
                        //Failed to get info
                        tracer_.Error(e, "Failed to get password using GetMoreInfoDelegate for file {0}", ctx.GetSingleValue("DataLocation"));
                    }
                    catch { }
                }
                
                return dataInfo[DataInfo.Password];

            }
            else
            {
                return null;
            }
		}

		/// <summary>
		/// Compares full paths case-insensitively against the temp folder plus a trailing
		/// separator. With TempFilesFolder C:\tmp, the path C:\tmp\x.doc passes, while
		/// C:\tmp2\x.doc and C:\tmp\..\x.doc fail. An empty TempFilesFolder means the current
		/// directory.
		/// </summary>
		private Boolean IsUnderTempFolder_(String path)
		{
			String baseDir = Path.GetFullPath(String.IsNullOrEmpty(TempFilesFolder) ? "." : TempFilesFolder);
			if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				baseDir += Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns the text after the last '/', '\' or ':', so "a/b/c.txt" gives "c.txt". A string
		/// with no separator, or one ending in a separator such as "dir/", comes back unchanged.
		/// </summary>
		private static String GetFileName_(string str)
		{
			int index = str.LastIndexOfAny(new char[] { '/', '\\', ':' });
            if (index == -1 || str.Length - 1 <= index)
                return str;

            return str.Substring(index + 1, str.Length - index - 1);
		}

        /// <summary>
        /// Appends _0, _1 and so on after the whole name, extension included, until the name is
        /// free: with x.doc and x.doc_0 taken, x.doc_1 is returned.
        /// </summary>
        private static String GetUniqueFileName_(String filePath)
		{
			int count = 0;
			String newFilePath = filePath + "_" + count.ToString();
			while (File.Exists(newFilePath))
			{
				count++;
				newFilePath = filePath + "_" + count.ToString();
			}

			return newFilePath;
		}


		/// <summary>
		/// Maps summary names onto context keys. Author, Company, Title, Template and Subject are
		/// renamed, FileName keeps its name, and unknown hints are added under their own name.
		/// FileSize is the only one added with the flag true, the same flag the parser uses when it
		/// sets FileSize from the data length.
		/// </summary>
		private void AddHintToContext_(String hint, String value, Context ctx)
		{
			tracer_.Debug("Keyviewparser:AddHintToContext:hint={0},value={1}", hint, value);
			switch (hint)
			{
			case "Author":
				ctx.AddInfo("AuthorUserName", value, false);
				break;
			case "FileSize":
				ctx.AddInfo("FileSize", value, true);
				break;
			case "Company":
				ctx.AddInfo("FileCompany", value, false);
				break;
			case "Title":
				ctx.AddInfo("FileTitle", value, false);
				break;
			case "Template":
				ctx.AddInfo("FileTemplate", value, false);
				break;
			case "Subject":
				ctx.AddInfo("FileSubject", value, false);
				break;
			case "FileName":
				ctx.AddInfo("FileName", value, false);
				break;
			default:
				ctx.AddInfo(hint, value, false);
				break;
			}
		}

        private Boolean IsExtractionRequired_(FileFormats fmt)
        {
            return this.extractionRequiredCallback_ == null || this.extractionRequiredCallback_(fmt);
        }
		#endregion

		/// <summary>
		/// One pending file. The root holds the base context and an empty path; each sub file holds
		/// its parent's context, its temp path and its name as reported after the root prefix is
		/// removed. A ParentId of -1 marks the root.
		/// </summary>
		private class FileTreeNode
		{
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

            /// <summary>
            /// When true, InternalMoveNext_ skips sub file extraction for the node and marks it as
            /// no container.
            /// </summary>
            public bool NoReader
            {
                get { return noReader_; }
                set { noReader_ = value; }
            }

			private readonly int parentId_;
			private readonly int selfId_;

			private readonly Context parentContext_;
			private readonly Context currentContext_;

			private readonly string selfPath_;
			private readonly string fileName_;

			private bool noReader_;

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
        /// Mutable state of the file being processed. Dispose only closes the data stream,
        /// swallowing any failure, and leaves the context as it is.
        /// </summary>
        private class FileDataBag
        {
            public RawBytes Data;
            public Context Context;
            public FileFormats FileFormat;
            public IDictionary<DataInfo, String> DataInfoTable;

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
		/// Carries the sub file index at which extraction hit a password, so InternalMoveNext_ can
		/// resume from there once it has a password.
		/// </summary>
		[Serializable]
		public class FilterPasswordProtectedException : FilterException
		{
			private int subFileIndex_;

			public FilterPasswordProtectedException(int subFileIndex)
			{
				this.subFileIndex_ = subFileIndex;
			}

			public int SubFileIndex
			{
				get { return subFileIndex_; }
				set { subFileIndex_ = value; }
			}
		}
	}
}
