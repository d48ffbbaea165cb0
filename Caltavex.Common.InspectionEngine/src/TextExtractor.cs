/*
 * Turns raw bytes into parsed items and their text by choosing a parser from a shared
 * ParserFactory and driving it to the end. An Init overload must run before extraction or Stop,
 * since the factory is created only there. Extract and CreateIterator wrap a started parser in a
 * DataIterator, while ExtractInfoText runs a parser directly to collect text for one RawInfo.
 * CreateParser_ tries a context-chosen parser, then a data-chosen one, each in its own temp
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Caltavex.Common.InspectorEntities;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.Exceptions;
using System.IO;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Xml;

namespace Caltavex
{
    public class TextExtractor
    {
        private readonly Utils.Trace.Tracer tracer_ = TracerFactory.GetTracer(typeof(TextExtractor));
        private ParserFactory parserFactory_;
        /// <summary>
        /// Guards parserFactory_ in the Init overloads and in CreateParser_, where parser selection
        /// and StartParse run together under it.
        /// </summary>
        private readonly object parserFactoryLock_ = new object();
        private readonly ILocalDataParserHelper parserHelper_ = new LocalDataParserHelper();
        private readonly String tempDirPath_ ;
        private readonly IRawBytesRepository repos_;

        /// <summary>
        /// Reads the root for per-parser temp folders from the TextExtractionTempDirPath setting
        /// and creates it if absent; hooking NewParserRequired_ lets the helper ask for a
        /// replacement parser.
        /// </summary>
        public TextExtractor(IConfiguration installConfig,IRawBytesRepository repos )
        {
            parserHelper_.NewParserRequiredCallback = NewParserRequired_;
            tempDirPath_ = Convert.ToString(installConfig["TextExtractionTempDirPath"]);
            repos_ = repos;
            if (!Directory.Exists(tempDirPath_))
            {
                Directory.CreateDirectory(tempDirPath_);
            }
        }

        #region Public
        /// <summary>
        /// Initializes the text extractor
        /// </summary>
        /// <param name="confEle">An element which contains the extraction requirements</param>
        /// <exception cref="SOperationAbortedException">Thrown if the method failed to read the configuration</exception>
        [Throws(Caltavex.Utils.Exceptions.Errors.ReadConfigurationFailed, "Thrown if the method failed to read the configuration")]
        public void Init(List<ParserConfig> parsersConfig,XmlElement confEle)
        {
            lock (parserFactoryLock_)
            {
                parserFactory_ = new ParserFactory(parsersConfig, confEle, parserHelper_, tracer_);
            }
        }

        /// <summary>
        /// Builds the factory from the parser configurations with no configuration element.
        /// </summary>
        [Throws(Caltavex.Utils.Exceptions.Errors.ReadConfigurationFailed, "Thrown if the method failed to read the configuration")]
        public void Init(List<ParserConfig> parsersConfig, IDictionary<FileFormats, bool> formatsTable )
        {
            lock (parserFactoryLock_)
            {
                parserFactory_ = new ParserFactory(parsersConfig, null , parserHelper_, tracer_);
            }
        }

        [Throws(Caltavex.Utils.Exceptions.Errors.ReadConfigurationFailed, "Thrown if the method failed to read the configuration")]
        public void Init(XmlElement confEle)
        {
            lock (parserFactoryLock_)
            {
                // Builds the factory from the configuration element alone, with no parser
                // configurations.
                parserFactory_ = new ParserFactory(null, confEle, parserHelper_, tracer_);
            }
        }
        /// <summary>
        /// Executes a single iteration of the text extraction process.
        /// </summary>
        /// <param name="data">The data for which the text extraction process should be excuted.</param>
        /// <param name="ctx">The context data of the given data instance.
        /// In case no parser which corresponds to the context could be found, a parser will be picked automatically by the raw data signature</param>
        /// <param name="extractedData">
        /// The extracted data items.
        /// </param>
        /// <returns>
        /// </returns>
        public ExtractionResult Extract(RawBytes data, Context ctx, Context.IDGenerator idGenerator, out RawInfo[] extractedData, bool extractText)
        {
            // A null iterator means no parser could start on the data; the caller then gets an
            // empty array and ReachedEndWithErrors.
            DataIterator iterator = CreateIterator(data, ctx, idGenerator);
            if (iterator == null)
            {
                extractedData = new RawInfo[0];
                return ExtractionResult.ReachedEndWithErrors;
            }
            List<RawInfo> extracted = new List<RawInfo>();
            ExtractionResult extractResult = ExtractionResult.Succeeded;
            // The loop ends only on ReachedEnd or ReachedEndWithErrors, so the returned value is
            // always one of those two. Every other result counts as an item: its text is pulled
            // first when extractText is set, and it is kept only if CurrentInfo is non-null.
            while (extractResult != ExtractionResult.ReachedEnd &&
                extractResult != ExtractionResult.ReachedEndWithErrors)
            {
                int depth;
                int parentRawBagId;
                extractResult = iterator.ExtractNext(out parentRawBagId, out depth);

                switch (extractResult)
                {
                    case ExtractionResult.ReachedEnd:
                        break;
                    case ExtractionResult.ReachedEndWithErrors:
                        break;
                    default:
                        if (extractText)
                        {
                            iterator.ExtractText();
                        }
                        if(iterator.CurrentInfo != null)
                            extracted.Add(iterator.CurrentInfo);
                        break;
                }
            }

            extractedData = extracted.ToArray();

            return extractResult;
        }

        /// <summary>
        /// Runs a fresh parser over info.Bytes and sets info.TextBytesList to the text of each
        /// successful step. If no parser can be created or started, creation errors are logged and
        /// TextBytesList is left unchanged.
        /// </summary>
        public void ExtractInfoText(RawInfo info, Context.IDGenerator idGenerator)
        {
            IDataParser parser = null;
            try
            {
                parser = CreateParser_(info.Context, idGenerator, info.Bytes, null);
            }
            catch (Exception e)
            {
                tracer_.Warning(e, "Failed to create parser");
            }
            if (parser == null)
            {                
                return;
            }

            ExtractionResult res = ExtractionResult.Succeeded;
            List<RawBytes> textBytesList = new List<RawBytes>();

            try
            {
                while (res != ExtractionResult.ReachedEnd && res != ExtractionResult.ReachedEndWithErrors)
                {
                    string dataName;
                    RawBytes newbag = null;
                    res = parser.MoveNext(ref newbag, out dataName, true);
                    // Results other than Succeeded and the two end values add nothing and keep the
                    // loop going.
                    if (res == ExtractionResult.Succeeded)
                    {
                        RawBytes bag = parser.GetText();
                        if (bag != null)
                        {
                            textBytesList.Add(bag);
                        }

                        // A top-level item (ParentId -1) or one whose IsContainer value parses as
                        // true contributes only its first successful step's text; other items are
                        // read to the end.
                        if (info.Context.ParentId == -1 ||
                        (info.Context.Contains("IsContainer") && bool.Parse(info.Context.GetSingleValue("IsContainer")))
                            )
                        {   // only one time
                            break;
                        }
                    }
                }
            }
            finally
            {
                // The parser is disposed on every path, and a failure there is only logged, so it
                // can't replace an exception thrown by the loop.
                try
                {
                    parser.Dispose();
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Error disposing parser");
                }
            }
            // Reached only when the loop finishes without throwing.
            info.TextBytesList = textBytesList;
        }

        /// <summary>
        /// Throws ArgumentNullException for any null argument and returns null when neither the
        /// context nor the data signature yields a parser that starts successfully.
        /// </summary>
        public DataIterator CreateIterator(RawBytes data, Context ctx, Context.IDGenerator idGenerator)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (ctx == null)
            {
                throw new ArgumentNullException("ctx");
            }

            if (idGenerator == null)
            {
                throw new ArgumentNullException("idGenerator");
            }

            IDataParser parser = CreateParser_(ctx, idGenerator, data, null);

            if (parser == null)
            {                
                return null;
            }

            DataIterator iterator = new DataIterator(parser, tracer_);

            return iterator;
        }

        public void Stop()
        {
            // Requires a prior Init call, because parserFactory_ is assigned only there.
            parserFactory_.Dispose();
        }

        #endregion Public

        #region Private

        /// <summary>
        /// Called in case parser doesn't work anymore. In this case a new parser is created
        /// for the data, ignoring the parser with the given name.
        /// </summary>
        /// <param name="parserName">name of the parser that reports that he is corrupted.</param>
        /// <returns>parser for the new data</returns>
        private IDataParser NewParserRequired_(RawBytes data, Context ctx, Context.IDGenerator idGenerator, String parserName)
        {
            // Passing parserName as parserToIgnore keeps the factory from handing back the same
            // parser.
            return CreateParser_(ctx, idGenerator, data, parserName);
        }
        
        /// <summary>
        /// Holds parserFactoryLock_ across both lookups and both StartParse calls, so parsers are
        /// selected and started one at a time.
        /// </summary>
        private IDataParser CreateParser_(Context ctx, Context.IDGenerator idGenerator, RawBytes data, string parserToIgnore)
        {
            IDataParser parser;
            ExtractionResult result;

            lock (parserFactoryLock_)
            {
                parser = parserFactory_.GetParserByCtx(ctx, parserToIgnore);

                if (parser != null)
                {
                            tracer_.Info("CreateParser_: GetParserByCtx succeeded. creating temp directory");
                            parser.RawBytesRepository = repos_;
                            parser.TempFilesFolder = CreateTempDirectory_();
                            result = parser.StartParse(data, ctx, idGenerator);

                            // SuspectedAsTemp returns null at once without trying the data
                            // signature; any other failure deletes this attempt's temp folder and
                            // falls through to GetParserByData.
                            switch (result)
                            {
                                case ExtractionResult.Succeeded:
                                    {
                                        return parser;
                                    }
                                case ExtractionResult.SuspectedAsTemp:
                                    {
                                        tracer_.Debug("CreateParser_: after startparse result is suspectedastemp.  cleaning temp directory and returning null");
                                        CleanTempDirectory_(parser.TempFilesFolder);
                                        return null;
                                    }
                                default:
                                    {
                                        CleanTempDirectory_(parser.TempFilesFolder);
                                        break;
                                    }
                            }
                }

                // Second attempt: a parser picked from the data itself, still skipping
                // parserToIgnore, with a new temp folder of its own.
                parser = parserFactory_.GetParserByData(data, parserToIgnore,ctx);

                if (parser == null)
                {
                    tracer_.Debug("CreateParser_: after calling Getparserbydata failed, and returning");
                    return null;
                }

                parser.RawBytesRepository = repos_;

                parser.TempFilesFolder = CreateTempDirectory_();

                ExtractionResult startParseResult = parser.StartParse(data,ctx,idGenerator);

                if (startParseResult != ExtractionResult.Succeeded)
                {
                    tracer_.Debug("CreateParser: after StartParse and NOT SUCCEEDED. cleaning tmp folder");
                    CleanTempDirectory_(parser.TempFilesFolder);
                    return null;
                }

                return parser;
            }
        }



        /// <summary>
        /// Deletes the folder recursively; errors are logged and not rethrown, so a failed cleanup
        /// never changes the parse result.
        /// </summary>
        private void CleanTempDirectory_(String path)
        {
            try
            {
                Directory.Delete(path, true);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "failed to delete temp directory {0}", path);
            }
        }

        private const String EXTRACTION_TEMP_FOLDER_SUFFIX = "stxrt";
        /// <summary>
        /// Names the folder with the first five characters of a new GUID string plus the suffix,
        /// e.g. "3f9a1.stxrt" under the configured root. A creation failure is rethrown as
        /// SOperationAbortedException with Errors.CreateDirectoryFailed.
        /// </summary>
        private String CreateTempDirectory_()
        {
            // Check whether a first characters duplicate exists
            String tempDirPath = Path.Combine(tempDirPath_, Guid.NewGuid().ToString().Substring(0, 5));
            while (Directory.Exists(tempDirPath))
            {
                tempDirPath = Path.Combine(tempDirPath_, Guid.NewGuid().ToString().Substring(0, 5));
            }

            // Append suffix
            tempDirPath += "." + EXTRACTION_TEMP_FOLDER_SUFFIX;

            // Create temp folder
            try
            {
                Directory.CreateDirectory(tempDirPath);
            }
            catch (Exception e)
            {
                throw SOperationAbortedException.WithFormat(e, Errors.CreateDirectoryFailed, "Failed to create directory in path: {0}", tempDirPath);
            }

            return tempDirPath;
        }
        
        #endregion Private

        /// <summary>
        /// Tag and attribute names of the textExtractorConf configuration element.
        /// </summary>
        public static class Xml
        {
            public const String CONST_ROOT_TAG = "textExtractorConf";
            public const String CONST_EXTRACTION_TYPES_TAG= "typesConf";
            public const String CONST_TYPE_TAG = "type";
            public const String CONST_TYPE_NAME_ATTR = "name";
            public const String CONST_TYPE_ACTION_ATTR = "action";

        }
    }
}
