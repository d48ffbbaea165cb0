/*
 * Turns KVErrorCode results into exceptions and converts between KVCharSet values and .NET
 * Encoding objects by code page number, in both directions. The two converters are separate switch
 * tables, so any new charset must be added to both. They do not round-trip exactly, because
 * several code pages collapse onto one KVCharSet. Unmapped input falls back to UTF-8 in one
 * direction and to KVCS_UNKNOWN in the other.
 */
using System;
using System.Text;

namespace Caltavex
{
	public static class KeyViewUtils
	{
		/// <summary>
		/// Only KVERR_Success passes. For any other code, the caller's message is formatted and the
		/// code is appended. For example, ("Open {0}", "a.doc") gives "Open a.doc. Error " followed
		/// by the enum member name, or by its number if the value is not a defined member.
		/// </summary>
		public static void ThrowOnError(KVErrorCode error, string messageFormat, params object[] args)
		{
			if (error != KVErrorCode.KVERR_Success)
			{
                // Formatting happens only on failure, so a format string that refers to more
                // placeholders than args raises FormatException instead of the intended error.
                string message = string.Format(messageFormat, args);
                message = string.Format("{0}. Error {1}", message, error);
				// A plain System.Exception is thrown, so callers cannot catch this case by a more
				// specific type.
				throw new Exception(message);
			}
		}

        /// <summary>
        /// Encoding.GetEncoding throws if the code page is not available in the running framework;
        /// the UTF-8 fallback at the end covers only charsets missing from this switch.
        /// </summary>
        public static Encoding GetEncoding(KVCharSet charSet)
        {
            switch (charSet)
            {
                case KVCharSet.KVCS_8859_6: return Encoding.GetEncoding(28596);
                case KVCharSet.KVCS_1256: return Encoding.GetEncoding(1256);
                case KVCharSet.KVCS_8859_4: return Encoding.GetEncoding(28594);
                case KVCharSet.KVCS_1257: return Encoding.GetEncoding(1257);
                case KVCharSet.KVCS_8859_2: return Encoding.GetEncoding(28592);
                case KVCharSet.KVCS_1250: return Encoding.GetEncoding(1250);
                case KVCharSet.KVCS_GB2312: return Encoding.GetEncoding(936);
                case KVCharSet.KVCS_BIG5: return Encoding.GetEncoding(950);
                case KVCharSet.KVCS_8859_5: return Encoding.GetEncoding(28595);
                case KVCharSet.KVCS_KOI8R: return Encoding.GetEncoding(20866);
                case KVCharSet.KVCS_KOI8U: return Encoding.GetEncoding(21866);
                case KVCharSet.KVCS_1251: return Encoding.GetEncoding(1251);
                case KVCharSet.KVCS_8859_7: return Encoding.GetEncoding(28597);
                case KVCharSet.KVCS_1253: return Encoding.GetEncoding(1253);
                case KVCharSet.KVCS_8859_8: return Encoding.GetEncoding(38598);
                case KVCharSet.KVCS_1255: return Encoding.GetEncoding(1255);
                case KVCharSet.KVCS_EUC_JP: return Encoding.GetEncoding(51932);
                case KVCharSet.KVCS_2022_JP: return Encoding.GetEncoding(50220);
                case KVCharSet.KVCS_KSC5601: return Encoding.GetEncoding(949);
                case KVCharSet.KVCS_EUC_KSC: return Encoding.GetEncoding(51949);
                case KVCharSet.KVCS_8859_3: return Encoding.GetEncoding(28593);
                case KVCharSet.KVCS_8859_15: return Encoding.GetEncoding(28605);
                case KVCharSet.KVCS_874: return Encoding.GetEncoding(874);
                case KVCharSet.KVCS_8859_9: return Encoding.GetEncoding(28599);
                case KVCharSet.KVCS_1254: return Encoding.GetEncoding(1254);

                case KVCharSet.KVCS_UTF7: return Encoding.GetEncoding(65000);
                case KVCharSet.KVCS_UTF8: return Encoding.GetEncoding(65001);
                // KVCS_UNICODE and KVCS_UTF16 both give Encoding.Unicode (little-endian UTF-16),
                // and GetCharSet maps that back to KVCS_UNICODE only.
                case KVCharSet.KVCS_UNICODE: return Encoding.Unicode;
                case KVCharSet.KVCS_UTF16: return Encoding.Unicode;
                case KVCharSet.KVCS_1258: return Encoding.GetEncoding(1258);
                case KVCharSet.KVCS_8859_1: return Encoding.GetEncoding(28591);
                case KVCharSet.KVCS_1252: return Encoding.GetEncoding(1252);
            }
            return Encoding.UTF8;
        }

