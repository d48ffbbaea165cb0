/*
 * Keeps symmetric and RSA keys as strings in a table keyed by key index. The table is written to a
 * binary file beside the application after every SetKey or GenerateKey, and the constructor
 * reloads it when that file exists. Callers turn a stored key into an integer handle with OpenKey,
 * or get a handle for a fresh key from GenerateTempKey, then pass that handle to the encrypt,
 * decrypt, IV, signing and file methods. Those methods look up the algorithm object and key type
 * in a shared handle table guarded by a lock, and CloseKeyHandle removes and disposes the entry.
 * The key type stored with a handle decides which operations accept it.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Reflection;
using System.Runtime.Serialization;

using static ClientConstants;
using Caltavex.Utils.Crypto;
using Caltavex.Common.Agent;

using BinaryFormatter = System.Runtime.Serialization.Formatters.Binary.BinaryFormatter;

namespace Caltavex
{
    public class UnsecureSecurityLayer : ISecurityLayer
    {
        #region Nested classes

        /// <summary>
        /// Serialized record of one stored key: its text (Base64 key bytes for a symmetric key, RSA
        /// key XML when OpenKey opens it as asymmetric) and its key type.
        /// </summary>
        [Serializable]
        private class KeyInfo
        {
            #region Constructors

            public KeyInfo(string keyValue, SSLKeyTypes keyType)
            {
                Value = keyValue;
                Type = keyType;
            }

            #endregion // Constructors

            #region Properties

            public string Value { get; private set; }
            public SSLKeyTypes Type { get; private set; }

            #endregion // Properties
        }

        /// <summary>
        /// Entry in the handle table: a live SymmetricAlgorithm or RSACryptoServiceProvider, and
        /// the key type that the public methods switch on before casting it.
        /// </summary>
        private class HandleInfo
        {
            #region Constructors

            public HandleInfo(object encryptionAlgorithm, SSLKeyTypes keyType)
            {
                EncryptionAlgorithm = encryptionAlgorithm;
                Type = keyType;
            }

            #endregion // Constructors

            #region Properties

            public object EncryptionAlgorithm { get; private set; }
            public SSLKeyTypes Type { get; private set; }

            #endregion // Properties
        }

        /// <summary>
        /// Resolves each type named in the keys file and rejects any outside a fixed list, so
        /// deserializing in the constructor can build only the key table and its parts.
        /// </summary>
        private sealed class KeysFileBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError false an unresolvable name yields null, which is rejected the
                // same way as a type that is not allowed.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (null == type || false == IsAllowed_(type))
                {
                    throw new SerializationException("Unexpected type \"" + typeName + "\" in keys file.");
                }

                return type;
            }

            /// <summary>
            /// Allows the dictionary, the KeyValuePair entries and their array used when a
            /// Dictionary is serialized, KeyInfo, the two enums and string, plus key comparers from
            /// the core library.
            /// </summary>
            private static bool IsAllowed_(Type type)
            {
                if (type == typeof(Dictionary<EncryptionKeyIndexes, KeyInfo>) ||
                    type == typeof(KeyValuePair<EncryptionKeyIndexes, KeyInfo>) ||
                    type == typeof(KeyValuePair<EncryptionKeyIndexes, KeyInfo>[]) ||
                    type == typeof(KeyInfo) ||
                    type == typeof(EncryptionKeyIndexes) ||
                    type == typeof(SSLKeyTypes) ||
                    type == typeof(string))
                {
                    return true;
                }

                // the dictionary's comparer for the key type
                return typeof(IEqualityComparer<EncryptionKeyIndexes>).IsAssignableFrom(type) &&
                    type.Assembly == typeof(object).Assembly;
            }
        }

        #endregion // Nested classes

        #region Constructors

        /// <summary>
        /// Without a keys file the table stays empty; otherwise it is replaced by the file's
        /// contents, and a rejected type or a corrupt file throws out of the constructor.
        /// </summary>
        public UnsecureSecurityLayer()
        {
            // code to unserialize the key from a file
            if (false == File.Exists(KEYS_FILE))
            {
                return;
            }

            using (Stream keysFileStream = File.Open(KEYS_FILE, FileMode.Open))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new KeysFileBinder();
                // The file's root object must be exactly this dictionary type, or the cast throws.
                keys_ = (Dictionary<EncryptionKeyIndexes, KeyInfo>)formatter.Deserialize(keysFileStream);
            }
        }

        #endregion // Constructors

        #region Public methods

        public void Init(string storagePath, string storageName)
        {
        }

        /// <summary>
        /// Overwrites any key already at this index, then rewrites the whole file; if the write
        /// throws, the new key is still in memory.
        /// </summary>
        public void SetKey(string keyValue, SSLKeyTypes keyType, EncryptionKeyIndexes index)
        {
            keys_[index] = new KeyInfo(keyValue, keyType);

            StoreKeys_();
        }

        public void PreserveKey(SSLKeyTypes keyType, EncryptionKeyIndexes index, string item)
        {
        }

        /// <summary>
        /// Only SSL_KEY_TYPE_SYMMETRIC is handled: the policy provider creates random key bytes,
        /// which are stored as Base64. Any other type throws before the table or the file changes,
        /// so true is the only value returned.
        /// </summary>
        public bool GenerateKey(SSLKeyTypes keyType, EncryptionKeyIndexes keyIndex)
        {
            string value;
            switch (keyType)
            {
                case SSLKeyTypes.SSL_KEY_TYPE_SYMMETRIC:
                    SymmetricAlgorithm symmetricAlgorithm = CryptoUtils.GetPolicySymmetricAlgorithmProvider();
                    using (symmetricAlgorithm)
                    {
                        symmetricAlgorithm.GenerateKey();
                        value = Convert.ToBase64String(symmetricAlgorithm.Key);
                    }
                    break;
                default:
                    throw new SecurityLayerException("The method or operation is not implemented.", null,
                        SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
            }

            keys_[keyIndex] = new KeyInfo(value, keyType);

            StoreKeys_();

            return true;
        }

        /// <summary>
        /// The requested algorithm picks the object that is built, but the handle records the
        /// stored key type. A key stored as SSL_KEY_TYPE_PRIVATE and opened as asymmetric therefore
        /// gives an RSA handle that HashAndSign accepts. An unknown index throws
        /// ERROR_CODE_SSL_KEY_NOT_FOUND.
        /// </summary>
        public int OpenKey(EncryptionKeyIndexes keyIndex, SSLEncryptionAlgorithms encryptionAlgorithm)
        {
            KeyInfo keyInfo = null;
            if (false == keys_.TryGetValue(keyIndex, out keyInfo))
            {
                throw new SecurityLayerException("No key stored for index \"" + keyIndex + "\".", null,
                    SSLErrorCodes.ERROR_CODE_SSL_KEY_NOT_FOUND);
            }

            switch (encryptionAlgorithm)
            {
                case ClientConstants.SSLEncryptionAlgorithms.SSL_ENCRYPTION_SYMMETRIC:
                    SymmetricAlgorithm symmetricAlgorithm = CryptoUtils.GetPolicySymmetricAlgorithmProvider();
                    symmetricAlgorithm.Key = Convert.FromBase64String(keyInfo.Value);
                    // The handle starts with an IV of TRIPLEDES_IV_SIZE (8) zero bytes until
                    // GenerateIV or SetIV replaces it.
                    symmetricAlgorithm.IV = new byte[TRIPLEDES_IV_SIZE]; // zero IV
                    return CreateNewHandle_(symmetricAlgorithm, keyInfo.Type);
                case ClientConstants.SSLEncryptionAlgorithms.SSL_ENCRYPTION_ASYMMETRIC:
                    RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                    // Parses RSA key XML; only a key whose XML includes the private parameters can
                    // later sign.
                    rsa.FromXmlString(keyInfo.Value);
                    return CreateNewHandle_(rsa, keyInfo.Type);
                default:
                    throw new SecurityLayerException("The method or operation is not implemented.", null,
                        SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
            }
        }

        /// <summary>
        /// An unknown handle is ignored. The entry is removed before the algorithm is disposed, and
        /// its number becomes free for CreateNewHandle_ to reuse.
        /// </summary>
        public void CloseKeyHandle(int keyHandle)
        {
            lock (handles_)
            {
                HandleInfo info = null;
                if (true == handles_.TryGetValue(keyHandle, out info))
                {
                    handles_.Remove(keyHandle);

                    // Every handle holds a SymmetricAlgorithm or an RSACryptoServiceProvider, and
                    // both are IDisposable, so this cast holds.
                    IDisposable disposable = (IDisposable)info.EncryptionAlgorithm;
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Accepts AES and symmetric handles and encrypts with the key and IV the handle's
        /// algorithm holds at the time of the call.
        /// </summary>
        public byte[] Encrypt(int keyHandle, byte[] data)
        {
            HandleInfo handleInfo = GetHandle_(keyHandle);

            switch (handleInfo.Type)
            {
                case SSLKeyTypes.SSL_KEY_TYPE_AES:
                case SSLKeyTypes.SSL_KEY_TYPE_SYMMETRIC:
                    SymmetricAlgorithm symmetricAlgorithm =
                        (SymmetricAlgorithm)handleInfo.EncryptionAlgorithm;
                    return BasicCryptoUtils.EncryptMessage(data, symmetricAlgorithm);
                default:
                    throw new SecurityLayerException("Encryption algorithm is not supported.",
                        null, SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
            }
        }

        /// <summary>
        /// Only SSL_KEY_TYPE_SYMMETRIC handles are accepted, so an AES handle from GenerateTempKey
        /// throws here.
        /// </summary>
        public byte[] Decrypt(int keyHandle, byte[] encryptedBuffer)
        {
            HandleInfo handleInfo = GetHandle_(keyHandle);

            switch (handleInfo.Type)
            {
                case SSLKeyTypes.SSL_KEY_TYPE_SYMMETRIC:
                    SymmetricAlgorithm symmetricAlgorithm =
                        (SymmetricAlgorithm)handleInfo.EncryptionAlgorithm;
                    return BasicCryptoUtils.DecryptMessage(encryptedBuffer, symmetricAlgorithm);
                default:
                    throw new SecurityLayerException("The method or operation is not implemented.", null,
                        SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
            }
        }

        /// <summary>
        /// Replaces the handle's IV with a random one. The algorithm object lives in the handle
        /// table, so later Encrypt and GetIV calls on this handle use the new IV.
        /// </summary>
        public void GenerateIV(int keyHandle)
        {
            HandleInfo handleInfo = GetHandle_(keyHandle);

            switch (handleInfo.Type)
            {
                case SSLKeyTypes.SSL_KEY_TYPE_AES:
                case SSLKeyTypes.SSL_KEY_TYPE_SYMMETRIC:
                    SymmetricAlgorithm symmetricAlgorithm =
                        (SymmetricAlgorithm)handleInfo.EncryptionAlgorithm;
                    symmetricAlgorithm.GenerateIV();
                    break;
                default:
                    throw new SecurityLayerException("Encryption algorithm is not supported.",
                        null, SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
            }
        }

        /// <summary>
        /// The IV setter rejects a length that does not match the algorithm's block size. Its
        /// exception is wrapped with the invalid-handle error code.
        /// </summary>
        public void SetIV(int keyHandle, byte[] IV)
        {
            HandleInfo handleInfo = GetHandle_(keyHandle);

            switch (handleInfo.Type)
            {
                case SSLKeyTypes.SSL_KEY_TYPE_SYMMETRIC:
                    SymmetricAlgorithm symmetricAlgorithm =
                        (SymmetricAlgorithm)handleInfo.EncryptionAlgorithm;

                    try
                    {
                        symmetricAlgorithm.IV = IV;
                    }
                    catch (Exception ex)
                    {
                        throw new SecurityLayerException("Wrong IV size.", ex,
                            SSLErrorCodes.ERROR_CODE_SSL_INVALID_HANDLE);
                    }
                    break;
                default:
                    throw new SecurityLayerException("The method or operation is not implemented.", null,
                        SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
            }
        }

        /// <summary>
        /// Returns the IV the handle's algorithm holds, as last set by OpenKey, GenerateTempKey,
        /// GenerateIV or SetIV.
        /// </summary>
        public byte[] GetIV(int keyHandle, int IVSize)
        {
            HandleInfo handleInfo = GetHandle_(keyHandle);

            switch (handleInfo.Type)
            {
                case SSLKeyTypes.SSL_KEY_TYPE_AES:
                case SSLKeyTypes.SSL_KEY_TYPE_SYMMETRIC:
                    SymmetricAlgorithm symmetricAlgorithm =
                        (SymmetricAlgorithm)handleInfo.EncryptionAlgorithm;
                    return symmetricAlgorithm.IV;
                default:
                    throw new SecurityLayerException("Encryption algorithm is not supported.",
                        null, SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
            }
        }

        /// <summary>
        /// Accepts only a private-key handle and SHA-1. SignData hashes the buffer and signs the
        /// hash with the RSA key.
        /// </summary>
        public byte[] HashAndSign(int keyHandle, byte[] dataBuffer, SSLHashTypes hashType)
        {
            HandleInfo handleInfo = GetHandle_(keyHandle);
            if (SSLKeyTypes.SSL_KEY_TYPE_PRIVATE != handleInfo.Type)
            {
                throw new SecurityLayerException("Encryption algorithm is not supported.",
                    null, SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
            }
            if (SSLHashTypes.SSL_HASH_TYPE_SHA1 != hashType)
            {
                throw new SecurityLayerException("Hashing algorithm is not supported.",
                    null, SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
            }

            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)handleInfo.EncryptionAlgorithm;
            // The hash object is needed only for this call and is disposed afterwards.
            using (HashAlgorithm hashAlgorithm = SHA1.Create())
            {
                return rsa.SignData(dataBuffer, hashAlgorithm);
            }
        }

        public SSLErrorCodes VerifySignature(int keyHandle, byte[] dataBuffer, SSLHashTypes hashType, byte[] signature)
        {
            throw new SecurityLayerException("The method or operation is not implemented.", null,
                SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
        }

        /// <summary>
        /// Creates a new symmetric key and registers it under a new handle, written to
        /// tempKeyhandle, with an all-zero IV. The raw key is returned encrypted under the given
        /// public RSA key, so only the private-key holder can recover it. The caller owns the new
        /// handle and closes it with CloseKeyHandle.
        /// </summary>
        public byte[] GenerateTempKey(SSLEncryptionAlgorithms encryptionAlgorithm, int publicKeyHandle,
            ref int tempKeyhandle)
        {
            HandleInfo handleInfo = GetHandle_(publicKeyHandle);
            if (SSLKeyTypes.SSL_KEY_TYPE_PUBLIC != handleInfo.Type)
            {
                throw new SecurityLayerException("Key handle supplied is not a public key.", null,
                    SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
            }

            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)handleInfo.EncryptionAlgorithm;

            SymmetricAlgorithm symmetricAlgorithm = GetSymmetricAlgorithm_(encryptionAlgorithm);
            symmetricAlgorithm.GenerateKey();
            symmetricAlgorithm.IV = new byte[GetSymmetricAlgorithmIVSize_(encryptionAlgorithm)];
            tempKeyhandle = CreateNewHandle_(symmetricAlgorithm,
                SSLEncryptionAlgorithmToSSLKeyTypes_(encryptionAlgorithm));
            byte[] tempKey = symmetricAlgorithm.Key;

            if (encryptionAlgorithm == SSLEncryptionAlgorithms.SSL_ENCRYPTION_AES)
            {
                // AESCryptServiceProvider passes the tempKey in reversed order
                Array.Reverse(tempKey);
            }
            // Passing false selects PKCS#1 v1.5 padding instead of OAEP.
            return rsa.Encrypt(tempKey, false);
        }

        /// <summary>
        /// Throws unless in dev mode. File.Copy is called without overwrite, so an existing outFile
        /// makes it throw.
        /// </summary>
        public SSLErrorCodes EncryptFileToFile(int keyHandle, string inFile, string outFile)
        {
            if (false == AgentEnvironmentUtils.DevMode)
            {
                throw new SecurityLayerException("The method or operation is not implemented.", null,
                    SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
            }

            // for test purposes, just copy the file
            File.Copy(inFile, outFile);

            return SSLErrorCodes.ERROR_CODE_SSL_SUCCESS;
        }

        /// <summary>
        /// Writes a header, then the encrypted content. The header holds the ASCII watermark, one
        /// version byte, one GUID-length byte, the GUID, the algorithm as a 4-byte int, and a
        /// 4-byte length with the RSA-encrypted temp key. After these come a 4-byte length with the
        /// IV, then the plaintext length as an 8-byte long. With 3DES and a 1024-bit RSA key, the
        /// part after the GUID is 4 + 4 + 128 + 4 + 8 + 8 = 156 bytes.
        /// </summary>
        public SSLErrorCodes EncryptFileWithEmbeddedKeys(byte[] guid, byte guidLength, int encryptionAlgorithm,
            int keyHandle, string inFile, string outFile)
        {
            int tempKeyhandle = 0;
            byte[] tempKey = GenerateTempKey((SSLEncryptionAlgorithms)encryptionAlgorithm, keyHandle,
                ref tempKeyhandle);
            // Must run before GetIV, so the IV written to the header is the random one used for
            // encryption, not the zero IV GenerateTempKey set.
            GenerateIV(tempKeyhandle);
            byte[] IV = GetIV(tempKeyhandle, GetSymmetricAlgorithmIVSize_((SSLEncryptionAlgorithms)encryptionAlgorithm));

            using (FileStream inFileStream = new FileStream(inFile, FileMode.Open, FileAccess.Read))
            {
                // CreateNew throws if outFile already exists, so an existing file is never
                // overwritten.
                using (FileStream outFileStream = new FileStream(outFile, FileMode.CreateNew, FileAccess.Write))
                {
                    // write watermark
                    byte[] watermarkAscii = Encoding.ASCII.GetBytes(EncryptedFileShadowHeader.FILE_SHADOW_SECURITY_LAYER_WATERMARK);
                    outFileStream.Write(watermarkAscii, 0, watermarkAscii.Length);

                    // write version
                    byte versionAsByte =
                        Convert.ToByte(EncryptedFileShadowHeader.FILE_SHADOW_SECURITY_LAYER_VERSION);
                    outFileStream.WriteByte(versionAsByte);

                    // write GUID length
                    byte guidLengthAsByte = Convert.ToByte(guid.Length);
                    // The length byte comes from guid.Length, so a GUID longer than 255 bytes
                    // makes Convert.ToByte throw after the watermark and version are already
                    // written.
                    outFileStream.WriteByte(guidLengthAsByte);

                    // write GUID
                    outFileStream.Write(guid, 0, guid.Length);

                    // write encryption algorithm
                    byte[] encryptionAlgorithmAsByte = BitConverter.GetBytes(encryptionAlgorithm);
                    // BitConverter gives 4 bytes for an int, in the machine's byte order.
                    outFileStream.Write(encryptionAlgorithmAsByte, 0, encryptionAlgorithmAsByte.Length);

                    // write temp key length followed by temp key
                    byte[] tempKeyLengthAsByte = BitConverter.GetBytes(tempKey.Length);
                    outFileStream.Write(tempKeyLengthAsByte, 0, tempKeyLengthAsByte.Length);
                    // The encrypted key is as long as the RSA modulus, for example 128 bytes for a
                    // 1024-bit key.
                    outFileStream.Write(tempKey, 0, tempKey.Length);

                    // write IV length followed by IV
                    byte[] IVLengthAsByte = BitConverter.GetBytes(IV.Length);
                    outFileStream.Write(IVLengthAsByte, 0, IVLengthAsByte.Length);
                    outFileStream.Write(IV, 0, IV.Length);

                    // write file's length
                    byte[] fileLengthAsByte = BitConverter.GetBytes(inFileStream.Length);
                    // Records the plaintext length, which padded ciphertext does not keep, as 8
                    // bytes because Stream.Length is a long.
                    outFileStream.Write(fileLengthAsByte, 0, fileLengthAsByte.Length);

                    byte[] block = new byte[4096];
                    int bytesCount;
                    // Each read of up to 4096 bytes is encrypted on its own with the same key and
                    // IV. A 10000-byte file is encrypted as chunks of 4096, 4096 and 1808
                    // plaintext bytes.
                    while ((bytesCount = inFileStream.Read(block, 0, 4096)) != 0)
                    {
                        // Trimming to bytesCount keeps stale bytes from an earlier, fuller read
                        // out of a short final chunk.
                        byte[] copyOfBlock = new byte[bytesCount];
                        Array.Copy(block, copyOfBlock, bytesCount);
                        byte[] encryptedBlock = Encrypt(tempKeyhandle, copyOfBlock);
                        outFileStream.Write(encryptedBlock, 0, encryptedBlock.Length);
                    }
                }
            }

            return SSLErrorCodes.ERROR_CODE_SSL_SUCCESS;
        }

        /// <summary>
        /// Throws unless in dev mode; as in EncryptFileToFile, an existing outFile makes File.Copy
        /// throw.
        /// </summary>
        public SSLErrorCodes DecryptFileToFile(int keyHandle, string inFile, string outFile)
        {
            if (false == AgentEnvironmentUtils.DevMode)
            {
                throw new SecurityLayerException("The method or operation is not implemented.", null,
                    SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
            }

            // for test purposes, just copy the file
            File.Copy(inFile, outFile);

            return SSLErrorCodes.ERROR_CODE_SSL_SUCCESS;
        }

        public byte[] GetObjectIdFromFile(string encryptedFilePath)
        {
            throw new SecurityLayerException("The method or operation is not implemented.", null,
                SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
        }

        #endregion // Public methods

        #region Private methods

        /// <summary>
        /// Builds a fresh provider for a temp key. Here symmetric always means TripleDES, while
        /// OpenKey uses the policy provider.
        /// </summary>
        private static SymmetricAlgorithm GetSymmetricAlgorithm_(SSLEncryptionAlgorithms encryptionAlgorithm)
        {
            switch (encryptionAlgorithm)
            {
                case SSLEncryptionAlgorithms.SSL_ENCRYPTION_SYMMETRIC:
                    return new TripleDESCryptoServiceProvider();
                case SSLEncryptionAlgorithms.SSL_ENCRYPTION_AES:
                    SymmetricAlgorithm symmetricAlgorithm = AesCryptoServiceFactory.GetAesImplementation();
                    // With zero padding the last block is filled with zero bytes, so trailing
                    // zeros in the plaintext look the same as padding; the file header's length
                    // field marks where the content ends.
                    symmetricAlgorithm.Padding = PaddingMode.Zeros;
                    return symmetricAlgorithm;
                default:
                    throw new SecurityLayerException("Encryption algorithm is not supported.", null,
                        SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
            }
        }

        /// <summary>
        /// The key type set here on a temp handle decides which of Encrypt, Decrypt, GenerateIV,
        /// SetIV and GetIV will accept it.
        /// </summary>
        private static SSLKeyTypes SSLEncryptionAlgorithmToSSLKeyTypes_(SSLEncryptionAlgorithms encryptionAlgorithm)
        {
            switch (encryptionAlgorithm)
            {
                case SSLEncryptionAlgorithms.SSL_ENCRYPTION_AES:
                    return SSLKeyTypes.SSL_KEY_TYPE_AES;
                case SSLEncryptionAlgorithms.SSL_ENCRYPTION_SYMMETRIC:
                    return SSLKeyTypes.SSL_KEY_TYPE_SYMMETRIC;
                default:
                    throw new SecurityLayerException("Encryption algorithm is not supported.", null,
                        SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
            }
        }

        /// <summary>
        /// IV length equals the cipher's block size: 8 bytes for 3DES's 64-bit block and 16 for
        /// AES's 128-bit block.
        /// </summary>
        private static int GetSymmetricAlgorithmIVSize_(SSLEncryptionAlgorithms encryptionAlgorithm)
        {
            switch (encryptionAlgorithm)
            {
                case SSLEncryptionAlgorithms.SSL_ENCRYPTION_SYMMETRIC:
                    return TRIPLEDES_IV_SIZE;
                case SSLEncryptionAlgorithms.SSL_ENCRYPTION_AES:
                    return AES256_IV_SIZE;
                default:
                    throw new SecurityLayerException("Encryption algorithm is not supported.", null,
                        SSLErrorCodes.ERROR_CODE_SSL_GENERAL_FAILURE);
            }
        }

        /// <summary>
        /// FileMode.Create truncates any existing file, so each call replaces the whole stored
        /// table with the current one.
        /// </summary>
        private void StoreKeys_()
        {
            using (Stream outputStream = File.Open(KEYS_FILE, FileMode.Create))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(outputStream, keys_);
            }
        }

        /// <summary>
        /// The lock covers only the lookup; the returned algorithm object is then used outside it.
        /// </summary>
        private HandleInfo GetHandle_(int handle)
        {
            lock (handles_)
            {
                HandleInfo handleInfo = null;
                if (false == handles_.TryGetValue(handle, out handleInfo))
                {
                    throw new SecurityLayerException("The handle doesn't exist.", null,
                        SSLErrorCodes.ERROR_CODE_SSL_INVALID_HANDLE);
                }

                return handleInfo;
            }
        }

        /// <summary>
        /// Probes upward from lastHandle_ for a free number, wrapping from Int32.MaxValue to 0, and
        /// leaves lastHandle_ on the number it used. With handles 0 and 1 open and lastHandle_ at
        /// 1, the probe moves to 2 and returns it; the next call starts at 2, finds it taken and
        /// goes on to 3.
        /// </summary>
        private int CreateNewHandle_(object encryptionAlgorithm, SSLKeyTypes keyType)
        {
            HandleInfo newHandle = new HandleInfo(encryptionAlgorithm, keyType);
            lock (handles_)
            {
                while (true == handles_.ContainsKey(lastHandle_))
                {
                    if (Int32.MaxValue == lastHandle_)
                    {
                        lastHandle_ = 0;
                    }
                    else
                    {
                        ++lastHandle_;
                    }
                }
                handles_.Add(lastHandle_, newHandle);

                return lastHandle_;
            }
        }

        #endregion // Private methods

        #region Fields

        /// <summary>
        /// Sizes in bytes, used both for zero IVs and for the IV lengths in the file header.
        /// </summary>
        private const int TRIPLEDES_IV_SIZE = 8;
        private const int AES256_IV_SIZE = 16;

        /// <summary>
        /// Instance field initializers run before the constructor body, so the constructor can
        /// already read this path.
        /// </summary>
        public readonly string KEYS_FILE = Path.Combine(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "UslFile.dat");

        /// <summary>
        /// Next handle number to try; it is read and changed only under the handles_ lock.
        /// </summary>
        private int lastHandle_ = 0;

        private Dictionary<EncryptionKeyIndexes, KeyInfo> keys_ = new Dictionary<EncryptionKeyIndexes, KeyInfo>();
        /// <summary>
        /// Also serves as the lock object for every access to the handle table.
        /// </summary>
        private Dictionary<Int32, HandleInfo> handles_ = new Dictionary<int, HandleInfo>();

        #endregion // Fields
    }
}
