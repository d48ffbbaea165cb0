/*
 * Wraps a native document-extraction library so that a stored input file can be split into its
 * embedded sub-files. The constructor first fetches a table of native function pointers for a
 * context, then opens the input through that table, which yields a SafeHandle-wrapped native file.
 * Callers then ask for the sub-file count, for per-sub-file details, or for one sub-file to be
 * written to a path. Each query receives a pointer to a native struct, copies it into a managed
 * struct, and hands the pointer back to the table's free function. Disposing closes the native
 * file through the same table, so the table must outlive the handle.
 */
using Caltavex.Utils;
using System;
using System.Runtime.InteropServices;

namespace Caltavex
{
    /// <summary>
    /// Owns one native file handle for its lifetime. Every public call passes that handle, together
    /// with the function table fetched in the constructor, to the native side.
    /// </summary>
    public class KeyViewExtraction : IDisposable
    {
        /// <summary>
        /// Values count up from zero: UserName is 0, UserIdFile is 1 and Password is 2.
        /// </summary>
        public enum KVCredKeyType
        {
            KVCredKeyType_UserName = 0,
            KVCredKeyType_UserIdFile,
            KVCredKeyType_Password
        };

        [StructLayout(LayoutKind.Explicit)]
        public struct KVCredentialComponent
        {
            [FieldOffset(0)]
            public KVCredKeyType keytype;
            [FieldOffset(1)]
            public System.IntPtr pkey;      // binary key data
            [FieldOffset(1)]
            public string skey;             // string key data
            [FieldOffset(1)]
            public System.UIntPtr ikey;     // password
        };

        /// <summary>
        /// Each value is a distinct bit, so the native side can report several of them at once in
        /// KVSubFileExtractInfo.infoFlag.
        /// </summary>
        [Flags]
        public enum KVSubFileExtractInfoFlag
        {
            NeedsExtraction = 0x0001,
            FileCreated = 0x0002,
            CharsetConverted = 0x0004,
            External = 0x0008,			// item was not extracted but moved to a new location
            FolderCreated = 0x0010,		// item was not extracted but moved to a new location
            NonFormattedBodyExtracted = 0x0020
        };

        [Flags]
        public enum KVSubFileInfoFlag
        {
            NeedsExtraction = 0x0001,
            Secure = 0x0002,
            External = 0x0004,
            MailItem = 0x0008
        }

        /// <summary>
        /// ExtractSubFile always passes CreateDir | Overwrite, which is 0x0003.
        /// </summary>
        [Flags]
        public enum KVExtractionFlag
        {
            CreateDir = 0x0001,                 // Create extraction folder tree
            Overwrite = 0x0002,                 // Overwrite if the target files are already exist.
            ExcludeMailHeader = 0x0004,         // Do not include mail header information in body of mail message.
            GetFormattedBody = 0x0008,          // Extract body of mail message with RFT formatting information to the RFT file.
            Delete = 0x0010,                    // delete original file if external and non local
            SaveAsMSG = 0x0020,                 // export outlook mail item (.msg / in stream mode .fm0) to mail attachment (.eml / in stream mode .fm1)
            PreserveTimeStampInFileMode = 0x0040,       // in file mode extract subfile will keep original file time stamp
            UseExtraInfo = 0x0080               // use extra info
        }

        /// <summary>
        /// Filled by Marshal.PtrToStructure in ExtractSubFile. The LPWStr fields become managed
        /// string copies, so they stay readable after the native struct is freed.
        /// </summary>
        public struct KVSubFileExtractInfo
        {
            public KVStructHeader header;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string filePath;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string fileName;
            public KVSubFileExtractInfoFlag infoFlag;
            public ADDOCINFO docInfo;
            public System.IntPtr reserved;
        }

        /// <summary>
        /// Passed by ref to fpExtractSubFile. Its header must first be set by InitArgs_ so that the
        /// native side sees the expected version and struct size.
        /// </summary>
        public struct KVExtractSubFileArg
        {
            public KVStructHeader header;
            public IntPtr index;	/* in */
            public KVCharSet srcCharset;   /* in */
            public KVCharSet trgCharset;   /* in */   // Target charset.
            public IntPtr isMSBLSB;
            public KVExtractionFlag extractionFlag;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string filePath;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string extractDir;
            public IntPtr stream;
            public IntPtr reserved;         // void* External information for processing further the extracted file
            public IntPtr pReserved;        // void** External information for processing further the extracted file
        }

        public enum KVSubFileType
        {
            Main = 0,
            Attachment,
            OLE,                // via IStorage
            Folder
        };

        /// <summary>
        /// Managed form of KVSubFileInfoInternal handed to callers. Pointer-sized native fields are
        /// narrowed to int, enum and bool.
        /// </summary>
        public class KVSubFileInfo
        {
            public string subFileName;
            public KVSubFileType subFileType;
            public int subFileSize;
            public KVSubFileInfoFlag infoFlag;
            public KVCharSet charset;
            public bool isMSBLSB; // Byte order.
        };

