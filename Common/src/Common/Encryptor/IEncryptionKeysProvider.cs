namespace Caltavex.Common.Encryptor
{
    /// <summary>
    /// This class generates a response to an encryption keys request
    /// </summary>
    public interface IEncryptionKeysProvider
    {
        /// <summary>
        /// Turns a client's challenge into the response strings for the requested key type and
        /// client version.
        /// </summary>
        string[] GenerateResponse(EncryptionKeyType keyType, Caltavex.Common.Policy.AgentVersion clientVersion, string hostName,
            string note, string[] challenge);
        void SendEmail(EncryptionKeyType keyType, string hostName, string note, string response);
    }
}
