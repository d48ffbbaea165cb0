using System;

namespace Caltavex
{                    
    #region KVErrorCode
    /// <summary>
    /// Return values for the KeyView methods.
    /// You can get detailed information of the error by calling GetLastError on KVStruct
    /// </summary>
    public enum KVErrorCode
    {
        /// <summary>
        /// Success.
        /// </summary>
        KVERR_Success = 0,

        /// <summary>
        /// The DLL could not be found. 
        /// </summary>
        KVERR_DLLNotFound = 1,

      	/// <summary>
        /// Out of memory.
        /// </summary>
        KVERR_OutOfCore,

      	/// <summary>
        /// Process was cancelled
        /// </summary>
        KVERR_processCancelled,

      	/// <summary>
        /// An error opening or reading the input stream.
        /// KVStruct::INPUTSRC::SetSrcFile 
        /// (KVStruct::CMDSWITCHES::OOPSrcFile in versions prior to 9.4.1).
        /// </summary>
        KVERR_badInputStream,

        /// <summary>
        /// An error with producing the output.
        /// KVStruct::OUTPUTAREA::SetOutTypeFile 
        /// (KVStruct::CMDSWITCHES::OOPOutType in versions prior to 9.4.1).
        /// </summary>
        KVERR_badOutputType,

        /// <summary>
        /// A general unhandled exception occurred.
        /// </summary>
        KVERR_General,

      	/// <summary>
        /// File format not supported.
        /// </summary>
        KVERR_FormatNotSupported,

        /// <summary>
        /// File format is password protected.
        /// KeyView couldn't decrypt it, 
        /// or the same password was not used by the multiple files in the job.
        /// KVStruct::INPUTSRC::SetPassword 
        /// (KVStruct::CMDSWITCHES::SrcPassword in versions prior to 9.4.1).
        /// </summary>
        KVERR_PasswordProtected,

        /// <summary>
        /// Couldn't find the Microsoft Word application for offline filtering.
        /// Offline filtering is using Automation (OLE), hence Word application must be installed.
        /// </summary>
        KVERR_ADSNotFound,

        /// <summary>
        /// Unknown format.
        /// The format Detect function could not recognize the input file.
        /// </summary>
        KVERR_AutoDetFail, 

        /// <summary>
        /// Unknown format. 
        /// The internal format detection module could not recognize the input file.
        /// The detection was done as part of a different API function, such as Run.
        /// </summary>
        KVERR_AutoDetNoFormat,

      	/// <summary>
        /// Reader initialization error.
        /// </summary>
        KVERR_ReaderInitError,

        /// <summary>
        /// No reader.
        /// </summary>
        KVERR_NoReader,

        /// <summary>
        /// An error attempting to open the output file.
        /// </summary>
        KVERR_CreateOutputFileFailed,

        /// <summary>
        /// An error creating and attempting to open the output file.
        /// </summary>
        KVERR_CreateTempFileFailed,

        /// <summary>
        /// An error writing to the output file.
        /// </summary>
        KVERR_ErrorWritingToOutputFile,

        /// <summary>
        /// An error creating a local process with kvoop.exe.
        /// </summary>
        KVERR_CreateProcessFailed,

        /// <summary>
        /// An error waiting for the local process.
        /// </summary>
        KVERR_WaitForChildFailed,

        /// <summary>
        /// Timed out waiting for the local process.
        /// </summary>
        KVERR_ChildTimeOut,

        /// <summary>
        /// Archive file not found.
        /// KeyView tries to locate the embedded/archived files in the 
        /// same directory as the top level file.
        /// This error indicates that the archive file is missing.
        /// </summary>
        KVERR_ArchiveFileNotFound,

        /// <summary>
        /// A fatal error occurred when attempting to decompress/extract
        /// an archive file.
        /// </summary>
        KVERR_ArchiveFatalError
    }
    #endregion

