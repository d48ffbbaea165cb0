/*
 * Wraps key storage and cryptography behind integer key handles: OpenKey turns a slot from
 * EncryptionKeyIndexes and an algorithm into a handle, and that handle drives encryption, IV
 * handling, signing and file operations until it is passed to CloseKeyHandle.
 */
using static ClientConstants;

using Caltavex.Common.InspectorEntities;

namespace Caltavex {
    public interface ISecurityLayer {
        void Init(string storagePath, string storageName);
        byte[] GetObjectIdFromFile(string encryptedFilePath);
        void SetKey(string keyValue, SSLKeyTypes keyType, EncryptionKeyIndexes index);
        void PreserveKey(SSLKeyTypes keyType, EncryptionKeyIndexes index, string item);
        bool GenerateKey(SSLKeyTypes keyType, EncryptionKeyIndexes keyIndex);
        int OpenKey(EncryptionKeyIndexes keyIndex, SSLEncryptionAlgorithms encryptionAlgorithm);
        void CloseKeyHandle(int keyHandle);
        byte[] Encrypt(int keyHandle, byte[] data);
        byte[] Decrypt(int keyHandle, byte[] encryptedBuffer);
        void GenerateIV(int keyHandle);
        void SetIV(int keyHandle, byte[] IV);
        byte[] GetIV(int keyHandle, int IVSize);
        byte[] HashAndSign(int keyHandle, byte[] dataBuffer, SSLHashTypes hashType);
        SSLErrorCodes VerifySignature(int keyHandle, byte[] dataBuffer, SSLHashTypes hashType, byte[] signature);
        /// <summary>
        /// Creates a temporary key from the algorithm and a public key handle; the new handle comes
        /// back through the ref argument, and the byte array is returned separately.
        /// </summary>
        byte[] GenerateTempKey(SSLEncryptionAlgorithms encryptionAlgorithm, int publicKeyHandle, ref int tempKeyhandle);
        SSLErrorCodes EncryptFileToFile(int keyHandle, string inFile, string outFile);
        /// <summary>
        /// guidLength is a byte, so the id length passed in must fit within 0 to 255.
        /// </summary>
        SSLErrorCodes EncryptFileWithEmbeddedKeys(byte[] guid, byte guidLength, int encryptionAlgorithm, int keyHandle, string inFile, string outFile);
        SSLErrorCodes DecryptFileToFile(int keyHandle, string inFile, string outFile);
    }
}
