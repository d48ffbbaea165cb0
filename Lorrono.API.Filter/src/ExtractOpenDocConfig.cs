namespace Lorrono.API.Filter
{
	//
	// <summary> * Specifies characteristics of Password Settings </summary>
	//
	public class ExtractOpenDocConfig
	{
		/// <summary>
		/// Every setting starts unset: no credentials, no extract directory, no root node and no
		/// modify.
		/// </summary>
		public ExtractOpenDocConfig()
		{
			m_userName = null;
			m_password = null;
			m_userIDFile = null;
			m_extractDir = null;
			m_createRootNode = false;
			m_modify = false;
		}

		public string UserName
		{
			get
			{
				return m_userName;
			}
			set
			{
				m_userName = value;
			}
		}

		/// <summary>
		/// Held as a plain managed string for the life of this object.
		/// </summary>
		public string Password
		{
			get
			{
				return m_password;
			}
			set
			{
				m_password = value;
			}
		}

		public string UserIDFile
		{
			get
			{
				return m_userIDFile;
			}
			set
			{
				m_userIDFile = value;
			}
		}

		/// <summary>
		/// Null means no directory has been chosen.
		/// </summary>
		public string ExtractDirectory
		{
			get
			{
				return m_extractDir;
			}
			set
			{
				m_extractDir = value;
			}
		}

		public bool CreateRootNode
		{
			get
			{
				return m_createRootNode;
			}
			set
			{
				m_createRootNode = value;
			}
		}

		public bool Modify
		{
			get
			{
				return m_modify;
			}
			set
			{
				m_modify = value;
			}
		}
	
		//
		// <summary> * The username used to authenticate a password protected document </summary>
		//
		private string m_userName;

		//
		// <summary> * The password used to authenticate a password protected document </summary>
		//
		private string m_password;

		//
		// <summary> * The file path to a stored policy settings file </summary>
		//
		private string m_userIDFile;

		//
		// <summary> * Specifies the directory in which to write extracted subfiles </summary>
		//
		private string m_extractDir;

		//
		// <summary> * Specifies if the extract output should contain a root node </summary>
		//
		private bool m_createRootNode;

		//
		// <summary> * Indicates whether a document can be modified after it has been
		//  opened in read-only mode </summary>
		//
		private bool m_modify;
	}

}
