using System.Collections.Generic;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;


namespace Caltavex
{
    /// <summary>
    /// Describes properties that are known to the parser as something to modulate its behaviour.
    /// The values are provided by the help class.
    /// </summary>
    public enum DataInfo
    {
        /// <summary>
        /// User Name for accessing containers (Zip etc.) or inspecting DRM.
        /// </summary>
        User,

        /// <summary>
        /// Password for accessing containers (Zip etc.) or inspecting DRM.
        /// </summary>
        Password,

        /// <summary>
        /// path of user id file
        /// </summary>
        UserIdFile,
    }

    /// <summary>
    /// A delegate for calling whoever sent the parser to inspect some data.
    /// </summary>
    /// <param name="ctx">Inspected data's context.</param>
    /// <param name="dataInfo">Data to be retrieved.</param>
    public delegate void GetMoreDataInfoDelegate(Context ctx, IDictionary<DataInfo,string> dataInfo);

    /// <summary>
    /// Interface for calling back to the Inspector.
    /// </summary>
    public interface IDataParserHelper
    {
        /// <summary>
        /// Get more data regarding the file.
        /// </summary>
        void GetMoreDataInfo(Context ctx, IDictionary<DataInfo, string> dataInfo);

        /// <summary>
        /// Get a new parser for the supplied data.
        /// </summary>
        /// <param name="data">Container data to parse.</param>
        /// <param name="ctx">Sub-Resource's context.</param>
        /// <param name="idGenerator">generator for unique IDs within the current item/inspection context</param>
        /// <param name="callingParserName">last parser that was called in the chain</param>
        /// <returns>The new parser, or null if none could be found.</returns>
        IDataParser GetNewParser(RawBytes data, Context ctx, Context.IDGenerator idGenerator, string callingParserName);

        /// <summary>
        /// Update the thread priority according to the context.
        /// </summary>
        /// <param name="ctx">The context.</param>
        void UpdateParserPriority(Caltavex.Common.Policy.Inspector.Context ctx);
    }
}
