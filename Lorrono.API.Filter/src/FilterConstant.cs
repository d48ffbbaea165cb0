/*
 * Declares the managed mirrors of native structures and the numeric codes that a document filter
 * API exchanges through interop. The structs use sequential layout, so the marshaler copies their
 * fields in declaration order, and that order must match the native definitions exactly. Several
 * structs embed DocFormatInfoStruct by value rather than through a pointer. FilterConstant groups
 * the codes that fill or interpret those fields: document formats and classes, metadata and
 * summary value types, subfile kinds, character sets, filter flag bits, configuration option
 * types, PDF reading order and mail property tags. Nothing here holds state or runs logic.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Lorrono.API.Filter
{
    /*struct*/
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct ConfigOptionStruct
    {
        /// <summary>
        /// Field order is part of the native contract. With LayoutKind.Sequential each field is
        /// laid out as declared, so reordering, removing or inserting a field shifts every later
        /// offset and corrupts what the native side reads.
        /// </summary>
        internal int ConfigOptionType;
        internal int ConfigOptionValue;
        /// <summary>
        /// The struct declares CharSet.Ansi, so this string is marshaled as a pointer to a
        /// null-terminated ANSI copy. Characters outside the active ANSI code page can be replaced
        /// in that conversion. A null string is passed as a null pointer.
        /// </summary>
        internal string pConfigOptionData;
    }

    /*struct*/
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct SummaryElementInfoStruct
    {
        /// <summary>
        /// The flag fields are plain ints, not bool, so marshaling does no conversion here and
        /// callers compare the raw value themselves.
        /// </summary>
        internal int IsValid;
        internal int SumInfoType;
        internal int SumIntData;
        /// <summary>
        /// SumData and ElementName are raw IntPtr values, not strings. Marshaling copies only the
        /// address, so their bytes have to be read separately, for example with Marshal.Copy or
        /// Marshal.PtrToStringAnsi. The int declared right after each pointer is the length that
        /// bounds such a read.
        /// </summary>
        internal IntPtr SumData;
        internal int SumDataLength;
        internal IntPtr ElementName;
        internal int ElementNameLength;
    }
    /*struct*/
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct SummaryInfoStruct
    {
        /// <summary>
        /// Natural alignment applies. In a 64-bit process the IntPtr that follows starts at offset
        /// 8, so four padding bytes come after this int and the struct is 16 bytes. In a 32-bit
        /// process it is 8 bytes.
        /// </summary>
        internal int ElementNumber;
        internal IntPtr pSumElement;
    }

    /*struct*/
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct DocFormatInfoStruct
    {
        /// <summary>
        /// All four fields are uint, while the enums in FilterConstant are int-based, so reading
        /// documentFormat as DocFormat takes an explicit cast. For example, 305 becomes
        /// MS_Word_97_Fmt. An unchecked cast of 0xFFFFFFFF gives -1, which is Reserved__Fmt, and
        /// the same conversion applies to documentClass and DocClass.
        /// </summary>
        internal uint documentClass;
        internal uint documentFormat;
        internal uint formatVersion;
        internal uint documentAttributes;
    }

    /*struct*/
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct ExtractMainFileInfoStruct
    {
        internal uint NumSubFiles;
        /// <summary>
        /// DocInfo is embedded inline, so its four uints (16 bytes) sit between NumSubFiles and
        /// Charset. The struct totals 4 + 16 + 12 = 32 bytes. It has no pointers, so its size is
        /// the same in 32-bit and 64-bit processes.
        /// </summary>
        internal DocFormatInfoStruct DocInfo;
        /// <summary>
        /// Charset is a uint here but an int in ExtractSubFileMetaConfigStruct and
        /// ExtractSubFileExtractConfigStruct. Converting to CharSetConstant needs a cast; for
        /// example, 53 maps to KVCS_UTF8.
        /// </summary>
        internal uint Charset;
        internal uint IsLittleEndian;
        internal uint HasContent;
    }

    /*struct*/
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct ExtractSubFileInfoStruct
    {
        /// <summary>
        /// The leading pointer makes the layout depend on pointer size, so every later field moves
        /// between 32-bit and 64-bit processes.
        /// </summary>
        internal IntPtr SubFileName;
        internal uint SubFileNameLen;
        internal uint SubFileType;
        internal uint SubFileSize;
        internal uint InfoFlag;
        internal uint Charset;
        internal uint IsLittleEndian;

		/// <summary>
		/// ByValArray with SizeConst 8 places exactly eight bytes inline instead of a pointer to an
		/// array. When marshaling to native, an array shorter than eight elements raises an
		/// ArgumentException. Unmarshaling produces a new eight-byte array.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        /*field*/
		internal byte[] FileTime;

        /// <summary>
        /// Offsets worked through for a 64-bit process: SubFileName 0, the six uints 8 to 32,
        /// FileTime 32 to 40, ParentIndex 40, ChildCount 44, and ChildArray 48, for 56 bytes in
        /// all. In a 32-bit process FileTime spans 28 to 36, ChildArray sits at 44, and the total
        /// is 48 bytes.
        /// </summary>
        internal uint ParentIndex;
        internal uint ChildCount;
        internal IntPtr ChildArray;
    }

    /*struct*/
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct ExtractSubFileExtractInfoStruct
    {
        /// <summary>
        /// In a 64-bit process FilePathLength sits at 8, then four padding bytes align FileName to
        /// 16. FileNameLength and InfoFlag follow at 24 and 28, and DocInfo fills 32 to 48. In a
        /// 32-bit process there is no padding and the struct is 36 bytes.
        /// </summary>
        internal IntPtr FilePath;
        internal int FilePathLength;
        internal IntPtr FileName;
        internal int FileNameLength;
        internal int InfoFlag;
        /// <summary>
        /// This is the same 16-byte DocFormatInfoStruct as in ExtractMainFileInfoStruct, so both
        /// are read with the same uint-to-enum casts.
        /// </summary>
        internal DocFormatInfoStruct DocInfo;
    }

    /*struct*/
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct MetadataStruct
    {
        /// <summary>
        /// The layout matches SummaryInfoStruct: an int followed by a pointer, 16 bytes in a 64-bit
        /// process with four bytes of padding, and 8 bytes in a 32-bit process.
        /// </summary>
        internal int MetadataElemNumber;
        internal IntPtr pMetadata;
    }

    /*struct*/
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct MetadataElemStruct
    {
        /// <summary>
        /// Offsets worked through for a 64-bit process: three ints end at 12, padding aligns pData
        /// to 16, DataLength and IntData sit at 24 and 28, pDataName at 32, and DataNameLength and
        /// DataSize at 40 and 44, for 48 bytes. In a 32-bit process the nine 4-byte fields total 36
        /// bytes.
        /// </summary>
        internal int IsDataValid;
        internal int DataID;
        /// <summary>
        /// DataType is an int, and the MetadataType values 0 to 12 convert to and from it with a
        /// plain cast.
        /// </summary>
        internal int DataType;
        internal IntPtr pData;
        internal int DataLength;
        internal int IntData;
        internal IntPtr pDataName;
        internal int DataNameLength;
        internal int DataSize;
    }

    /*struct*/
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct ExtractSubFileMetaConfigStruct
    {
        /// <summary>
        /// The charset fields are int, the same as the underlying type of CharSetConstant, so an
        /// enum value casts in directly, for example (int)CharSetConstant.KVCS_UTF8 gives 53.
        /// </summary>
        internal int SourceCharset;
        internal int TargetCharset;
        internal int IsLittleEndian;
        internal int SIndex;
    }

    /*struct*/
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct ExtractSubFileExtractConfigStruct
    {
        /// <summary>
        /// Every field here is 4 bytes except the two strings, which marshal as pointers to ANSI
        /// copies. The struct's size therefore depends on pointer size as well.
        /// </summary>
        internal int SourceCharset;
        internal int TargetCharset;
        internal int IsLittleEndian;
        internal int ExtractFlag;
        /// <summary>
        /// When a struct like this passes through P/Invoke, the marshaler creates the native ANSI
        /// copies of FilePath and ExtractDir for the duration of the call. The native side sees
        /// pointers, not inline characters.
        /// </summary>
        internal string FilePath;
        internal string ExtractDir;
        internal int OutIsStream;
    }

    /*struct*/
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct ExtractOpenDocConfigStruct
    {
        /// <summary>
        /// These fields are declared public, but the struct itself is internal, so they are not
        /// reachable outside the assembly. The four strings, Password included, marshal as ANSI
        /// pointers, like the strings in the other structs.
        /// </summary>
        public string UserName;
        public string Password;
        public string UserIDFile;
        public string ExtractDir;
        /// <summary>
        /// CreateRootNode and Modify are ints with no bool conversion applied, so callers pass the
        /// raw numeric value.
        /// </summary>
        public int CreateRootNode;
        public int Modify;
    }

    /// <summary>
    /// FilterConstant is the Constant env of Filter api
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int")]
    public class FilterConstant
    {
        /// <summary>
        /// 260 matches the classic Windows MAX_PATH limit, which counts the terminating null
        /// character.
        /// </summary>
        internal const int MAX_PATH = 260;

        /// <summary>
        /// Each of these two flags is a single bit, and neither overlaps any bit in
        /// FilterFlagsConstant. OR-ing them with those flags therefore loses nothing; for example,
        /// FILTERFLAG_INPROCESS | FILTERFLAG_CONTENTACCESS gives 0xC0000000.
        /// </summary>
        internal const uint FILTERFLAG_CONTENTACCESS = 0x40000000;
        internal const uint FILTERFLAG_METADATA = 0x20000000;
        /// <summary>
        /// These two metadata kind codes are the consecutive ints 0 and 1.
        /// </summary>
        internal const int PST_INT_META = 0;
        internal const int STRING_META = 1;

        /// <summary>
        /// The underlying type is int. Every value from -1 to 431 has a name: Reserved__Fmt is -1,
        /// the entries run without gaps from Unknown_Fmt at 0, and Max_Fmt at 431 is the last. So
        /// Enum.IsDefined accepts exactly that range.
        /// </summary>
        internal enum DocFormat
        {
            Reserved__Fmt = -1,
	        Unknown_Fmt = 0,
	        AES_Multiplus_Comm_Fmt = 1,
	        ASCII_Text_Fmt = 2,
	        MSDOS_Batch_File_Fmt = 3,
	        Applix_Alis_Fmt = 4,
	        BMP_Fmt = 5,
	        CT_DEF_Fmt = 6,
	        Corel_Draw_Fmt = 7,
	        CGM_ClearText_Fmt = 8,
            CGM_Binary_Fmt = 9,
            CGM_Character_Fmt = 10,
	        Word_Connection_Fmt = 11,
	        COMET_TOP_Word_Fmt = 12,
	        CEOwrite_Fmt = 13,
	        DSA101_Fmt = 14,
	        DCA_RFT_Fmt = 15,
	        CDA_DDIF_Fmt = 16,
	        DG_CDS_Fmt = 17,
	        Micrografx_Draw_Fmt = 18,
	        Data_Point_VistaWord_Fmt = 19,
	        DECdx_Fmt = 20,
	        Enable_WP_Fmt = 21,
	        EPSF_Fmt = 22,
	        Preview_EPSF_Fmt = 23,
	        MS_Executable_Fmt = 24,
	        G31D_Fmt = 25,
            GIF_87a_Fmt = 26,
            GIF_89a_Fmt = 27,
	        HP_Word_PC_Fmt = 28,
	        IBM_1403_LinePrinter_Fmt = 29,
	        IBM_DCF_Script_Fmt = 30,
	        IBM_DCA_FFT_Fmt = 31,
	        Interleaf_Fmt = 32,
	        GEM_Image_Fmt = 33,
	        IBM_Display_Write_Fmt = 34,
            Sun_Raster_Fmt = 35,
	        Ami_Pro_Fmt =36,
	        Ami_Pro_StyleSheet_Fmt = 37,
	        MORE_Fmt = 38,
	        Lyrix_Fmt = 39,
	        MASS_11_Fmt = 40,
	        MacPaint_Fmt = 41,
	        MS_Word_Mac_Fmt = 42,
	        SmartWare_II_Comm_Fmt = 43,
	        MS_Word_Win_Fmt = 44,
	        Multimate_Fmt = 45,
	        Multimate_Fnote_Fmt = 46,
            Multimate_Adv_Fmt = 47,
	        Multimate_Adv_Fnote_Fmt = 48,
	        Multimate_Adv_II_Fmt = 49,
	        Multimate_Adv_II_Fnote_Fmt = 50,
	        Multiplan_PC_Fmt = 51,
            Multiplan_Mac_Fmt = 52,
	        MS_RTF_Fmt = 53,
	        MS_Word_PC_Fmt = 54,
	        MS_Word_PC_StyleSheet_Fmt = 55,
	        MS_Word_PC_Glossary_Fmt = 56,
	        MS_Word_PC_Driver_Fmt = 57,
	        MS_Word_PC_Misc_Fmt = 58,
	        NBI_Async_Archive_Fmt = 59,
	        Navy_DIF_Fmt = 60,
	        NBI_Net_Archive_Fmt = 61,
	        NIOS_TOP_Fmt =62,
	        FileMaker_Mac_Fmt = 63,
	        ODA_Q1_11_Fmt = 64,
	        ODA_Q1_12_Fmt = 65,
	        OLIDIF_Fmt = 66,
	        Office_Writer_Fmt = 67,
	        PC_Paintbrush_Fmt = 68,
	        CPT_Comm_Fmt = 69,
            Lotus_PIC_Fmt = 70,
	        Mac_PICT_Fmt = 71,
	        Philips_Script_Word_Fmt = 72,
	        PostScript_Fmt = 73,
	        PRIMEWORD_Fmt = 74,
	        Quadratron_Q_One_v1_Fmt = 75,
	        Quadratron_Q_One_v2_Fmt = 76,
            SAMNA_Word_IV_Fmt = 77,
	        Ami_Pro_Draw_Fmt = 78,
	        SYLK_Spreadsheet_Fmt = 79,
	        SmartWare_II_WP_Fmt = 80,
	        Symphony_Fmt = 81,
            Targa_Fmt = 82,
	        TIFF_Fmt = 83,
	        Targon_Word_Fmt = 84,
	        Uniplex_Ucalc_Fmt = 85,
	        Uniplex_WP_Fmt = 86,
	        MS_Word_UNIX_Fmt = 87,
	        WANG_PC_Fmt = 88,
            WordERA_Fmt = 89,
	        WANG_WPS_Comm_Fmt = 90,
	        WordPerfect_Mac_Fmt = 91,
	        WordPerfect_Fmt = 92,
	        WordPerfect_VAX_Fmt = 93,
	        WordPerfect_Macro_Fmt = 94,
	        WordPerfect_Dictionary_Fmt = 95,
	        WordPerfect_Thesaurus_Fmt = 96,
	        WordPerfect_Resource_Fmt = 97,
	        WordPerfect_Driver_Fmt = 98,
	        WordPerfect_Cfg_Fmt = 99,
            WordPerfect_Hyphenation_Fmt = 100,
	        WordPerfect_Misc_Fmt = 101,
	        WordMARC_Fmt = 102,
	        Windows_Metafile_Fmt = 103,
	        Windows_Metafile_NoHdr_Fmt = 104,
	        SmartWare_II_DB_Fmt = 105,
	        WordPerfect_Graphics_Fmt = 106,
	        WordStar_Fmt = 107,
	        WANG_WITA_Fmt = 108,
	        Xerox_860_Comm_Fmt = 109,
            Xerox_Writer_Fmt = 110,
	        DIF_SpreadSheet_Fmt = 111,
	        Enable_Spreadsheet_Fmt = 112,
	        SuperCalc_Fmt = 113,
	        UltraCalc_Fmt = 114,
	        SmartWare_II_SS_Fmt = 115,
	        SOF_Encapsulation_Fmt = 116,
	        PowerPoint_Win_Fmt = 117,
	        PowerPoint_Mac_Fmt = 118,
            PowerPoint_95_Fmt = 119,
            PowerPoint_97_Fmt = 120,
	        PageMaker_Mac_Fmt = 121,
	        PageMaker_Win_Fmt = 122,
	        MS_Works_Mac_WP_Fmt = 123,
	        MS_Works_Mac_DB_Fmt = 124,
	        MS_Works_Mac_SS_Fmt = 125,
	        MS_Works_Mac_Comm_Fmt = 126,
	        MS_Works_DOS_WP_Fmt = 127,
	        MS_Works_DOS_DB_Fmt = 128,
	        MS_Works_DOS_SS_Fmt = 129,
	        MS_Works_Win_WP_Fmt = 130,
	        MS_Works_Win_DB_Fmt = 131,
	        MS_Works_Win_SS_Fmt = 132,
	        PC_Library_Fmt = 133,
	        MacWrite_Fmt = 134,
	        MacWrite_II_Fmt = 135,
	        Freehand_Fmt = 136,
            Disk_Doubler_Fmt = 137,
	        HP_GL_Fmt = 138,
	        FrameMaker_Fmt = 139,
	        FrameMaker_Book_Fmt = 140,
	        Maker_Markup_Language_Fmt = 141,
	        Maker_Interchange_Fmt = 142,
	        JPEG_File_Interchange_Fmt = 143,
	        Reflex_Fmt = 144,
	        Framework_Fmt = 145,
	        Framework_II_Fmt = 146,
	        Paradox_Fmt = 147,
	        MS_Windows_Write_Fmt = 148,
	        Quattro_Pro_DOS_Fmt = 149,
            Quattro_Pro_Win_Fmt = 150,
	        Persuasion_Fmt = 151,
	        Windows_Icon_Fmt = 152,
	        Windows_Cursor_Fmt = 153,
	        MS_Project_Activity_Fmt = 154,
	        MS_Project_Resource_Fmt = 155,
	        MS_Project_Calc_Fmt = 156,
	        PKZIP_Fmt = 157,
	        Quark_Xpress_Fmt = 158,
	        ARC_PAK_Archive_Fmt = 159,
	        MS_Publisher_Fmt = 160,
            PlanPerfect_Fmt = 161,
	        WordPerfect_Auxiliary_Fmt = 162,
	        MS_WAVE_Audio_Fmt = 163,
	        MIDI_Audio_Fmt = 164,
	        AutoCAD_DXF_Binary_Fmt = 165,
            AutoCAD_DXF_Text_Fmt = 166,
	        dBase_Fmt = 167,
	        OS_2_PM_Metafile_Fmt = 168,
	        Lasergraphics_Language_Fmt = 169,
	        AutoShade_Rendering_Fmt = 170,
            GEM_VDI_Fmt = 171,
	        Windows_Help_Fmt = 172,
	        Volkswriter_Fmt = 173,
	        Ability_WP_Fmt = 174,
	        Ability_DB_Fmt = 175,
	        Ability_SS_Fmt = 176,
	        Ability_Comm_Fmt = 177,
	        Ability_Image_Fmt = 178,
	        XyWrite_Fmt = 179,
	        CSV_Fmt = 180,
	        IBM_Writing_Assistant_Fmt = 181,
	        WordStar_2000_Fmt = 182,
	        HP_PCL_Fmt = 183,
            UNIX_Exe_PreSysV_VAX_Fmt = 184,
	        UNIX_Exe_Basic_16_Fmt = 185,
	        UNIX_Exe_x86_Fmt = 186,
            UNIX_Exe_iAPX_286_Fmt = 187,
	        UNIX_Exe_MC68k_Fmt = 188,
	        UNIX_Exe_3B20_Fmt = 189,
            UNIX_Exe_WE32000_Fmt = 190,
	        UNIX_Exe_VAX_Fmt = 191,
	        UNIX_Exe_Bell_5_Fmt = 192,
	        UNIX_Obj_VAX_Demand_Fmt = 193,
	        UNIX_Obj_MS8086_Fmt = 194,
            UNIX_Obj_Z8000_Fmt = 195,
	        AU_Audio_Fmt = 196,
	        NeWS_Font_Fmt = 197,
	        cpio_Archive_CRChdr_Fmt = 198,
	        cpio_Archive_CHRhdr_Fmt = 199,
            PEX_Binary_Archive_Fmt = 200,
	        Sun_vfont_Fmt = 201,
	        Curses_Screen_Fmt = 202,
	        UUEncoded_Fmt = 203,
	        WriteNow_Fmt = 204,
	        PC_Obj_Fmt = 205,
	        Windows_Group_Fmt = 206,
	        TrueType_Font_Fmt = 207,
            Windows_PIF_Fmt = 208,		
	        MS_COM_Executable_Fmt = 209,
            StuffIt_Fmt = 210,
	        PeachCalc_Fmt = 211,
	        Wang_GDL_Fmt = 212,
	        Q_A_DOS_Fmt = 213,
	        Q_A_Win_Fmt = 214,
            WPS_PLUS_Fmt = 215,		
	        DCX_Fmt = 216,		
	        OLE_Fmt = 217,		
	        EBCDIC_Fmt = 218,
	        DCS_Fmt = 219,
	        UNIX_SHAR_Fmt = 220,		
	        Lotus_Notes_BitMap_Fmt = 221,		
	        Lotus_Notes_CDF_Fmt = 222,		
	        Compress_Fmt = 223,		
	        GZ_Compress_Fmt = 224,		
	        TAR_Fmt = 225,
            ODIF_FOD26_Fmt = 226,
	        ODIF_FOD36_Fmt = 227,		
	        ALIS_Fmt = 228,
	        Envoy_Fmt = 229,
	        PDF_Fmt = 230,
	        BinHex_Fmt = 231,
	        SMTP_Fmt = 232,
	        MIME_Fmt = 233,
	        USENET_Fmt = 234,
	        SGML_Fmt = 235,
	        HTML_Fmt = 236,
	        ACT_Fmt = 237,
            PNG_Fmt = 238,
	        MS_Video_Fmt = 239,		
	        Windows_Animated_Cursor_Fmt = 240,
	        Windows_CPP_Obj_Storage_Fmt = 241,		
	        Windows_Palette_Fmt = 242,		
	        RIFF_DIB_Fmt = 243,		
            RIFF_MIDI_Fmt = 244,
	        RIFF_Multimedia_Movie_Fmt = 245,		
	        MPEG_Fmt = 246,		
	        QuickTime_Fmt = 247,		
	        AIFF_Fmt = 248,            
            Amiga_MOD_Fmt = 249,
	        Amiga_IFF_8SVX_Fmt = 250,
	        Creative_Voice_Audio_Fmt = 251,
	        AutoDesk_Animator_FLI_Fmt = 252,		
            AutoDesk_AnimatorPro_FLC_Fmt = 253,
	        Compactor_Archive_Fmt = 254,
	        VRML_Fmt = 255,
	        QuickDraw_3D_Metafile_Fmt = 256,		
	        PGP_Secret_Keyring_Fmt = 257,		
	        PGP_Public_Keyring_Fmt = 258,		
	        PGP_Encrypted_Data_Fmt = 259,
	        PGP_Signed_Data_Fmt = 260,
            PGP_SignedEncrypted_Data_Fmt = 261,
	        PGP_Sign_Certificate_Fmt = 262,		
	        PGP_Compressed_Data_Fmt = 263,
	        PGP_ASCII_Public_Keyring_Fmt = 264,
	        PGP_ASCII_Encoded_Fmt = 265,
            PGP_ASCII_Signed_Fmt = 266,
	        OLE_DIB_Fmt = 267,
	        SGI_Image_Fmt = 268,
	        Lotus_ScreenCam_Fmt = 269,
	        MPEG_Audio_Fmt = 270,
	        FTP_Software_Session_Fmt = 271,
	        Netscape_Bookmark_File_Fmt = 272,
            Corel_Draw_CMX_Fmt = 273,
	        AutoDesk_DWG_Fmt = 274,		
	        AutoDesk_WHIP_Fmt = 275,
	        Macromedia_Director_Fmt = 276,
	        Real_Audio_Fmt = 277,
            MSDOS_Device_Driver_Fmt = 278,
	        Micrografx_Designer_Fmt = 279,
	        SVF_Fmt = 280,
	        Applix_Words_Fmt = 281,
	        Applix_Graphics_Fmt = 282,
	        MS_Access_Fmt = 283,
	        MS_Access_95_Fmt = 284,
            MS_Access_97_Fmt = 285,
	        MacBinary_Fmt = 286,
	        Apple_Single_Fmt = 287,
	        Apple_Double_Fmt = 288,
	        Enhanced_Metafile_Fmt = 289,
            MS_Office_Drawing_Fmt = 290,
            XML_Fmt = 291,
            DeVice_Independent_Fmt = 292,
            Unicode_Fmt = 293,
            Lotus_123_Worksheet_Fmt = 294,
	        Lotus_123_Format_Fmt = 295,
	        Lotus_123_97_Fmt = 296,
	        Lotus_Word_Pro_96_Fmt = 297,
	        Lotus_Word_Pro_97_Fmt = 298,
	        Freelance_DOS_Fmt = 299,
            Freelance_Win_Fmt = 300,
	        Freelance_OS2_Fmt = 301,
	        Freelance_96_Fmt = 302,
	        Freelance_97_Fmt = 303,
	        MS_Word_95_Fmt = 304,
	        MS_Word_97_Fmt = 305,
	        Excel_Fmt = 306,
	        Excel_Chart_Fmt = 307,
            Excel_Macro_Fmt = 308,
	        Excel_95_Fmt = 309,
	        Excel_97_Fmt = 310,
	        Corel_Presentations_Fmt = 311,
	        Harvard_Graphics_Fmt = 312,
	        Harvard_Graphics_Chart_Fmt = 313,
	        Harvard_Graphics_Symbol_Fmt = 314,
	        Harvard_Graphics_Cfg_Fmt = 315,
            Harvard_Graphics_Palette_Fmt = 316,
	        Lotus_123_R9_Fmt = 317,
	        Applix_Spreadsheets_Fmt = 318,
	        MS_Pocket_Word_Fmt = 319,
	        MS_DIB_Fmt = 320,
	        MS_Word_2000_Fmt = 321,
	        Excel_2000_Fmt = 322,
	        PowerPoint_2000_Fmt = 323,
	        MS_Access_2000_Fmt = 324,
            MS_Project_4_Fmt = 325,
	        MS_Project_41_Fmt = 326,
	        MS_Project_98_Fmt = 327,
            Folio_Flat_Fmt = 328,
	        HWP_Fmt = 329,
            ICHITARO_Fmt = 330,
            IS_XML_Fmt = 331,
	        Oasys_Fmt = 332,
	        PBM_ASC_Fmt = 333,
	        PBM_BIN_Fmt = 334,
	        PGM_ASC_Fmt = 335,
            PGM_BIN_Fmt = 336,
	        PPM_ASC_Fmt = 337,
	        PPM_BIN_Fmt = 338,
            XBM_Fmt = 339,
	        XPM_Fmt = 340,
	        FPX_Fmt = 341,
	        PCD_Fmt = 342,
	        MS_Visio_Fmt = 343,
	        MS_Project_2000_Fmt = 344,
            MS_Outlook_Fmt = 345,
	        ELF_Relocatable_Fmt = 346,
	        ELF_Executable_Fmt = 347,
            ELF_Dynamic_Lib_Fmt = 348,
            /// <summary>
            /// MS_Word_XML_Fmt through SO_Presentation_XML_Fmt (349 to 354) use the same numbers as
            /// the DOC_ constants in DocumentFormatConstant, so a DocFormat cast to int compares
            /// equal to the matching DOC_ value.
            /// </summary>
            MS_Word_XML_Fmt = 349,
            MS_Excel_XML_Fmt = 350,
            MS_Visio_XML_Fmt = 351,
            SO_Text_XML_Fmt = 352,
            SO_Spreadsheet_XML_Fmt = 353,
            SO_Presentation_XML_Fmt = 354,
            XHTML_Fmt = 355,
            MS_OutlookPST_Fmt = 356,
            RAR_Fmt = 357,
            Lotus_Notes_NSF_Fmt = 358,
            Macromedia_Flash_Fmt = 359,
            MS_Word_2007_Fmt = 360,
            MS_Excel_2007_Fmt = 361,
            MS_PPT_2007_Fmt = 362,  
            OpenPGP_Fmt = 363,
            Intergraph_V7_DGN_Fmt = 364,
            MicroStation_V8_DGN_Fmt = 365,
            MS_Word_Macro_2007_Fmt = 366,
            MS_Excel_Macro_2007_Fmt = 367,
            MS_PPT_Macro_2007_Fmt = 368,
	        LZH_Fmt = 369,
            Office_2007_Fmt = 370,
            MS_XPS_Fmt = 371,
            Lotus_Domino_DXL_Fmt = 372,
            ODF_Text_Fmt = 373,
            ODF_Spreadsheet_Fmt = 374,
            ODF_Presentation_Fmt = 375,
            Legato_Extender_ONM_Fmt = 376,
	        /// <summary>
	        /// bin_Unknown_Fmt (377) and Unknown_Fmt (0) are different values, so an equality test
	        /// against one of them does not match the other.
	        /// </summary>
	        bin_Unknown_Fmt = 377,
	        TNEF_Fmt = 378,
	        CADAM_Drawing_Fmt = 379,
	        CADAM_Drawing_Overlay_Fmt = 380,
	        NURSTOR_Drawing_Fmt = 381,
	        HP_GLP_Fmt = 382,
	        ASF_Fmt = 383,
	        WMA_Fmt = 384,
            WMV_Fmt = 385,
            EMX_Fmt = 386,
            Z7Z_Fmt = 387,
            MS_Excel_Binary_2007_Fmt = 388,
            CAB_Fmt = 389,
            CATIA_Fmt = 390,
            YIM_Fmt = 391,
            ODF_Drawing_Fmt = 392,
            Founder_CEB_Fmt = 393,
            QPW_Fmt = 394,
            MHT_Fmt = 395,
            MDI_Fmt = 396,
            GRV_Fmt = 397,
            IWWP_Fmt = 398,
            IWSS_Fmt = 399,
            IWPG_Fmt = 400,
            BKF_Fmt = 401,
            MS_Access_2007_Fmt = 402,
            ENT_Fmt = 403,
            DMG_Fmt = 404,
            CWK_Fmt = 405,
            OO3_Fmt = 406,
            OPML_Fmt = 407,
            Omni_Graffle_XML_Fmt = 408,
            PSD_Fmt = 409,
            Apple_Binary_PList_Fmt = 410,
            Apple_iChat_Fmt = 411,
            OOUTLINE_Fmt = 412,
            BZIP2_Fmt = 413,
            ISO_Fmt = 414,
            DocuWorks_Fmt = 415,
            RealMedia_Fmt = 416,
            AC3Audio_Fmt = 417,
            NEF_Fmt = 418,
            SolidWorks_Fmt = 419,
            XFDL_Fmt = 420,
            Apple_XML_PList_Fmt = 421,
            OneNote_Fmt = 422,
            IFilter_Fmt = 423,
            Dicom_Fmt = 424,
            EnCase_Fmt = 425,
            Scrap_Fmt = 426,
            MS_Project_2007_Fmt = 427,
            MS_Publisher_98_Fmt = 428,
            Skype_Fmt = 429,
            Hl7_Fmt = 430,
            /// <summary>
            /// Max_Fmt is 431, the highest value in the enum; no format has a larger number.
            /// </summary>
            Max_Fmt = 431
        }

        ////////////////////////////////////////////////////////////////////////////////
        //                                                                            //
        //Metadata                                                                    //
        //                                                                            //
        ////////////////////////////////////////////////////////////////////////////////
        internal enum MetadataType
        {
            /// <summary>
            /// The values run from 0 to 12 without gaps, and KVMetadata_Last at 12 is the highest.
            /// </summary>
            KVMetadata_Unknown = 0,
            KVMetadata_Bool = 1,
            KVMetadata_Binary = 2,
            KVMetadata_Int4 = 3,
            KVMetadata_UInt4 = 4,
            KVMetadata_Int8 = 5,
            KVMetadata_UInt8 = 6,
            KVMetadata_String = 7,
            KVMetadata_Unicode = 8,
            KVMetadata_DateTime = 9,
            KVMetadata_Float = 10,
            KVMetadata_Double = 11,
            KVMetadata_Last = 12
        }

        /// <summary>
        /// This is a public class nested in a public class, so its constants are reached as
        /// FilterConstant.MAPIConstant.KVPR_SUBJECT and so on.
        /// </summary>
        public class MAPIConstant
        {
            // MSG prop number
            public const int KVPR_ENTRYID = 0x0FFF0102;
            /// <summary>
            /// In the MAPI tag layout, the high 16 bits hold the property ID and the low 16 bits
            /// hold the property type. For example, KVPR_SUBJECT 0x0037001E splits into 0x0037 and
            /// 0x001E. Seven of these tags share the low word 0x001E, and both time tags share
            /// 0x0040. KVPR_ENTRYID and KVPR_CONVERSATION_INDEX share 0x0102. Every value is below
            /// 0x80000000, so each fits an int.
            /// </summary>
            public const int KVPR_DISPLAY_TO = 0x0E04001E;
            public const int KVPR_SENT_REPRESENTING_NAME = 0x0042001E;
            public const int KVPR_DISPLAY_CC = 0x0E03001E;
            public const int KVPR_DISPLAY_BCC = 0x0E02001E;
            public const int KVPR_SUBJECT = 0x0037001E;
            public const int KVPR_CLIENT_SUBMIT_TIME = 0x00390040;
            public const int KVPR_MESSAGE_DELIVERY_TIME = 0x0E060040;
            public const int KVPR_IMPORTANCE = 0x00170003;
            public const int KVPR_MESSAGE_CLASS = 0x001A001E;
            public const int KVPR_CONVERSATION_TOPIC = 0x0070001E;
            public const int KVPR_CONVERSATION_INDEX = 0x00710102;
            public const int KVPR_HASATTACH = 0x0E1B000B;

            // MSG nSubfileParentIndex
            public const int KVPR_SUBFILE_PARENTINDEX = -(0x7FFFFFFF);
        }

        /// <summary>
        /// SuppressMessage attributes only silence code-analysis warnings and have no runtime
        /// effect. KVPR_SUBFILE_TYPE is -2147483646, one above
        /// MAPIConstant.KVPR_SUBFILE_PARENTINDEX, which is -(0x7FFFFFFF) = -2147483647, and two
        /// above int.MinValue. KVPR_SUBFILE_TYPE is internal, while the logical order values below
        /// are public.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int")]
        [SuppressMessage("Microsoft.Naming", "CA2204:Literalsshouldbespelledcorrectly", MessageId = "MAX_PATH")]
        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", MessageId = "Is")]
        public class PDFFileConstant
        {
            // PDF subfile type
            internal const int KVPR_SUBFILE_TYPE = -2147483646;

            /*
			 * logical order option
			 */
			public const int PDF_LOGICAL_ORDER_RAW = 0;
			/// <summary>
			/// The four order options are consecutive ints from 0 to 3, with RAW at 0, so a
			/// zero-initialized int holding this option selects RAW.
			/// </summary>
			public const int PDF_LOGICAL_ORDER_LTR = 1;
			public const int PDF_LOGICAL_ORDER_RTL = 2;
			public const int PDF_LOGICAL_ORDER_AUTO = 3;
        }

		/// <summary>
		/// The option type codes are 0, 2 and 3; no constant in this class takes the value 1.
		/// MAX_PASSWORD_LEN has no access modifier, so it is private and usable only inside this
		/// class.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int")]
        public class ConfigOptionConstant
        {
            //-------------------------------------------------------
            //Set configuration option
            //-------------------------------------------------------

            ////////////////////////////////////////////////////////////////////////////////
            //                                                                            //
            //Config Option Type                                                          //
            //                                                                            //
            ////////////////////////////////////////////////////////////////////////////////

            public const int CFG_SETOOPSRCFILE = 0;
            public const int CFG_SETTEMPDIRECTORY = 2;

            public const int CFG_SETXMLCONFIGINFO = 3;

            const int MAX_PASSWORD_LEN = 256;
        }

        /// <summary>
        /// The class is internal, so its public constants are visible only within the assembly.
        /// DOC_Unknown_Fmt at 0 equals DocFormat.Unknown_Fmt.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores")]
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int")]
        internal class DocumentFormatConstant
        {
            ////////////////////////////////////////////////////////////////////////////////
            //                                                                            //
            //Document and Output format                                                  //
            //                                                                            //
            ////////////////////////////////////////////////////////////////////////////////
            public const int DOC_Unknown_Fmt = 0;
            public const int DOC_MS_Word_XML_Fmt = 349;
            public const int DOC_MS_Excel_XML_Fmt = 350;
            public const int DOC_MS_Visio_XML_Fmt = 351;
            public const int DOC_SO_Text_XML_Fmt = 352;
            public const int DOC_SO_Spreadsheet_XML_Fmt = 353;
            public const int DOC_SO_Presentation_XML_Fmt = 354;
        }

        //-------------------------------------------------------
        //Document and Sub-Document Type
        //-------------------------------------------------------
        internal enum DocClass
        {
            /// <summary>
            /// The values run from -1 to 21 without gaps. Because DocFormatInfoStruct.documentClass
            /// is a uint, an unchecked cast of 0xFFFFFFFF yields Auto_Detect_Fail, and 0 yields
            /// Auto_Detect_No_Format.
            /// </summary>
            Auto_Detect_Fail=-1,
            Auto_Detect_No_Format=0,
            WORD_PROCESSOR=1,
            SPREADSHEET=2,
            DATABASE=3,
            RASTERIMAGE=4,
	        VECTORGRAPHIC=5,
            PRESENTATION=6,
            EXECUTABLE=7,
            ENCAPSULATION=8,
            SOUND=9,
	        DESKTOPPUBLSH=10,
            OUTLINE=11,
            MISC=12,
            MIXED=13,
	        FONT=14,
            SCHEDULE=15,
            COMMUNICATION=16,
	        OBJECT_MODULE=17,
            LIBRARY=18,
	        FAX_FORMAT=19,
	        MOVIE=20,
	        ANIMATION=21
        }

        /// <summary>
        /// The constants are uint because FILTERFLAG_INPROCESS, 0x80000000, is above int.MaxValue;
        /// as an int it would be -2147483648. Each of the fifteen flags here is a distinct single
        /// bit. So, for example, FILTERFLAG_INPROCESS | FILTERFLAG_HEADERFOOTER |
        /// FilterConstant.FILTERFLAG_CONTENTACCESS combines cleanly into 0xC4000000.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int")]
        [SuppressMessage("Microsoft.Naming", "CA2204:Literalsshouldbespelledcorrectly", MessageId = "MAX_PATH")]
        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores")]
        public class FilterFlagsConstant
        {
            //-------------------------------------------------------
            //Extract Text flags
            //-------------------------------------------------------
            public const uint FILTERFLAG_OUTOFPROCESS = 0x10000000;
            /// <summary>
            /// FILTERFLAG_OUTOFPROCESS (0x10000000) and FILTERFLAG_INPROCESS use separate bits, so
            /// the constants alone do not prevent both from being set in one value.
            /// </summary>
            public const uint FILTERFLAG_INPROCESS = 0x80000000;
            public const uint FILTERFLAG_HEADERFOOTERTAGS = 0x08000000;
            public const uint FILTERFLAG_HEADERFOOTER = 0x04000000;
            public const uint FILTERFLAG_UNICODEMSBLSB = 0x02000000;
            public const uint FILTERFLAG_UNICODELSBMSB = 0x01000000;
            public const uint FILTERFLAG_UNICODEMARKER = 0x00800000;
            public const uint FILTERFLAG_NODEFAULTCHARSETCONVERT = 0x00400000;
            /// <summary>
            /// Each logging and memory-trace on/off flag is its own bit, so a value can carry an on
            /// flag and its matching off flag together. Testing one with (flags &amp;
            /// FILTERFLAG_OOPLOGON) != 0 says nothing about FILTERFLAG_OOPLOGOFF.
            /// </summary>
            public const uint FILTERFLAG_OOPLOGON = 0x00200000;
            public const uint FILTERFLAG_OOPMEMTRACEON = 0x00100000;
            public const uint FILTERFLAG_OOPLOGOFF = 0x00080000;
            public const uint FILTERFLAG_OOPMEMTRACEOFF = 0x00040000;
            /// <summary>
            /// The two detection bits, 0x00008000 and 0x00004000, sit below the other flags and do
            /// not overlap them or FILTERFLAG_FILTERCONTAINERCONTENT at 0x00020000.
            /// </summary>
            public const uint FILTERFLAG_DETECTOUTOFPROCESS = 0x00008000;
            public const uint FILTERFLAG_DETECTINPROCESS = 0x00004000;
            public const uint FILTERFLAG_FILTERCONTAINERCONTENT = 0x00020000;
        }

        // SummaryInfo type
        internal enum SummaryInfoType
        {
            /// <summary>
            /// Unlike the other enums here, this one starts at 1, so an int of 0, including a
            /// default-initialized SumInfoType, matches no member. The values run from 1 to 8
            /// without gaps.
            /// </summary>
            KV_String = 1,
            KV_Int4 = 2,
            KV_DateTime = 3,
            KV_ClipBoard = 4,
            KV_Bool = 5,
            KV_Unicode = 6,
            KV_IEEE8 = 7,
            KV_Other = 8,
        }

        // SubfileType
        internal enum SubfileType
        {
            /// <summary>
            /// The values run from 0 to 5 without gaps, and KVSubfile_Last at 5 is the highest.
            /// ExtractSubFileInfoStruct.SubFileType is a uint, so converting it needs a cast.
            /// </summary>
            KVSubfile_Unknown = 0,
            KVSubfile_Folder = 1,
            KVSubfile_OutlookItem = 2,
            KVSubfile_AttachedOutlookItem = 3,
            KVSubfile_Attachment = 4,
            KVSubfile_Last = 5
        }

        // CharSet
        internal enum CharSetConstant
        {
            /// <summary>
            /// The values run from 0 to 94 without gaps, and KVCS_UNKNOWN is 0, so a
            /// zero-initialized charset field reads as KVCS_UNKNOWN after a cast.
            /// </summary>
            KVCS_UNKNOWN = 0,
            KVCS_SJIS = 1,
            KVCS_GB = 2,
            KVCS_BIG5 = 3,
            KVCS_KSC = 4,
            KVCS_1250 = 5,
            KVCS_1251 = 6,
            KVCS_1252 = 7,
            KVCS_1253 = 8,
            KVCS_1254 = 9,
            KVCS_1255 = 10,
            KVCS_1256 = 11,
            KVCS_1257 = 12,
            KVCS_1258 = 13,
            KVCS_8859_1 = 14,
            KVCS_8859_2 = 15,
            KVCS_8859_3 = 16,
            KVCS_8859_4 = 17,
            KVCS_8859_5 = 18,
            KVCS_8859_6 = 19,
            KVCS_8859_7 = 20,
            KVCS_8859_8 = 21,
            KVCS_8859_9 = 22,
            KVCS_8859_14 = 23,
            KVCS_8859_15 = 24,
            KVCS_437 = 25,
            KVCS_737 = 26,
            KVCS_775 = 27,
            KVCS_850 = 28,
            KVCS_851 = 29,
            KVCS_852 = 30,
            KVCS_855 = 31,
            KVCS_857 = 32,
            KVCS_860 = 33,
            KVCS_861 = 34,
            KVCS_862 = 35,
            KVCS_863 = 36,
            KVCS_864 = 37,
            KVCS_865 = 38,
            KVCS_866 = 39,
            KVCS_869 = 40,
            KVCS_874 = 41,
            KVCS_PDFMACDOC = 42,
            KVCS_PDFWINDOC = 43,
            KVCS_STDENC = 44,
            KVCS_PDFDOC = 45,
            KVCS_037 = 46,
            KVCS_1026 = 47,
            KVCS_500 = 48,
            KVCS_875 = 49,
            KVCS_LMBCS = 50,
            /// <summary>
            /// KVCS_UNICODE (51), KVCS_UTF16 (52), KVCS_UTF8 (53) and KVCS_UTF7 (54) are four
            /// different values, and an equality test against one does not match the others.
            /// </summary>
            KVCS_UNICODE = 51,
            KVCS_UTF16 = 52,
            KVCS_UTF8 = 53,
            KVCS_UTF7 = 54,
            KVCS_2022_JP = 55,
            KVCS_2022_CN = 56,
            KVCS_2022_KR = 57,
            KVCS_WP6X = 58,
            KVCS_10000 = 59,
            KVCS_KSC5601 = 60,
            KVCS_GB2312 = 61,
            KVCS_GB12345 = 62,
            KVCS_CNS11643 = 63,
            KVCS_JIS0201 = 64,
            KVCS_JIS0212 = 65,
            KVCS_EUC_JP = 66,
            KVCS_EUC_GB = 67,
            KVCS_EUC_BIG5 = 68,
            KVCS_EUC_KSC = 69,
            KVCS_424 = 70,
            KVCS_856 = 71,
            KVCS_1006 = 72,
            KVCS_KOI8R = 73,
            KVCS_PDF_JAPAN1 = 74,
            KVCS_PDF_KOREA1 = 75,
            KVCS_PDF_GB1 = 76,
            KVCS_PDF_CNS1 = 77,
            KVCS_2022_JP_8 = 78,
            KVCS_720 = 79,
            KVCS_VISCII = 80,
            KVCS_8859_10 = 81,
            KVCS_8859_13 = 82,
            KVCS_57002 = 83,
            KVCS_57003 = 84,
            KVCS_57004 = 85,
            KVCS_57005 = 86,
            KVCS_57006 = 87,
            KVCS_57007 = 88,
            KVCS_57008 = 89,
            KVCS_57009 = 90,
            KVCS_57010 = 91,
            KVCS_57011 = 92,
            /// <summary>
            /// KVCS_GB18030b2 (93) and KVCS_GB18030 (94) are the last two entries and are separate
            /// values, so a test for one does not match the other.
            /// </summary>
            KVCS_GB18030b2 = 93,
            KVCS_GB18030 = 94        
        }
    }
}
