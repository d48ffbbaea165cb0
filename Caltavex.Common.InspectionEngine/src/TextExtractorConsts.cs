/*
 * Holds text-extraction folder-name constants and the delegate type for obtaining a parser for raw
 * bytes.
 */
namespace Caltavex
{
    public static class TextExtractorConsts
    {
        public const string ExtractionDir = "extrtemp";
        public const string KeyViewLibDir = "kv_lib";
    }

    public delegate IDataParser NewParserRequiredDelegate(Utils.RawBytes data, Common.Policy.Inspector.Context ctx, Common.Policy.Inspector.Context.IDGenerator idGenerator, string callingParserName);
}
