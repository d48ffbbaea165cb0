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
		/// <summary>Whether the file is signed; set by CertResolve or from a stored resolution.</summary>
		public bool SignatureStatus { get; set; }

		/// <summary>
		/// Reads the file's Authenticode certificate: whom it was issued to and by. A file without
		/// one is not signed.
		/// </summary>
		public void CertResolve(Caltavex.Utils.Trace.Tracer tracer)
		{
			try
			{
				System.Security.Cryptography.X509Certificates.X509Certificate certificate =
					System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromSignedFile(fullName_);
				issuedTo_ = certificate.Subject;
				issuedBy_ = certificate.Issuer;
				SignatureStatus = true;
			}
			catch (System.Exception e)
			{
				tracer.Debug("{0} is not signed: {1}", fullName_, e.Message);
				issuedTo_ = issuedBy_ = string.Empty;
				SignatureStatus = false;
			}
		}
	}
}