    #region KVFilterConfigOptions
    /// <summary>
    /// Options for KVSetFilterConfigOption.
    /// </summary>
    public enum KVFilterConfigOptions
    {
        /// <summary>
        /// The argument data buffer data for KVSetFilterConfigOption 
        /// is the name of the primary input source file.  
        /// Could represent a relative/absolute path.
        /// </summary>
        KVFLT_SETOOPSRCFILE = 0,
        /// <summary>
        /// The argument data buffer data for KVSetFilterConfigOption 
        /// is the name of the directory to store the temporary files.
        /// Could represent a relative/absolute path.  
        /// Must not be a Universal Naming Convention (UNC) path.
        /// </summary>
        KVFLT_SETTEMPDIRECTORY = 2,
        /// <summary>
        /// The argument data buffer data for KVSetFilterConfigOption 
        /// is a string containing the name of an input + output information XML file.
        /// This file contains all the needed information 
        /// (like SrcPassword for example) as elements in the file,
        /// every time a filtering operation should take place.
        /// </summary>
        KVFLT_SETXMLCONFIGINFO = 3,
        /// <summary>
        /// The argument data buffer data for KVSetFilterConfigOption 
        /// is the file password.
        /// </summary>
        KVFLT_SETSRCPASSWORD = 4,
        /// <summary>
        /// This option turns on layout recognition of a pdf.
        /// </summary>
        KVFLT_LOGICALPDF = 5,
        /// <summary>
        /// If any Revision Marks exist in the input file,
        /// they will be included in the resulting output.
        /// </summary>
        KVFLT_INCLREVISIONMARK = 6,
        /// <summary>
        /// This option specifies that embedded objects will not
        /// processed (i.e. filtered/recognized).
        /// </summary>
        KVFLT_NOEMBEDDEDOBJECT = 7,
        /// <summary>
        /// If any Hidden Text exists in the input file,
        /// it will be included in the resulting output.
        /// </summary>
        KVFLT_SHOWHIDDENTEXT = 8,
        /// <summary>
        /// This option specifies that comments will not
        /// be included in the output.
        /// </summary>
        KVFLT_NOCOMMENTS = 9, 
        /// <summary>
        /// If a PDF uses the Date field code, 
        /// specify which string will be used in the resulting text.
        /// </summary>
        KVFLT_SHOWDATEFIELDCODE = 10,
        /// <summary>
        /// This option specifies that embedded fonts in a PDF
        /// should be ignored.
        /// </summary>
        KVFLT_SKIPEMBEDDEDFONT = 11,
        /// <summary>
        /// If a PDF uses the FileName field code, 
        /// specify which string will be used in the resulting text.
        /// </summary>
        KVFLT_SHOWFILENAMEFIELDCODE = 12,
        /// <summary>
        /// If a PDF contains soft hyphen character or the input charset 
        /// is kvcsUnicode, set KVFLT_KEEPSOFTHYPHEN option 
        /// to keep the soft hyphen character in the output.
        /// </summary>
        KVFLT_KEEPSOFTHYPHEN = 13
    }
    #endregion

    #region KV_FLAGS
    /// <summary>
    /// Invocation flags for the KeyView methods.
    /// </summary>
    [Flags]
    public enum KV_FLAGS : uint
    {
        /// <summary>
        /// Bit-31 (1073741824) - Content Access capability allowed 
        /// in this invocation.
        /// </summary>
        KVF_CONTENTACCESS    = 0x40000000,

        /// <summary>
        /// Bit-30 (536870912) - Meta-Data capability allowed 
        /// in this invocation.
        /// </summary>
        KVF_METADATA         = 0x20000000,

        /// <summary>
        /// Bit-29 (268435456) - Run the filter out-of-process, 
        /// on the local machine (KVOOP.EXE) for this invocation.
        /// </summary>
        KVF_OUTOFPROCESS     = 0x10000000,

        /// <summary>
        /// Bit-32 (2147483648) - Run the filter in-process
        /// for this invocation.
        /// </summary>
        KVF_INPROCESS        = 0x80000000,

        /// <summary>
        /// Bit-28 (134217728) - Plain text flag.
        /// Add the Header and Footer tag marks 
        /// into the beginning and ending of the output file 
        /// for this invocation.
        /// </summary>
        KVF_HEADERFOOTERTAGS = 0x08000000,

        /// <summary>
        /// Bit-27 (67108864) - The content of the Header and Footer 
        /// will be included in the output stream for this invocation.
        /// </summary>
        KVF_HEADERFOOTER     = 0x04000000,

