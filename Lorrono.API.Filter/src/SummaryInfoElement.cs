using System;
using System.Text;

namespace Lorrono.API.Filter
{
	/*
	 * Contains the data in a SummaryElemStruct
	 */
	public class SummaryInfoElement
	{
		public const int KV_String = 1;
		public const int KV_Int4 = 2;
		public const int KV_DateTime = 3;
		public const int KV_ClipBoard = 4;
		public const int KV_Bool = 5;
		public const int KV_Unicode = 6;
		public const int KV_IEEE8 = 7;
		public const int KV_Other = 8;

		public SummaryInfoElement()
		{
			m_isValid = false;
			m_sumInfoType = 0;
			m_data = null;
			m_elementName = null;
			m_dataByteArray = null;
			m_elementNameByteArray = null;
		} // constructor

		/*
		* Constructs a new SummaryInfoElement based on the given SummaryElemStruct
		*
		* @param SumElementInfo the SummaryElemStruct
		*/
		internal SummaryInfoElement(SummaryElementInfoStruct SumElementInfo)
		{
			m_dataByteArray = null;
			m_elementNameByteArray = null;

			// Only a native value of exactly 1 counts as valid; any other nonzero value is false.
			m_isValid = ((SumElementInfo.IsValid == 1) ? true : false);
			m_sumInfoType = SumElementInfo.SumInfoType;
			// A zero or negative length leaves both the name and its byte copy null.
			if (SumElementInfo.ElementNameLength > 0)
			{
				// allocate memory depending on the length of the metadata element name
				m_elementNameByteArray = new byte[SumElementInfo.ElementNameLength];
				// Reads exactly the given number of bytes as ANSI text, so no terminator is
				// needed.
				m_elementName = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(SumElementInfo.ElementName, SumElementInfo.ElementNameLength);
				System.Runtime.InteropServices.Marshal.Copy(SumElementInfo.ElementName, m_elementNameByteArray, 0, SumElementInfo.ElementNameLength);
			}
			// Unicode data is still read through the ANSI path as raw bytes, the same as plain
			// strings.
			if ((m_sumInfoType == KV_String) || (m_sumInfoType == KV_Unicode))
			{
				// string data type - read into a string and a byte array
				if (SumElementInfo.SumDataLength > 0)
				{
					// allocate memory depending on the length of the string
					m_dataByteArray = new byte[SumElementInfo.SumDataLength];
					m_data = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(SumElementInfo.SumData, SumElementInfo.SumDataLength);

					System.Runtime.InteropServices.Marshal.Copy(SumElementInfo.SumData, m_dataByteArray, 0, SumElementInfo.SumDataLength);
				} // if
			}
			else if (m_sumInfoType == KV_DateTime)
			{
				// date/time data type
				if (SumElementInfo.SumDataLength > 0)
				{
					// alloc memory using the length of the sum info data
					byte[] dateArray = new byte[SumElementInfo.SumDataLength + 1];
					m_dataByteArray = new byte[8]; // allocate memory
					System.Runtime.InteropServices.Marshal.Copy(SumElementInfo.SumData, dateArray, 0, SumElementInfo.SumDataLength);
					// A length under 8 makes this size negative and throws.
					byte[] timeStamp = new byte[SumElementInfo.SumDataLength - 8]; // allocate memory

					// extract the actual string for now.

					for (int k = 0; k < 8; k++)
					{
						m_dataByteArray[k] = dateArray[k];
					}

					for (int k = 8; k < SumElementInfo.SumDataLength; k++)
					{
						timeStamp[k - 8] = dateArray[k];
					}

					// DataByteArray keeps only the 8 date bytes, while Data keeps only the
					// trailing text.
					m_data = (new ASCIIEncoding()).GetString(timeStamp);
				} // if
			}
			else
			{
				// must be an integer type
				m_data = SumElementInfo.SumIntData.ToString();
			} // else
        } // constructor

		/*
		* returns true if the data in the SummaryInfoElement is valid, otherwise false
		*/
		public bool IsValid
		{
			get
			{
				return m_isValid;
			}
			set
			{
				m_isValid = value;
			}
		}
		public int SumInfoType
		{
			get
			{
				return m_sumInfoType;
			}
			set
			{
				m_sumInfoType = value;
			}
		}

		/*
		* Returns the data of the SummaryElem
		* @return	String - The value of the SummaryElem
		*/
		public string Data
		{
			get
			{
				return m_data;
			}
			set
			{
				m_data = value;
			}
		}

		/*
		* Returns the ElementName of the SummaryElem
		* @return String - The ElementName of the SummaryElem
		*/
		public string ElementName
		{
			get
			{
				return m_elementName;
			}
			set
			{
				m_elementName = value;
			}
		}

		public byte[] ElementNameByteArray
		{
			get
			{
				return m_elementNameByteArray;
			}
			set
			{
				m_elementNameByteArray = value;
			}
		}

		public byte[] DataByteArray
		{
			get
			{
				return m_dataByteArray;
			}
			set
			{
				m_dataByteArray = value;
			}
		}

		/*
		* Indicates whether the data in this SummaryInfoElement object is valid
		*/
		private bool m_isValid = false;
		/*
		* Integer, identifies the type of summary contained by this
		* SummaryInfoElement object (after extraction)
		*/
		private int m_sumInfoType;
		/*
		* stores the data associated with the SumInfoType of this
		* SummaryInfoElement object
		*/
		private string m_data;
		/*
		* Data name of the SummaryElem
		*/
		private string m_elementName = null;
        /*
         * byte[] of the sum data
         */
		private byte[] m_dataByteArray = null;
        /*
        * byte[] of the element name
        */
		private byte[] m_elementNameByteArray = null;
	}

}
