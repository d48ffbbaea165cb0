using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Lorrono.API.Filter
{
	/**
	 * @brief ExtractSubFileInfo
	 *
	 * This class will give subfile information after calling VerityINXExtractor.GetSubFileInfo or calling VerityINXExtractor.Extract
	 *
	 * Application should get array of ExtractSubFileInfo object for each subfile after calling VerityINXExtractor.GetSubFileInfo or calling VerityINXExtractor.Extract
	 * Application should use parent index to build subfile/parentfile relation(parent of subfile at index can be found using ParentFileInfo[index from array].ParentIndex)
	 * Application can use childarray of subfile/parentfile relation object to find subfiles index from SubFileInfo array(array of ExtractSubFileInfo)
	 * Application can use child_array[] of SubFileInfo[index from array of ExtractSubFileInfo] to find out actual childs of the subfile.
	 */

	public class ExtractSubFileInfo
    {
        //internal constant variable
        internal const int KVSubFileType_Main         = 0;
        internal const int KVSubFileType_Attachment   = 1;
        internal const int KVSubFileType_OLE          = 2;
        internal const int KVSubFileType_Folder       = 3;

        internal const int KVSubFileInfoFlag_NeedsExtraction    = 1 << 0;
        internal const int KVSubFileInfoFlag_Secure             = 1 << 1;
        internal const int KVSubFileInfoFlag_External           = 1 << 2;
        internal const int KVSubFileInfoFlag_MailItem           = 1 << 3;
  
        private string  m_subFileName;           // Subfile name
        private bool    m_isMain;                // Subfile is a main file 
        private bool    m_isAttachment;          // Subfile is a attachment of the total file
        private bool    m_isOLE;                 // Subfile is a OLE of the total file
        private bool    m_isFolder;              // Subfile is a folder from the total file
        private long    m_subFileSize;           // Subfile size
        private bool    m_needsExtraction;       // Has this Subfile extracted or not by calling VerityINXExtractor.Extract()
        private bool    m_isSecure;              // Does this Subfile secured with password or not
        private bool    m_isexternal;            // Is this subfile extracted from a External program(eg: Outlook/IDOL)
        private bool    m_isMailItem;            // Is this subfile is a Mail Item
        private string  m_charset;               // charset of the sub file when extracted at back end
        private bool    m_isLittleEndian;        // is file big or little endian
        private byte[]  m_fileTime;              // Last modified time of the file
        private int     m_parentIndex;           // Parent index(index in the array of ExtractSubFileInfo) of the subfile
        private int[]   m_childArray;            // Child array[array of index] of the subfile
        
        /**
         * @brief ExtractSubFileInfo constructor
         * 
         * This constructor will initialize members of the ExtractSubFileInfo class
         * 
         * @return No return value.
         */
		public ExtractSubFileInfo()
        {
            m_subFileName             = null;
            m_isMain                  = false;
            m_isAttachment            = false;
            m_isOLE                   = false;
            m_isFolder                = false;
            m_subFileSize             = 0;
            m_needsExtraction         = false;
            m_isSecure                = false;
            m_isexternal              = false;
            m_isMailItem              = false;
            m_charset                 = null;
            m_isLittleEndian          = false;
            m_fileTime                = null;
            m_parentIndex             = -1;
            m_childArray              = null;
        }

        /**
         * @brief ExtractSubFileInfo constructor
         * 
         * This constructor will initialize members of the ExtractSubFileInfo class using its parameter
         * 
         * @param [in] objExtSubFileInfo Native structure of type ExtractSubFileInfoStruct.
         * 
         * @return No return value.
         */
        internal ExtractSubFileInfo(ExtractSubFileInfoStruct objExtSubFileInfo)
        {
            if (objExtSubFileInfo.SubFileName != IntPtr.Zero) // Check subfile name is empty or not
            {
                //Convert subfile name to string
                m_subFileName = Marshal.PtrToStringAnsi(objExtSubFileInfo.SubFileName, (int)objExtSubFileInfo.SubFileNameLen);
            }

            //Assign subfile type fields to this class member variables
            m_isMain          = (objExtSubFileInfo.SubFileType == KVSubFileType_Main)       ? true : false;
            m_isAttachment    = (objExtSubFileInfo.SubFileType == KVSubFileType_Attachment) ? true : false;
            m_isOLE           = (objExtSubFileInfo.SubFileType == KVSubFileType_OLE)        ? true : false;
            m_isFolder        = (objExtSubFileInfo.SubFileType == KVSubFileType_Folder)     ? true : false;
            
            //Assign subfile information flag fields to this class member variables
            m_needsExtraction = (objExtSubFileInfo.InfoFlag & KVSubFileInfoFlag_NeedsExtraction) != 0  ? true : false;
            m_isSecure        = (objExtSubFileInfo.InfoFlag & KVSubFileInfoFlag_Secure)          != 0  ? true : false;
            m_isexternal      = (objExtSubFileInfo.InfoFlag & KVSubFileInfoFlag_External)        != 0  ? true : false;
            m_isMailItem      = (objExtSubFileInfo.InfoFlag & KVSubFileInfoFlag_MailItem)        != 0  ? true : false;

            //Parent index
            m_parentIndex     = (int)objExtSubFileInfo.ParentIndex;

            //Sub file size
            m_subFileSize     = objExtSubFileInfo.SubFileSize;

            //Last modified time
            m_fileTime = new byte[8]; // 8 bytes - Current file last modified DateTime
            for (int dateCount = 0; dateCount < 8 ; dateCount ++)
            {
                m_fileTime[dateCount] = objExtSubFileInfo.FileTime[dateCount];
            }    

            //Copy subfile child array to this class member variable
            if (objExtSubFileInfo.ChildArray != IntPtr.Zero && objExtSubFileInfo.ChildCount > 0)
            {
                //Get child array length and copy to m_childArray member variable
                m_childArray  = new int[objExtSubFileInfo.ChildCount];
                Marshal.Copy(objExtSubFileInfo.ChildArray, m_childArray, 0 , (int)objExtSubFileInfo.ChildCount);
            }

            m_charset = FilterUtil.GetCharset((int)objExtSubFileInfo.Charset);
        }

        /**
         * @brief Get Subfile path and name
         * 
         * This property will give Subfile path and name
         * 
         * @return Returns subfile path and name, null incase of invalid subfile path (e.g if subfile index is not valid).
         */
        public string SubFileName
        {
            get
            {
                return m_subFileName;
            }
        }

        /**
         * @brief Get current url file is main file or not
         * 
         * This property will give whether subfile is main file or not
         * 
         * @return Returns true if subfile is main file else return false.
         */
        public bool Main
        {
            get
            {
                return m_isMain;
            }
        }

        /**
         * @brief Get current url file is attachment of main file or not
         * 
         * This property will give whether subfile is attachment of the total file or not
         * 
         * @return Returns true if subfile is attachment of the main file else return false.
         */
        public bool Attachment
        {
            get
            {
                return m_isAttachment;
            }
        }

        /**
         * @brief Get current url file is OLE of main file or not
         * 
         * This property will give whether subfile is OLE of the total file or not
         * 
         * @return Returns true if subfile is OLE of the main file else return false.
         */
        public bool OLE 
        {
            get
            {
                return m_isOLE;
            }
        }

        /**
         * @brief Get current url file is folder of main file or not
         * 
         * This property will give whether subfile is folder of the total file or not
         * 
         * @return Returns true if subfile is folder of the total file else return false.
         */
        public bool Folder
        {
            get
            {
                return m_isFolder;
            }
        }

        /**
         * @brief Get subfile size
         * 
         * This property will give the size of the subfile
         * 
         * @return Returns size of the subfile.
         */
        public long SubFileSize
        {
            get
            {
                return m_subFileSize;
            }
        }

        /**
         * @brief Method to find current subfile needs extraction or not.
         *
         * This method only gives the status on whether a subfile yet to extract or not.
         * It doesn't affect on Extract method.
         *
         * @param[in] None
         *
         * @return Returns\n
         *   true  - Subfile needs extraction\n
         *   false - Subfile do not need extraction 
         *
         * @Note:
         * 
         * None.
         */
        public bool NeedsExtraction()
        {
            return m_needsExtraction;

        }

        /**
         * @brief Get subfile whether it is secured or not
         * 
         * This property will give whether subfile is secured with password or not.
         * 
         * @return Returns true if subfile is secured else return false.
         */
        public bool Secure
        {
            get
            {
                return m_isSecure;
            }
        }


        /**
         * @brief Get subfile whether it is external or not
         * 
         * This property will give whether subfile is external subfile or not, external file will be extracted by using External Program(e.g Outlook)
         * 
         * @return Returns true if subfile is external else return false.
         */
        public bool External
        {
            get
            {
                return m_isexternal;
            }
        }

        /**
         * @brief Get subfile whether it is item mail or not
         * 
         * This property will give whether subfile is mail item or not
         * 
         * @return Returns true if subfile is mail item else return false.
         */
        public bool MailItem
        {
            get
            {
                return m_isMailItem;
            }
        }

        /**
         * @brief Get subfile charset
         * 
         * This property will give subfile charset, this charset will indicate the charset of the backend
         * 
         * @return Returns charset of subfile.
         */
        public string Charset
        {
            get
            {
                return m_charset;
            }
        }

        /**
         * @brief Get subfile Endian
         * 
         * This property will give subfile little Endian
         * 
         * @return Returns 1 if littel endian of subfile otherwise 0 .
         */
        public bool LittleEndian
        {
            get
            {
                return m_isLittleEndian;
            }
        }

        /**
         * @brief Get current url file Last modified time
         * 
         * This property will give current url file last modified date
         * 
         * @return Returns char array of subfile Last modified date, a single space if the time is not set.
         */
        public char[] FileTime
        {
            get
            {
                Int64 result = BitConverter.ToInt64(m_fileTime, 0); //Convert byte array to long number
                //Change date format to Long date and return
                
                if(result != 0 )
                {
                    TimeSpan ts = TimeSpan.FromTicks(result); 
                    DateTime actualTime = new DateTime(1601, 1, 1).Add(ts);
                    DateTime toReturn =  TimeZone.CurrentTimeZone.ToLocalTime(actualTime);
                    return(toReturn.ToLongDateString().ToCharArray());
                }
                else
                {
                    char[] defaultRetVal = new char[1];
                    defaultRetVal[0] = ' ';
                    return(defaultRetVal);
                }
            }
        }

        /**
         * @brief Get current url file Last modified time in byte array
         * 
         * This property will give current url file last modified time
         * 
         * @return Returns byte array of subfile Last modified time, null incase of invalid subfile path (e.g if subfile index is not valid).
         */
        public byte[] FileTimeByte
        {
            get
            {
                return m_fileTime;
            }
        }

        /**
         * @brief Get subfile parent index
         * 
         * This property will give subfile parent index. 
         * To find main parent of a subfile use the following,
         * currentFile = current SubFileInfo index
         * while((SubFileInfo[currentFile].ParentIndex) != -1)   
         * {
         *       MainParentOfsubfile = SubFileInfo[currentFile].ParentIndex;
         *       currentFile = MainParentOfsubfile;
         * }
         * 
         * @return Returns the actual index of parent of the subfile 
         */
        public int ParentIndex
        {
            get
            {
                return m_parentIndex;
            }
        }

        /**
         * @brief Get subfile child array
         * 
         * This property will give subfile child array. If subfile has no childs this property will return null.
         * 
         * @return Returns subfile child array, null incase of no childs.
         */
        public int[] ChildArray
        {
            get
            {
                return m_childArray;
            }
        }
    }

    /**
	 * @brief ExtractSubFileExtractInfo
	 *
	 * This class will give subfile extraction information after calling VerityINXExtractor.ApplyConfigAndExtract
     *    
	 * Application should get subfile extraction information using this class object after calling VerityINXExtractor.ApplyConfigAndExtract
	 */

    public class ExtractSubFileExtractInfo
    {
            //internal constant variable
            /*!
              * @brief Constant for subfile needs extraction.
              */
            internal const int KVSubFileExtractInfoFlag_NeedsExtraction     = 1 << 0;

            /*!
              * @brief Constant for subfile extracted and written to output Directory/Stream.
              */
            internal const int KVSubFileExtractInfoFlag_FileCreated         = 1 << 1;

            /*!
              * @brief Constant for subfile convert
              */
            internal const int KVSubFileExtractInfoFlag_CharsetConverted    = 1 << 2;

            /*!
              * @brief Constant for subfile external
              */
            internal const int KVSubFileExtractInfoFlag_External            = 1 << 3;
  
            private string            m_filePath;            /*!< File path of the subfile. */
            private string            m_fileName;            /*!< File name of the subfile. */
            private bool              m_needsExtraction;     /*!< Whether the subfile needs extraction or not. */
            private bool              m_isFileCreated;       /*!< Whether the subfile is extracted. */
            private bool              m_isCharsetConverted;  /*!< Whether the subfile charset is converted. */
            private bool              m_isexternal;          /*!< Whether the current subfile is extracted using external program. */
            private DocFormatInfo     m_docInfo;             /*!< Document format information of the subfile. */
        
            /**
              * @brief ExtractSubFileExtractInfo constructor
              * 
              * This constructor will initialize members of the ExtractSubFileExtractInfo class
              * 
              * @return No return value.
              */
		    public ExtractSubFileExtractInfo()
            {
                m_filePath            = null;
                m_fileName            = null;
                m_needsExtraction     = false;
                m_isFileCreated       = false;
                m_isCharsetConverted  = false;
                m_docInfo             = null;
            }

            /**
              * @brief ExtractSubFileExtractInfo constructor
              * 
              * This constructor will initialize members of the ExtractSubFileExtractInfo class using its parameter
              * 
              * @param [in] objExtSubFileExtractInfo Native structure of type ExtractSubFileExtractInfoStruct.
              * 
              * @return No return value.
              */
            internal ExtractSubFileExtractInfo(ExtractSubFileExtractInfoStruct objExtSubFileExtractInfo)
            {
                /* Copy the subfile name */
                if(objExtSubFileExtractInfo.FileName != IntPtr.Zero && objExtSubFileExtractInfo.FileNameLength >0) // Check subfile name is empty or not
                {
                    m_fileName = Marshal.PtrToStringAnsi(objExtSubFileExtractInfo.FileName, objExtSubFileExtractInfo.FileNameLength);
                }

                /* Copy the subfile path name */
                if(objExtSubFileExtractInfo.FilePath != IntPtr.Zero && objExtSubFileExtractInfo.FilePathLength >0 ) // Check subfile path is empty or not
                {
                    m_filePath = Marshal.PtrToStringAnsi(objExtSubFileExtractInfo.FilePath, objExtSubFileExtractInfo.FilePathLength);
                }

                //Assign subfile information flag fields to this class member variables
                m_needsExtraction     = (objExtSubFileExtractInfo.InfoFlag & KVSubFileExtractInfoFlag_NeedsExtraction)  != 0  ? true : false;
                m_isFileCreated       = (objExtSubFileExtractInfo.InfoFlag & KVSubFileExtractInfoFlag_FileCreated)      != 0  ? true : false;
                m_isCharsetConverted  = (objExtSubFileExtractInfo.InfoFlag & KVSubFileExtractInfoFlag_CharsetConverted) != 0  ? true : false;
                m_isexternal          = (objExtSubFileExtractInfo.InfoFlag & KVSubFileExtractInfoFlag_External)         != 0  ? true : false;

                /* Copy the subfile document information */
                m_docInfo = new DocFormatInfo(objExtSubFileExtractInfo.DocInfo);
            }

            /**
              * @brief Get extracted subfile path.
              * 
              * This property will give extracted subfile path.
              * 
              * @return Returns subfile extracted path, null incase of invalid subfile path (e.g if subfile index is not valid).
              */
            public string FilePath
            {
                get
                {
                    return m_filePath;
                }
            }
            
            /**
              * @brief Get extracted subfile file name.
              * 
              * This property will give extracted subfile file name.
              * 
              * @return Returns subfile extracted file name, null incase of invalid subfile path (e.g if subfile index is not valid).
              */
            public string FileName
            {
                get
                {
                    return m_fileName;
                }
            }
            
            /**
              * @brief Get whether subfile is created.
              * 
              * This property will give whether the subfile is created in output directory.
              * Subfile will be created if Extract method is called.
              * If subfile index is not valid, this api gives wrong data.
              * 
              * @return Returns true if subfile has extracted else returns false.
              */
            public bool FileCreated
            {
                get
                {
                    return m_isFileCreated;
                }
            }
            
            /**
              * @brief Get subfile charset convert status.
              * 
              * This property will give whether the subfile charset is converted to target charset.
              * Subfile charset will be converted if Extract method is called with proper arguments.
              * If subfile index is not valid, this api gives wrong data.
              * 
              * @return Returns true if charset of subfile is converted else returns false.
              */
            public bool CharsetConverted
            {
                get
                {
                    return m_isCharsetConverted;
                }
            }

            /**
              * @brief Get sub file extract type
              * 
              * This property will give whether the subfile is extracted from external program (e.g Outlook/Notes) or not.
              * 
              * @return Returns true if subfile extracted by external program else returns false.
              */
            public bool External
            {
                get
                {
                    return m_isexternal;
                }
            }

            /**
              * @brief Get sub file document information
              * 
              * This property will give subfile document information, subfile should support document format API.
              * 
              * @return Returns document format information of the subfile.
              */
            public DocFormatInfo DocFormatInfo
            {
                get
                {
                    return m_docInfo;
                }
            }

            /**
              * @brief Whether the subfile needs extraction.
              *
              * This property only gives the status on whether a subfile yet to extract or not.
              * It doesn't affect on Extract method.
              *
              * @return Returns\n
              *   true  - Subfile needs extraction\n
              *   false - Subfile do not need extraction 
              *
              * @Note:
              * 
              * This property gives proper data only after calling GetSubFileInfo or Extract method.
              */
            public bool NeedsExtraction
            {
                get
                {
                    return m_needsExtraction;
                }
            }
 
    }

    /**
	 * @brief Extract subfile config
	 *
	 * This class will give subfile Extract config
     *    
	 * Application sets Extract Config using this class object to extract with configuration
	 */
    public class ExtractSubFileExtractConfig
    {
        //Internal constant variable        

        /** CreateDirectory Flag */
        internal const int KVExtractionFlag_CreateDir     = 1 << 0;

        /** Overwrite if exists */
        internal const int KVExtractionFlag_Overwrite     = 1 << 1;

        /** Exclude MailHeader */
        internal const int KVExtractionFlag_ExcludeMailHeader = 1 << 2;

         /** GetFormattedBody */
        internal const int KVExtractionFlag_GetFormattedBody  = 1 << 3;

        /** Delete the file */
        internal const int KVExtractionFlag_Delete = 1 << 4;

        /** Save as MSG format */
        internal const int KVExtractionFlag_SaveAsMSG = 1 << 5;

        private string            m_sourceCharset;
        private string            m_targetCharset;
        private bool              m_isLittleEndian;
        private bool              m_createDirectory;
        private bool              m_overwrite;
        private bool              m_excludeMailHeader;
        private bool              m_getFormattedBody;
        private bool              m_saveAsMSG;
        private bool              m_delete;
        private string            m_filePath;
        private string            m_extractDir;
        private Stream            m_outStream;
        private bool              m_outputIsStream;
        private int               m_extractFlag;

         /**
         * @brief ExtractSubFileExtractConfig constructor
         * 
         * This constructor will initialize members of the ExtractSubFileExtractConfig class
         * 
         * @return No return value.
         */
        public ExtractSubFileExtractConfig()
        {
            m_sourceCharset         = null;
            m_targetCharset         = null;
            m_isLittleEndian        = false;
            m_createDirectory       = false;
            m_overwrite             = false;
            m_excludeMailHeader     = false;
            m_getFormattedBody      = false;
            m_delete                = false;
            m_filePath              = null;
            m_outStream             = null;
            m_outputIsStream        = false;
            m_saveAsMSG             = false;
            m_extractFlag           = 0;
        }

        /**
         * @brief Sets the source Charset value
         *
         * @param[in] value Source Charset value
         * 
         * @return Nothing
         *
         * @Note:
         * 
         * None.
         */
        public string SourceCharset
        {
            set
            {
                m_sourceCharset = value;
            }
        }

        /**
         * @brief Sets the target Charset value
         *
         * @param[in] value target Charset value
         * 
         * @return Nothing
         *
         * @Note:
         * 
         * None.
         */
        public string TargetCharset
        {
            set
            {
                m_targetCharset = value;
            }
        }

        /**
         * @brief Gets/Sets the Endian value of the file
         *
         * This property will get/set little/big endian value of the file
         * 
         * @param[in] value little endian value
         * 
         * @return Returns status of the Endian value API.
         *
         * @Note:
         * 
         * None.
         */
        public bool LittleEndian
        {
            get // Application can get the endian value once it has been set.
            {
                return m_isLittleEndian;
            }
            set // Newly set value will be considered while calling ApplyConfigAndExtract.
            {
                m_isLittleEndian = value;
            }
        }

        /**
         * @brief Sets the CreateDirectory value
         *
         * This property set CreateDirectory value
         * Default value is false.
         * 
         * @param[in] value CreateDirectory (True - Creates directory if not exixsts)
         * 
         * @return Returns status of CreateDirectory API.
         *
         * @Note:
         * 
         * None.
         */
        public bool CreateDirectory
        {
            set
            {
                m_createDirectory = value;

                if (value == true)
                    m_extractFlag |= KVExtractionFlag_CreateDir;

            }
        }

        /**
         * @brief Sets the OverWrite value
         *
         * This property set the overwrite option
         * Default value is false.
         * 
         * @param[in] value Overwrite (True - Overwrites the file if exists)
         * 
         * @return Returns status of OverWrite API.
         *
         * @Note:
         * 
         * None.
         */
        public bool OverWrite
        {
            set
            {
                m_overwrite = value;

                if (value == true)
                    m_extractFlag |= KVExtractionFlag_Overwrite;

            }
        }

        /**
         * @brief Sets the ExcludeMailHeader value
         *
         * This property set the ExcludeMailHeader ie for mail item subfiles. 
         * Default value is false.
         * 
         * @param[in] value ExcludeMailHeader (True - Exclude mail header)
         * 
         * @return Returns status of ExcludeMailHeader API.
         *
         * @Note:
         * 
         * None.
         */
        public bool ExcludeMailHeader
        {
            set
            {
                m_excludeMailHeader = value;

                if (value == true)
                    m_extractFlag |= KVExtractionFlag_ExcludeMailHeader;

            }
        }

        /**
         * @brief Sets the GetFormattedBody value
         *
         * This property set the GetFormattedBody ie for mail item subfiles. 
         * Default value is false.
         * 
         * @param[in] value GetFormattedBody (True - Extract Formatted body)
         * 
         * @return Returns status of GetFormattedBody API.
         *
         * @Note:
         * 
         * None.
         */
        public bool GetFormattedBody
        {
            set
            {
                m_getFormattedBody = value;

                if (value == true)
                    m_extractFlag |= KVExtractionFlag_GetFormattedBody;
            }
        }

        /**
         * @brief Sets the SaveAsMSG value
         *
         * This property set the SaveAsMSG for mail item subfiles. 
         * 
         * Default value is false.
         * 
         * @param[in] value SaveAsMSG (True - Save As MSG format)
         * 
         * @return Returns status of SaveAsMSG API.
         *
         * @Note:
         * 
         * None.
         */
        public bool SaveAsMSG
        {
            set
            {
                m_saveAsMSG = value;

                if (value == true)
                    m_extractFlag |= KVExtractionFlag_SaveAsMSG;

            }
        }

        /**
         * @brief Gets/Sets the Delete value
         *
         * This property get/set the Delete configuration
         * 
         * @param[in] value Delete (True - Delete)
         * 
         * @return Returns status of Delete API.
         *
         * @Note:
         * 
         * None.
         */
        internal bool Delete
        {
            get
            {
                return m_delete;
            }
            set
            {
                m_delete = value;

                if (value == true)
                    m_extractFlag |= KVExtractionFlag_Delete;

            }
        }

        /**
         * @brief Gets the ExtractFlag value
         *
         * This property get the ExtractFlag
         * 
         * @return Returns status of ExtractFlag API.
         *
         * @Note:
         * 
         * None.
         */
        internal int ExtractFlag
        {
            get
            {
                return m_extractFlag;
            }
        }
        
        /**
         * @brief Sets the File path
         *
         * This property sets the file path.
         *
         * Application should first set the file path by using this API if it wants to extract in a file path
         * Application sets file path for Extract by using this property file path should be less than 260 characters
         * Application should call this method to set the file path before calling ApplyConfigAndExtract method, otherwise changes won't be effected.
         * 
         * @param[in] value File path
         *
         * @return Returns status of Extract configuration API.
         *
         * @Note:
         * 
         * If ExtractDirectory and OutputStream are set, the file path will be used.
         */
        public string FilePath
        {
            get
            {
                return m_filePath;
            }
            set
            {
                if (value.Length >= 260) //256 - Main Path and 4 for attachment path
                    throw new FilterException("File path length is more 260 characters.");
                
                m_filePath = value;
                m_outStream = null;
                m_outputIsStream = false;
            }
        }

        /**
         * @brief Sets the ExtractDirectory path
         *
         * This property sets the ExtractDirectory path, subfiles will be extracted with their own file name
         * i.e previous ActionDir + "-" + SubFile name(New Params) 
         *
         * Application should first set the path by using this API if it wants to extract all sub files in a directory
         * Application sets file path for Extract by using this property file path should be less than 260 characters
         * Application should call this method to set the file path before calling ApplyConfigAndExtract method, otherwise changes wont be effected.
         * 
         * @param[in] value Extract Directory path
         *
         * @return Returns status of Extract configuration API.
         *
         * @Note:
         * 
         * If file path and OutputStream are set, the OutputStream and ExtractDirectory will be used.
         */
        public string ExtractDirectory
        {
            get
            {
                return m_extractDir;
            }
            set
            {
                m_extractDir = value;
                m_outStream = null;
                m_outputIsStream = false;
            }
        }

        /**
         * @brief Sets the Stream value
         *
         * This property sets the Stream, subfiles will be extracted with their own file name
         * This property sets the Stream, main file will be extracted to the stream specified, attachment will be extracted to directory with their own file name
         * 
         * Application should first set the stream by using this API if it wants to extract main file to stream
         * Application should call this method to set the stream before calling ApplyConfigAndExtract method, otherwise changes wont be effected.
         * 
         * @param[in] value Stream
         * 
         * @return Returns status of OutputStream API.
         *
         * @Note:
         * 
         * If file path and Extract directory are set, the OutputStream and ExtractDirectory will be used.
         */
        public Stream OutputStream
        {
            get
            {
                return m_outStream;
            }
            set
            {
                m_outStream = value;
                m_outputIsStream = true;
                
                m_filePath = null;
            }
        }

         /**
         * @brief Sets the OutputIsStream flag
         *
         * This property sets the OutputIsStream flag. True if output is a stream.
         * 
         * Default value is false.
         * 
         * @param[in] value OutputIsStream
         * 
         * @return Returns status of OutputIsStream API.
         *
         * @Note:
         * 
         * None.
         */
        public bool OutputIsStream
        {
            get
            {
                return m_outputIsStream;
            }
            set
            {
                m_outputIsStream = value;
            }
        }
    }

     /**
	 * @brief List of Metadata Nodes
	 *
	 * This class will give subfile Metadata informations after calling VerityINXExtractor.Metadata
     *    
	 * Application should get subfile Metadata informations using this class object after calling VerityINXExtractor.Metadata
	 */

    public class ExtractSubFileMetadata
    {
        internal List<MetadataInfo> m_metadata;         /*!< Metadata information of subfile. */
        private bool                m_isCharsetConverted;       /*!< Whether the subfile charset is converted. */

        /**
          * @brief ExtractSubFileMetadata constructor
          * 
          * This constructor will initialize members of the ExtractSubFileMetadata class
          * 
          * @return No return value.
          */
		public ExtractSubFileMetadata()
        {
            m_metadata            = new List<MetadataInfo>();
            m_isCharsetConverted  = false;
        }

        /**
          * @brief For internal use not to be used by Filter clients.
          * 
          * @param [in] objMetadata MetadataInfo object.
          * 
          * @return No return value.
          */
        public void AddMetaInfo(MetadataInfo objMetadata)
        {
            m_metadata.Add(objMetadata);
        }

        /**
          * @brief Get subfile/file Metadata informations.
          *
          * This property gives the list of Metadata informations of the subfile/file.
          *
          * @return Returns list of MetadataInfo objects.
          *
          * @Note:Before using this property, application should call VerityINXExtractor.GetMetadata() or VerityINXExtractor.Extract()
          */
        public List<MetadataInfo> MetadataInfo
        {
            get
            {
                return m_metadata;
            }
        }

        /**
          * @brief Get subfile charset convert status.
          * 
          * This property will give whether the subfile charset is converted to target charset.
          * Subfile charset will be converted if Extract method is called with proper arguments.
          * If subfile index is not valid, this api gives wrong data.
          * 
          * @return Returns true if charset of subfile is converted else returns false.
          */
        public bool CharsetConverted
        {
            get
            {
                return m_isCharsetConverted;
            }
            set
            {
                m_isCharsetConverted = value;
            }
        }
    }
}