        /// <summary>
        /// Reads encoding.CodePage first, so a null encoding throws NullReferenceException.
        /// </summary>
        public static KVCharSet GetCharSet(Encoding encoding)
        {
            int page = encoding.CodePage;
            switch (page)
            {
                case 28596: return KVCharSet.KVCS_8859_6;
                case 1256: return KVCharSet.KVCS_1256;
                case 28594: return KVCharSet.KVCS_8859_4;
                case 1257: return KVCharSet.KVCS_1257;
                case 28592: return KVCharSet.KVCS_8859_2;
                case 1250: return KVCharSet.KVCS_1250;
                case 936: return KVCharSet.KVCS_GB2312;
                case 950: return KVCharSet.KVCS_BIG5;
                case 28595: return KVCharSet.KVCS_8859_5;
                case 20866: return KVCharSet.KVCS_KOI8R;
                case 21866: return KVCharSet.KVCS_KOI8U;
                case 1251: return KVCharSet.KVCS_1251;
                case 28597: return KVCharSet.KVCS_8859_7;
                case 1253: return KVCharSet.KVCS_1253;
                case 38598: return KVCharSet.KVCS_8859_8;
                case 1255: return KVCharSet.KVCS_1255;
                case 51932: return KVCharSet.KVCS_EUC_JP;
                case 50220: return KVCharSet.KVCS_2022_JP;
                // Code pages 50221 and 932 also map to KVCS_2022_JP, so GetEncoding(GetCharSet(e))
                // for e with code page 932 yields code page 50220, not 932.
                case 50221: return KVCharSet.KVCS_2022_JP;
                case 932: return KVCharSet.KVCS_2022_JP;
                // Code page 52936 shares KVCS_GB2312 with 936, and converting back always gives
                // 936.
                case 52936: return KVCharSet.KVCS_GB2312;
                case 949: return KVCharSet.KVCS_KSC5601;
                case 51949: return KVCharSet.KVCS_EUC_KSC;
                case 28593: return KVCharSet.KVCS_8859_3;
                case 28605: return KVCharSet.KVCS_8859_15;
                case 874: return KVCharSet.KVCS_874;
                case 28599: return KVCharSet.KVCS_8859_9;
                case 1254: return KVCharSet.KVCS_1254;

                case 1200: return KVCharSet.KVCS_UNICODE;
                // Big-endian UTF-16 (1201) also becomes KVCS_UNICODE, which converts back to
                // little-endian Encoding.Unicode.
                case 1201: return KVCharSet.KVCS_UNICODE;
                case 65000: return KVCharSet.KVCS_UTF7;
                case 65001: return KVCharSet.KVCS_UTF8;
                case 1258: return KVCharSet.KVCS_1258;
                case 28591: return KVCharSet.KVCS_8859_1;
                // Encoding.ASCII (20127) is reported as KVCS_1252, which converts back to code
                // page 1252.
                case 20127: return KVCharSet.KVCS_1252;
                case 1252: return KVCharSet.KVCS_1252;
            }
            // Callers get KVCS_UNKNOWN rather than an exception for any code page not listed.
            return KVCharSet.KVCS_UNKNOWN;
        }
	}

	public abstract class KVConsts
	{
		/// <summary>
		/// As a const, the value is compiled into every calling assembly, so those assemblies must
		/// be rebuilt if it changes.
		/// </summary>
		public const Int32 KVFLTINTERFACE_REVISION = 6;
	}
}
