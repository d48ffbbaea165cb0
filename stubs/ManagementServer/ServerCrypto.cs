// Stand-in for the management server (not in this tree): its keys. The server keeps the private
// halves of the keys whose public halves it put in the agents' package (ClientConfig.scc): it signs
// policies with the policy key, encrypts policies and definitions with the package's symmetric key,
// and reads the event sessions agents upload with the events key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Caltavex.Common.Policy;
using Caltavex.Utils.Collections;
using Caltavex.Utils.Config;
using Caltavex.Utils.Crypto;

namespace Caltavex.Stubs
{
    /// <summary>
    /// The server's keys, read from ServerKeys.config in the server's folder (items
    /// policyEncryptionKey and eventDispatcherRsaConfig: RSA private key XML; policySymmetricKey:
    /// base64), and the policy crypto service of the publish chain's EncryptionSink.
    /// </summary>
    public sealed class ServerCrypto : IPolicyCryptoService
    {
        public const string KeysFileName = "ServerKeys.config";

        private string signatureKey_;
        private byte[] encryptionKey_;
        private readonly string eventsKey_;

        public ServerCrypto(string serverFolder)
        {
            IConfiguration keys = new ReadOnlyXmlFileBasedConfiguration(Path.Combine(serverFolder, KeysFileName), ConfigurationUtils.ROOT_TAG);
            SetSignatureKey((string)keys["policyEncryptionKey"]);
            SetEncryptionKey((string)keys["policySymmetricKey"]);
            eventsKey_ = (string)keys["eventDispatcherRsaConfig"];
        }

        public void SetSignatureKey(string value)
        {
            signatureKey_ = value;
        }

        public void SetEncryptionKey(string value)
        {
            encryptionKey_ = Convert.FromBase64String(value);
        }

        public byte[] EncryptMessage(byte[] message, out byte[] iv)
        {
            using (SymmetricAlgorithm algorithm = CryptoUtils.GetPolicySymmetricAlgorithmProvider())
            {
                algorithm.Key = encryptionKey_;
                algorithm.GenerateIV();
                iv = algorithm.IV;
                return BasicCryptoUtils.EncryptMessage(message, algorithm);
            }
        }

        public byte[] SignMessage(byte[] message)
        {
            using (RSACryptoServiceProvider rsa = CryptoUtils.GetPolicyRsaCryptoProvider())
            using (SHA1 sha1 = SHA1.Create())
            {
                rsa.FromXmlString(signatureKey_);
                return rsa.SignData(message, sha1);
            }
        }

        /// <summary>The payload form of a policy or definition: its IV, then its cipher text.</summary>
        public byte[] EncryptPayload(byte[] data)
        {
            byte[] iv;
            byte[] cipherText = EncryptMessage(data, out iv);
            return ListUtils.MergeBytes(iv, cipherText);
        }

        /// <summary>
        /// The records of an event session file (.slg) as the agent's EventSession writes them: a
        /// version, then [type][length][data] records. The key record holds the session's AES key,
        /// wrapped with the events public key (byte order reversed), and its IV; the header (type 3)
        /// and each event (type 1) are UTF-16 XML encrypted with that key. Gives "header: ..." and
        /// "event: ..." lines.
        /// </summary>
        public IList<string> ReadEventSession(byte[] content)
        {
            List<string> records = new List<string> { "version: " + BitConverter.ToInt32(content, 0) };
            SymmetricAlgorithm sessionKey = null;
            int position = 4;
            while (position + 5 <= content.Length)
            {
                byte type = content[position];
                int length = BitConverter.ToInt32(content, position + 1);
                byte[] data = new byte[length];
                Buffer.BlockCopy(content, position + 5, data, 0, length);
                position += 5 + length;
                if (type == 0)
                {
                    using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                    {
                        rsa.FromXmlString(eventsKey_);
                        int wrappedLength = rsa.KeySize / 8;
                        byte[] wrapped = new byte[wrappedLength];
                        Buffer.BlockCopy(data, 0, wrapped, 0, wrappedLength);
                        byte[] key = rsa.Decrypt(wrapped, false);
                        Array.Reverse(key);
                        byte[] iv = new byte[data.Length - wrappedLength];
                        Buffer.BlockCopy(data, wrappedLength, iv, 0, iv.Length);
                        sessionKey = AesCryptoServiceFactory.GetAesImplementation();
                        sessionKey.Padding = PaddingMode.Zeros;
                        sessionKey.Key = key;
                        sessionKey.IV = iv;
                    }
                }
                else if (type == 1 || type == 3)
                {
                    string text = Encoding.Unicode.GetString(BasicCryptoUtils.DecryptMessage(data, sessionKey)).TrimEnd('\0');
                    records.Add((type == 1 ? "event: " : "header: ") + text);
                }
            }
            if (sessionKey != null)
            {
                sessionKey.Dispose();
            }
            return records;
        }

        public void Dispose()
        {
        }
    }
}