        /// <summary>
        /// Bit-26 (33554432) - Unicode MSB,LSB (Big-Endian) 'FFFE'
        /// byte-order marker for the output file for this invocation.
        /// </summary>
        KVF_UNICODEMSBLSB    = 0x02000000,

        /// <summary>
        /// Bit-25 (16777216) - Unicode LSB,MSB (Little-Endian) 'FEFF'
        /// byte-order marker for the output file for this invocation.
        /// </summary>
        KVF_UNICODELSBMSB    = 0x01000000,

        /// <summary>
        /// Bit-24 (8388608) - Unicode marker 'FEFF' or 'FFFE'
        /// for the output file for this invocation.
        /// KVF_UNICODE xxx can only be enabled if the output.OutputCharSet
        /// was set to kvcsUnicode.
        /// </summary>
        KVF_UNICODEMARKER    = 0x00800000,

        /// <summary>
        /// Bit-23 (4194304) - Do not perform character set conversion.
        /// This will most likely produce corrupt output that can 
        /// only be handled by a character set specific application.
        /// </summary>
        KVF_NODEFAULTCHARSETCONVERT    = 0x00400000,

        /// <summary>
        /// This option is being deprecated.
        /// Bit-22 (2097152) - Log to logfile.txt by default in the current
        /// directory when operating Out of Process.
        /// </summary>
        KVF_OOPLOGON           = 0x00200000,

        /// <summary>
        /// Unused
        /// </summary>
        KVF_OOPMEMTRACEON      = 0x00100000,

        /// <summary>
        /// This option is being deprecated.
        /// Bit-20 (524288) - Overrides KVOOP.INI's LogFile=ON option for this 
        /// invocation only.
        /// </summary>
        KVF_OOPLOGOFF          = 0x00080000,

        /// <summary>
        /// Unused
        /// </summary>
        KVF_OOPMEMTRACEOFF     = 0x00040000,

        /// <summary>
        /// Bit-18 (131072) - Note in KeyView 11.0 this flag has extra 
        /// semantics. When used with KVGetRawText this filters the
        /// contents of the container but not the container itself. Previous
        /// releases would only allow retrieval of text items (like from filter water)
        /// from the container, this option allows the entire filter hierarchy
        /// to be returned. On systems that use automation this option has no
        /// effect.
        /// </summary>
        KVF_FILTERCONTAINERCONTENT    = 0x00020000,  
 
        /// <summary>
        /// This won't be supported in KeyView 11.0, use KVF_INPROCESS instead.
        /// Bit-17 (65536) - Operate Out of Process by internal method, 
        /// using the API functions KVLogOn and KVLogOff. 
        /// This is for the API Sample C program only.
        /// </summary>
        KVF_OOPINTERNAL    = 0x00010000,       

        /// <summary>
        /// Bit-15 (32768) - Indicates whether Detect should do out-of-process
        /// detection.
        /// </summary>
        KVF_DETECT_OUTOFPROCESS  = (int)1 << 15,

        /// <summary>
        /// Bit-14 (16384) - Indicates whether Detect should do in-process
        /// detection.
        /// </summary>
        KVF_DETECT_INPROCESS     = (int)1 << 14  
    }
    #endregion

    #region Page Direction of PDF
    /// <summary>
    /// Direction Mode of page
    /// </summary>
    public enum LPDF_DIRECTION
    {
        /// <summary>
        /// Do not adjust text direction.
        /// This is the default mode.
        /// </summary>
        LPDF_RAW = 0,

        /// <summary>
        /// Adjust for Left-To-Right text direction.
        /// </summary>
        LPDF_LTR,

        /// <summary>
        /// Adjust for Right-To-Left text direction.
        /// </summary>
        LPDF_RTL,

        /// <summary>
        /// Automatically adjust text direction.
        /// </summary>
        LPDF_AUTO
    }
    #endregion

    #region KVCharSet
    /// <summary>
    /// Well Known character set that KeyView supports.
    /// </summary>
    public enum KVCharSet
    {
        /// <summary>
        /// Unknown character set.
        /// </summary>
        KVCS_UNKNOWN =   0,     //0,

