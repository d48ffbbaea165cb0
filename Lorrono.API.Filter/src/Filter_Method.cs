using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Lorrono.API.Filter
{
	// This part contains all helper functions
	
	public partial class Filter
    {
		#region Utility Methods
		
		/// <summary>
		/// Method used to filter a file to a file in one easy step.
		/// </summary>
		/// <param name="inFile">The filename whose contents of which are read in by the Filter.</param>
		/// <param name="outFile">The filename that will receive the filtered data.</param>
		public void DoFilter ( string inFile, string outFile )
		{
			SetInputSource ( inFile );
			FilterTo ( outFile );
		}
		
		/// <summary>
		/// Method used to filter a file to a stream in one easy step.
		/// </summary>
		/// <param name="inFile">The filename whose contents of which are read in by the Filter.</param>
		/// <param name="outputData">A stream object that will receive the filtered data.</param>
		public void DoFilter ( string inFile, Stream outputData )
		{
			SetInputSource ( inFile );
			FilterTo ( outputData );
		}
		
		/// <summary>
		/// Method used to filter a stream to a file in one easy step.
		/// </summary>
		/// <param name="inputData">A stream object of which contents will provide input to the Filter.</param>
		/// <param name="outFile">A filename that will receive the filtered data.</param>
		public void DoFilter ( Stream inputData, string outFile )
		{
			SetInputSource ( inputData );
			FilterTo ( outFile );
		}
		
		/// <summary>
		/// Method used to filter a stream to a stream in one easy step.
		/// </summary>
		/// <param name="inputData">A stream object of which contents will provide input to the Filter.</param>
		/// <param name="outputData">A stream object that will receive the filtered data.</param>
		public void DoFilter ( Stream inputData, Stream outputData )
		{
			SetInputSource ( inputData );
			FilterTo ( outputData );
		}

		/// <summary>
		/// <para>Method used to determine if the input file can be filtered.</para>
		/// </summary>
		/// <returns>Returns a Boolean that determines whether a supplied file is able to be filtered.</returns>
		/// <param name="inFile">The input source file</param>
		public bool CanFilter ( string inFile )
		{
			bool bRet   = true;
			int iRetVal = 0;
			
			// Throws when the file does not exist, rather than returning false.
			SetInputSource ( inFile );
			AssertInput( );
			iRetVal = CanFilterFile ( ref m_ppContext, 
			                         m_inputFile, 
			                         m_filterDirectory, 
			                         m_outputCharSet, 
			                         ref m_setupInputSource, 
			                         m_filterFlags, 
			                         ref m_initialized, 
			                         m_errorMessage );
			// Any non-zero native result, whatever its cause, maps to false.
			if ( iRetVal != 0 )
			{
				bRet = false;
			}
			return bRet;
		}

        /// <summary>
		/// <para>Method used to determine if the input stream can be filtered.</para>
		/// </summary>
		/// <returns>Returns a Boolean that determines whether a supplied stream is able to be filtered.</returns>
		/// <param name="inputData">The input source stream</param>
		public bool CanFilter ( Stream inputData )
		{
			bool bRet   = true;
			int iRetVal = 0;
			
			SetInputSource ( inputData );
			AssertInput( );
			iRetVal = CanFilterStream ( ref m_ppContext, 
			                           m_inputData, 
			                           m_inputDataLength, 
			                           m_filterDirectory, 
			                           m_outputCharSet, 
			                           m_filterFlags, 
			                           ref m_initialized, 
			                           m_errorMessage );
			if ( 0 != iRetVal )
			{
				bRet = false;
			}
			return bRet;
		}
		
		/// <summary>
		/// <para>Method used to determine if the input source can be filtered.</para>
		/// </summary>
		/// <returns>Returns a Boolean that determines whether a supplied input appropriate for the Filter input is able to be filtered.</returns>
		public bool CanFilter ( )
		{
			bool bRet   = true;
			int iRetVal = 0;
			
			AssertInput( );
			
			// File input is tried first here, while FilterTo tries stream input first; only one of
			// the two is set at any time.
			if ( m_inputFile != null )
			{
				iRetVal = CanFilterFile ( ref m_ppContext, 
				                         m_inputFile, 
				                         m_filterDirectory, 
				                         m_outputCharSet, 
				                         ref m_setupInputSource, 
				                         m_filterFlags, 
				                         ref m_initialized, 
				                         m_errorMessage );
			}
			else if (m_inputData != null)
			{
				iRetVal = CanFilterStream ( ref m_ppContext, 
				                           m_inputData, 
				                           m_inputDataLength, 
				                           m_filterDirectory, 
				                           m_outputCharSet, 
				                           m_filterFlags, 
				                           ref m_initialized, 
				                           m_errorMessage );
			}
			if ( iRetVal != 0 )
			{
				bRet = false;
			}
			return bRet;
		}

		/// <summary>Method that opens the input source document and creates filter context</summary>
		/// <param name="inFile">The input filename</param>
		/// <param name="oExtConfig">The ExtractOpenDoc configuration construct</param>
        /// <returns>
        /// <para>Returns a pointer that is specific to the document </para>
        /// <para>Value is used in other Extract based Filter methods</para>
        /// </returns>
		public uint ExtractOpenDocument ( string inFile, ExtractOpenDocConfig oExtConfig )
		{
			uint iRetVal = 0;
			
			//check if input file parm is NULL
			if ( null == inFile )
			{
				throw new FilterException ( "ExtractOpenDocument Error: Input file is null." );
			}
			
			//check if file exists or not
			FileInfo pFile = new FileInfo ( inFile );
			if ( ! System.IO.File.Exists ( pFile.FullName ) )
			{
				throw new FilterException ( "ExtractOpenDocument Error: Input file - " + inFile + " does not exist or is not valid." );
			}
			
			// Sets the file as the input and clears any stream input, so the native call gets a
			// null buffer with length zero.
			SetInputSource ( inFile );
			
			AssertInput( ); // make sure we have a proper input file to use.
			
			ExtractOpenDocConfigStruct extConfig;
			// Native side takes these flags as integers, 1 for true and 0 for false.
			extConfig.CreateRootNode = oExtConfig.CreateRootNode == true ? 1 : 0;
			extConfig.ExtractDir     = oExtConfig.ExtractDirectory;
			extConfig.Modify         = oExtConfig.Modify == true ? 1 : 0;
			extConfig.Password       = oExtConfig.Password;
			extConfig.UserName       = oExtConfig.UserName;
			extConfig.UserIDFile     = oExtConfig.UserIDFile;

			iRetVal = ExtractOpenDocument ( ref m_ppContext,
			                               extConfig, 
			                               m_inputFile, 
			                               m_inputData, m_inputDataLength, 
			                               m_filterDirectory, 
			                               m_outputCharSet, 
			                               m_filterFlags, 
			                               ref m_initialized, 
			                               m_errorMessage );
			if ( 0 == iRetVal )
			{
				throw new FilterException ( "ExtractOpenDocument Error: " + m_errorMessage.ToString ( ) );
			}
			return iRetVal;
		}

		/// <summary>Overloaded method that opens the input source document data and creates filter context</summary>
		/// <param name="inFile">The input stream</param>
		/// <param name="oExtConfig">The ExtractOpenDoc configuration construct</param>
        /// <returns>
        /// <para>Returns a pointer that is specific to the document for calling other Filter methods</para>
        /// <para>Value is used in other Extract based Filter methods</para>
        /// </returns>
		public uint ExtractOpenDocument ( Stream inFile, ExtractOpenDocConfig oExtConfig )
		{
			uint iRetVal = 0;
			
			// Stream input clears m_inputFile, so the native call gets a null file name.
			SetInputSource ( inFile );
			
			AssertInput( ); // make sure we have a proper input file to use.
			
			ExtractOpenDocConfigStruct extConfig;
			extConfig.CreateRootNode = oExtConfig.CreateRootNode == true ? 1 : 0;
			extConfig.ExtractDir     = oExtConfig.ExtractDirectory;
			extConfig.Modify         = oExtConfig.Modify == true ? 1 : 0;
			extConfig.Password       = oExtConfig.Password;
			extConfig.UserName       = oExtConfig.UserName;
			extConfig.UserIDFile     = oExtConfig.UserIDFile;
			
			iRetVal = ExtractOpenDocument ( ref m_ppContext, 
			                               extConfig, 
			                               m_inputFile, 
			                               m_inputData, m_inputDataLength, 
			                               m_filterDirectory, 
			                               m_outputCharSet, 
			                               m_filterFlags, 
			                               ref m_initialized, 
			                               m_errorMessage );
			if ( 0 == iRetVal )
			{
				throw new FilterException ( "ExtractOpenDocument Error: " + m_errorMessage.ToString ( ) );
			}

			return iRetVal;
		}
		
		/// <summary>This method closes the input document source and destroys filter context.</summary>
		/// <param name="docContextID">The extract file ID to use for file access.</param>
		public void ExtractCloseDocument ( uint docContextID )
		{
			// The uint ID is cast back to the int the native signature takes; the return value and
			// the error text are ignored.
			ExtractCloseDocument ( ref m_ppContext, 
			                      ref m_initialized, 
			                      ( int ) docContextID, 
			                      m_errorMessage );
		}

		/// <summary>
		/// This method will return the filtering info and the enumerated input format.
		/// <para>You must use the GetDocInputFormatString method to obtain the enumerated input format type string.</para>
		/// </summary>
		/// <param name="inFile">The input filename.</param>
		/// <returns>The DocFormatInfo object that contains the filter info and format type.</returns>
		public DocFormatInfo GetDocFormatInfo ( string inFile )
		{
			// Always re-queries and overwrites the cache, unlike the overload without parameters.
			SetInputSource ( inFile );
			DocFormatInfoStruct docInfoStruct = new DocFormatInfoStruct( );
			
			AssertInput( ); // make sure we have a proper input file to use.
			
			if ( 0 == GetFileDocFormatInfo ( ref m_ppContext, 
			                                ref docInfoStruct, 
			                                m_inputFile, 
			                                m_filterDirectory, 
			                                m_outputCharSet, 
			                                m_filterFlags, 
			                                ref m_initialized, 
			                                m_errorMessage ) )
			{
				m_docFormatInfo = new DocFormatInfo ( docInfoStruct );
			}
			else
			{
				throw new FilterException ( "GetDocFormatInfo Error: " + m_errorMessage.ToString ( ) );
			}
			return m_docFormatInfo;
		}			

		/// <summary>
		/// Method that will return the filtering info and the enumerated input format.
		/// <remarks>
		/// <para>You must use the GetDocInputFormatString method to obtain the enumerated input format type string.</para>
		/// </remarks>
		/// </summary>
		/// <returns>A filled out DocFormatInfo object</returns>
		public DocFormatInfo GetDocFormatInfo ( )
		{
			AssertInput( ); // make sure we have a proper input file or stream to use.
			
			DocFormatInfoStruct docInfoStruct;
			
			// Only the first call asks the native library; later calls reuse the cache until the
			// input source changes.
			if ( m_docFormatInfo == null )
			{
				docInfoStruct = new DocFormatInfoStruct ( ); 
				if ( m_inputData != null )
				{
					if ( 0 == GetStreamDocFormatInfo ( ref m_ppContext, 
					                                  ref docInfoStruct, 
					                                  m_inputData, m_inputDataLength, 
					                                  m_filterDirectory, 
					                                  m_outputCharSet, 
					                                  m_filterFlags, 
					                                  ref m_initialized, 
					                                  m_errorMessage ) )
					{
						m_docFormatInfo = new DocFormatInfo ( docInfoStruct );
					}
					else
					{
						throw new FilterException ( "GetDocFormatInfo Error:  " + m_errorMessage.ToString ( ) );
					}
				}
				else if ( 0 == GetFileDocFormatInfo ( ref m_ppContext,
				                                     ref docInfoStruct, 
				                                     m_inputFile, 
				                                     m_filterDirectory, 
				                                     m_outputCharSet, 
				                                     m_filterFlags, 
				                                     ref m_initialized, 
				                                     m_errorMessage ) )
				{
					m_docFormatInfo = new DocFormatInfo ( docInfoStruct );
				}
				else
				{
					throw new FilterException ( "GetDocFormatInfo Error:" + m_errorMessage.ToString ( ) );
				}
			}
			return m_docFormatInfo;
		}

		/// <param name="docContextID">The document context</param>
		/// <returns>Extract main file info</returns>
		public ExtractMainFileInfo ExtractGetMainFileInfo ( int docContextID )
		{
			int iRet = 0;
			ExtractMainFileInfoStruct extInfo;
			DocFormatInfoStruct docfmtinfo;
			docfmtinfo = new DocFormatInfoStruct ( );
			extInfo    = new ExtractMainFileInfoStruct ( );
			// Embedded doc info struct is set up before the call so the native side fills it in
			// place.
			extInfo.DocInfo = docfmtinfo;
			iRet = ExtractGetMainFileInfo ( ref m_ppContext,
			                               ref extInfo, 
			                               ref m_initialized, 
			                               docContextID, 
			                               m_errorMessage );
			
			if ( iRet == 0 )
			{
				m_mainFileInfo = new ExtractMainFileInfo ( extInfo );
			}
			else
			{
				throw new FilterException ( "ExtractMainFileInfo Error: Error Number is " + iRet.ToString ( ) + ". Error Detail: " + m_errorMessage.ToString ( ) );
			}
			return m_mainFileInfo;
		}
		
		/// <summary>
		/// <para>Method used to get the subfile info (like filename, length, docinfo and offset info).</para>
		/// </summary>
		/// <returns>ExtractSubFileInfo object</returns>
		/// <param name="docContextID">The document context</param>
		/// <param name="nSubFileIndex">The index to the subfile</param>
		public ExtractSubFileInfo ExtractGetSubFileInfo ( int docContextID, int nSubFileIndex )
		{
			int iRet = 0;
			ExtractSubFileInfo pReturn = null;
			
			ExtractSubFileInfoStruct extSubInfo;
			extSubInfo = new ExtractSubFileInfoStruct ( );
			// Eight-byte buffer for the 64-bit file time the native side writes.
			extSubInfo.FileTime = new byte[8]; //64 bit
			
			iRet = ExtractGetSubFileInfo ( ref m_ppContext, 
			                              ref extSubInfo, 
			                              ref m_initialized, 
			                              nSubFileIndex, 
			                              docContextID, 
			                              m_errorMessage );
			
			if ( iRet == 0 )
			{
				pReturn = new ExtractSubFileInfo ( extSubInfo );
			}

			// Native-owned strings and arrays are released after the managed copy is built, and
			// before any throw, so nothing leaks on either path.
			if ( extSubInfo.SubFileNameLen > 0 
			    && extSubInfo.SubFileName != IntPtr.Zero )
			{
				FilterFreeMemory ( extSubInfo.SubFileName );
			}
			
			if ( extSubInfo.ChildCount > 0 
			    && extSubInfo.ChildArray != IntPtr.Zero )
			{
				FilterFreeMemory ( extSubInfo. ChildArray );
			}
			
			// The throw comes after the native strings are freed, never before.
			if ( iRet != 0 )
			{
				throw new FilterException ( "ExtractGetSubFileInfo Error: Error Number is " + iRet.ToString ( ) + ". Error Detail: " + m_errorMessage.ToString ( ) );
			}

			return pReturn;
		}
		
		/// <summary>
		/// <para>Method used to extract a file based on config information.</para> 
		/// </summary>
		/// <returns>ExtractSubFileExtractInfo object</returns>
		/// <param name="docContextID">The document context</param>
		/// <param name="nSubFileIndex">The index to the subfile</param>
		/// <param name="extConfig">Information needed for extraction, like ext extractDocId(like ppContext) extractDir, outputFile</param>
		public ExtractSubFileExtractInfo ExtractSubFile ( int docContextID, 
		                                                  int nSubFileIndex, 
		                                                  ExtractSubFileExtractConfig extConfig )
		{
			DocFormatInfoStruct docfmtinfo;
			docfmtinfo = new DocFormatInfoStruct ( );
			ExtractSubFileExtractInfoStruct extSubExtInfo;
			extSubExtInfo = new ExtractSubFileExtractInfoStruct ( );
			extSubExtInfo.DocInfo = docfmtinfo;
			int iRet = 0;
			ExtractSubFileExtractInfo pReturn = null;
			
			//deal with nOutputSize and pOut
			//the data to write into output stream
			IntPtr pOutputByte = IntPtr.Zero;
			byte[] pOutput = null;
			int iOutputByteCount = 0;
			
			ExtractSubFileExtractConfigStruct extSConfig;
			extSConfig = new ExtractSubFileExtractConfigStruct ( );
			extSConfig.ExtractDir    = extConfig.ExtractDirectory;
			extSConfig.IsLittleEndian = ( extConfig.LittleEndian == true ) ? 1 : 0;
			extSConfig.ExtractFlag   = extConfig.ExtractFlag;
			extSConfig.FilePath      = extConfig.FilePath;
			extSConfig.OutIsStream   = ( extConfig.OutputIsStream == true ) ? 1 : 0;
			
			// Initialized is passed by value here, unlike the other calls, so the native side
			// cannot update it.
			iRet = ExtractSubFile ( ref m_ppContext, 
			                       ref extSubExtInfo, 
			                       extSConfig, 
			                       ref pOutputByte, 
			                       ref iOutputByteCount, 
			                       m_initialized, 
			                       nSubFileIndex, 
			                       docContextID, 
			                       m_errorMessage );
			
			// Output bytes are copied only when the caller asked for stream output. Otherwise any
			// returned buffer is not freed here.
			if ( pOutputByte != IntPtr.Zero 
			    && iOutputByteCount > 0 
			    && extConfig.OutputIsStream == true )
			{
				pOutput = new byte [ iOutputByteCount ];
				Marshal.Copy ( pOutputByte, pOutput, 0, iOutputByteCount );
				// OutputStream must be set when OutputIsStream is true, or this throws before the
				// native buffer is freed.
				extConfig.OutputStream.Write ( pOutput, 0, iOutputByteCount );
				
				FilterFreeMemory ( pOutputByte );
			}
			
			if ( iRet == 0 )
			{
				pReturn = new ExtractSubFileExtractInfo ( extSubExtInfo );
			}

			if ( extSubExtInfo.FileNameLength > 0 
			    && extSubExtInfo.FileName != IntPtr.Zero )
			{
				FilterFreeMemory ( extSubExtInfo.FileName );
			}
			if ( extSubExtInfo.FilePathLength > 0 
			    && extSubExtInfo.FilePath != IntPtr.Zero )
			{
				FilterFreeMemory ( extSubExtInfo.FilePath );
			}
			if ( iRet != 0 )
			{
				throw new FilterException ( "ExtractSubFile Error: Error Number is " + iRet.ToString ( ) + ". Error Detail: " + m_errorMessage.ToString ( ) );
			}
			return pReturn;
		}

		/// <summary>
		/// <para>Method used to get the summary info of the file.</para>
		/// </summary>
		/// <returns>List of SummaryInfoElements</returns>
		/// <param name="inFile">The filename to be filtered for summary info</param>
		public List<SummaryInfoElement> GetSummaryInfo ( string inFile )
		{
			int iRetVal = 0;
			
			SummaryInfoStruct filterSumInfo = new SummaryInfoStruct ( );
			SetInputSource ( inFile );
			
			AssertInput( ); // make sure we have a proper input file to use.
			
			iRetVal = GetFileSummaryInfo ( ref m_ppContext, 
			                              ref filterSumInfo,
			                              m_inputFile, 
			                              m_filterDirectory, 
			                              m_outputCharSet, 
			                              m_filterFlags, 
			                              ref m_initialized, 
			                              m_errorMessage );
			
			// Elements are copied even when the call reports an error, so partial results are
			// added to m_summaryInfo before the throw.
			if ( filterSumInfo.ElementNumber > 0 )
			{
				PopulateSummaryInfo ( filterSumInfo );
				FilterFreeMemory ( filterSumInfo.pSumElement );
			}
			
			if ( iRetVal != 0 )
			{
				throw new FilterException ( "GetSummaryInfo Error: Error Number is " + iRetVal.ToString ( ) + ". Error Detail: " + m_errorMessage.ToString ( ) );
			}
			
			return m_summaryInfo;
		}
		
		/// <summary>
		/// <para>Get the summary info of the stream data.</para>
		/// </summary>
		/// <returns>List of SummaryInfoElements</returns>
		/// <param name="in_Renamed">An filled out Stream object from which to derive the summary info.</param>
		public List<SummaryInfoElement> GetSummaryInfo ( Stream in_Renamed )
		{
			int iRetVal = 0;
			
			SummaryInfoStruct filterSumInfo = new SummaryInfoStruct ( );
			SetInputSource ( in_Renamed );
			AssertInput( );
			
			iRetVal = GetStreamSummaryInfo ( ref m_ppContext, 
			                                ref filterSumInfo, 
			                                m_inputData, 
			                                m_inputDataLength, 
			                                m_filterDirectory, 
			                                m_outputCharSet, 
			                                m_filterFlags, 
			                                ref m_initialized, 
			                                m_errorMessage );
			if ( filterSumInfo.ElementNumber > 0 )
			{
				PopulateSummaryInfo ( filterSumInfo );
				FilterFreeMemory ( filterSumInfo.pSumElement );
			}
			if ( iRetVal != 0 )
			{
				throw new FilterException ( "GetSummaryInfo Error: Error Number is " + iRetVal.ToString ( ) + ". Error Detail: " + m_errorMessage.ToString ( ) );
			}
			
			return m_summaryInfo;
		}
		
		/// <summary>
		/// Get the summary info of the input based on previously set input source property.
		/// </summary>
		/// <returns>List of SummaryInfoElements</returns>
		public List<SummaryInfoElement> GetSummaryInfo ( )
		{
			int iRetVal = 0;
			
			AssertInput( );
			
			// Cached after the first fetch; SetInputSource clears it.
			if ( m_summaryInfo == null )
			{
				SummaryInfoStruct filterSumInfo;
				
				filterSumInfo.ElementNumber = 0;
				filterSumInfo.pSumElement    = IntPtr.Zero;
				
				if ( m_inputData != null )
				{
					iRetVal = GetStreamSummaryInfo ( ref m_ppContext,
					                                ref filterSumInfo, 
					                                m_inputData, 
					                                m_inputDataLength, 
					                                m_filterDirectory, 
					                                m_outputCharSet, 
					                                m_filterFlags, 
					                                ref m_initialized, 
					                                m_errorMessage );
				}
				else
				{
					iRetVal = GetFileSummaryInfo ( ref m_ppContext, 
					                              ref filterSumInfo, 
					                              m_inputFile, 
					                              m_filterDirectory, 
					                              m_outputCharSet, 
					                              m_filterFlags,
					                              ref m_initialized, 
					                              m_errorMessage );
				}
				
				if ( filterSumInfo.ElementNumber > 0 )
				{
					PopulateSummaryInfo ( filterSumInfo );
					FilterFreeMemory ( filterSumInfo.pSumElement );
				}
				
				if ( iRetVal != 0 )
				{
					throw new FilterException ( "GetSummaryInfo Error: Error Number is " + iRetVal.ToString ( ) + ". Error Detail: " + m_errorMessage.ToString ( ) );
				}
				
				return m_summaryInfo;
			}
			else
			{
				return m_summaryInfo;
			}
		}

		#endregion

		#region Format Specific Config Methods

		/// <summary>
		/// <para>Use this method to set the order type for pdf filtered text.</para>
		/// </summary>
		/// <remarks>
		/// <para>LOGICAL_ORDER:</para>
		/// <para>Which means filter will reorder the text items in the pdf document before output.</para>
		/// <para>Text items may not in the order of text output.</para>
		/// <para>Default is LOGICAL_ORDER</para>
		/// <para>For pdf filter only!</para>
		/// </remarks>
		/// <value>
		/// <para>Order values:</para>
		/// <para>LOGICAL_ORDER or 0,</para>
		/// <para>PHYSICAL_ORDER or 1,</para>
		/// <para>ORIGINAL_ORDER or 2,</para>
		/// <para>IDEA_ORDER or 3</para>
		/// </value>
		public int PDFLogicalOrder
		{
			set
			{
				int iRetVal = 0;
				
				// Accepts only 0 to 3, the four order values listed above.
				if ( ! ( value == 3 || value == 1 || value == 0 || value == 2 ) )
				{
					throw new FilterException ( "PDFLogicalOrder Error: Invalid order flag." );
				}
				
				iRetVal = SetPDFLogicalOrder ( ref m_ppContext, 
				                              value, 
				                              m_filterDirectory, 
				                              m_outputCharSet, 
				                              m_filterFlags, 
				                              ref m_initialized, 
				                              m_errorMessage );
				if ( iRetVal != 0 )
				{
					throw new FilterException ( "PDFLogicalOrder Error: Failed to set PDF logical order." );
				}
			}
		}

		/// <summary>
		/// <para>Use this property to set whether embedded font should be skipped.</para>
		/// </summary>
		/// <value>
		/// <para>A Boolean: true, false.</para>
		/// <para>default value is false.</para>
		/// </value>
		public bool SkipEmbeddedFont
		{
			set
			{
				int iRetVal = 0;
				int iSkipEmbeddedFont = value == true ? 1 : 0;
				iRetVal = SetSkipEmbeddedFont ( ref m_ppContext, 
				                               iSkipEmbeddedFont, 
				                               m_filterDirectory, 
				                               m_outputCharSet, 
				                               m_filterFlags, 
				                               ref m_initialized, 
				                               m_errorMessage );
				if ( iRetVal != 0 )
				{
					throw new FilterException ( "SkipEmbeddedFont Error: Failed to set SkipEmbeddedFont flag." );
				}
			}
		}

		/// <summary>
		/// <para>Method that will include revision markup (typically deleted text) in the filtered output.</para>
		/// </summary>
		public void IncludeRevisionMark ( )
		{
			int iRetVal = 0;
			iRetVal = InclRevisionMark ( ref m_ppContext, 1, m_filterDirectory, m_outputCharSet, m_filterFlags, ref m_initialized, m_errorMessage );
			if ( iRetVal != 0 )
			{
				throw new FilterException ( "IncludeRevisionMark Error: Failed to include deleted text." );
			}
		}
		
		/// <summary>
		/// <para>Use this property to not include embedded object in the returned filtered output.</para>
		/// </summary>
		/// <value>
		/// <para>A Boolean: true, false.</para>
		/// <para>default value is false.</para>
		/// </value>
		public bool NoEmbeddedObject
		{
			set
			{
				int iRetVal = 0;
				int iNoEmbeddedObject = value == true ? 1 : 0;
				iRetVal = SetNoEmbeddedObject ( ref m_ppContext, 
				                               iNoEmbeddedObject, 
				                               m_filterDirectory, 
				                               m_outputCharSet, 
				                               m_filterFlags, 
				                               ref m_initialized, 
				                               m_errorMessage );
				if ( iRetVal != 0 )
				{
					throw new FilterException ( "NoEmbeddedObject Error: Failed to set NoEmbeddedObject flag." );
				}
			}
		}

		/// <summary>
		/// <para>Use this property to not include comments present in the document in the filtered output.</para>
		/// </summary>
		/// <value>
		/// <para>A Boolean: true, false.</para>
		/// <para>default value is false.</para>
		/// </value>
		public bool NoComments
		{
			set
			{
				int iRetVal = 0;
				int iNoComments = value == true ? 1 : 0;
				iRetVal = SetNoComments ( ref m_ppContext, 
				                         iNoComments, 
				                         m_filterDirectory, 
				                         m_outputCharSet, 
				                         m_filterFlags, 
				                         ref m_initialized, 
				                         m_errorMessage );
				if ( iRetVal != 0 )
				{
					throw new FilterException ( "NoComments Error: Failed to set NoComments flag." );
				}
			}
		}

		/// <summary>
		/// <para>Use this property to show hidden text in the filtered output.</para>
		/// </summary>
		/// <value>
		/// <para>A Boolean: true, false.</para>
		/// <para>default value is false.</para>
		/// </value>
		public bool ShowHiddenText
		{
			set
			{
				int iRetVal = 0;
				int iShowHiddenText = value == true ? 1 : 0;
				iRetVal = SetShowHiddenText ( ref m_ppContext, 
				                             iShowHiddenText, 
				                             m_filterDirectory, 
				                             m_outputCharSet, 
				                             m_filterFlags, 
				                             ref m_initialized, 
				                             m_errorMessage );
				if ( iRetVal != 0 )
				{
					throw new FilterException ( "ShowHiddenText Error: Failed to set ShowHiddenText flag." );
				}
			}
		}

		/// <summary>
		/// <para>Use this property to show date field code instead the actual value.</para>
		/// </summary>
		/// <value>
		/// <para>A Boolean: true, false.</para>
		/// <para>default value is false.</para>
		/// </value>
		public bool ShowDateFieldCode
		{
			set
			{
				int iRetVal = 0;
				int iShowDateFieldCode = value == true ? 1 : 0;
				iRetVal = SetShowDateFieldCode ( ref m_ppContext, 
				                                iShowDateFieldCode, 
				                                m_filterDirectory, 
				                                m_outputCharSet, 
				                                m_filterFlags, 
				                                ref m_initialized, 
				                                m_errorMessage );
				if ( iRetVal != 0 )
				{
					throw new FilterException ( "ShowDateFieldCode Error: Failed to set ShowDateFieldCode flag." );
				}
			}
		}

		/// <summary>
		/// <para>Method that will exclude revision markup (typically deleted text) from the filtered output.</para>
		/// </summary>
		public void ExcludeRevisionMark ( )
		{
			int iRetVal = 0;
			iRetVal = InclRevisionMark ( ref m_ppContext, 
			                            0, 
			                            m_filterDirectory, 
			                            m_outputCharSet, 
			                            m_filterFlags, 
			                            ref m_initialized, 
			                            m_errorMessage );
			if ( iRetVal != 0 )
			{
				throw new FilterException ( "ExcludeRevisionMark Error: Failed to exclude deleted text." );
			}
		}

		/// <summary>
		/// <para>Method used to refresh the filter out-of-process object.</para>
		/// </summary>
		public void RefreshFilterKVOOP( )
		{
			int iRetVal = 0;
			
			iRetVal = RefreshFilterKVOOP ( ref m_ppContext, 
			                              m_filterDirectory, 
			                              m_outputCharSet, 
			                              m_filterFlags, 
			                              ref m_initialized, 
			                              m_errorMessage );
			if ( iRetVal != 0 )
			{
				throw new FilterException ( "RefreshFilterKVOOP Error: Failed to fresh Filter OOP." );
			}
		}
		#endregion

		#region OutputLevelConfigStruct Config Methods

		/// <summary>
		/// <para>Use this property to set source charset for IMF filters.</para>
		/// </summary>
		/// <value>
		/// <para>The inputCharSet determines the 'expected' encoding of the text, i.e., "us_ascii", "utf8", "iso_8859_1", "unicode", "ms_chinese_simp".</para> 
		/// <para>Passing null or a string that is not a locale name will set the code page to that of the current thread default.</para>
		/// </value>
		public string SourceCharSet 
		{
			set
			{
				int iRetVal =0;
				int iInputCharSetId;
				// A null value is ignored and no native call is made.
				if ( value != null ) 
				{
					iInputCharSetId = FilterUtil.GetCharset ( value );
					iRetVal = SetSrcCharSet ( ref m_ppContext, 
					                         iInputCharSetId, 
					                         m_filterDirectory, 
					                         m_outputCharSet, 
					                         m_filterFlags, 
					                         ref m_initialized, 
					                         m_errorMessage );
					if ( iRetVal != 0 )
					{
						throw new FilterException ( "SourceCharSet Error: Error Number is " + iRetVal.ToString ( ) + ". Error Detail: " + m_errorMessage.ToString ( ) );
					}
				}
			}
		}

		/// <summary>
		/// <para>Use this property to set a timeout value in seconds (default = 1800).</para>
		/// </summary>
		/// <value>
		/// <para>This property sets the timeout value programmatically.</para>
		/// </value>
		public uint TimeOut	
		{
			set
			{
				int iRetVal =0;
				iRetVal = SetTimeOutValue ( ref m_ppContext, 
				                         value, 
				                         m_filterDirectory, 
				                         m_outputCharSet, 
				                         m_filterFlags, 
				                         ref m_initialized, 
				                         m_errorMessage );
				if ( iRetVal != 0 )
				{
					throw new FilterException ( "TimeOut Error: Error Number is " + iRetVal.ToString ( ) + ". Error Detail: " + m_errorMessage.ToString ( ) );
				}
			}
		}

		/// <summary>
		/// <para>Use this property to get targetcharset ID back.</para>
		/// <para>This is the actual charset that is used to output Filter's text.</para>
		/// <para>It is either the output char set provided, or, if an input KeyView charset is used, it is the KeyView Charset used.</para>
		/// <para>The 'OutputCharSet' configuration parameter must be used for this to have meaning.</para>
		/// </summary>
		/// <value>
		/// <para>A string representing the target character set.</para>
		/// </value>
		public string TargetCharSet	
		{
			get
			{
				int iTargetCharset = 0;

				// Needs a live session, which any earlier native call creates.
				if( m_ppContext == IntPtr.Zero )
				{
					throw new FilterException ( "Filter session has not yet been set up." );
				}

				iTargetCharset = GetTrgCharSet ( ref m_ppContext, m_errorMessage );
				
				// Maps the native charset ID back through FilterUtil; IDs that are not culture IDs
				// make the CultureInfo lookup throw.
				return FilterUtil.GetCharset ( iTargetCharset );
			}
		}

		#endregion

		#region Config Option Methods

		/// <summary>
		/// <para>Use this method to set a filter config option for individual formats.</para>
		/// </summary>
		public void SetConfigOption ( ConfigOption config )
        {
            // Accepted option types are 0, 2 and 3; a later call with the same type replaces the
            // earlier entry.
            if (config.ConfigOptionType != 0 
		    && config.ConfigOptionType != 3
		    && config.ConfigOptionType != 2)
		    {
				throw new FilterException ( "SetConfigOption Error: Invalid option type." );
		    }
		
			m_configOptions [ config.ConfigOptionType ] = config;
		}

		/// <summary>
		/// <para>Use this method to set a filter config option collection for individual formats.</para>
		/// </summary>
		public void SetConfigOption ( ConfigOption[] configs )
		{
			// Entries before an invalid one are already stored when this throws, so a bad array
			// can leave a partial update.
			for ( int i = 0; i < configs.Length; ++i )
			{
				if (configs[i].ConfigOptionType != 0 
				    && configs[i].ConfigOptionType != 3
				    && configs[i].ConfigOptionType != 2)
				{
					throw new FilterException ( "SetConfigOption Error: Invalid option type." );
				}
				
				m_configOptions [ configs [ i ].ConfigOptionType ] = configs[ i ];
			}
		}

		/// <summary>
		/// <para>Use this method to get a filter config option for individual formats.</para>
		/// </summary>
		/// <returns>ConfigOption object or null</returns>
		/// <param name="type">The option type to fetch</param>
		public ConfigOption GetConfigOption ( int type )
		{
			// Returns null when no option of that type has been set.
			return ( ConfigOption )m_configOptions [ type ];
		}
		#endregion
	
		#region Extract SubFile Meta Methods

		/// <summary>
		/// <para>Method that sets up the default metaconfig property.</para>
		/// </summary>
		public void SetMetaConfig()
		{
			// Zero is turned into a locale name through GetCharset, the same default used for the
			// output charset.
			m_metaConfig.SourceCharset = FilterUtil.GetCharset(0);
			m_metaConfig.TargetCharset = FilterUtil.GetCharset(0);
			m_metaConfig.LittleEndian = false;
		}
		
		/// <summary>
		/// <para>Method that sets up the user-defined metaconfig property.</para>
		/// </summary>
		/// <param name="config">User-defined structure of configuration info describing</param>
		public void SetMetaConfig( ExtractSubFileMetaConfig config )
		{
			m_metaConfig = config;
		}
		
		/// <summary>
		/// <para>Method that gets a subfile's metadata</para>
		/// <para>Assumes that the metaconfig property is in effect.</para>
		/// </summary>
		/// <returns> The metadata of a given subfile</returns>
		/// <param name="extractFileId">Pointer returned for use in calls to other Filter extract based library calls</param>
		/// <param name="sIndex">Index to start from</param>
		public ExtractSubFileMetadata ExtractGetSubFileMetadata( int extractFileId, int sIndex )
		{
			return this.ExtractGetSubFileMetadata( extractFileId, sIndex, ( int[] ) null, ( string[] ) null );
		}
		
		/// <summary>
		/// <para>Method that gets a subfile's metadata</para>
		/// <para>Assumes that the metaconfig property is in effect.</para>
		/// </summary>
		/// <returns> The metadata of a given subfile</returns>
		/// <param name="extractFileId">Pointer returned for use in calls to other Filter extract based library calls</param>
		/// <param name="sIndex">Index to start from</param>
		/// <param name="metadataID">Metdata IDs</param>
		public ExtractSubFileMetadata ExtractGetSubFileMetadata( int extractFileId, 
		                                                         int sIndex, 
		                                                         int[] metadataID )
		{
			return this.ExtractGetSubFileMetadata( extractFileId, sIndex, metadataID, ( string[] ) null );
		}
		
		/// <summary>
		/// <para>Method that gets a subfile's metadata</para>
		/// <para>Assumes that the metaconfig property is in effect.</para>
		/// </summary>
		/// <returns> The metadata of a given subfile</returns>
		/// <param name="extractFileId">Pointer returned for use in calls to other Filter extract based library calls</param>
		/// <param name="sIndex">Index to start from</param>
		/// <param name="metaDataName">Metdata names</param>
		public ExtractSubFileMetadata ExtractGetSubFileMetadata( int extractFileId, 
		                                                         int sIndex, 
		                                                         string[] metaDataName )
		{
			return this.ExtractGetSubFileMetadata( extractFileId, sIndex, ( int[] ) null, metaDataName );
		}
		
		/// <summary>
		/// <para>Method that gets a subfile's metadata</para>
		/// </summary>
		/// <returns> The metadata of a given subfile</returns>
		/// <param name="extractFileId">Pointer returned for use in calls to other Filter extract based library calls</param>
		/// <param name="sIndex">Index to start from</param>
		/// <param name="metadataID">Metdata IDs</param>
		/// <param name="metaDataName">Metdata names</param>
		public ExtractSubFileMetadata ExtractGetSubFileMetadata( int extractFileId, 
		                                                         int sIndex, 
		                                                         int[] metadataID, 
		                                                         string[] metaDataName )
		{
			int iMeataSize                 = 0;
			int iRet                       = 0;
			ExtractSubFileMetadata pReturn = null;
			
			ExtractSubFileMetaConfigStruct pMetaConfig;
			pMetaConfig = new ExtractSubFileMetaConfigStruct( );
			
			//handle meta config
			pMetaConfig.IsLittleEndian = ( m_metaConfig.LittleEndian == true ) ? 1 : 0;
			pMetaConfig.SourceCharset    = FilterUtil.GetCharset ( m_metaConfig.SourceCharset );
			pMetaConfig.TargetCharset    = FilterUtil.GetCharset ( m_metaConfig.TargetCharset );
			pMetaConfig.SIndex           = sIndex;
			
			MetadataStruct pMetadata = new MetadataStruct();
			
			// When both arrays are given, the count comes from metaDataName, and both arrays still
			// go to the native call.
			if ( metadataID != null ) //metaDataID
			{
				iMeataSize = metadataID.Length;
			}
			
			if ( metaDataName != null ) //metaDataName
			{
				iMeataSize = metaDataName.Length;
			}
			
			iRet = ExtractGetSubFileMetadata ( ref m_ppContext,
			                                  pMetaConfig, 
			                                  ref pMetadata, 
			                                  metaDataName, 
			                                  metadataID, 
			                                  iMeataSize, 
			                                  ref m_initialized, 
			                                  extractFileId, 
			                                  m_errorMessage );
			if ( iRet == 0 )
			{
				// PopulateMetaData frees the native metadata, so it runs only on success.
				pReturn = PopulateMetaData ( pMetadata );
			}
			
			if ( iRet != 0 )
			{
				throw new FilterException ( "ExtractGetSubFileMetadata Error: return error number " + iRet.ToString ( ) + " . Detail Information: " + m_errorMessage.ToString ( ) );
			}
			
			return pReturn;
		}	
		#endregion

		#region Internal Custom Methods
		
		// Used by Config option helper
		internal List<ConfigOptionStruct> GetConfigOption( )
		{
		    // With no options set, callers pass a null array and a count of zero.
		    if ( m_configOptions.Count == 0 )
			{
				return null;
			}
			
			IEnumerator iter = m_configOptions.Values.GetEnumerator();
			List<ConfigOptionStruct> configStructList = new List<ConfigOptionStruct>( ); 
			
			while ( iter.MoveNext( ) )
			{
				ConfigOptionStruct config = new ConfigOptionStruct( );
				
				config.ConfigOptionType    = ( ( ConfigOption )iter.Current ).ConfigOptionType;
				config.ConfigOptionValue    = ( ( ConfigOption )iter.Current ).ConfigOptionValue;
				// Option data must be a string; any other type makes this cast throw.
				config.pConfigOptionData = ( string )( ( ConfigOption )iter.Current ).ConfigOptionData;
				
				configStructList.Add ( config );
			}
			return configStructList;
		}
		
		// Helper method that verifies that the provided input source is appropriate.
		private void AssertInput ( )
		{
			if ( m_inputFile == null && m_inputData == null )
			{
				throw new FilterException ( "AssertInput Error: Input source not set. You can use SetInputSource() method to set input." );
			}
		}
		
		// Populates the metadata info of a subfile
		private ExtractSubFileMetadata PopulateMetaData ( MetadataStruct pMetaData )
		{
			ExtractSubFileMetadata metaData = new ExtractSubFileMetadata ( );	
			MetadataElemStruct pMetaInfo    = new MetadataElemStruct ( );
			int iMetadataNum                = pMetaData.MetadataElemNumber;
			int size                        = Marshal.SizeOf ( pMetaInfo );
			MetadataElemStruct[] tMetaData  = new MetadataElemStruct [ iMetadataNum ];
			// Walks a native array by raw address. On 32-bit the int copy is used and on 64-bit
			// the long copy, so pointer arithmetic never overflows int.
			int intPtr                      = ( IntPtr.Size == 4 ) ? pMetaData.pMetadata.ToInt32() : 0;
			long intPtr64                   = pMetaData.pMetadata.ToInt64();
			
			for ( int i = 0; i < iMetadataNum; i++ )
			{
				IntPtr tIntPtr;
				
				if ( IntPtr.Size  == 4 )
				{
					tIntPtr = new IntPtr ( intPtr );
				}
				else
				{
					tIntPtr = new IntPtr ( intPtr64 );
				}
				
				tMetaData [ i ] = ( MetadataElemStruct )Marshal.PtrToStructure ( tIntPtr,typeof ( MetadataElemStruct ) );
				
				MetadataInfo tInfo = new MetadataInfo ( );
				tInfo.DataID        = tMetaData [ i ].DataID;
				tInfo.DataType      = FilterUtil.GetMetaDataType ( tMetaData[ i ].DataType );
				tInfo.DataValid     = ( tMetaData [ i ].IsDataValid == 1 ) ? true : false;
				
				if ( tMetaData [ i ].DataNameLength > 0 ) 
				{
					// Name length counts ANSI characters.
					tInfo.DataName  = Marshal.PtrToStringAnsi ( tMetaData [ i ].pDataName, tMetaData [ i ].DataNameLength );
				}
				
				switch ( tMetaData [ i ].DataType )
				{
					case 1:
					case 3:
						tInfo.DataString = tMetaData [ i ].IntData.ToString ( );
						break;
						
					case 8:
						if ( tMetaData [ i ].DataLength > 0 )
						{
							// DataLength is in bytes, so halving gives UTF-16 characters: for
							// example, 10 bytes gives 5 characters.
							tInfo.DataString = Marshal.PtrToStringUni ( tMetaData [ i ].pData, tMetaData [ i ].DataLength / 2 );
						}
						break;
					case 2:
					case 7:
					{
						if ( tMetaData [ i ].DataLength > 0 )
						{
							byte[] bufData = new byte [ tMetaData [ i ].DataLength ];
							Marshal.Copy ( tMetaData [ i ].pData, bufData, 0, tMetaData [ i ].DataLength );
							tInfo.Data     = bufData;
						}
					}
						break;
					
					case 9: // seperate raw data from middle - alt_data
					{
						if ( tMetaData [ i ].DataLength > 0 )
						{
							// Layout is 8 leading bytes followed by ASCII alt data. For example, a
							// length of 20 gives 8 data bytes and 12 alt bytes. Any length from 1
							// to 7 makes the alt buffer size negative and throws.
							byte[] bufTmp  = new byte [ tMetaData[ i ].DataLength + 1 ];
							byte[] bufData = new byte [ 8 ];
							byte[] bufAltData = new byte [ tMetaData [ i ].DataLength - 8 ];
							Marshal.Copy ( tMetaData[ i ].pData,bufTmp, 0, tMetaData[ i ].DataLength );
							
							for ( int j = 0; j < 8; j++ )
							{
								bufData [ j ] = bufTmp [ j ];
							}
							for ( int k = 8; k < tMetaData [ i ].DataLength ; k++ )
							{
								bufAltData [ k-8 ] = bufTmp [ k ];
							}
							tInfo.Data      = bufData;
							tInfo.DataString = System.Text.Encoding.ASCII.GetString ( bufAltData );
						}
						break;
					}
				}
				
				if ( IntPtr.Size == 4 )
					intPtr += size;
				else
					intPtr64 += size;
				
				metaData.AddMetaInfo ( tInfo );
			}
			// Frees the whole native metadata block once all elements are copied.
			FilterFreeMetaMemory ( ref pMetaData );
			return metaData;
		}

		// Populates the summary info of the file or stream
		private void PopulateSummaryInfo ( SummaryInfoStruct pSummaryInfo )
		{
			SummaryElementInfoStruct pElementInfo = new SummaryElementInfoStruct ( );
			int iElementNum                       = pSummaryInfo.ElementNumber;
			int size                              = Marshal.SizeOf ( pElementInfo );
			int infoType                          = 0;
			bool bValid                           = true;
			
			SummaryElementInfoStruct[] tSumElements = new SummaryElementInfoStruct [ iElementNum ];
			
			int intPtr      = ( IntPtr.Size == 4 ) ? pSummaryInfo.pSumElement.ToInt32() : 0;
			long intPtr64   = pSummaryInfo.pSumElement.ToInt64();
			
			if ( m_summaryInfo == null )
			{
				m_summaryInfo = new List<SummaryInfoElement> ( );
			}
			
			for ( int i = 0; i < iElementNum; i ++ )
			{
				IntPtr tIntPtr;
				
				if ( IntPtr.Size == 4 )
				{
					tIntPtr = new IntPtr ( intPtr );
				}
				else
				{
					tIntPtr = new IntPtr ( intPtr64 );
				}
				
				tSumElements[ i ] = ( SummaryElementInfoStruct )Marshal.PtrToStructure ( tIntPtr,typeof ( SummaryElementInfoStruct ) );
				
				infoType = tSumElements[ i ].SumInfoType;
				bValid = ( tSumElements[ i ].IsValid == 0 ) ? false : true;
				
				// Invalid elements are skipped, but the pointer must still advance, or the
				// following elements would be read from the wrong offset.
				if ( ! bValid )
				{
					if( IntPtr.Size == 4 )
						intPtr += size;
					else
						intPtr64 += size;
					
					continue;
				}
				
				// The managed element is built before its native name and data are freed below, so
				// it must copy them rather than keep the pointers.
				SummaryInfoElement tElem = new SummaryInfoElement ( tSumElements [ i ] );
				
				if ( tSumElements [ i ].ElementNameLength > 0 )
				{
					FilterFreeMemory ( tSumElements [ i ].ElementName );
				}
				
				// Only these types own separately allocated data buffers that need freeing here.
				if ( tSumElements [ i ].SumInfoType == 1
				    || tSumElements [ i ].SumInfoType == 3 
				    || tSumElements [ i ].SumInfoType == 6 ) 
				{
					if ( tSumElements [ i ].SumDataLength > 0 )	
					{
						FilterFreeMemory ( tSumElements [ i ].SumData );
					}
				}
				
				if ( IntPtr.Size == 4 )
					intPtr += size;
				else
					intPtr64 += size;

				// Appends to the existing list, so a repeated fetch without a reset adds
				// duplicates.
				m_summaryInfo.Add ( tElem );
			}
			return;
		}

		#endregion

	}
}
