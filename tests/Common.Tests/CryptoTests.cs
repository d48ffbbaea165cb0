using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Caltavex.Common.Events;
using Caltavex.Common.InspectorEntities;
using Caltavex.Utils;
using Caltavex.Utils.Crypto;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>The shadow-file header: written and read back, decrypted, and rejected when corrupt.</summary>
    public class CryptoTests
    {
        private static readonly byte[] Payload = Encoding.UTF8.GetBytes("shadowed file content, 37 bytes long!");

        [Theory]
        [InlineData(ClientConstants.SSLCompressionAlgorithms.GzipLibrary, CompressionUtils.CompressionType.Gzip, Event.FileShadowDataFlags.Compressed)]
        [InlineData(ClientConstants.SSLCompressionAlgorithms.None, CompressionUtils.CompressionType.None, (Event.FileShadowDataFlags)0)]
        public void UnencryptedHeaderIsReadBackWithItsIdAndCompression(ClientConstants.SSLCompressionAlgorithms compression,
            CompressionUtils.CompressionType expectedCompression, Event.FileShadowDataFlags expectedFlags)
        {
            byte[] header = CommonCryptoUtils.GetNoEncryptionData("3f2c9a70-shadow", compression);
            byte[] file = Concat(header, Payload);

            EncryptionData data = CommonCryptoUtils.GetEncrptionData(file, file.Length);

            Assert.Equal(EncryptedFileShadowHeader.FILE_SHADOW_SECURITY_LAYER_VERSION, data.Version);
            Assert.Equal("3f2c9a70-shadow", data.Guid);
            Assert.Equal(-1, data.CryptoAlgorithm);
            Assert.Equal(expectedCompression, data.CompressionAlgorithm);
            Assert.Equal(header.Length, data.DataStart);
            Assert.Equal(expectedFlags, CommonCryptoUtils.GetShadowDataFlags(data));
            Assert.Null(CommonCryptoUtils.GetSymmetricAlgorithm(data));
        }

        [Theory]
        [InlineData(ClientConstants.SSLEncryptionAlgorithms.Aes)]
        [InlineData(ClientConstants.SSLEncryptionAlgorithms.TripleDES)]
        public void EncryptedShadowIsDecryptedWithTheUnwrappedKey(ClientConstants.SSLEncryptionAlgorithms algorithm)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
            using (SymmetricAlgorithm writer = algorithm == ClientConstants.SSLEncryptionAlgorithms.Aes
                ? (SymmetricAlgorithm)Aes.Create() : TripleDES.Create())
            {
                // AES blocks are written whole and trimmed to the data size on reading.
                writer.Padding = algorithm == ClientConstants.SSLEncryptionAlgorithms.Aes ? PaddingMode.Zeros : PaddingMode.PKCS7;
                byte[] cipher = writer.CreateEncryptor().TransformFinalBlock(Payload, 0, Payload.Length);
                EncryptionData written = new EncryptionData();
                written.CryptoAlgorithm = (int)algorithm;
                written.Key = (byte[])writer.Key.Clone();
                CommonCryptoUtils.EncryptKey(ref written, rsa);
                byte[] file = Concat(EncryptedHeader_("9d1e", algorithm, written.Key, writer.IV, Payload.Length), cipher);

                EncryptionData data = CommonCryptoUtils.GetEncrptionData(file, file.Length);
                CommonCryptoUtils.DecryptKey(ref data, rsa);
                byte[] plain;
                using (SymmetricAlgorithm reader = CommonCryptoUtils.GetSymmetricAlgorithm(data))
                {
                    plain = reader.CreateDecryptor().TransformFinalBlock(file, (int)data.DataStart, file.Length - (int)data.DataStart);
                }

                Assert.Equal("9d1e", data.Guid);
                Assert.Equal(writer.Key, data.Key);
                Assert.Equal(Payload.Length, data.DataSize);
                Assert.Equal(Payload, Slice(plain, 0, (int)data.DataSize));
                Assert.Equal(Event.FileShadowDataFlags.Compressed | Event.FileShadowDataFlags.Encrypted, CommonCryptoUtils.GetShadowDataFlags(data));
            }
        }

        [Fact]
        public void DataWithoutTheWatermarkIsTakenAsAHeaderlessGzippedShadow()
        {
            byte[] file = Encoding.ASCII.GetBytes("plain legacy shadow bytes");

            EncryptionData data = CommonCryptoUtils.GetEncrptionData(file, file.Length);

            Assert.Equal(1, data.CryptoAlgorithm);
            Assert.Equal(CompressionUtils.CompressionType.Gzip, data.CompressionAlgorithm);
            Assert.Equal(0, data.DataStart);
        }

        [Fact]
        public void CorruptHeadersAreRejected()
        {
            byte[] header = CommonCryptoUtils.GetNoEncryptionData("0123456789", ClientConstants.SSLCompressionAlgorithms.None);
            int idStart = EncryptedFileShadowHeader.FILE_SHADOW_SECURITY_LAYER_WATERMARK.Length + 2;

            // cut inside the id
            Assert.Throws<ArgumentException>(() => CommonCryptoUtils.GetEncrptionData(header, idStart + 5));

            // a key length past the end of the data
            byte[] hugeKey = (byte[])header.Clone();
            BitConverter.GetBytes(int.MaxValue).CopyTo(hugeKey, idStart + 20 + 4);
            Assert.Throws<ArgumentException>(() => CommonCryptoUtils.GetEncrptionData(hugeKey, hugeKey.Length));

            // a compression the layer does not know
            byte[] badCompression = (byte[])header.Clone();
            BitConverter.GetBytes(7).CopyTo(badCompression, header.Length - 4);
            ArgumentException ex = Assert.Throws<ArgumentException>(() => CommonCryptoUtils.GetEncrptionData(badCompression, badCompression.Length));
            Assert.Contains("compression", ex.Message);
        }

        /// <summary>The header the agent's security layer writes before an encrypted shadow.</summary>
        private static byte[] EncryptedHeader_(string id, ClientConstants.SSLEncryptionAlgorithms algorithm, byte[] wrappedKey, byte[] iv, long size)
        {
            using (MemoryStream header = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(header))
            {
                byte[] idBytes = Encoding.Unicode.GetBytes(id);
                writer.Write(Encoding.ASCII.GetBytes(EncryptedFileShadowHeader.FILE_SHADOW_SECURITY_LAYER_WATERMARK));
                writer.Write((byte)EncryptedFileShadowHeader.FILE_SHADOW_SECURITY_LAYER_VERSION);
                writer.Write((byte)idBytes.Length);
                writer.Write(idBytes);
                writer.Write((int)algorithm);
                writer.Write(wrappedKey.Length);
                writer.Write(wrappedKey);
                writer.Write(iv.Length);
                writer.Write(iv);
                writer.Write(size);
                writer.Write((int)ClientConstants.SSLCompressionAlgorithms.GzipLibrary);
                writer.Flush();
                return header.ToArray();
            }
        }

        private static byte[] Concat(byte[] first, byte[] second)
        {
            byte[] all = new byte[first.Length + second.Length];
            first.CopyTo(all, 0);
            second.CopyTo(all, first.Length);
            return all;
        }

        private static byte[] Slice(byte[] bytes, int start, int length)
        {
            byte[] part = new byte[length];
            Array.Copy(bytes, start, part, 0, length);
            return part;
        }
    }
}