        /// <summary>
        /// Japanese-Shift JIS.
        /// </summary>
        KVCS_SJIS,              //1,

        /// <summary>
        /// Simplified Chinese-GB (CP936).
        /// </summary>
        KVCS_GB,                //2,

        /// <summary>
        /// Tranditional Chinese-BIG5.
        /// </summary>
        KVCS_BIG5,              //3,

        /// <summary>
        /// Korean-KSC (CP949).
        /// </summary>
        KVCS_KSC,               //4,

        /// <summary>
        /// Eastern European (CP1250).
        /// </summary>
        KVCS_1250,              //5,

        /// <summary>
        /// Cyrillic (CP1251).
        /// </summary>
        KVCS_1251,              //6,

        /// <summary>
        /// Western (CP1252).
        /// </summary>
        KVCS_1252,              //7,

        /// <summary>
        /// Greek (CP1253).
        /// </summary>
        KVCS_1253,              //8,

        /// <summary>
        /// Turkish (CP1254).
        /// </summary>
        KVCS_1254,              //9,

        /// <summary>
        /// Hebrew (CP1255).
        /// </summary>
        KVCS_1255,              //10,

        /// <summary>
        /// Arabic (CP1256).
        /// </summary>
        KVCS_1256,              //11,

        /// <summary>
        /// Baltic (CP1257).
        /// </summary>
        KVCS_1257,              //12,

        /// <summary>
        /// Vietnamese (CP1258).
        /// </summary>
        KVCS_1258,              //13,

        /// <summary>
        /// Latin 1 (Western European).
        /// </summary>
        KVCS_8859_1,            //14,

        /// <summary>
        /// Latin 2 (Central European).
        /// </summary>
        KVCS_8859_2,            //15,

        /// <summary>
        /// Latin 3 (SouthEastern European).
        /// </summary>
        KVCS_8859_3,            //16,

        /// <summary>
        /// Latin 4 (Baltic languages).
        /// </summary>
        KVCS_8859_4,            //17,

        /// <summary>
        /// Latin/Cyrillic.
        /// </summary>
        KVCS_8859_5,            //18,

        /// <summary>
        /// Latin/Arabic.
        /// </summary>
        KVCS_8859_6,            //19,

        /// <summary>
        /// Latin/Greek.
        /// </summary>
        KVCS_8859_7,            //20,

        /// <summary>
        /// Latin/Hebrew.
        /// </summary>
        KVCS_8859_8,            //21,

        /// <summary>
        /// Latin 5 (Turkish).
        /// </summary>
        KVCS_8859_9,            //22,

        /// <summary>
        /// Latin 8 (Celtic).
        /// </summary>
        KVCS_8859_14,           //23,

        /// <summary>
        /// Latin 9 (Alt Western European, EURO symbol).
        /// </summary>
        KVCS_8859_15,           //24,

        /// <summary>
        /// DOS U.S. (CodePage 437).
        /// </summary>
        KVCS_437,               //25,

        /// <summary>
        /// DOS Greek (CodePage 737).
        /// </summary>
        KVCS_737,               //26,

        /// <summary>
        /// DOS Baltic (CodePage 775).
        /// </summary>
        KVCS_775,               //27,

        /// <summary>
        /// DOS Latin-1 (CodePage 850).
        /// </summary>
        KVCS_850,               //28,

        /// <summary>
        /// DOS Greek (CodePage 851).
        /// </summary>
        KVCS_851,               //29,

        /// <summary>
        /// DOS Latin-2 (CodePage-852).
        /// </summary>
        KVCS_852,               //30,

        /// <summary>
        /// DOS Cyrillic (CodePage 855).
        /// </summary>
        KVCS_855,               //31,

        /// <summary>
        /// DOS Turkish (CodePage 857).
        /// </summary>
        KVCS_857,               //32,

        /// <summary>
        /// DOS Portuguese (CodePage 860).
        /// </summary>
        KVCS_860,               //33,

        /// <summary>
        /// DOS Icelandic (CodePage 861).
        /// </summary>
        KVCS_861,               //34,

        /// <summary>
        /// DOS Hebrew-OEM (CodePage 862).
        /// </summary>
        KVCS_862,               //35,

