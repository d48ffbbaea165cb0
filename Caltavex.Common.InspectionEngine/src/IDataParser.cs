using System;
using System.Collections.Generic;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    /// <summary>
    /// The type of data item.    
    /// </summary>
    public enum DataItemType
    {
        /// <summary>
        /// File
        /// </summary>
        file = 1,

        /// <summary>
        /// Buffer in memory
        /// </summary>
        memory = 2,

        /// <summary>
        /// Text (as opposed to binary)
        /// </summary>
        text = 3
    }

    /// <summary>
    /// extraction results.
    /// </summary>    
    public enum ExtractionResult
    {
        /// <summary>
        /// extraction succeeded.
        /// </summary>
        Succeeded = 0,      

        /// <summary>
        /// reached end.
        /// </summary>
        ReachedEnd,         

        /// <summary>
        /// unknown format.
        /// </summary>
        UnknownFormat,     

        /// <summary>
        /// extraction was aborted due to errors.
        /// </summary>
        ReachedEndWithErrors, 

        /// <summary>
        /// failed to extract binary data.
        /// </summary>
        FailedToExtractBinary,

        /// <summary>
        /// failed to extract text data.
        /// </summary>
        FailedToExtractText,

        /// <summary>
        /// suspected as temp file
        /// </summary>
        SuspectedAsTemp,

        /// <summary>
        /// extraction failed due to reasons such as OutOfMemoryException, StackOverflowException etc.
        /// </summary>
        Failed
    }

    /// <summary>
    /// Interface wrapper for parsers, each parser should implement this class
    /// </summary>
    public interface IDataParser : IDisposable
    {
        /// <summary>
        /// Initialize the parser with given init args and helper
        /// </summary>
        /// <param name="initArgs">
        /// name-value pairs of arguments </param>
        
        /// <param name="helper">
        /// helper object </param>
        void Init(IDictionary<string, string> initArgs, IDataParserHelper helper, Tracer tracer);

        /// <summary>
        /// Reset the parser state to brand new as if it was deserialized again. 
        /// May and probably should also make a call to <c>Init</c>.
        /// </summary>
        void ResetState();

        /// <summary>
        /// Open a data file
        /// </summary>
        /// <returns>
        /// result code defined in <c>ExtractionResult</c>.
        /// </returns>
        ExtractionResult StartParse(RawBytes data, Context initialContext, Context.IDGenerator idGenerator);

        /// <summary>
        /// move next sub node in data file.
        /// </summary>
        /// <param name="data">the raw bytes of the subnode.</param>
        /// <param name="avilableText">Text descripting the data (if available).</param>
        /// <param name="extractAll">extract all data, or until first text.</param>
        /// <returns>
        /// result code defined in <c>ExtractionResult.</c>
        /// </returns>
        ExtractionResult MoveNext(ref RawBytes data, out string avilableText, bool extractAll);
        
        /// <summary>
        /// Get context for the current data.
        /// Note that the resource name is not part of the context returned by the parser, it should be derived
        /// from the container structure by the caller...
        /// </summary>
        /// <returns>The context.</returns>
        Context GetContext();

        /// <summary>
        /// Get the text equivalent - if we have sold the pass...
        /// </summary>
        /// <returns>THe text.</returns>
        RawBytes GetText();

        /// <summary>
        /// Checks whether the parser support data.
        /// </summary>
        /// <param name="data">is the data.</param>
        /// <param name="ctx">The context of the data.</param>
        /// <returns>True if parser can handle data.</returns>
        bool CanParse(RawBytes data, Context ctx);

        /// <summary>
        /// The repository of temporary files. Supplied by the parent/inspector.
        /// </summary>
        IRawBytesRepository RawBytesRepository { get; set; }

        /// <summary>
        /// The place for temporary files. Supplied by the parent/inspector.
        /// </summary>
        string TempFilesFolder { get; set; }

        /// <summary>
        /// Create a copy of this instance.
        /// </summary>
        /// <returns>Copy of this instance.</returns>
        IDataParser Clone();

        /// <summary>
        /// The parser's name, as defined in the configuration file.
        /// </summary>
        string Name { get; }
    }
}
