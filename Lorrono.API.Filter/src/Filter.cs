using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Lorrono.API.Filter
{
	/// <summary>
	/// <para>The <c>Filter</c> class properties and methods allow the user to import references to the Filter SDK library routines, so that Filter SDK calls can be placed directly in the .NET language application code.</para>
	/// </summary>
	public partial class Filter
	{	
		#region Fields
			/// <summary>
			/// Sentinel value kept alongside the buffer constants; no code shown here reads it.
			/// </summary>
			private const int END_MARKER = -1;
			/// <summary>
			/// Declared chunk size; the streaming paths below take their chunk length from the
			/// native side, not from this constant.
			/// </summary>
			private const int READ_SIZE_BYTES = 1000;
			/// <summary>
			/// Capacity of the StringBuilder handed to every native call, which writes its error
			/// text into it; the buffer is reused across calls, so the text always belongs to the
			/// latest failing call.
			/// </summary>
			private const int MSG_LEN = 1000;

			/// <summary>
			/// Native session handle, passed by ref so the library can create it on first use and
			/// reuse it afterwards. Zero means no session, and ShutdownFilter puts it back to zero
			/// after closing.
			/// </summary>
			private IntPtr m_ppContext;
			private uint m_filterFlags;
			private int m_outputCharSet;
			private string m_filterDirectory;
			/// <summary>
			/// In/out flag shared by the chunked calls and CanFilterFile; the native side updates
			/// it between calls, so it carries state from one chunk to the next.
			/// </summary>
			private int m_setupInputSource;
			private byte[] m_inputData;
			private int m_inputDataLength;
			private byte[] m_outputData;
			private int m_outputDataLength;
			private string m_inputFile;
			/// <summary>
			/// Set by the native side through ref and passed back to CloseFilter, so it has to stay
			/// in step with m_ppContext.
			/// </summary>
			private int m_initialized;
			private StringBuilder m_errorMessage;
			/// <summary>
			/// Keyed by option type, so setting an option of a type that is already stored replaces
			/// the earlier one. Wrapped with Hashtable.Synchronized so single reads and writes are
			/// thread safe.
			/// </summary>
			private Hashtable m_configOptions;
			/// <summary>
			/// Cached results: GetDocFormatInfo() and GetSummaryInfo() reuse them until
			/// SetInputSource clears them.
			/// </summary>
			private DocFormatInfo m_docFormatInfo;
			private List<SummaryInfoElement> m_summaryInfo;
			private ExtractMainFileInfo m_mainFileInfo;
			private string m_extractionPath;
			private ExtractSubFileMetaConfig m_metaConfig;
		#endregion

		#region Constructors
			/// <summary>Default Constructor</summary>
			public Filter()
			{
				m_ppContext               = IntPtr.Zero;
				m_filterDirectory  = ".";
				// One entry per option type; see SetConfigOption.
				m_configOptions    = Hashtable.Synchronized( new Hashtable( ) );
				m_inputData = null;
				m_inputDataLength = 0;
				m_inputFile = null;
				// Default flag word used when no flags are given; the second constructor takes its
				// flags from the caller instead.
				m_filterFlags = 0x10000000;
                
				// Zero is the charset value used when no output charset is named; the second
				// constructor gives the same result for a null name.
				m_outputCharSet = 0;
				// Starts at 1 so the first chunked call sets up the input source.
				m_setupInputSource = 1;
                m_initialized = 0;
				m_errorMessage = new StringBuilder ( MSG_LEN );

				// build info structures
				m_summaryInfo = null;
				m_docFormatInfo = null;
				m_mainFileInfo = null;
				m_extractionPath = null;
				m_metaConfig = new ExtractSubFileMetaConfig ( );
			}

			/// <summary>
			/// <para>This constructor allows you to set the filter flags and output charset for initial setup.</para>
			/// </summary>
			/// <remarks>
			/// This constructor sets up the Filter object initial properties.
			/// </remarks>
			/// <param name="outputCharSet">
			/// <para>The ouputCharSet determines the encoding of the output, i.e., "us_ascii", "utf8", "iso_8859_1", "unicode", "ms_chinese_simp".</para>
			/// <para>Passing null or a string that is not a locale name will set the code page to that of the current thread default.</para>
			/// </param>
			/// <param name="filterFlags">
			/// <para>The filterFlags setting toggles the filter style.</para>
			/// <para> Top Level: </para>
			/// <para>EXTRACT_FF:      Getting embedded subfile information by libcctf. </para>
			/// <para>UNKNOWN_FIX_FF:  By default GATE will skip files with unrecognized formats. Using this flag will tell GATE that for unknown format just try to filter out as much as possible, omitting errors </para>
			/// <para> Alternative Form of Metadata interpretation: </para>
			/// <para>INXXFORM_FF      &lt;xml &gt; data extraction </para>
			/// <para>SEC_FF           Recommendation for the FFO: SEC </para>
			/// <para>SAP_FF           Recommendation for the FFO: SAP </para>
			/// <para>SUMMARY_FF       Recommendation for the FFO: Summary Section </para>
			/// <para>METADATA_FF      Recommendation for the FFO: Metadata Elements </para>
			/// <para>UOD_FF           No content (no text and embedded objects) -just raw data if UOD can provide. </para>
			/// <para> Lowest Level: </para> 
			/// <para>TEXT_ONLY_FF     text only </para>
			/// <para>FF              Return embedded objects separately and includes headers in document. </para>
			/// <para>EMBEDDED_FF      Embedded document returned separately. </para>
			/// <para>G4_OLEDOCS_FF    Format-type check for OLE documents. </para>
			/// <para>META_TAG_FF      Old Meta tagging </para>
			/// <para>ADDITIONAL_INFO_FF   SourceXXXXXXEncodingVersion tags </para>
			/// <para>TABLE_TAB_FF     "&lt;!TAB&gt;" in place of tabs between table cells/columns </para>  
			/// <para>TAG_FF           Generate XML </para> 
			/// <para>NO_ELAPSETIME   For XML Tag FAST-XML </para>
			/// <para> Others: </para>
			/// <para>UNICODE_FF       UTF-16 BE </para>
			/// <para>UNICODE_LE_FF    UTF-16 LE </para>
			/// <para>EXCLUDE_BR       deprecated </para>
			/// <para>FORMATSET_MIN    deprecated </para>
			/// <para>ONLY_EMBEDDED    deprecated </para>
			/// <para>WITH_HEADER_FF   deprecated &lt;1.3 style in-line headers </para>
			/// <para>NEW_LINE_FF      deprecated replace NEWLINE_CHAR </para>
			/// <para>NEW_LINE_CR_FF   deprecated replace NEWLINE_CHAR_CR </para>
			/// <para>NEW_LINE_CR_LF_FF    deprecated replace NEWLINE_CHAR_CR_LF </para>
			/// <para>INCL_BR          deprecated </para>
			/// </param>
			public Filter ( string outputCharSet, uint filterFlags )
			{
				m_ppContext               = IntPtr.Zero;
				m_filterDirectory  = ".";
				m_configOptions    = Hashtable.Synchronized( new Hashtable( ) );
				m_inputData = null;
				m_inputDataLength = 0;
				m_inputFile = null;
				m_filterFlags = filterFlags;
				m_initialized = 0;
				m_setupInputSource = 1;

				m_errorMessage = new StringBuilder ( MSG_LEN );

				// build info structures
				m_docFormatInfo = null;
				m_mainFileInfo = null;
				m_summaryInfo = null;
				m_extractionPath = null;
				m_metaConfig = new ExtractSubFileMetaConfig ( );

				if ( outputCharSet == null )
				{
					m_outputCharSet = 0;
				}
				else
                {
                    //check to see that the outputCharSet is valid
					m_outputCharSet = FilterUtil.GetCharset ( outputCharSet );
				}
			}
		#endregion

		#region Public Properties and Methods

		/// <summary>
		/// <para>This method shuts the filter down.</para>
		/// </summary>
		public void ShutdownFilter ( )
		{
			// Guard so the native close runs only once per session, and never on an unopened one.
			if ( m_ppContext != IntPtr.Zero )
			{
				CloseFilter ( m_ppContext, m_initialized );
				// Clearing the handle makes later calls open a new session and makes a second
				// shutdown do nothing.
				m_ppContext = IntPtr.Zero;
			}
		}

		/// <summary>
		/// <para>Use this property to get or set the filter flags.</para>
		/// </summary>
		/// <value>
		/// <para>The filterFlags setting toggles the filter style.</para>
		/// <para> Top Level: </para>
		/// <para>EXTRACT_FF:      Getting embedded subfile information by libcctf. </para>
		/// <para>UNKNOWN_FIX_FF:  By default GATE will skip files with unrecognized formats. Using this flag will tell GATE that for unknown format just try to filter out as much as possible, omitting errors </para>
		/// <para> Alternative Form of Metadata interpretation: </para>
		/// <para>INXXFORM_FF      &lt;xml &gt; data extraction </para>
		/// <para>SEC_FF           Recommendation for the FFO: SEC </para>
		/// <para>SAP_FF           Recommendation for the FFO: SAP </para>
		/// <para>SUMMARY_FF       Recommendation for the FFO: Summary Section </para>
		/// <para>METADATA_FF      Recommendation for the FFO: Metadata Elements </para>
		/// <para>UOD_FF           No content (no text and embedded objects) -just raw data if UOD can provide. </para>
		/// <para> Lowest Level: </para>
		/// <para>TEXT_ONLY_FF     text only </para>
		/// <para>FF              Return embedded objects separately and includes headers in document. </para>
		/// <para>EMBEDDED_FF      Embedded document returned separately. </para>
		/// <para>G4_OLEDOCS_FF    Format-type check for OLE documents. </para>
		/// <para>META_TAG_FF      Old Meta tagging </para>
		/// <para>ADDITIONAL_INFO_FF   SourceXXXXXXEncodingVersion tags </para>
		/// <para>TABLE_TAB_FF     "&lt;!TAB&gt;" in place of tabs between table cells/columns </para>  
		/// <para>TAG_FF           Generate XML </para> 
		/// <para>NO_ELAPSETIME   For XML Tag FAST-XML </para>
		/// <para> Others: </para>
		/// <para>UNICODE_FF       UTF-16 BE </para>
		/// <para>UNICODE_LE_FF    UTF-16 LE </para>
		/// <para>EXCLUDE_BR       deprecated </para>
		/// <para>FORMATSET_MIN    deprecated </para>
		/// <para>ONLY_EMBEDDED    deprecated </para>
		/// <para>WITH_HEADER_FF   deprecated &lt;1.3 style in-line headers </para>
		/// <para>NEW_LINE_FF      deprecated replace NEWLINE_CHAR </para>
		/// <para>NEW_LINE_CR_FF   deprecated replace NEWLINE_CHAR_CR </para>
		/// <para>NEW_LINE_CR_LF_FF    deprecated replace NEWLINE_CHAR_CR_LF </para>
		/// <para>INCL_BR          deprecated </para>
		/// </value>
		public UInt32 FilterFlags
		{
			get
			{
				return m_filterFlags;
			}
			set
			{
				m_filterFlags = value;
			}
		}

		/// <summary>
		/// <para>Use this property to get or set the filter directory.</para>
		/// </summary>
		/// <value>
		/// <para>This is the directory where the Filter SDK was installed. It is required.</para>
		/// <para>This is used to find the license file to check for premium features.</para>
		/// </value>
		public string FilterDirectory
		{
			get
			{
				return m_filterDirectory;
			}
			set
			{
				// FileInfo resolves a relative value against the current directory before the
				// existence check, while the stored value stays as the caller wrote it.
				FileInfo pFile = new FileInfo ( value );
				if ( Directory.Exists ( pFile.FullName ) )
				{
					m_filterDirectory = value;
				}
				else
				{
					// The stored directory keeps its previous value when this throws.
					throw new FilterException ( "Filter Error: The input Filter directory - " + value + " does not exist or is not a valid directory." );
				}
			}
		}

		/// <summary>
		/// Method used to set the input byte stream to be filtered to text.
		/// </summary>
		/// <param name="input">Filter input as a byte data stream</param>
		public void SetInputSource ( System.IO.Stream input )
		{
			try
			{
				// Cleared first, so that a null stream leaves no stream input behind.
				m_inputData = null;

				if( input != null )
				{
					// The buffer is sized from Length, so the stream must support seeking, and the
					// cast limits it to int.MaxValue bytes. For an empty stream the buffer has
					// zero length but is not null, so it still counts as a set input.
					m_inputData = new byte[ input.Length ];
					m_inputDataLength = ( int ) input.Length;

					// Rewinds so the whole stream is copied, wherever the caller left its
					// position.
					if( input.Position > 0 )
					{
						input.Seek( 0, SeekOrigin.Begin );
					}

					// A single Read call can return fewer bytes than asked for, so Read is repeated
					// until the buffer is full or the stream ends, and m_inputDataLength reports
					// the bytes actually read.
					int readCnt = 0;
					int lastRead;
					while ( readCnt < m_inputDataLength
					       && ( lastRead = input.Read( m_inputData, readCnt, m_inputDataLength - readCnt ) ) > 0 )
					{
						readCnt += lastRead;
					}
					m_inputDataLength = readCnt;
				}

				// Stream and file input exclude each other; switching the source also drops the
				// cached format and summary info.
				m_inputFile = null;
				m_summaryInfo = null;
				m_docFormatInfo = null;
			}
			catch( Exception e )
			{
				// Any I/O failure is rethrown as FilterException carrying only the message text.
				throw new FilterException ( e.Message );
			}
		}

		/// <summary>
		/// Method used to set the input filename whose contents are to be filtered to text.
		/// </summary>
		/// <param name="inFile">Filter input as a string filename</param>
		public void SetInputSource ( string inFile )
		{
			// A null inFile clears the input. AssertInput then fails on the next call unless a
			// stream is set again.
			m_inputFile = null;

			if( inFile != null )
			{
				FileInfo file = new FileInfo ( inFile );
				if ( System.IO.File.Exists ( file.FullName ) )
				{
					m_inputFile = inFile;
				}
				else
				{
					throw new FilterException ( "Filter Error: The input file - " + inFile + " does not exist or is not valid." );
				}
			}

			// Drops any earlier stream input so the file path is the one used.
			m_inputData = null;
			m_inputDataLength = 0;
			m_summaryInfo = null;
			m_docFormatInfo = null;
		}

		// file to file
		/// <summary>
		/// Method used to filter a file directly to file.
		/// </summary>
		/// <param name="outFile">The name of the file returned containing the filtered text.</param>
		public void FilterTo ( string outFile )
		{
			ConfigOptionStruct[] configs = null;
			int iConfigCount = 0;
			
			int iRetVal = 0;
			
			AssertInput( );
			
			List<ConfigOptionStruct> opts = GetConfigOption( );
			if ( opts != null )
			{
				configs = opts.ToArray( );
				iConfigCount = opts.Count;
			}
			
			// Stream input takes precedence here; the two setters keep only one of them non-null.
			if ( null != m_inputData )
			{
				iRetVal = FilterStreamtoFile ( ref m_ppContext, 
				                               m_inputData, m_inputDataLength, 
				                               m_filterDirectory, 
				                               outFile, m_outputCharSet, 
				                               configs, iConfigCount, 
				                               m_filterFlags, 
				                               ref m_initialized, 
				                               m_errorMessage );
				if ( iRetVal != 0 )
				{
					throw new FilterException ( "Filter Error: FilterStreamtoFile return error number " + iRetVal.ToString ( ) + " . Detail Information: " + m_errorMessage.ToString ( ) );
				}
			}
			else if ( null != m_inputFile )
			{
				iRetVal = FilterFiletoFile ( ref m_ppContext, 
				                             m_inputFile, outFile, 
				                             m_filterDirectory, 
				                             m_outputCharSet, 
				                             configs, iConfigCount, 
				                             m_filterFlags, 
				                             ref m_initialized, 
				                             m_errorMessage );
				if ( iRetVal != 0 )
				{
					// This message names FilterStreamtoFile even on the file path.
					throw new FilterException ( "Filter Error: FilterStreamtoFile return error number " + iRetVal.ToString ( ) + " . Detail Information: " + m_errorMessage.ToString ( ) );
				}
			}
		}
		
		// stream to stream
		/// <summary>
		/// Method used to filter a byte data stream directly to a byte data stream.
		/// </summary>
		/// <param name="output">Stream of filtered data returned</param>
		public void FilterTo( System.IO.Stream output )
		{
			IntPtr outputByte = IntPtr.Zero;
			byte[] tmpByte = null;			
			
			ConfigOptionStruct[] configs = null;    
			int iConfigCount  = 0;  
			int iRetVal       = 0;
			
			AssertInput( );
			
			List < ConfigOptionStruct > opts = GetConfigOption( );
			if ( opts != null )
			{
				configs = opts.ToArray( );
				iConfigCount = opts.Count;
			}
			
			if ( null != m_inputData )
			{
				// Pulls chunks until the native side reports a length of zero; each chunk buffer
				// is native memory and is released as soon as it has been copied out.
				do 
				{
					iRetVal = FilterStreamtoStream ( ref m_ppContext, 
					                                m_inputData, 
					                                m_inputDataLength, 
					                                m_filterDirectory, 
					                                ref outputByte, 
					                                ref m_outputDataLength, 
					                                m_outputCharSet, 
					                                configs, iConfigCount, 
					                                ref m_setupInputSource, 
					                                m_filterFlags, 
					                                ref m_initialized, 
					                                m_errorMessage );
					
					if ( iRetVal != 0 )
					{
						throw new FilterException ( "Filter Error: FilterStreamtoStream return error number " + iRetVal.ToString ( ) + " . Detail Information: " + m_errorMessage.ToString ( ) );
					}
					
					// A zero-length chunk ends the loop without being freed here.
					if ( outputByte != IntPtr.Zero 
					    && m_outputDataLength > 0 )
					{
						tmpByte = new byte [ m_outputDataLength ];
						Marshal.Copy( outputByte, tmpByte, 0, m_outputDataLength );
						output.Write ( tmpByte, 0, m_outputDataLength );
						
						// The native buffer is released only after the copy and the write; if
						// Write throws, this chunk's buffer is not released.
						FilterFreeMemory ( outputByte );
					}
					
				} while ( m_outputDataLength > 0 ) ;
				
			}
			else if ( null != m_inputFile )
			{
				do 
				{
					iRetVal = FilterFiletoStream ( ref m_ppContext, 
					                              m_inputFile , 
					                              m_filterDirectory, 
					                              ref outputByte, 
					                              ref m_outputDataLength, 
					                              m_outputCharSet, 
					                              configs, iConfigCount, 
					                              ref m_setupInputSource, 
					                              m_filterFlags, 
					                              ref m_initialized, 
					                              m_errorMessage );
					
					if ( iRetVal != 0 )
					{
						throw new FilterException ( "Filter Error: FilterFiletoStream return error number " + iRetVal.ToString ( ) + " . Detail Information: " + m_errorMessage.ToString ( ) );
					}
					
					if ( outputByte != IntPtr.Zero
					    && m_outputDataLength > 0 )
					{
						tmpByte = new byte[m_outputDataLength];
						Marshal.Copy( outputByte, tmpByte, 0, m_outputDataLength );
						output.Write ( tmpByte, 0, m_outputDataLength );
						
						FilterFreeMemory ( outputByte );
					}
				} while ( m_outputDataLength > 0 );
			}
		}
		
		// 04/04/2010 All in file interface for .NET Filter client
		/// <summary>
		/// <para>Method used to do the filtering in chunks for streams.</para>
		/// <para>Designed for used with .NET based interfaces only.</para>
		/// <para>Method is invoked as many times as necessary until all data is returned.</para>
		/// </summary>
		public byte[] DoFilterChunk ( )
		{
			int iConfigOptionCount  = 0;
			byte[] tmpByte          = null;
			IntPtr outputByte       = IntPtr.Zero;
			
			ConfigOptionStruct[] configs = null;   
			int iRetVal = 0;
			
			AssertInput( );
			
			List<ConfigOptionStruct> lConfigOpts = GetConfigOption( );
			if ( lConfigOpts != null )
			{
				configs = lConfigOpts.ToArray( );
				iConfigOptionCount = lConfigOpts.Count;
			}
			
			if ( null != m_inputData )
			{
				iRetVal = FilterStreamtoStream ( ref m_ppContext, 
				                                m_inputData, 
				                                m_inputDataLength, 
				                                m_filterDirectory, 
				                                ref outputByte, 
				                                ref m_outputDataLength, 
				                                m_outputCharSet, 
				                                configs, iConfigOptionCount, 
				                                ref m_setupInputSource, 
				                                m_filterFlags, 
				                                ref m_initialized, 
				                                m_errorMessage );
				if ( iRetVal != 0 )
				{
					throw new FilterException ( "Filter Error: FilterStreamtoStream return error number " + iRetVal.ToString( )  + " . Detail Information: " + m_errorMessage.ToString( ) );
				}
			}
			else if ( null != m_inputFile )
			{
				iRetVal = FilterFiletoStream ( ref m_ppContext,
				                              m_inputFile, 
				                              m_filterDirectory, 
				                              ref outputByte, 
				                              ref m_outputDataLength, 
				                              m_outputCharSet, 
				                              configs, iConfigOptionCount, 
				                              ref m_setupInputSource, 
				                              m_filterFlags, 
				                              ref m_initialized, 
				                              m_errorMessage );
				
				if ( iRetVal != 0 )
				{
					throw new FilterException ( "Filter Error: FilterFiletoStream return error number " + iRetVal.ToString( )  + " . Detail Information: " + m_errorMessage.ToString( ) );
				}
			}
			else
			{
				throw new FilterException ( "Filter Error: Input source not set. You can use SetInputSource first, or use other filter utility methods." );
			}
			
			// As in FilterTo, outputByte is freed after copying it.
			if ( IntPtr.Zero != outputByte 
			    && 0 < m_outputDataLength ) 
			{
				tmpByte = new byte [ m_outputDataLength ];
				Marshal.Copy( outputByte, tmpByte, 0, m_outputDataLength );
				FilterFreeMemory ( outputByte );
			}
			
			return tmpByte;
		}
		#endregion
	}
}
