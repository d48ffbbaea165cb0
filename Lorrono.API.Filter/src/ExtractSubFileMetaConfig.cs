namespace Lorrono.API.Filter
{
	//
	// <summary> * Specifies characteristics of SubFile Meta Extraction Settings </summary>
	//
	public class ExtractSubFileMetaConfig
	{
		/// <summary>
		/// All settings start unset: both charsets null and big-endian byte order.
		/// </summary>
		public ExtractSubFileMetaConfig()
		{
			m_sourceCharset = null;
			m_targetCharset = null;
			m_isLittleEndian = false;
		}

		public string SourceCharset
		{
			get
			{
				return m_sourceCharset;
			}
			set
			{
				m_sourceCharset = value;
			}
		}

		public string TargetCharset
		{
			get
			{
				return m_targetCharset;
			}
			set
			{
				m_targetCharset = value;
			}
		}

		public bool LittleEndian
		{
			get
			{
				return m_isLittleEndian;
			}
			set
			{
				m_isLittleEndian = value;
			}
		}
	
		//
		// <summary> * Character set to use during extraction. </summary>
		//
		private string m_sourceCharset;

		//
		// <summary> * Character set to use in output </summary>
		//
		private string m_targetCharset;

		//
		// <summary> * True if the machine is little endian </summary>
		//
		private bool m_isLittleEndian;
	}

}
