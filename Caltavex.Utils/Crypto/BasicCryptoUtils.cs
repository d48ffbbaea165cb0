using System;
using System.Security.Cryptography;
using System.Text;

namespace Caltavex.Utils.Crypto
{
    /// <summary>Hashes and key helpers over the framework's algorithms.</summary>
    public static class BasicCryptoUtils
    {
        /// <summary>The SHA-256 hash of the data.</summary>
        public static byte[] ComputeHash(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            using (HashAlgorithm sha = SHA256CryptoServiceFactory.GetSHA256Implementation())
            {
                return sha.ComputeHash(data);
            }
        }

        /// <summary>The SHA-256 hash of the text's UTF-8 bytes, in base 64.</summary>
        public static string ComputeHash64(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            return Convert.ToBase64String(ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>One SHA-256 hash over the hashes given, taken in order.</summary>
        public static byte[] ComputeCombinedHash(byte[][] hashes)
        {
            if (hashes == null)
            {
                throw new ArgumentNullException("hashes");
            }
            using (HashAlgorithm sha = SHA256CryptoServiceFactory.GetSHA256Implementation())
            {
                foreach (byte[] hash in hashes)
                {
                    sha.TransformBlock(hash, 0, hash.Length, null, 0);
                }
                sha.TransformFinalBlock(new byte[0], 0, 0);
                return sha.Hash;
            }
        }

        /// <summary>The MD5 hash of the text's UTF-8 bytes, as lower-case hex.</summary>
        public static string ComputeMD5Hash(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder hex = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }

        /// <summary>The public part (RSA key XML without the private parameters) of an RSA key given as XML.</summary>
        /// <summary>Whether the signature is the key's RSA signature of the data's SHA-1 hash.</summary>
        public static bool IsValidSHA1Signature(RSACryptoServiceProvider rsa, byte[] data, byte[] signature)
        {
            if (data == null || signature == null)
            {
                return false;
            }
            using (SHA1 sha1 = SHA1.Create())
            {
                return rsa.VerifyData(data, sha1, signature);
            }
        }

        /// <summary>Encrypts the message with the algorithm's key and IV.</summary>
        public static byte[] EncryptMessage(byte[] message, SymmetricAlgorithm algorithm)
        {
            using (ICryptoTransform encryptor = algorithm.CreateEncryptor())
            {
                return encryptor.TransformFinalBlock(message, 0, message.Length);
            }
        }

        /// <summary>Decrypts what EncryptMessage made with the same key and IV.</summary>
        public static byte[] DecryptMessage(byte[] encryptedMessage, SymmetricAlgorithm algorithm)
        {
            using (ICryptoTransform decryptor = algorithm.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(encryptedMessage, 0, encryptedMessage.Length);
            }
        }

        /// <summary>A random password of that many letters and digits, from a cryptographic generator.</summary>
        public static string GenerateRandomPassword(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            byte[] random = new byte[length];
            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(random);
            }
            StringBuilder password = new StringBuilder(length);
            foreach (byte b in random)
            {
                password.Append(chars[b % chars.Length]);
            }
            return password.ToString();
        }

        public static string GetPublicRsaKey(string rsaKeyXml)
        {
            if (string.IsNullOrEmpty(rsaKeyXml))
            {
                throw new ArgumentNullException("rsaKeyXml");
            }
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.PersistKeyInCsp = false;
                rsa.FromXmlString(rsaKeyXml);
                return rsa.ToXmlString(false);
            }
        }
    }
}