        /// <summary>
        /// DOS Canadian-French (CodePage 863).
        /// </summary>
        KVCS_863,               //36,

        /// <summary>
        /// DOS Arabic (CodePage 864).
        /// </summary>
        KVCS_864,               //37,

        /// <summary>
        /// DOS Nordic (CodePage 865).
        /// </summary>
        KVCS_865,               //38,

        /// <summary>
        /// DOS Cyrillic-Russian (CodePage 866).
        /// </summary>
        KVCS_866,               //39,

        /// <summary>
        /// DOS Greek 2 (CodePage 869).
        /// </summary>
        KVCS_869,               //40,

        /// <summary>
        /// Thai (CodePage 874).
        /// </summary>
        KVCS_874,               //41,

        /// <summary>
        /// Special character set for PDF documents that
        /// were created on MAC system(use Mac Roman encoding).
        /// </summary>
        KVCS_PDFMACDOC,         //42,

        /// <summary>
        /// Special character set for PDF documents that
        /// were created on WINDOWS system(use Win Ansi encoding).
        /// </summary>
        KVCS_PDFWINDOC,         //43,

        /// <summary>
        /// Labeled the Standard encoding on Adobe Reader.
        /// </summary>
        KVCS_STDENC,            //44,

        /// <summary>
        /// This is the default encoding of PDF format.
        /// </summary>
        KVCS_PDFDOC,            //45,

        /// <summary>
        /// EBCDIC US/Canada (CodePage 037).
        /// </summary>
        KVCS_037,               //46,

        /// <summary>
        /// EBCDIC Turkey(Latin-5 alt) (CodePage 1026).
        /// </summary>
        KVCS_1026,              //47,

        /// <summary>
        /// EBCDIC International (CodePage 500).
        /// </summary>
        KVCS_500,               //48,

        /// <summary>
        /// EBCDIC Greek-Modern (CodePage 875).
        /// </summary>
        KVCS_875,               //49,

        /// <summary>
        /// Lotus Multibyte (CodePage 0.307).
        /// </summary>
        KVCS_LMBCS,             //50,

        /// <summary>
        /// Standard Unicode.
        /// </summary>
        KVCS_UNICODE,           //51,

        /// <summary>
        /// UTF-16BE, UTF-16LE, UTF-16(BOM).
        /// </summary>
        KVCS_UTF16,             //52,

        /// <summary>
        /// UTF-8.
        /// </summary>
        KVCS_UTF8,              //53,

        /// <summary>
        /// UTF-7.
        /// </summary>
        KVCS_UTF7,              //54,

        /// <summary>
        /// Japanese-ISO-2022.
        /// </summary>
        KVCS_2022_JP,           //55,

        /// <summary>
        /// Simplified Chinese (CNS11643).
        /// </summary>
        KVCS_2022_CN,           //56,

        /// <summary>
        /// PC Korean-ISO-2022.
        /// </summary>
        KVCS_2022_KR,           //57,

        /// <summary>
        /// WordPerfect 6.x.
        /// </summary>
        KVCS_WP6X,              //58,

        /// <summary>
        /// Apple Western.
        /// </summary>
        KVCS_10000,             //59,

        /// <summary>
        /// ISO-2022 Korean.
        /// </summary>
        KVCS_KSC5601,           //60,

        /// <summary>
        /// ISO-2022 Chinese.
        /// </summary>
        KVCS_GB2312,            //61,

        /// <summary>
        /// ISO-2022 Chinese.
        /// </summary>
        KVCS_GB12345,           //62,

        /// <summary>
        /// Full set Traditional Chinese only.
        /// </summary>
        KVCS_CNS11643,          //63,

        /// <summary>
        /// ISO-2022 Japanese 2nd level.
        /// </summary>
        KVCS_JIS0201,           //64,

        /// <summary>
        /// ISO-2022 Japanese 2nd level.
        /// </summary>
        KVCS_JIS0212,           //65,

        /// <summary>
        /// Extended Unix-Code Japanese EUC-JP.
        /// </summary>
        KVCS_EUC_JP,            //66,

        /// <summary>
        /// Extended Unix-Code Chinese EUC-GB.
        /// </summary>
        KVCS_EUC_GB,            //67,

