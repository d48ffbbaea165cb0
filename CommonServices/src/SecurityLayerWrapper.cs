using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using Caltavex.Utils.Crypto;
using static ClientConstants;

namespace Caltavex
{
    /// <summary>
    /// The secure storage of the agent on Windows: the keys are kept in the file
    /// &lt;storagePath&gt;\&lt;storageName&gt;.dat, protected for this machine by the Windows data
    /// protection API, and used through handles. Symmetric keys are Triple DES (or AES for
    /// temporary keys), the others RSA. Mono, which has no machine data protection, uses
    /// UnsecureSecurityLayer instead (see SecurityLayerFactory).
    /// </summary>
    public class SecurityLayerWrapper : ISecurityLayer
    {
        private static readonly byte[] ENTROPY = Encoding.UTF8.GetBytes("SecurityLayer");

        private readonly Dictionary<EncryptionKeyIndexes, KeyValuePair<string, SSLKeyTypes>> keys_ =
            new Dictionary<EncryptionKeyIndexes, KeyValuePair<string, SSLKeyTypes>>();
        private readonly Dictionary<int, KeyValuePair<object, SSLKeyTypes>> handles_ = new Dictionary<int, KeyValuePair<object, SSLKeyTypes>>();
        private int lastHandle_;
        private string storageFile_;

        public void Init(string storagePath, string storageName)
        {
            Directory.CreateDirectory(storagePath);
            storageFile_ = Path.Combine(storagePath, storageName + ".dat");
            if (!File.Exists(storageFile_))
            {
                return;
            }
            byte[] plain = ProtectedData.Unprotect(File.ReadAllBytes(storageFile_), ENTROPY, DataProtectionScope.LocalMachine);
            Dictionary<int, KeyValuePair<string, int>> stored;
            using (MemoryStream stream = new MemoryStream(plain))
            {
                stored = (Dictionary<int, KeyValuePair<string, int>>)new BinaryFormatter().Deserialize(stream);
            }
            lock (keys_)
            {
                foreach (KeyValuePair<int, KeyValuePair<string, int>> key in stored)
                {
                    keys_[(EncryptionKeyIndexes)key.Key] = new KeyValuePair<string, SSLKeyTypes>(key.Value.Key, (SSLKeyTypes)key.Value.Value);
                }
            }
        }

