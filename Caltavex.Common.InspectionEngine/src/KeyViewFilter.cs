/*
 * Wraps the native KeyView filter library: a function table is loaded once per process from
 * kvfilter.so, and each instance then opens its own session context that every query passes back
 * to the library. Most methods require a file-backed RawBytes and hand its path to a table entry,
 * turning the result codes into booleans, nulls or exceptions. Summary arrays returned by the
 * library are copied into managed KVInfoElement lists first and freed through the library
 * afterwards. KeyViewDir is read whenever a session is created, so it must be set before an
 * instance is constructed.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Caltavex.Utils;


namespace Caltavex
{
#region  Interface for KeyView Filter SDK by Verity


public class KeyViewFilter : IDisposable
{

    /// <summary>
    /// Shared by all instances so that only one thread at a time can load the static function table
    /// in InitInterface_.
    /// </summary>
    static object initLock_ = new Object();


    /// <summary>
    /// Managed copy of one summary entry: type takes the element's pcType text and value its
    /// converted data as text.
    /// </summary>
    public class KVInfoElement
    {
        public string type;
        public string value;
    }


    /// <summary>
    /// Native type tags read from each element's type field; ParseSummaryInfo_ picks how to read
    /// data from this tag.
    /// </summary>
    public enum KVSumInfoType
    {
        KV_String = 1,      // ZTCHAR string
        KV_Int4 = 2,        // 4 byte integer
        KV_DateTime = 3,    // date and time (KVDateTime structure)
        KV_ClipBoard = 4,   // clipboard (not implemented)
        KV_Bool = 5,        // boolean
        KV_Unicode = 6,     // UNICODE string
        KV_IEEE8 = 7,       // double precision float value
        KV_Other = 8,       // Value not supported yet
    };


    /// <summary>
    /// Members count up from 0, so KV_Objects is 36 (0x24); the explicit 0x25 pins KV_FileVersion,
    /// and the members after it continue to KV_UserDefined = 0x2A.
    /// </summary>
    public enum KVSumType
    {
        KV_CodePage,
        KV_Title,
        KV_Subject,
        KV_Author,
        KV_Keywords,
        KV_Comments,
        KV_Template,
        KV_LastAuthor,
        KV_RevNumber,
        KV_EditTime,
        KV_LastPrinted,
        KV_Create_DTM,
        KV_LastSave_DTM,
        KV_PageCount,
        KV_WordCount,
        KV_CharCount,
        KV_ThumbNail,
        KV_AppName,
        KV_Security,
        KV_Category,
        KV_PresentationTarget,
        KV_Bytes,
        KV_Lines,
        KV_Paragraphs,
        KV_Slides,
        KV_Notes,
        KV_HiddenSlides,
        KV_MMClips,
        KV_ScaleCrop,
        KV_HeadingPairs,
        KV_TitlesofParts,
        KV_Manager,
        KV_Company,
        KV_LinksUpToDate,
        KV_HyperlinkBase,
        KV_Layouts,
        KV_Objects,
        KV_FileVersion = 0x25,
        KV_LastFileVersion,
        KV_OrigFileVersion,
        KV_OrigFileType,
        KV_OrigAppVersion,
        KV_UserDefined  // must be last in the list
    };


    /// <summary>
    /// Layout of one native summary element, read with Marshal.PtrToStructure; field order must
    /// match the native element, and the pointer-sized fields make its size depend on the process
    /// bitness.
    /// </summary>
    private struct KVSumInfoElemEx
    {
        public IntPtr isValid;
        public KVSumInfoType type;
        public IntPtr data;
        public String pcType;
    };


    /// <summary>
    /// nElem is the element count and pElem points to the first of nElem consecutive
    /// KVSumInfoElemEx records.
    /// </summary>
    private struct KVSummaryInfoEx
    {
        public IntPtr nElem;
        public IntPtr pElem;
    };


    /// <summary>
    /// Delegate signatures for the table entries this class calls; the typed fields of
    /// KVFltInterfaceEx are marshaled to these, so each must match the native function.
    /// </summary>
    delegate KVErrorCode KVCanFilterFile(KVContext pContext, String inFileName);


    delegate KVErrorCode KVCanFilterStream(KVContext pContext, Byte[] inputByte);


    delegate bool KVFilterConfig(KVContext pContext, IntPtr nType, IntPtr nValue, IntPtr p);


    delegate KVErrorCode KVFilterFile(KVContext pContext, [MarshalAs(UnmanagedType.LPStr)] String szInputFile, [MarshalAs(UnmanagedType.LPStr)] String szOutputFile, out KVSummaryInfoEx pSummaryInfo);


    delegate bool KVFreeOLESummaryInfo(KVContext pContext, ref KVSummaryInfoEx pSummaryInfo);


    delegate bool KVGetDocInfoFile(KVContext pContext, [MarshalAs(UnmanagedType.LPStr)] String szFile, out ADDOCINFO pADDocInfo);


    delegate KVErrorCode KVGetOLESummaryInfoFile(KVContext pContext, [MarshalAs(UnmanagedType.LPStr)] String szFile, out KVSummaryInfoEx pSummaryInfo);


    delegate KVCharSet KVGetTrgCharSet(KVContext pContext);


    delegate KVContext KVInit(IntPtr pMemAllocator, IntPtr pDynLink, [MarshalAs(UnmanagedType.LPStr)] String pszKeyViewDir, IntPtr outputCharSet, IntPtr dwFlags);


    delegate bool KVSetSrcCharSet(KVContext pContext, KVCharSet eCharSet);


    delegate void KVShutdown(IntPtr pContext);


    /// <summary>
    /// Filled in one call by KV_GetFilterInterfaceEx and read by position, so every slot must stay
    /// in native order even if unused; slots this class never calls are kept as plain IntPtr.
    /// </summary>
    struct KVFltInterfaceEx
    {
        public KVInit fpInit;
        public KVShutdown fpShutdown;
        public IntPtr fpOpenStream;
        public IntPtr fpOpenStreamEx2;
        public IntPtr fpCloseStream;
        public IntPtr fpCanFilterCharMap;
        public KVCanFilterFile fpCanFilterFile;
        public KVCanFilterStream fpCanFilterStream;
        public IntPtr fpFilterStream;
        public KVFilterFile fpFilterFile;
        public IntPtr fpAutoRecFile;
        public IntPtr fpAutoRecStream;
        public IntPtr fpGetOLESummaryInfo;
        public KVGetOLESummaryInfoFile fpGetOLESummaryInfoFile;
        public KVFreeOLESummaryInfo fpFreeOLESummaryInfo;
        public KVGetTrgCharSet fpGetTrgCharSet;
        public IntPtr fpSetTimeout;
        public KVSetSrcCharSet fpSetSrcCharSet;
        public IntPtr fpSetReplacementChar;
        public IntPtr fpGetDocInfoStream;
        public KVGetDocInfoFile fpGetDocInfoFile;
        public IntPtr fpIsArchiveFile;
        public IntPtr fpIsArchiveFileSupported;
        public IntPtr fpOpenArchiveFile;
        public IntPtr fpGetNumFilesInArchiveFile;
        public IntPtr fpGetArchiveFileInfo;
        public IntPtr fpExtractArchiveFile;
        public IntPtr fpCloseArchiveFile;
        public IntPtr fpFileToInputStreamCreate;
        public IntPtr fpFileToInputStreamFree;
        public IntPtr fpCanFilterAsContainer;
        public IntPtr fpOpenContainerStream;
        public IntPtr fpCloseContainerStream;
        public IntPtr fpGetNumFilesInContainer;
        public IntPtr fpGetContainerSubFileInfo;
        public IntPtr fpSetExtractionPath;
        public IntPtr fpSetExtractionOverwrite;
        public IntPtr fpExtractContainerSubFile;
        public IntPtr fpGetContainerContent;
        public IntPtr fpGetKvErrorCodeEx;
        public KVFilterConfig fpFilterConfig;
        public IntPtr fpGetSubFileMetadata;
        public IntPtr fpFreeSubFileMetadata;
        public IntPtr fpRefreshFilterKVOOP;
        public IntPtr fpGetXmpInfo;
        public IntPtr fpGetXmpInfoFile;
        public IntPtr fpFreeXmpInfo;
        public IntPtr fpFilterVirtualFile;
        public IntPtr fpIsVirtualFile;
        public IntPtr fpGetDocInfoVirtualFile;
        public IntPtr fpOpenVirtualStream;
        public IntPtr fpCloseVirtualStream;
        public IntPtr fpSetExtractionTimeout;
    };


    /// <summary>
    /// Entry point that fills the function table; the library is loaded from the relative kv_lib
    /// path.
    /// </summary>
    [DllImport("kv_lib/kvfilter.so")]
    static extern KVErrorCode KV_GetFilterInterfaceEx(
        out KVFltInterfaceEx interfaceEx,
        IntPtr version);


    /// <summary>
    /// Per-instance session handle passed to every table call and released in Dispose.
    /// </summary>
    private KVContext context_;
    /// <summary>
    /// One table for the whole process, written only inside InitInterface_ under initLock_.
    /// </summary>
    private static KVFltInterfaceEx kvFilterInterface_;
    private static bool initialized_ = false;

        
    public static string KeyViewDir
    {
        get { return keyViewDir_; }
        set { keyViewDir_ = value; }
    }

    /// <summary>
    /// Passed as the directory argument of fpInit each time InitSession_ runs.
    /// </summary>
    private static string keyViewDir_;


    /// <summary>
    /// The table must be loaded before InitSession_, because the session is opened through the
    /// table's fpInit entry.
    /// </summary>
    public KeyViewFilter()
    {
        InitInterface_();
        context_ = InitSession_();
    }


    /// <summary>
    /// True only when the doc-info call succeeds and the detected class is neither AutoDetFail nor
    /// AutoDetNoFormat; a failed call returns false rather than throwing.
    /// </summary>
    public bool CanParse(RawBytes data)
    {
        ValidateFileOnly_(data);

        ADDOCINFO docInfo;
        bool success = kvFilterInterface_.fpGetDocInfoFile(context_, data.FilePath, out docInfo);

        if (success && docInfo.eClass != ENdocClass.AutoDetFail && docInfo.eClass != ENdocClass.AutoDetNoFormat)
        {
            return true;
        }

        return false;
    }


    /// <summary>
    /// Any code other than KVERR_Success, including errors, gives false; the path is passed without
    /// the file-only check the other methods make.
    /// </summary>
    public bool CanExtractText(RawBytes data)
    {
        KVErrorCode err = kvFilterInterface_.fpCanFilterFile(context_, data.FilePath);

        if (err == KVErrorCode.KVERR_Success)
        {
            return true;
        }

        return false;
    }


    /// <summary>
    /// A failed doc-info call is reported as null instead of an exception.
    /// </summary>
    public ADDOCINFO? GetDocInfo(RawBytes data)
    {
        ValidateFileOnly_(data);

        ADDOCINFO docInfo;
        bool success = kvFilterInterface_.fpGetDocInfoFile(context_, data.FilePath, out docInfo);

        if (!success)
        {
            return null;
        }

        return docInfo;
    }


    /// <summary>
    /// Copies the entries before calling fpFreeOLESummaryInfo, because string values are read from
    /// native memory that the free call releases.
    /// </summary>
    public ICollection<KVInfoElement> GetSummaryInfo(RawBytes data)
    {
        ValidateFileOnly_(data);

        KVSummaryInfoEx summaryInfo;
        KVErrorCode err = kvFilterInterface_.fpGetOLESummaryInfoFile(context_, data.FilePath, out summaryInfo);
        KeyViewUtils.ThrowOnError(err, "Failed for file {0}", data.FilePath);

        ICollection<KVInfoElement> info = ParseSummaryInfo_(summaryInfo);

        bool success = kvFilterInterface_.fpFreeOLESummaryInfo(context_, ref summaryInfo);
        if (!success)
        {
            throw new Exception("Failed to free KVSummaryInfoEx structure");
        }

        return info;
    }

    /// <summary>
    /// A null encoding sends KVCS_UNKNOWN; otherwise KeyViewUtils maps the encoding to a library
    /// charset.
    /// </summary>
    public void SetSourceEncoding(System.Text.Encoding encoding)
    {
        KVCharSet charSet = KVCharSet.KVCS_UNKNOWN;

        if (encoding != null)
        {
            charSet = KeyViewUtils.GetCharSet(encoding);
        }

        bool success = kvFilterInterface_.fpSetSrcCharSet(context_, charSet);

        if (!success)
        {
            throw new Exception("Failed to free KVSummaryInfoEx structure");
        }
    }


    /// <summary>
    /// Filters the file's text into outputFile and returns the summary entries produced by the same
    /// call, copied and freed as in GetSummaryInfo.
    /// </summary>
    public ICollection<KVInfoElement> ExtractText(RawBytes data, String outputFile)
    {
        ValidateFileOnly_(data);

        KVSummaryInfoEx summaryInfo;
        KVErrorCode err = kvFilterInterface_.fpFilterFile(context_, data.FilePath, outputFile, out summaryInfo);
        KeyViewUtils.ThrowOnError(err, "Failed for file {0}", data.FilePath);

        ICollection<KVInfoElement> info = ParseSummaryInfo_(summaryInfo);

        bool success = kvFilterInterface_.fpFreeOLESummaryInfo(context_, ref summaryInfo);
        if (!success)
        {
            throw new Exception("Failed to free KVSummaryInfoEx structure");
        }

        return info;
    }


    public void SetPDFDirection(LPDF_DIRECTION direction)
    {
        // The direction is passed as the value of KVFLT_LOGICALPDF and converted through int to
        // the pointer-sized argument.
        bool success = kvFilterInterface_.fpFilterConfig(context_, (IntPtr)(int)KVFilterConfigOptions.KVFLT_LOGICALPDF, (IntPtr)(int)direction, IntPtr.Zero);
        if (!success)
        {
            throw new Exception("Failed to free KVSummaryInfoEx structure");
        }
    }


    /// <summary>
    /// The extractor shares this instance's session, so it should not outlive this filter's
    /// Dispose.
    /// </summary>
    public KeyViewExtraction CreateExtractor(String tempFolder, RawBytes data)
    {
        return new KeyViewExtraction(context_, tempFolder, data);
    }


    /// <summary>
    /// Asks the session for its target charset and maps it back to a .NET Encoding.
    /// </summary>
    public Encoding GetOutputEncoding()
    {
        KVCharSet charset = kvFilterInterface_.fpGetTrgCharSet(context_);
        return KeyViewUtils.GetEncoding(charset);
    }


    /// <summary>
    /// Releases only this session; the static table stays loaded for other instances.
    /// </summary>
    public void Dispose()
    {
        context_.Dispose();
    }


    /// <summary>
    /// Shuts down a session given as a raw pointer, through the process-wide table.
    /// </summary>
    internal static void ContextShutdown(IntPtr kvContext)
    {
        kvFilterInterface_.fpShutdown(kvContext);
    }



    /// <summary>
    /// File state passes; memory-backed data throws NotImplementedException and any other state
    /// throws.
    /// </summary>
    private static void ValidateFileOnly_(RawBytes data)
    {
        switch (data.State)
        {
            case RawBytes.RawState.File:
                { break; }
            case RawBytes.RawState.Bytes:
                { throw new NotImplementedException("Memory RawBytes is not implemented yet"); }
            default:
                { throw new Exception("Unsupported RawBytes state: " + data.State); }
        }
    }

    /// <summary>
    /// Walks the native array by hand: on a 64-bit process each element is 8 + 4 + 4 padding + 8 +
    /// 8 = 32 bytes, so element i is read at pElem + 32 * i.
    /// </summary>
    private static ICollection<KVInfoElement> ParseSummaryInfo_(KVSummaryInfoEx info)
    {
        int n = (int)info.nElem;
        List<KVInfoElement> list = new List<KVInfoElement>();
        IntPtr ptr = info.pElem;
        int element_size = Marshal.SizeOf(typeof(KVSumInfoElemEx));

        for (int i = 0; i < n; i++)
        {
            KVInfoElement el = new KVInfoElement();
            KVSumInfoElemEx elEx = (KVSumInfoElemEx)Marshal.PtrToStructure(ptr, typeof(KVSumInfoElemEx));
            // Elements whose isValid is zero are skipped, but the pointer is still advanced below
            // so that later elements stay aligned.
            if (IntPtr.Zero != elEx.isValid)
            {
                el.type = elEx.pcType;
                switch (elEx.type)
                {
                    case KVSumInfoType.KV_String: 
                        { el.value = Marshal.PtrToStringAnsi(elEx.data); 
                            break; }
                    // The 4-byte integer is held in the data field itself, not behind it.
                    case KVSumInfoType.KV_Int4: 
                        { el.value = elEx.data.ToInt32().ToString(); 
                            break; }
                    // Reads 8 bytes at data and stores their decimal text as a 64-bit integer.
                    case KVSumInfoType.KV_DateTime: 
                        { el.value = Marshal.ReadInt64(elEx.data).ToString(); 
                            break; }
                    // Like KV_Int4, the flag sits in the data field, so the text is an integer
                    // such as 0 or 1.
                    case KVSumInfoType.KV_Bool: 
                        { el.value = elEx.data.ToInt32().ToString(); 
                            break; }
                    case KVSumInfoType.KV_Unicode: 
                        { el.value = Marshal.PtrToStringUni(elEx.data); 
                            break; }
                    // Reads the 8 bytes at data as a 64-bit integer and stores its decimal text.
                    case KVSumInfoType.KV_IEEE8: 
                        { el.value = Marshal.ReadInt64(elEx.data).ToString(); 
                            break; }
                    // Leaves value null, so the check below drops the element; tags that have no
                    // case, such as KV_ClipBoard, end the same way.
                    case KVSumInfoType.KV_Other: 
                        { break; }
                }
                
                // Null or empty values are left out, so the list can be shorter than nElem.
                if (!string.IsNullOrEmpty(el.value))
                {
                    list.Add(el);
                }
            }

            // Steps by the marshaled element size, using 64-bit arithmetic so large addresses are
            // not truncated.
            ptr = new IntPtr(ptr.ToInt64() + element_size);
        }

        return list;
    }


    private static KVContext InitSession_()
    {
        // Fixed session flags, combined into one value and passed as the last fpInit argument.
        const KV_FLAGS flags = KV_FLAGS.KVF_INPROCESS |
                               KV_FLAGS.KVF_HEADERFOOTERTAGS |
                               KV_FLAGS.KVF_HEADERFOOTER |
                               KV_FLAGS.KVF_DETECT_INPROCESS;

        // The flags are cast through uint and long, so a value with its high bit set is
        // zero-extended instead of sign-extended when it is widened to IntPtr.
        KVContext context =
            kvFilterInterface_.fpInit(System.IntPtr.Zero
                                        , System.IntPtr.Zero
                                        , KeyViewFilter.keyViewDir_
                                        , (System.IntPtr)51
                                        , (System.IntPtr)(long)(uint)flags);

        // A failed initialisation comes back as an invalid handle rather than an error code, so it
        // is checked here.
        if (context.IsInvalid)
        {
            throw new Exception("Failed to initialize KeyView session.");
        }
        return context;
    }


    /// <summary>
    /// Double-checked loading: the fast path skips the lock once the table is loaded.
    /// </summary>
    private static void InitInterface_()
    {
        if (true == initialized_)
            return;

        lock (initLock_)
        {
            // Checked again inside the lock because another thread may have finished loading while
            // this one waited.
            if (true == initialized_)
                return;

            KVErrorCode error;
            error = KV_GetFilterInterfaceEx(
                out KeyViewFilter.kvFilterInterface_,
                (IntPtr)6);
            KeyViewUtils.ThrowOnError(error, "Failed to initialize KeyView Filter interface");
            // Set only after ThrowOnError passes, so a failed load leaves the flag false and the
            // next constructor tries again.
            initialized_ = true;
        }
    }

}

#endregion                        


}
