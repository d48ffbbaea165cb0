namespace Caltavex.Common.Wrappers
{
    /// <summary>
    /// The character sets the document filter writes its text in, by the filter's own names (the
    /// filter takes a name and looks it up; a name it does not know is its "unknown", which leaves
    /// the text in the document's own character set). KVCS_ISO10646UCS2LSB is little-endian UCS-2.
    /// </summary>
    public enum KeyViewEncodings
    {
        KVCS_UNKNOWN,
        KVCS_ISO10646UCS2LSB,
        KVCS_SJIS,
        KVCS_GB,
        KVCS_BIG5,
        KVCS_KSC,
        KVCS_1250,
        KVCS_1251,
        KVCS_1252,
        KVCS_1253,
        KVCS_1254,
        KVCS_1255,
        KVCS_1256,
        KVCS_1257,
        KVCS_1258,
        KVCS_8859_1,
        KVCS_8859_2,
        KVCS_8859_3,
        KVCS_8859_4,
        KVCS_8859_5,
        KVCS_8859_6,
        KVCS_8859_7,
        KVCS_8859_8,
        KVCS_8859_9,
        KVCS_8859_13,
        KVCS_8859_15,
        KVCS_437,
        KVCS_737,
        KVCS_775,
        KVCS_850,
        KVCS_852,
        KVCS_855,
        KVCS_857,
        KVCS_860,
        KVCS_861,
        KVCS_862,
        KVCS_863,
        KVCS_864,
        KVCS_865,
        KVCS_866,
        KVCS_869,
        KVCS_874,
        KVCS_UNICODE,
        KVCS_UTF8,
        KVCS_UTF7,
        KVCS_KOI8R,
        KVCS_EUC_JP,
        KVCS_EUC_KSC,
        KVCS_GB18030
    }
}