        // OpenFile flags.
        private enum OpenFileFlags
        {
            /// <summary>
            /// OpenFile_ passes only CreateRootNode, the value 1.
            /// </summary>
            KVOpenFileFlag_CreateRootNode = 0x0001,
            KVOpenFileFlag_Modify = 0x0002,
            KVOpenFileFlag_ForceStreamMode = 0x0004,
            KVOpenFileFlag_SkipFileProcess = 0x0008
        }

        /// <summary>
        /// The native open call fills this handle through its out parameter, and a zero value means
        /// nothing is open. The function table has to be attached after the open call so that
        /// ReleaseHandle has a close function to call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        class KVFile : SafeHandle
        {
            private KVExtractInterface? kvExtractInterface_ = null;
            public KVFile() : base(IntPtr.Zero, true) { }

            public KVExtractInterface Interface { set { kvExtractInterface_ = value; } }

            /// <summary>
            /// Closes the file only when a function table was attached. It returns true whatever
            /// fpCloseFile reports, so the runtime treats the handle as released either way.
            /// </summary>
            protected override bool ReleaseHandle()
            {
                if (kvExtractInterface_ != null)
                {
                    kvExtractInterface_.Value.fpCloseFile(handle);
                }
                return true;
            }

            public override bool IsInvalid
            {
                get { return IntPtr.Zero == handle; }
            }
        }

        // Imports.
        [DllImport("kv_lib/kvfilter.so")]
        static extern KVErrorCode KVGetExtractInterface(
            KVContext pContext,
          ref KVExtractInterface pIextract);

        /// <summary>
        /// The order of these steps matters: OpenFile_ calls through kvExtractInterface_, so the
        /// interface must be fetched first. A failure in either step throws out of the constructor.
        /// </summary>
        internal KeyViewExtraction(KVContext context, string tempDir, RawBytes data)
        {
            this.context_ = context;
            this.kvExtractInterface_ = this.GetExtractInterface_(this.context_);
            this.file_ = this.OpenFile_(data, tempDir);
        }

        /// <summary>
        /// Gets the main-file info pointer, copies the struct, frees the pointer, and returns
        /// numSubFiles. ToInt32 throws OverflowException if a 64-bit count exceeds the int range.
        /// </summary>
        public int GetSubFilesNum()
        {
            IntPtr pMainFileInfo = IntPtr.Zero;
            KVErrorCode openStatus = this.kvExtractInterface_.fpGetMainFileInfo(this.file_, out pMainFileInfo);
            KeyViewUtils.ThrowOnError(openStatus, "Failed for file {0}", this.file_);
            KVMainFileInfo mainFileInfo;
            try {
                // The copy happens before the free in finally, so the pointer is released even if
                // the copy throws. If the free then fails, its exception replaces any exception
                // from the copy.
                mainFileInfo = (KVMainFileInfo)Marshal.PtrToStructure(pMainFileInfo, typeof(KVMainFileInfo));
            } finally {
                openStatus = this.kvExtractInterface_.fpFreeStruct(this.file_, pMainFileInfo);
                KeyViewUtils.ThrowOnError(openStatus, "Failed for file {0}", this.file_);
            }
            return mainFileInfo.numSubFiles.ToInt32();
        }

        /// <summary>
        /// The index is widened to a pointer-sized value for the native call. The result follows
        /// the same copy-then-free pattern as GetSubFilesNum.
        /// </summary>
        public KVSubFileInfo GetSubFileInfo(int index)
        {
            IntPtr pSubFileInfo = IntPtr.Zero;
            KVErrorCode openStatus = this.kvExtractInterface_.fpGetSubFileInfo(this.file_, (System.IntPtr)index, out pSubFileInfo);
            KeyViewUtils.ThrowOnError(openStatus, "Failed for file {0}", this.file_);
            KVSubFileInfoInternal subFileInfoInternal;
            try {
                subFileInfoInternal = (KVSubFileInfoInternal)Marshal.PtrToStructure(pSubFileInfo, typeof(KVSubFileInfoInternal));
            } finally {
                openStatus = this.kvExtractInterface_.fpFreeStruct(this.file_, pSubFileInfo);
                KeyViewUtils.ThrowOnError(openStatus, "Failed for file {0}", this.file_);
            }
            // Raw values are cast directly. For example, a subFileType of 1 becomes Attachment, an
            // infoFlag of 0x0005 becomes NeedsExtraction | External, and any nonzero isMSBLSB
            // becomes true.
            return new KVSubFileInfo {
                subFileName = subFileInfoInternal.subFileName,
                subFileType = (KVSubFileType)subFileInfoInternal.subFileType,
                subFileSize = subFileInfoInternal.subFileSize.ToInt32(),
                infoFlag = (KVSubFileInfoFlag)subFileInfoInternal.infoFlag.ToUInt32(),
                charset = subFileInfoInternal.charset,
                isMSBLSB = subFileInfoInternal.isMSBLSB != IntPtr.Zero
            };
        }

