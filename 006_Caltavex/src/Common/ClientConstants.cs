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
		Aes = 2
	}

	/// <summary>
	/// Compression of a shadow file's payload, as stored in its header.
	/// </summary>
	public enum SSLCompressionAlgorithms
	{
		None = 0,
		GzipLibrary = 1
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
