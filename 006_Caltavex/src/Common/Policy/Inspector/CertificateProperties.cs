namespace Caltavex.Common.Policy.Inspector
{
	/// <summary>
	/// The signing certificate of an executable: whom it was issued to and by whom. Both start
	/// empty and are filled from the application catalogue.
	/// </summary>
	public class CertificateProperties
	{
		string fullName_;
		string issuedTo_;
		string issuedBy_;

		public CertificateProperties(string fullName)
		{
			fullName_ = fullName;
			issuedTo_ = issuedBy_ = string.Empty;
		}

		public string IssuedTo
		{
			get { return issuedTo_; }
			set { issuedTo_ = value; }
		}

		public string IssuedBy
		{
			get { return issuedBy_; }
			set { issuedBy_ = value; }
		}

		/// <summary>
		/// Whether the file carries an Authenticode signature: "Signed" or "NotSigned" (read from the
		/// file each time).
		/// </summary>
		public string SignatureStatus
		{
			get
			{
				try
				{
					System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromSignedFile(fullName_);
					return "Signed";
				}
				catch (System.Exception)
				{
					return "NotSigned";
				}
			}
		}
	}
}
