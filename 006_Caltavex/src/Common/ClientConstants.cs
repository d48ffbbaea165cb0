/// <summary>
/// Constants, enums and XML names shared by the agent and the server. The callers name it
/// ClientConstants from any namespace (ClientConstants.POLICY_CHUNK_SIZE,
/// ClientConstants.SSLEncryptionAlgorithms.Aes), so it stands in the global namespace; files that
/// use its members by their bare names import it with "using static ClientConstants;".
/// </summary>
public static class ClientConstants
{
	/// <summary>
	/// Largest piece, in bytes, of a policy written to one registry value.
	/// </summary>
	public const int POLICY_CHUNK_SIZE = 2048;

	/// <summary>
	/// The agent's registry key below SOFTWARE\&lt;company&gt;.
	/// </summary>
	public const string DataProtectionAgentKey = "DataProtectionAgent";

	/// <summary>
	/// Separates the values of a multi-valued field (event attributes, custom group members).
	/// </summary>
	public const string MultivalueDelimiter = "|";

	/// <summary>
	/// Version of the agent's local data repository schema.
	/// </summary>
	public const int SccVersion = 1;

	/// <summary>
	/// Prefixes a user name that belongs to a machine's local users.
	/// </summary>
	public const string LocalUsersPrefix = "$local$\\";

	/// <summary>
	/// Prefixes a user name that authenticates with a certificate.
	/// </summary>
	public const string CertificateAuthenticationPrefix = "$pki$\\";

	/// <summary>
	/// Symmetric algorithm of a shadow file's payload, as stored in its header.
	/// </summary>
	public enum SSLEncryptionAlgorithms
	{
		TripleDES = 1,
		Aes = 2,
		// The security layer's names: a symmetric key (8-byte IV), an AES temporary key, and an
		// RSA key; the agent's other names open the same kinds.
		Invalid = -1,
		None = 0,
		SSL_ENCRYPTION_SYMMETRIC = TripleDES,
		SSL_ENCRYPTION_AES = Aes,
		SSL_ENCRYPTION_ASYMMETRIC = 3,
		AES128 = SSL_ENCRYPTION_SYMMETRIC,
		RIJNDAEL = SSL_ENCRYPTION_SYMMETRIC,
		AES_256_CBC = SSL_ENCRYPTION_AES,
		AESRandom = SSL_ENCRYPTION_ASYMMETRIC,
		RSA = SSL_ENCRYPTION_ASYMMETRIC,
		Rsa = SSL_ENCRYPTION_ASYMMETRIC
	}

	/// <summary>
	/// Kind of a key held by the agent's security layer.
	/// </summary>
	public enum SSLKeyTypes
	{
		SSL_KEY_TYPE_SYMMETRIC = 1,
		SSL_KEY_TYPE_AES = 2,
		SSL_KEY_TYPE_PUBLIC = 3,
		SSL_KEY_TYPE_PRIVATE = 4,
		X509Original = 5,
		LocalEncryptionKey = SSL_KEY_TYPE_SYMMETRIC,
		PublicKey = SSL_KEY_TYPE_PUBLIC,
		ArmadilloItemSymmetricKey = SSL_KEY_TYPE_SYMMETRIC,
		ArmadilloItemPublicKey = SSL_KEY_TYPE_PUBLIC,
		ArmadilloItemKeyPair = SSL_KEY_TYPE_PRIVATE
	}

	/// <summary>
	/// Result of a security layer call.
	/// </summary>
	public enum SSLErrorCodes
	{
		ERROR_CODE_SSL_SUCCESS = 0,
		ERROR_CODE_SSL_GENERAL_FAILURE = 1,
		ERROR_CODE_SSL_INVALID_HANDLE = 2,
		ERROR_CODE_SSL_KEY_NOT_FOUND = 3,
		KeyAlreadyExists = 4
	}

	/// <summary>
	/// Hash of a security layer signature.
	/// </summary>
	public enum SSLHashTypes
	{
		SSL_HASH_TYPE_SHA1 = 1,
		Sha1 = SSL_HASH_TYPE_SHA1
	}

	/// <summary>
	/// Names under which the security layer keeps the protector's policy keys.
	/// </summary>
	public const string ArmadilloItemPublicKey = "ArmadilloItemPublicKey";
	public const string ArmadilloItemSymmetricKey = "ArmadilloItemSymmetricKey";

	/// <summary>
	/// Service configuration items the agent's parts share.
	/// </summary>
	public const string UserName = "UserName";
	public const string AgentWorkMode = "AgentWorkMode";

	/// <summary>
	/// Custom commands the service control manager hands the agent (codes 128-255).
	/// </summary>
	public enum ServerControlCommands
	{
		LogVisibleConfig = 200,
		SENDLOGS = 201,
		TOGGLEUSB_PMode = 202,
		TOGGLEUSB_Pnop = 203,
		TOGGLEUSB_NOTO = 204,
		TOGGLEUSB_FAKE = 205
	}

	/// <summary>
	/// Result of a policy server call (GetDLPPolicies, a DataTunnel transfer and each file in it).
	/// </summary>
	public enum WebServiceStatus
	{
		Success = 0,
		OK = Success,
		CompanyLicenseUnavailable = 1,
		SystemUnavailableRetryLater = 2,
		Pending = 3,
		CONNECTION_FAILED = 4,
		CONTENT_DECOMPRESS_ERROR = 5
	}

	/// <summary>
	/// Whose policies a GetDLPPolicies call asks for.
	/// </summary>
	public enum RequestType
	{
		Machine = 0,
		User = 1
	}

	/// <summary>
	/// Compression of a shadow file's payload, as stored in its header.
	/// </summary>
	public enum SSLCompressionAlgorithms
	{
		None = 0,
		GzipLibrary = 1,
		GZip = GzipLibrary
	}

	/// <summary>
	/// Kind of a WiFi network link, as stored in a network identifier.
	/// </summary>
	public enum WiFiLinkTypes
	{
		Infrastructure = 1,
		Adhoc = 2
	}
}