        /// <summary>
        /// Extended Unix-Code Chinese EUC-BIG5.
        /// </summary>
        KVCS_EUC_BIG5,          //68,

        /// <summary>
        /// Extended Unix-Code Korean EUC-KSC.
        /// </summary>
        KVCS_EUC_KSC,           //69,

        /// <summary>
        /// Hebrew 424.
        /// </summary>
        KVCS_424,               //70,

        /// <summary>
        /// EBCDIC Hebrew (CodePage 856).
        /// </summary>
        KVCS_856,               //71,

        /// <summary>
        /// EBCDIC Arabic (CodePage 1006).
        /// </summary>
        KVCS_1006,              //72,

        /// <summary>
        /// Russian-KOI8-R (CodePage 20866).
        /// </summary>
        KVCS_KOI8R,             //73,

        /// <summary>
        /// Japanese-PDF.
        /// </summary>
        KVCS_PDF_JAPAN1,        //74,

        /// <summary>
        /// Korean-PDF.
        /// </summary>
        KVCS_PDF_KOREA1,        //75,

        /// <summary>
        /// Simplified Chinese-PDF.
        /// </summary>
        KVCS_PDF_GB1,           //76,

        /// <summary>
        /// Tranditional Chinese-PDF.
        /// </summary>
        KVCS_PDF_CNS1,          //77,

        /// <summary>
        /// Strict Mode conversion.
        /// </summary>
        KVCS_2022_JP_8,         //78,

        /// <summary>
        /// DOS Arabic (Code Page 720).
        /// </summary>
        KVCS_720,               //79,

        /// <summary>
        /// VISCII Vietnamese (CodePage 1258).
        /// </summary>
        KVCS_VISCII,            //80,

        /// <summary>
        /// Latin 6 (Nordic Languages).
        /// </summary>
        KVCS_8859_10,           //81,

        /// <summary>
        /// Latin 7 (Baltic Rim).
        /// </summary>
        KVCS_8859_13,           //82,

        /// <summary>
        /// Devanagari.
        /// </summary>
        KVCS_57002,             //83,

        /// <summary>
        /// Bengali.
        /// </summary>
        KVCS_57003,             //84,

        /// <summary>
        /// Tamil.
        /// </summary>
        KVCS_57004,             //85,

        /// <summary>
        /// Telugu.
        /// </summary>
        KVCS_57005,             //86,

        /// <summary>
        /// Assamese.
        /// </summary>
        KVCS_57006,             //87,

        /// <summary>
        /// Oriya.
        /// </summary>
        KVCS_57007,             //88,

        /// <summary>
        /// Kannada.
        /// </summary>
        KVCS_57008,             //89,

        /// <summary>
        /// Malayalam.
        /// </summary>
        KVCS_57009,             //90,

        /// <summary>
        /// Gujarati.
        /// </summary>
        KVCS_57010,             //91,

        /// <summary>
        /// Punjabi.
        /// </summary>
        KVCS_57011,             //92,

        /// <summary>
        /// GB18030b2.
        /// </summary>
        KVCS_GB18030b2,         //93,

        /// <summary>
        /// GB18030.
        /// </summary>
        KVCS_GB18030,           //94,

        /// <summary>
        /// Latin/Thai (CodePage 874).
        /// </summary>
        KVCS_8859_11,           //95,

        /// <summary>
        /// Latin/Romania (CodePage 28605).
        /// </summary>
        KVCS_8859_16,           //96,

        /// <summary>
        /// Macintosh Arabic.
        /// </summary>
        KVCS_ARABICMAC,         //97,

        /// <summary>
        /// Ukrainian.
        /// </summary>
        KVCS_KOI8U,             //98,

        /// <summary>
        /// Simplified Chinese.
        /// </summary>
        KVCS_HZGB2312,          //99,

        /// <summary>
        /// When outputting to a KVCS_UNICODE character set attempt
        /// to pass through the character from the input if possible.
        /// </summary>
        KVCS_DONTCHANGE,        //100,

        /// <summary>
        /// The last identifier.
        /// </summary>
        KVCS_LAST               //101
    }
    #endregion
}
