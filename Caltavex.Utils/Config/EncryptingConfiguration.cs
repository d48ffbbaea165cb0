using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Caltavex.Utils.Crypto;

namespace Caltavex.Utils.Config
{
    /// <summary>
    /// A view of another configuration in which the named items are kept encrypted: such an item's
    /// text is stored as base64 of a random 16-byte IV followed by its UTF-16 text under AES-256-CBC,
    /// with the SHA-256 hash of the key as the AES key. Other items pass through unchanged.
    /// </summary>
    public class EncryptingConfiguration : IConfiguration
    {
        private readonly IConfiguration inner_;
        private readonly byte[] aesKey_;
        private readonly HashSet<string> encryptedKeys_;

        /// <param name="encryptedKeys">The names of the encrypted items, separated by '|'.</param>
        public EncryptingConfiguration(IConfiguration inner, byte[] key, string encryptedKeys)
        {
            ArgumentGuard.NotNull(inner, "inner");
            ArgumentGuard.NotNull(key, "key");
            inner_ = inner;
            using (SHA256 sha = SHA256.Create())
            {
                aesKey_ = sha.ComputeHash(key);
            }
            encryptedKeys_ = new HashSet<string>((encryptedKeys ?? string.Empty).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public object this[string key]
        {
            get
            {
                object value = inner_[key];
                return value == null || !encryptedKeys_.Contains(key) ? value : Decrypt_(Convert.ToString(value));
            }
            set
            {
                inner_[key] = value == null || !encryptedKeys_.Contains(key) ? value : Encrypt_(Convert.ToString(value));
            }
        }

        public bool HasItem(string key)
        {
            return inner_.HasItem(key);
        }

        public int ItemCount
        {
            get { return inner_.ItemCount; }
        }

        public ICollection<string> ItemNames
        {
            get { return inner_.ItemNames; }
        }

        public void AcquireModificationLock()
        {
            inner_.AcquireModificationLock();
        }

        public void ReleaseModificationLock()
        {
            inner_.ReleaseModificationLock();
        }

        public event ActionHandler OnConfigurationChange
        {
            add { inner_.OnConfigurationChange += value; }
            remove { inner_.OnConfigurationChange -= value; }
        }

        private string Encrypt_(string text)
        {
            using (Aes aes = AesCryptoServiceFactory.GetAesImplementation())
            {
                aes.Key = aesKey_;
                aes.GenerateIV();
                byte[] cipher = BasicCryptoUtils.EncryptMessage(Encoding.Unicode.GetBytes(text), aes);
                byte[] stored = new byte[aes.IV.Length + cipher.Length];
                Buffer.BlockCopy(aes.IV, 0, stored, 0, aes.IV.Length);
                Buffer.BlockCopy(cipher, 0, stored, aes.IV.Length, cipher.Length);
                return Convert.ToBase64String(stored);
            }
        }

        private string Decrypt_(string text)
        {
            byte[] stored = Convert.FromBase64String(text);
            using (Aes aes = AesCryptoServiceFactory.GetAesImplementation())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Buffer.BlockCopy(stored, 0, iv, 0, iv.Length);
                byte[] cipher = new byte[stored.Length - iv.Length];
                Buffer.BlockCopy(stored, iv.Length, cipher, 0, cipher.Length);
                aes.Key = aesKey_;
                aes.IV = iv;
                return Encoding.Unicode.GetString(BasicCryptoUtils.DecryptMessage(cipher, aes));
            }
        }
    }
}
