using System;

namespace Lorrono.API.Filter
{

	/* 
	 * Contains the data in a MetadataElem
	 */
	public class MetadataInfo
	{
		public MetadataInfo()
		{
			m_isDataValid = false;
			m_dataID = 0;
			m_dataType = null;
			m_data = null;
            m_dataName = null;
			m_dateTime = null;
		} // constructor

		/// <summary>
		/// Takes the structure but reads none of it, so the fields keep their initializers:
		/// DataValid false and the rest null or zero.
		/// </summary>
		internal MetadataInfo(MetadataElemStruct metaInfo)
		{
		} // constructor

		/*
		* returns true if the data in the MetadataElem is valid, otherwise false
		*/
		public bool DataValid
		{
			get
			{
				return m_isDataValid;
			}
			set
			{
				this.m_isDataValid = value;
			}
		}
		/*
		* Returns the DataID of the MetadataElem
		* @return int - The DataID of the MetadataElem
		*/
		public int DataID
		{
			get
			{
				return m_dataID;
			}
			set
			{
				m_dataID = value;
			}
		}
		public string DataType
		{
			get
			{
				return m_dataType;
			}
			set
			{
				m_dataType = value;
			}
		}

		/*
		* Returns the data of the MetadataElem
		* @return	byte[] - The value of the MetadataElem
		*/
		public byte[] Data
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
		* Returns the DataName of the MetadataElem
		* @return String - The DataName of the MetadataElem
		*/
		public string DataName
		{
			get
			{
				return m_dataName;
			}
			set
			{
				m_dataName = value;
			}
		}
		/*
		* Is this a DateTime metadata element?
		* @return	boolean - True if this is an DateTime metadata element
		*/
		private bool DateTimeType
		{
			get
			{
				// Matches only the exact KVMetadata_DateTime text; a null type is treated as not a
				// date.
				if (m_dataType == null || m_dataType != KVMetadata_DateTime)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		/*
		* Returns the DateTime of the MetadataElem
		* @return String - The DateTime of the MetadataElem
		*/
		private string DateTime
		{
			// Private and never set by any shown code, so it stays null.
			get
			{
				return m_dateTime;
			}
			set
			{
				m_dateTime = value;
			}
		}
		/*
		* Returns the data for those metadata elements whose data is stored as strings.
		*/
		public string DataString
		{
			get
			{
				// Not set by either constructor; it stays null until a caller assigns it.
				return m_dataString;
			}
			set
			{
				m_dataString = value;
			}
		} // getDataString

		/// <summary>
		/// DataType is compared against these names as plain strings, so spelling and case must
		/// match exactly.
		/// </summary>
		public const string KVMetadata_Unknown = "KVMetadata_Unknown";
		public const string KVMetadata_Bool = "KVMetadata_Bool";
		public const string KVMetadata_Binary = "KVMetadata_Binary";
		public const string KVMetadata_Int4 = "KVMetadata_Int4";
		public const string KVMetadata_UInt4 = "KVMetadata_UInt4";
		public const string KVMetadata_Int8 = "KVMetadata_Int8";
		public const string KVMetadata_UInt8 = "KVMetadata_UInt8";
		public const string KVMetadata_String = "KVMetadata_String";
		public const string KVMetadata_Unicode = "KVMetadata_Unicode";
		public const string KVMetadata_DateTime = "KVMetadata_DateTime";
		public const string KVMetadata_Float = "KVMetadata_Float";
		public const string KVMetadata_Double = "KVMetadata_Double";

		/*
		* Indicates whether the data in this Metadatainfo object is valid
		*/
		private bool m_isDataValid = false;
		/*
		* Integer, identifies the type of metadata contained by this
		* Metadatainfo object (after extraction)
		*/
		private int m_dataID;
		/*
		* String, identifies the type of metadata contained
		* in this Metadatainfo object (after extraction)
		*/
		private string m_dataType;
		/*
		* stores the data associated with the ValueID of this MetadataInfo object
		*/
		private byte[] m_data;
		/*
		* Data name of the MetadataElem
		*/
		private string m_dataName = null;
		/*
		* DateTime of the MetadataElem
		*/
		private string m_dateTime = null;
		/*
		* String representation of the parsed data associated with
		* the DataID field of this MetadataInfo object.
		*/
		private string m_dataString = null;
	}

}
