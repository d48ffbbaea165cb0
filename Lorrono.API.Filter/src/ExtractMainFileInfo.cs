using System;

namespace Lorrono.API.Filter
{

	/* 
	 * Contains information about the targeted document 
	 */
	public class ExtractMainFileInfo
	{

	//    Constructors

		//
		// <summary> * Constructs an ExtractMainFileInfo </summary>
		//
		public ExtractMainFileInfo()
		{
			// Default state has no format info, so DocFormatInfo and Charset read as null until
			// built from a native structure.
			m_numSubFiles = 0;
			m_docInfo = null;
			m_charset = null;
			m_isLittleEndian = false;
			m_hasContent = false;
		}
		//
		// <summary> * Constructs and ExtractMainFileInfo given an ExtractMainFileInfoStruct </summary>
		// <param name="objMainFileInfo"> -
		//				The structure containing main file information.  The information
		 //               will be used to construct a new ExtractMainFileInfo. </param>
		//
		internal ExtractMainFileInfo(ExtractMainFileInfoStruct objMainFileInfo)
		{
			// The nested format structure is converted here, so its class and format codes are
			// turned into names at construction.
			m_docInfo = new DocFormatInfo(objMainFileInfo.DocInfo);
			m_numSubFiles = objMainFileInfo.NumSubFiles;
			// Returns null when the native code matches no CharSetConstant member, since the name
			// lookup finds nothing.
			m_charset = FilterUtil.GetCharset((int)objMainFileInfo.Charset);
			// Any nonzero native flag counts as true, not only 1.
			m_isLittleEndian = (objMainFileInfo.IsLittleEndian == 0? false : true);
			m_hasContent = (objMainFileInfo.HasContent == 0? false : true);
		}
	//    Methods
	
		//
		// <summary> * Returns the number of subfiles in the document </summary>
		// <returns> uint - The number of subfiles in the document </returns>
		//
		public uint NumSubFiles
		{
			get
			{
				return m_numSubFiles;
			}
		}
		//
		// <summary> * Returns the DocFormatInfo of the main file </summary>
		// <returns> DocFormatInfo - DocFormatInfo of the main file </returns>
		//
		public DocFormatInfo DocFormatInfo
		{
			get
			{
				return m_docInfo;
			}
		}
		//
		// <summary> * Returns the Character Encoding of the document </summary>
		// <returns> String - Character encoding of the document </returns>
		//
		public string Charset
		{
			get
			{
				return m_charset;
			}
		}
		//
		// <summary> * Returns byte order of the main File </summary>
		// <returns> boolean - True if the file was written on a little-endian
		 //          machine </returns>
		//
		public bool LittleEndian
		{
			get
			{
				return m_isLittleEndian;
			}
		}
		//
		// <summary> * Checks to see if the file has text content that can be viewed </summary>
		// <returns> boolean - True if the file has text content that can be viewed </returns>
		//
		public bool HasContent()
		{
				// A method rather than a property, unlike the other accessors of this class.
				return m_hasContent;
		}

	//    Instance Variables

		//
		// <summary> * Number of subfiles in the main file </summary>
		//
		private uint m_numSubFiles;

		//
		// <summary> * Format description of the main file </summary>
		//
		private DocFormatInfo m_docInfo;

		//
		// <summary> * Character encoding of the main file </summary>
		//
		private string m_charset;

		//
		// <summary> * Byte order in which the file is written </summary>
		//
		private bool m_isLittleEndian;

		//
		// <summary> * True if the main file contains text content </summary>
		//
		private bool m_hasContent;
	}

}
