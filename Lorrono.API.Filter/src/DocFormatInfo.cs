using System;

namespace Lorrono.API.Filter
{

	/* 
	 * Contains information about the type of document 
	 */
	public class DocFormatInfo
	{
		/*
		 *  is the file encrypted? 
		 */
		private const long DOCATTRIBUTES_ENCRYPTED = 1L;
		/*
		 *  is the file encoded in Mac binary? 
		 */
		private const long DOCATTRIBUTES_MACBINARYENCODED = 2L;
		/*
		 *  is the file encoded in one section of Apple single format? 
		 */
		private const long DOCATTRIBUTES_APPLESINGLEENCODED = 4L;
		/*
		 *  is the file encoded in one section of Apple double format? 
		 */
		private const long DOCATTRIBUTES_APPLEDOUBLEENCODED = 8L;
		/*
		 *  is the file encoded in Wang GDL format 
		 */
		private const long DOCATTRIBUTES_WANGGDLENCODED = 16L;

		/*
		 * Constructs a DocFormatInfo object given the DocFormatInfoStruct structure.
		 *
		 * @param sDocFormatInfo {@literal -} a structure containing the information that comprises
		 * the document format information.
		 */
		internal DocFormatInfo(DocFormatInfoStruct sDocFormatInfo)
		{
			// Codes are turned into enum names; a code with no matching member leaves the field
			// null.
			m_documentClass = FilterUtil.GetDocClass((int)sDocFormatInfo.documentClass);
			m_documentFormat = FilterUtil.GetDocFormat((int)sDocFormatInfo.documentFormat);
			m_formatVersion = sDocFormatInfo.formatVersion;
			// Raw attribute bits are kept as given, so bits beyond the five known flags are stored
			// but never reported.
			m_documentAttributes = sDocFormatInfo.documentAttributes;
		}
		/*
		 * Constructs a DocFormatInfo object.
		 *
		 */
		public DocFormatInfo()
		{
			// With null class and format, the DocumentClass and DocumentFormat getters throw on a
			// default-constructed instance.
			m_documentClass = null;
			m_documentFormat = null;
			m_formatVersion = 0;
			m_documentAttributes = 0;
		}

		/*
		* Returns the DocumentClass of the document.
		 * @return String - the DocumentClass of the document.
		*/
		public string DocumentClass
		{
			get
			{
				// Underscores become spaces, for example "Word_Processor" reads "Word Processor".
				return m_documentClass.Replace('_', ' ');
			}
		}
		/*
		* Returns the DocumentFormat of the document.
		 * @return String - the DocumentFormat of the document.
		*/
		public string DocumentFormat
		{
			get
			{
				string sDocFormat = m_documentFormat;
				sDocFormat = m_documentFormat.Replace('_', ' ');
				// Runs after the underscore swap, so "Word_fmt" becomes "Word format"; every "fmt"
				// in the name is replaced, even inside a longer word.
				sDocFormat = sDocFormat.Replace("fmt", "format");
				return sDocFormat;
			}
		}
		/*
		* Returns the FormatVersion of the document.
		 * @return uint - the FormatVersion of the document.
		*/
		public uint FormatVersion
		{
			get
			{
				return m_formatVersion;
			}
		}
		/*
		 *  returns whether the document is encrypted
		 */
		public bool Encrypted
		{
			get
			{
				// Each flag test checks one bit and ignores the others, so several encodings can
				// be reported at once.
				if ((m_documentAttributes & DOCATTRIBUTES_ENCRYPTED) == DOCATTRIBUTES_ENCRYPTED)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}
		/*
		 *  returns whether the file is encoded with Macintosh binary encoding
		 */
		public bool MacBinaryEncoded
		{
			get
			{
				if ((m_documentAttributes & DOCATTRIBUTES_MACBINARYENCODED) == DOCATTRIBUTES_MACBINARYENCODED)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}
		/*
		 * returns whether the file is encoded in one part of Apple's single format
		 */
		public bool AppleSingleEncoded
		{
			get
			{
				if ((m_documentAttributes & DOCATTRIBUTES_APPLESINGLEENCODED) == DOCATTRIBUTES_APPLESINGLEENCODED)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}
		/*
		 * returns whether the file is encoded in one part of Apple's Double format
		 */
		public bool AppleDoubleEncoded
		{
			get
			{
				if ((m_documentAttributes & DOCATTRIBUTES_APPLEDOUBLEENCODED) == DOCATTRIBUTES_APPLEDOUBLEENCODED)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}
		/*
		 *  returns whether the file was encoded in the Wang GDL format.
		 */
		public bool WangGDLencoded
		{
			get
			{
				if ((m_documentAttributes & DOCATTRIBUTES_WANGGDLENCODED) == DOCATTRIBUTES_WANGGDLENCODED)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/*
		*  the document class of the file
		*/
		private string m_documentClass;
		/*
		*  the document format of the file
		*/
		private string m_documentFormat;
		/*
		*  The version number of the document format.
		*/
		private uint m_formatVersion;
		/*
		*  <p> This item contains additional bitwised options about the file.  As
		*  in, the file can be encoded in Mac binary format, Apple Single format,
		*  Apple double format (which has two parts).
		*
		*  <p> Specifics:
		*  <br> 0x0001 bit 0 set indicate the file is encrypted
		* <p>  0x0002 bit 1 set indicates the file is encoded with Macintosh
		*    binary encoding
		*  <br> 0x0004 bit 2 set indicates the file is encoded in Apple's single
		* format <br>
		*  <br> 0x0008 bit 3 set indicates the file is encoded in
		* Apple's double format <br>
		*  <br> 0x0010 bit 4 set indicates the file was encoded in the Wang GDL
		* format <br>
		*
		*  If no bits are set, the file is not encryped and is not Mac binary
		* encoded.
		*/
		private uint m_documentAttributes;
	}

}
