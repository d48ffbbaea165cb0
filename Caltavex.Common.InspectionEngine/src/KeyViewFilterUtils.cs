using System.IO;
using Caltavex.Utils;
using Lorrono.API.Filter;

namespace Caltavex.Common.Wrappers
{
    /// <summary>
    /// Hands an inspected item to the document filter: by its file when it has one, otherwise as a
    /// stream of its bytes.
    /// </summary>
    public static class KeyViewFilterUtils
    {
        public static void SetFilterInputSource(Filter filter, RawBytes data)
        {
            if (data.FilePath != null)
            {
                filter.SetInputSource(data.FilePath);
                return;
            }
            using (Stream stream = data.ToStream())
            {
                filter.SetInputSource(stream);
            }
        }

        /// <summary>Opens the item as a container; returns the document id the filter's extract calls take.</summary>
        public static int ExtractOpenDocument(Filter filter, RawBytes data, ExtractOpenDocConfig config)
        {
            if (data.FilePath != null)
            {
                return (int)filter.ExtractOpenDocument(data.FilePath, config);
            }
            using (Stream stream = data.ToStream())
            {
                return (int)filter.ExtractOpenDocument(stream, config);
            }
        }

        /// <summary>Writes the item's text to the file at textFilePath.</summary>
        public static void DoFilter(Filter filter, RawBytes data, string textFilePath)
        {
            if (data.FilePath != null)
            {
                filter.DoFilter(data.FilePath, textFilePath);
                return;
            }
            using (Stream stream = data.ToStream())
            {
                filter.DoFilter(stream, textFilePath);
            }
        }

        /// <summary>The filter's character set for a Windows code page; KVCS_UNKNOWN for one it has none for.</summary>
        public static KeyViewEncodings GetEncodingByCodePage(int codePage)
        {
            switch (codePage)
            {
                case 932: return KeyViewEncodings.KVCS_SJIS;
                case 936: return KeyViewEncodings.KVCS_GB;
                case 950: return KeyViewEncodings.KVCS_BIG5;
                case 949: return KeyViewEncodings.KVCS_KSC;
                case 1250: return KeyViewEncodings.KVCS_1250;
                case 1251: return KeyViewEncodings.KVCS_1251;
                case 1252: return KeyViewEncodings.KVCS_1252;
                case 1253: return KeyViewEncodings.KVCS_1253;
                case 1254: return KeyViewEncodings.KVCS_1254;
                case 1255: return KeyViewEncodings.KVCS_1255;
                case 1256: return KeyViewEncodings.KVCS_1256;
                case 1257: return KeyViewEncodings.KVCS_1257;
                case 1258: return KeyViewEncodings.KVCS_1258;
                case 28591: return KeyViewEncodings.KVCS_8859_1;
                case 28592: return KeyViewEncodings.KVCS_8859_2;
                case 28593: return KeyViewEncodings.KVCS_8859_3;
                case 28594: return KeyViewEncodings.KVCS_8859_4;
                case 28595: return KeyViewEncodings.KVCS_8859_5;
                case 28596: return KeyViewEncodings.KVCS_8859_6;
                case 28597: return KeyViewEncodings.KVCS_8859_7;
                case 28598: return KeyViewEncodings.KVCS_8859_8;
                case 28599: return KeyViewEncodings.KVCS_8859_9;
                case 28603: return KeyViewEncodings.KVCS_8859_13;
                case 28605: return KeyViewEncodings.KVCS_8859_15;
                case 437: return KeyViewEncodings.KVCS_437;
                case 737: return KeyViewEncodings.KVCS_737;
                case 775: return KeyViewEncodings.KVCS_775;
                case 850: return KeyViewEncodings.KVCS_850;
                case 852: return KeyViewEncodings.KVCS_852;
                case 855: return KeyViewEncodings.KVCS_855;
                case 857: return KeyViewEncodings.KVCS_857;
                case 860: return KeyViewEncodings.KVCS_860;
                case 861: return KeyViewEncodings.KVCS_861;
                case 862: return KeyViewEncodings.KVCS_862;
                case 863: return KeyViewEncodings.KVCS_863;
                case 864: return KeyViewEncodings.KVCS_864;
                case 865: return KeyViewEncodings.KVCS_865;
                case 866: return KeyViewEncodings.KVCS_866;
                case 869: return KeyViewEncodings.KVCS_869;
                case 874: return KeyViewEncodings.KVCS_874;
                case 1200: return KeyViewEncodings.KVCS_UNICODE;
                case 65001: return KeyViewEncodings.KVCS_UTF8;
                case 65000: return KeyViewEncodings.KVCS_UTF7;
                case 20866: return KeyViewEncodings.KVCS_KOI8R;
                case 51932: return KeyViewEncodings.KVCS_EUC_JP;
                case 51949: return KeyViewEncodings.KVCS_EUC_KSC;
                case 54936: return KeyViewEncodings.KVCS_GB18030;
                default: return KeyViewEncodings.KVCS_UNKNOWN;
            }
        }
    }
}