        public byte[] GetObjectIdFromFile(string encryptedFilePath)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(encryptedFilePath)))
            {
                reader.ReadBytes(EncryptedFileShadowHeader.FILE_SHADOW_SECURITY_LAYER_WATERMARK.Length + 1);
                return reader.ReadBytes(reader.ReadByte());
            }
        }

        public void SetKey(string keyValue, SSLKeyTypes keyType, EncryptionKeyIndexes index)
        {
            lock (keys_)
            {
                keys_[index] = new KeyValuePair<string, SSLKeyTypes>(keyValue, keyType);
                Store_();
            }
        }

        /// <summary>The keys stay in this storage, which the other agent components read too.</summary>
        public void PreserveKey(SSLKeyTypes keyType, EncryptionKeyIndexes index, string item)
        {
        }

        public bool GenerateKey(SSLKeyTypes keyType, EncryptionKeyIndexes keyIndex)
        {
            string value;
            if (keyType == SSLKeyTypes.SSL_KEY_TYPE_SYMMETRIC)
            {
                using (SymmetricAlgorithm algorithm = CryptoUtils.GetPolicySymmetricAlgorithmProvider())
                {
                    algorithm.GenerateKey();
                    value = Convert.ToBase64String(algorithm.Key);
                }
            }
            else if (keyType == SSLKeyTypes.SSL_KEY_TYPE_PRIVATE)
            {
                using (RSACryptoServiceProvider rsa = CryptoUtils.GetPolicyRsaCryptoProvider())
                {
                    value = rsa.ToXmlString(true);
                }
            }
            else
            {
                throw Failure_("Keys of type " + keyType + " are not generated");
            }
            SetKey(value, keyType, keyIndex);
            return true;
        }

        public int OpenKey(EncryptionKeyIndexes keyIndex, SSLEncryptionAlgorithms encryptionAlgorithm)
        {
            KeyValuePair<string, SSLKeyTypes> key;
            lock (keys_)
            {
                if (!keys_.TryGetValue(keyIndex, out key))
                {
                    throw new SecurityLayerException("No key stored for index \"" + keyIndex + "\".", null, SSLErrorCodes.ERROR_CODE_SSL_KEY_NOT_FOUND);
                }
            }
            if (encryptionAlgorithm == SSLEncryptionAlgorithms.SSL_ENCRYPTION_ASYMMETRIC)
            {
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(key.Key);
                return NewHandle_(rsa, key.Value);
            }
            SymmetricAlgorithm algorithm = Symmetric_(encryptionAlgorithm);
            algorithm.Key = Convert.FromBase64String(key.Key);
            algorithm.IV = new byte[algorithm.BlockSize / 8];
            return NewHandle_(algorithm, key.Value);
        }

        public void CloseKeyHandle(int keyHandle)
        {
            lock (handles_)
            {
                KeyValuePair<object, SSLKeyTypes> handle;
                if (handles_.TryGetValue(keyHandle, out handle))
                {
                    handles_.Remove(keyHandle);
                    ((IDisposable)handle.Key).Dispose();
                }
            }
        }

        public byte[] Encrypt(int keyHandle, byte[] data)
        {
            return BasicCryptoUtils.EncryptMessage(data, Handle_<SymmetricAlgorithm>(keyHandle));
        }

        public byte[] Decrypt(int keyHandle, byte[] encryptedBuffer)
        {
            return BasicCryptoUtils.DecryptMessage(encryptedBuffer, Handle_<SymmetricAlgorithm>(keyHandle));
        }

        public void GenerateIV(int keyHandle)
        {
            Handle_<SymmetricAlgorithm>(keyHandle).GenerateIV();
        }

        public void SetIV(int keyHandle, byte[] IV)
        {
            try
            {
                Handle_<SymmetricAlgorithm>(keyHandle).IV = IV;
            }
            catch (CryptographicException ex)
            {
                throw new SecurityLayerException("Wrong IV size.", ex, SSLErrorCodes.ERROR_CODE_SSL_INVALID_HANDLE);
            }
        }

        public byte[] GetIV(int keyHandle, int IVSize)
        {
            return Handle_<SymmetricAlgorithm>(keyHandle).IV;
        }

        public byte[] HashAndSign(int keyHandle, byte[] dataBuffer, SSLHashTypes hashType)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return Handle_<RSACryptoServiceProvider>(keyHandle).SignData(dataBuffer, sha1);
            }
        }

        public SSLErrorCodes VerifySignature(int keyHandle, byte[] dataBuffer, SSLHashTypes hashType, byte[] signature)
        {
            return BasicCryptoUtils.IsValidSHA1Signature(Handle_<RSACryptoServiceProvider>(keyHandle), dataBuffer, signature)
                ? SSLErrorCodes.ERROR_CODE_SSL_SUCCESS
                : SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE;
        }

        public byte[] GenerateTempKey(SSLEncryptionAlgorithms encryptionAlgorithm, int publicKeyHandle, ref int tempKeyhandle)
        {
            RSACryptoServiceProvider rsa = Handle_<RSACryptoServiceProvider>(publicKeyHandle);
            SymmetricAlgorithm algorithm = Symmetric_(encryptionAlgorithm);
            algorithm.GenerateKey();
            algorithm.IV = new byte[algorithm.BlockSize / 8];
            tempKeyhandle = NewHandle_(algorithm, encryptionAlgorithm == SSLEncryptionAlgorithms.SSL_ENCRYPTION_AES
                ? SSLKeyTypes.SSL_KEY_TYPE_AES : SSLKeyTypes.SSL_KEY_TYPE_SYMMETRIC);
            return rsa.Encrypt(algorithm.Key, false);
        }

        public SSLErrorCodes EncryptFileToFile(int keyHandle, string inFile, string outFile)
        {
            File.WriteAllBytes(outFile, Encrypt(keyHandle, File.ReadAllBytes(inFile)));
            return SSLErrorCodes.ERROR_CODE_SSL_SUCCESS;
        }

        /// <summary>
        /// Writes the shadow format of EncryptedFileShadowHeader: watermark, version, id length and
        /// id, algorithm, RSA-wrapped temporary key, IV, the plain length, then the cipher text.
        /// </summary>
        public SSLErrorCodes EncryptFileWithEmbeddedKeys(byte[] guid, byte guidLength, int encryptionAlgorithm, int keyHandle, string inFile, string outFile)
        {
            int tempHandle = 0;
            byte[] tempKey = GenerateTempKey((SSLEncryptionAlgorithms)encryptionAlgorithm, keyHandle, ref tempHandle);
            try
            {
                GenerateIV(tempHandle);
                byte[] iv = GetIV(tempHandle, 0);
                byte[] plain = File.ReadAllBytes(inFile);
                using (BinaryWriter writer = new BinaryWriter(new FileStream(outFile, FileMode.CreateNew, FileAccess.Write)))
                {
                    writer.Write(Encoding.ASCII.GetBytes(EncryptedFileShadowHeader.FILE_SHADOW_SECURITY_LAYER_WATERMARK));
                    writer.Write(Convert.ToByte(EncryptedFileShadowHeader.FILE_SHADOW_SECURITY_LAYER_VERSION));
                    writer.Write(guidLength);
                    writer.Write(guid, 0, guidLength);
                    writer.Write(encryptionAlgorithm);
                    writer.Write(tempKey.Length);
                    writer.Write(tempKey);
                    writer.Write(iv.Length);
                    writer.Write(iv);
                    writer.Write((long)plain.Length);
                    writer.Write(Encrypt(tempHandle, plain));
                }
                return SSLErrorCodes.ERROR_CODE_SSL_SUCCESS;
            }
            finally
            {
                CloseKeyHandle(tempHandle);
            }
        }

        public SSLErrorCodes DecryptFileToFile(int keyHandle, string inFile, string outFile)
        {
            File.WriteAllBytes(outFile, Decrypt(keyHandle, File.ReadAllBytes(inFile)));
            return SSLErrorCodes.ERROR_CODE_SSL_SUCCESS;
        }

        private static SymmetricAlgorithm Symmetric_(SSLEncryptionAlgorithms encryptionAlgorithm)
        {
            if (encryptionAlgorithm == SSLEncryptionAlgorithms.SSL_ENCRYPTION_SYMMETRIC)
            {
                return CryptoUtils.GetPolicySymmetricAlgorithmProvider();
            }
            if (encryptionAlgorithm == SSLEncryptionAlgorithms.SSL_ENCRYPTION_AES)
            {
                SymmetricAlgorithm aes = AesCryptoServiceFactory.GetAesImplementation();
                aes.Padding = PaddingMode.Zeros;
                return aes;
            }
            throw Failure_("Encryption algorithm " + encryptionAlgorithm + " is not supported.");
        }

        private T Handle_<T>(int handle) where T : class
        {
            lock (handles_)
            {
                KeyValuePair<object, SSLKeyTypes> info;
                T algorithm = handles_.TryGetValue(handle, out info) ? info.Key as T : null;
                if (algorithm == null)
                {
                    throw new SecurityLayerException("The handle doesn't exist or holds another kind of key.", null, SSLErrorCodes.ERROR_CODE_SSL_INVALID_HANDLE);
                }
                return algorithm;
            }
        }

        private int NewHandle_(object algorithm, SSLKeyTypes type)
        {
            lock (handles_)
            {
                do
                {
                    lastHandle_ = lastHandle_ == int.MaxValue ? 1 : lastHandle_ + 1;
                }
                while (handles_.ContainsKey(lastHandle_));
                handles_.Add(lastHandle_, new KeyValuePair<object, SSLKeyTypes>(algorithm, type));
                return lastHandle_;
            }
        }

        private void Store_()
        {
            if (storageFile_ == null)
            {
                throw Failure_("The secure storage was not initialized");
            }
            Dictionary<int, KeyValuePair<string, int>> stored = new Dictionary<int, KeyValuePair<string, int>>();
            foreach (KeyValuePair<EncryptionKeyIndexes, KeyValuePair<string, SSLKeyTypes>> key in keys_)
            {
                stored[(int)key.Key] = new KeyValuePair<string, int>(key.Value.Key, (int)key.Value.Value);
            }
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, stored);
                File.WriteAllBytes(storageFile_, ProtectedData.Protect(stream.ToArray(), ENTROPY, DataProtectionScope.LocalMachine));
            }
        }

        private static SecurityLayerException Failure_(string message)
        {
            return new SecurityLayerException(message, null, SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
        }
    }
}
