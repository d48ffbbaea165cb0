namespace Caltavex.Common.Policy.Publishing
{
    /// <summary>
    /// One policy on its way through a publish chain. Each sink fills the next stage: the
    /// translation gives the plain text, the encoding sink its bytes, and the encryption sink the
    /// payload, its signature and the hash of the encoding.
    /// </summary>
    public class PublishedPolicy
    {
        public PublishedPolicy(DlpPolicy policy)
        {
            Policy = policy;
        }

        /// <summary>The policy being published.</summary>
        public DlpPolicy Policy { get; private set; }

        public string PlainText { get; set; }
        public byte[] Encoding { get; set; }
        public byte[] Payload { get; set; }
        public byte[] Signature { get; set; }
        public byte[] EncodindHash { get; set; }

        public string DefinitionsPlainText { get; set; }
        public byte[] DefinitionsEncoding { get; set; }
        public byte[] DefinitionsPayload { get; set; }
        public byte[] DefinitionsSignature { get; set; }
        public byte[] DefinitionsEncodindHash { get; set; }
    }
}
