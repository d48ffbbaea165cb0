/*
 * Declares the native entry points of filterfordotnet.dll that the rest of the partial Filter
 * class calls. Most of them take the shared m_ppContext and m_initialized fields by ref, so the
 * native side can update the filter context and its setup state across calls. A status is returned
 * as an int, where 0 means success, and the error text is written into the caller's StringBuilder
 * (capacity MSG_LEN, 1000). Output buffers are allocated natively and come back as an IntPtr with
 * a byte count. Callers copy them with Marshal.Copy and then release them with FilterFreeMemory.
 * keyViewDir receives m_filterDirectory.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Lorrono.API.Filter
{
	public partial class Filter
	{
		#region DLL Signatures

		// basic filter
		
		[DllImport( "filterfordotnet.dll", EntryPoint="FilterFiletoFile" )]
		
		private static extern int FilterFiletoFile ( ref IntPtr ppContext, string inFile, string outFile, string keyViewDir, int outputCharSet, ConfigOptionStruct[] configs, int configCount, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		
		/// <summary>
		/// FilterTo(Stream) calls this in a loop until outputByteCount comes back as 0, and
		/// DoFilterChunk calls it once per chunk. bSetupInputSource is the shared
		/// m_setupInputSource field, which starts at 1, passed by ref so its value carries from one
		/// call to the next.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="FilterFiletoStream" )]
		
		private static extern int FilterFiletoStream ( ref IntPtr ppContext, string inFile, string keyViewDir, ref IntPtr outputByte, ref int outputByteCount, int outputCharSet, ConfigOptionStruct[] configs, int configCount, ref int bSetupInputSource, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		/// <summary>
		/// inputLength is m_inputDataLength, the number of bytes SetInputSource actually read. This
		/// is made in one call, with no chunking and no setup flag.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="FilterStreamtoFile" )]
		
		private static extern int FilterStreamtoFile ( ref IntPtr ppContext, byte[] inputByte, int inputLength, string keyViewDir, string outFile, int outputCharSet, ConfigOptionStruct[] configs, int configCount, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		/// <summary>
		/// This follows the same chunk protocol as FilterFiletoStream. The caller copies and frees
		/// poutputByte only when it is nonzero and the count is above 0.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="FilterStreamtoStream" )]
		
		private static extern int FilterStreamtoStream ( ref IntPtr ppContext, byte[] inputByte, int inputLength, string keyViewDir, ref IntPtr poutputByte, ref int outputByteCount, int outputCharSet, ConfigOptionStruct[] configs, int configCount, ref int bSetupInputSource, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		/// <summary>
		/// CanFilter treats a 0 return as filterable and any other value as false; it never throws
		/// on this result.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="CanFilterFile", CharSet=CharSet.Ansi )]
		
		private static extern int CanFilterFile ( ref IntPtr ppContext, string inFileName, string keyViewDir, int outputCharSet, ref int bSetupInputSource, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		/// <summary>
		/// Unlike CanFilterFile, this takes no setup-source flag.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="CanFilterStream" )]
		
		private static extern int CanFilterStream ( ref IntPtr ppContext, byte[] inputByte, int inputLength, string keyViewDir, int outputCharSet, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		// extract
		
		[DllImport( "filterfordotnet.dll", EntryPoint="ExtractOpenDocument" )]
		
		private static extern uint ExtractOpenDocument ( ref IntPtr ppContext, ExtractOpenDocConfigStruct oExtOpenDocConfig, string inFileName, byte[] inputByte, int inputLength, string keyViewDir, int outputCharSet, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		/// <summary>
		/// nExtContext is the id returned by ExtractOpenDocument, cast from uint to int. The
		/// wrapper treats 0 from ExtractOpenDocument as failure.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="ExtractCloseDocument" )]
		
		private static extern uint ExtractCloseDocument ( ref IntPtr ppContext, ref int initialized, int nExtContext, StringBuilder errMessage );
		
		/// <summary>
		/// initialized is passed by value here, unlike most imports. poutputByte is copied to the
		/// caller's stream and freed only when OutputIsStream is set. The FileName and FilePath
		/// pointers in the info struct are freed after the managed object is built.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="ExtractSubFile" )]
		
		private static extern int ExtractSubFile ( ref IntPtr ppContext, ref ExtractSubFileExtractInfoStruct pExtSubFileExtractInfo, ExtractSubFileExtractConfigStruct extSubFileExtractConfig, ref IntPtr poutputByte, ref int outputByteCount, int initialized, int SubFileIndex, int ExtContext, StringBuilder errMessage );
		
		/// <summary>
		/// The caller zero-initialises the nested DocInfo struct before passing the info struct by
		/// ref.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="ExtractGetMainFileInfo" )]
		
		private static extern int ExtractGetMainFileInfo ( ref IntPtr ppContext, ref ExtractMainFileInfoStruct pExtMainFileInfo, ref int initialized, int nExtractFileId, StringBuilder errMessage );
		
		/// <summary>
		/// The caller presizes FileTime to 8 bytes. SubFileName and ChildArray are freed after the
		/// call whenever their lengths and pointers are nonzero, even when the status is an error.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="ExtractGetSubFileInfo" )]
		
		private static extern int ExtractGetSubFileInfo ( ref IntPtr ppContext, ref ExtractSubFileInfoStruct pExtSubFileInfo, ref int initialized, int nSubFileid, int nExtractFileId, StringBuilder errMessage );
		
		/// <summary>
		/// nMetaSize is the length of whichever array is non-null; the name array wins if both are
		/// given. pMetaData is walked by PopulateMetaData and then released with
		/// FilterFreeMetaMemory.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="ExtractGetSubFileMetadata" )]
		
		private static extern int ExtractGetSubFileMetadata ( ref IntPtr ppContext, ExtractSubFileMetaConfigStruct pExtSubFileMetaConfig, ref MetadataStruct pMetaData, string[] metaStringArray, int[] metaIntArray, int nMetaSize, ref int initialized, int nExtractFileId, StringBuilder errMessage );
		
		// get doc summary info
		
		[DllImport( "filterfordotnet.dll", EntryPoint="GetFileSummaryInfo" )]
		
		private static extern int GetFileSummaryInfo ( ref IntPtr ppContext, ref SummaryInfoStruct pSummaryInfo, string inFileName, string keyViewDir, int outputCharSet, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		/// <summary>
		/// pSumElement points to ElementNumber contiguous structs. PopulateSummaryInfo steps
		/// through them by Marshal.SizeOf and frees each name and data buffer; the caller then
		/// frees the array itself.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="GetStreamSummaryInfo" )]
		
		private static extern int GetStreamSummaryInfo ( ref IntPtr ppContext, ref SummaryInfoStruct pSummaryInfo, byte[] inputByte, int inputLength, string keyViewDir, int outputCharSet, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		// get doc format info
		
		[DllImport( "filterfordotnet.dll", EntryPoint="GetFileDocFormatInfo" )]
		
		private static extern int GetFileDocFormatInfo ( ref IntPtr ppContext, ref DocFormatInfoStruct pDocInfo, string inFile, string keyViewDir, int outputCharSet, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		/// <summary>
		/// A 0 return lets GetDocFormatInfo build and cache m_docFormatInfo; any other value raises
		/// a FilterException carrying the error text.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="GetStreamDocFormatInfo" )]
		
		private static extern int GetStreamDocFormatInfo ( ref IntPtr ppContext, ref DocFormatInfoStruct pDocInfo, byte[] inputByte, int inputLength, string keyViewDir, int outputCharSet, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		// format specific
		
		[DllImport( "filterfordotnet.dll", EntryPoint="SetPDFLogicalOrder" )]
		
		private static extern int SetPDFLogicalOrder ( ref IntPtr ppContext, int orderFlag, string keyViewDir, int outputCharSet, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		
		/// <summary>
		/// Like the other option setters, this passes the directory, charset and flags alongside
		/// its single value. For booleans, 1 means true and 0 means false.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="SetSkipEmbeddedFont" )]
		
		private static extern int SetSkipEmbeddedFont ( ref IntPtr ppContext, int skipEmbeddedFont, string keyViewDir, int outputCharSet, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		/// <summary>
		/// 1 includes revision marks (IncludeRevisionMark) and 0 excludes them
		/// (ExcludeRevisionMark).
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="InclRevisionMark" )]
		
		private static extern int InclRevisionMark ( ref IntPtr ppContext, int inclRM, string keyViewDir, int outputCharSet, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		/// <summary>
		/// The NoEmbeddedObject property passes 1 for true and 0 for false.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="SetNoEmbeddedObject" )]
		
		private static extern int SetNoEmbeddedObject ( ref IntPtr ppContext, int noEmbeddedObject, string keyViewDir, int outputCharSet, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		/// <summary>
		/// The NoComments property passes 1 for true and 0 for false.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="SetNoComments" )]
		
		private static extern int SetNoComments ( ref IntPtr ppContext, int noComments, string keyViewDir, int outputCharSet, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		/// <summary>
		/// The ShowHiddenText property passes 1 for true and 0 for false.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="SetShowHiddenText" )]
		
		private static extern int SetShowHiddenText ( ref IntPtr ppContext, int showHiddenText, string keyViewDir, int outputCharSet, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		/// <summary>
		/// The ShowDateFieldCode property passes 1 for true and 0 for false.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="SetShowDateFieldCode" )]
		
		private static extern int SetShowDateFieldCode ( ref IntPtr ppContext, int showDateFieldCode, string keyViewDir, int outputCharSet, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		// Format Non-Specific
		
		
		[DllImport( "filterfordotnet.dll", EntryPoint="SetSrcCharSet" )]
		
		private static extern int SetSrcCharSet ( ref IntPtr ppContext, int srcCharSet, string keyViewDir, int outputCharSet, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		/// <summary>
		/// lTimeout is the TimeOut property value, in seconds, passed unchanged.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="SetTimeOutValue" )]
		
		private static extern int SetTimeOutValue ( ref IntPtr ppContext, UInt32 lTimeout, string keyViewDir, int outputCharSet, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		/// <summary>
		/// A nonzero return makes RefreshFilterKVOOP throw; the error text is not included in that
		/// exception.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="RefreshFilterKVOOP" )]
		
		private static extern int RefreshFilterKVOOP ( ref IntPtr ppContext, string keyViewDir, int outputCharSet, uint lFlags, ref int initialized, StringBuilder errMessage );
		
		/// <summary>
		/// This returns the charset id directly rather than a status. TargetCharSet calls it only
		/// when m_ppContext is nonzero, and maps the result through FilterUtil.GetCharset(int).
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="GetTrgCharSet" )]
		
		private static extern int GetTrgCharSet ( ref IntPtr ppContext, StringBuilder errMessage );
		
		// memory and close handling
		
		[DllImport( "filterfordotnet.dll", EntryPoint="FilterFreeMetaMemory" )]
		
		private static extern int FilterFreeMetaMemory ( ref MetadataStruct pMetaData );
		
		/// <summary>
		/// This releases natively allocated buffers. Each wrapper frees a pointer once, after
		/// copying from it.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="FilterFreeMemory" )]
		
		private static extern int FilterFreeMemory ( IntPtr poutputByte );
		
		/// <summary>
		/// The context is taken by value. ShutdownFilter zeroes m_ppContext afterwards, so a second
		/// shutdown skips this call.
		/// </summary>
		[DllImport( "filterfordotnet.dll", EntryPoint="CloseFilter" )]
		
		private static extern int CloseFilter ( IntPtr pContext, int initialized );
		
		#endregion	// end of DLL defs

	}
}