        /// <summary>
        /// Writes sub-file index to outputFile with fixed options: no extraction directory, unknown
        /// source and target charsets, and isMSBLSB set to 1. It returns the native extract info
        /// copied into a managed struct.
        /// </summary>
        public KVSubFileExtractInfo ExtractSubFile(int index, string outputFile)
        {
            KVExtractSubFileArg kvExtractSubFileArg = new KVExtractSubFileArg();
            InitArgs_(ref kvExtractSubFileArg.header, typeof(KVExtractSubFileArg));
            kvExtractSubFileArg.filePath = outputFile;
            kvExtractSubFileArg.extractDir = string.Empty;
            kvExtractSubFileArg.extractionFlag = KVExtractionFlag.CreateDir | KVExtractionFlag.Overwrite;
            kvExtractSubFileArg.srcCharset = KVCharSet.KVCS_UNKNOWN;
            kvExtractSubFileArg.trgCharset = KVCharSet.KVCS_UNKNOWN;
            kvExtractSubFileArg.isMSBLSB = (System.IntPtr)1;
            kvExtractSubFileArg.index = (System.IntPtr)index;
            IntPtr pExtractInfo = IntPtr.Zero;
            KVErrorCode openStatus = this.kvExtractInterface_.fpExtractSubFile(this.file_, ref kvExtractSubFileArg, out pExtractInfo);
            // The error check comes before the try block, so a failed extraction throws without
            // calling fpFreeStruct. The free in finally runs only once a result pointer exists.
            KeyViewUtils.ThrowOnError(openStatus, "Failed for file {0}", this.file_);
            try
            {
                return (KVSubFileExtractInfo)Marshal.PtrToStructure(pExtractInfo, typeof(KVSubFileExtractInfo));
            }
            finally
            {
                openStatus = this.kvExtractInterface_.fpFreeStruct(this.file_, pExtractInfo);
                KeyViewUtils.ThrowOnError(openStatus, "Failed for file {0}", this.file_);
            }
        }

        /// <summary>
        /// Disposing the SafeHandle runs KVFile.ReleaseHandle, which calls fpCloseFile.
        /// </summary>
        public void Dispose()
        {
            this.file_.Dispose();
        }

        /// <summary>
        /// The header must carry the version and size before the call. The native side then fills
        /// the function-pointer fields, which are marshaled into the delegate fields of the
        /// returned struct.
        /// </summary>
        private KVExtractInterface GetExtractInterface_(KVContext context)
        {
            KVExtractInterface extractInterface = new KVExtractInterface();
            InitArgs_(ref extractInterface.header, extractInterface.GetType());
            KVErrorCode openStatus = KVGetExtractInterface(context, ref extractInterface);
            KeyViewUtils.ThrowOnError(openStatus, "Failed to retieve interface");
            return extractInterface;
        }

        /// <summary>
        /// The version is fixed at 6. The size is the unmanaged size from Marshal.SizeOf, narrowed
        /// to short.
        /// </summary>
        private static void InitArgs_(ref KVStructHeader header, Type type)
        {
            header.version = 6;
            header.size = (short)Marshal.SizeOf(type);
        }

        /// <summary>
        /// Only the File state reaches the native open call. Any other state throws.
        /// </summary>
        private KVFile OpenFile_(RawBytes data, string tempDir)
        {
            switch(data.State)
            {
                case RawBytes.RawState.Bytes:
                    { // Open from memory.
                        throw new NotImplementedException("Memory RawBytes is not implemented yet");
                    }
                case RawBytes.RawState.File:
                    { // Open from file.
                        KVFile kvFile = null;
                        KVOpenFileArg openArg = new KVOpenFileArg();
                        InitArgs_(ref openArg.header, openArg.GetType());
                        openArg.filePath = data.FilePath;
                        openArg.extractDir = tempDir;
                        openArg.openFlag = (int)OpenFileFlags.KVOpenFileFlag_CreateRootNode;
                        // An all-zero credential record is copied into unmanaged memory and passed
                        // by pointer. It is freed in finally once the open call returns, whether
                        // it succeeded or not.
                        KVCredentialRec cred = new KVCredentialRec();
                        openArg.cred = Marshal.AllocHGlobal(Marshal.SizeOf(cred));
                        try
                        {
                            // fDeleteOld is false because the block was just allocated and holds
                            // no earlier structure to release.
                            Marshal.StructureToPtr(cred, openArg.cred, false);
                            KVErrorCode openStatus = kvExtractInterface_.fpOpenFile(this.context_, ref openArg, out kvFile);
                            // The function table is attached so that disposing the handle can
                            // reach fpCloseFile.
                            kvFile.Interface = this.kvExtractInterface_;
                            KeyViewUtils.ThrowOnError(openStatus, "Failed for file {0}", data.FilePath);
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(openArg.cred);
                        }
                        return kvFile;
                    }
                default:
                    throw new System.Exception("Unsupported RawBytes state: " + data.State);
            }
        }

        /// <summary>
        /// Left at its default, this record has itemCount 0 and no items.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct KVCredentialRec
        {
            public IntPtr itemCount;
            public IntPtr items;
        }

        /// <summary>
        /// Common prefix of every struct exchanged with the library. InitArgs_ fills version and
        /// size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct KVStructHeader
        {
            public short version;
            public short size;
            public int reserved;
            public System.IntPtr internalVar;
        }

        /// <summary>
        /// Sequential layout means the field order must match the native table slot for slot.
        /// fpGetSubFileMetaData stays a raw IntPtr so that the slots after it keep their offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct KVExtractInterface
        {
            public KVStructHeader header;
            public KVOpenFile fpOpenFile;
            public KVCloseFile fpCloseFile;
            public KVGetMainFileInfo fpGetMainFileInfo;
            public KVGetSubFileInfo fpGetSubFileInfo;
            public System.IntPtr fpGetSubFileMetaData;   // KVGetSubFileMetaData (unsupported API)
            public KVExtractSubFile fpExtractSubFile;
            public KVFreeStruct fpFreeStruct;
        }

        /// <summary>
        /// Built by OpenFile_. Only header, cred, filePath, extractDir and openFlag are set. The
        /// other fields keep their zero defaults.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct KVOpenFileArg
        {
            public KVStructHeader header;
            public System.IntPtr cred;
            public System.IntPtr stream;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string filePath;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string extractDir;
            public int openFlag;
            public System.IntPtr reserved;
            /* reserved for future use, must be 0 */
            public System.IntPtr pReserved;
        }

        // Delegates.
        private delegate KVErrorCode KVOpenFile(
          KVContext pContext,
          ref KVOpenFileArg openArg,
          out KVFile pFile);

        /// <summary>
        /// Takes a raw IntPtr because ReleaseHandle passes the handle value itself rather than the
        /// SafeHandle.
        /// </summary>
        private delegate KVErrorCode KVCloseFile(IntPtr pFile);

        /// <summary>
        /// Delegates that take KVFile let the marshaler pass the handle value and keep the
        /// SafeHandle alive for the duration of the call.
        /// </summary>
        private delegate KVErrorCode KVGetMainFileInfo(
          KVFile pFile,
          out IntPtr fileInfo);

        private delegate KVErrorCode KVGetSubFileInfo(
          KVFile pFile,
          IntPtr nIndex,
          out IntPtr subFileInfo);

        private delegate KVErrorCode KVFreeStruct(
          KVFile pFile,
          System.IntPtr obj);

        private delegate KVErrorCode KVExtractSubFile(
          KVFile pFile,
          ref KVExtractSubFileArg extractArg,
          out IntPtr extractInfo);

        /// <summary>
        /// Only numSubFiles is read from this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct KVMainFileInfo
        {
            public KVStructHeader header;
            public System.IntPtr numSubFiles;
            public ADDOCINFO docInfo;
            public KVCharSet charset;          // Charset encoding.
            public System.IntPtr isMSBLSB;
            public System.UIntPtr infoFlag;
        };

        /// <summary>
        /// Only the fields up to isMSBLSB are copied into KVSubFileInfo. The tree fields are read
        /// by the marshaler but not used.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct KVSubFileInfoInternal
        {
            public KVStructHeader header;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string subFileName;
            public System.IntPtr subFileType;      // KVSubFileType;
            public System.IntPtr subFileSize;
            public System.UIntPtr infoFlag;       // KVSubFileInfoFlag;
            public KVCharSet charset;          // Charset encoding.
            public System.IntPtr isMSBLSB;
            public int fileTime;
            public IntPtr parentIndex;          // Index to parent item
            public IntPtr childCount;           // Count of child items
            public IntPtr childArray;           // Array of child items
        };

        /// <summary>
        /// Kept so that OpenFile_ can pass the context to fpOpenFile.
        /// </summary>
        private KVContext context_;
        /// <summary>
        /// Copied by value from GetExtractInterface_. It is also handed to file_ so that the handle
        /// can close itself.
        /// </summary>
        private KVExtractInterface kvExtractInterface_;
        /// <summary>
        /// Owned by this object and released only through Dispose.
        /// </summary>
        private KVFile file_;
    }
}
