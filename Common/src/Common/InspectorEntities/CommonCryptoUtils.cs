/*
 * Builds and parses the header that precedes file shadow data, and turns its fields into a ready
 * symmetric cipher. GetNoEncryptionData writes a header for unencrypted data. GetEncrptionData
 * reads a header back into an EncryptionData, checks each field against the buffer bounds with
 * CheckHeaderRange_, and records where the payload starts. The RSA-wrapped key from the header is
 * unwrapped by GetSymmetricAlgorithm or by DecryptKey; DecryptKey pairs with EncryptKey, since
 * both reverse AES key bytes. GetShadowDataFlags derives the compressed and encrypted flags from
 * the parsed fields.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

using Caltavex.Common.Events;
using Caltavex.Utils.Crypto;
using static Caltavex.Utils.CompressionUtils;

namespace Caltavex.Common.InspectorEntities
{
	public class CommonCryptoUtils
	{
		/// <summary>
		/// The header is written in this order: ASCII watermark, one version byte, a one-byte
		/// length, the UTF-16 data ID, then three 4-byte integers (algorithm -1, key length 0 and
		/// the compression code). With key length 0 the parser skips key, IV and size, so only the
		/// compression field follows.
		/// </summary>
		public static byte[] GetNoEncryptionData(string dataId, ClientConstants.SSLCompressionAlgorithms compression)
		{
			using (MemoryStream memStream = new MemoryStream(256))
			{
				// watermark
				byte[] data = Encoding.ASCII.GetBytes(EncryptedFileShadowHeader.FILE_SHADOW_SECURITY_LAYER_WATERMARK);
				memStream.Write(data, 0, data.Length);
				// version
				memStream.WriteByte((byte)EncryptedFileShadowHeader.FILE_SHADOW_SECURITY_LAYER_VERSION);
				// data ID
				data = Encoding.Unicode.GetBytes(dataId);
				// The length prefix is a single byte, so the ID's UTF-16 bytes must stay within
				// 255 (127 characters) to be read back with the right length.
				memStream.WriteByte((byte)data.Length);
				memStream.Write(data, 0, data.Length);
				// algorithm
				data = BitConverter.GetBytes(-1);
				memStream.Write(data, 0, data.Length);
				// length
				data = BitConverter.GetBytes(0);
				memStream.Write(data, 0, data.Length);
				// compression
				data = BitConverter.GetBytes((int)compression);
				memStream.Write(data, 0, data.Length);
				// get the bytes
				return memStream.ToArray();
			}
		}

		/// <summary>
		/// Reads the fields in order while advancing index, and the version decides which optional
		/// fields are present: above 1 adds the data ID, above 2 adds the compression code, and
		/// older versions assume gzip. Example with version 3, a 2-character ID and key length 0:
		/// index moves past the watermark, then 1 + 1 + 4 + 4 + 4 + 4 bytes, so DataStart is the
		/// watermark length plus 18.
		/// </summary>
		public static EncryptionData GetEncrptionData(byte[] data, int dataLength)
		{
			EncryptionData encryptionData = new EncryptionData();
			int index = 0;

			// check watermark
			byte[] watermark = new byte[EncryptedFileShadowHeader.FILE_SHADOW_SECURITY_LAYER_WATERMARK.Length];
			// Copies from the start of the buffer regardless of dataLength, so data must hold at
			// least as many bytes as the watermark.
			Array.Copy(data, 0, watermark, 0, watermark.Length);
			if (Encoding.ASCII.GetString(watermark) == EncryptedFileShadowHeader.FILE_SHADOW_SECURITY_LAYER_WATERMARK)
			{
				// Only the first dataLength bytes count as header even if the buffer is longer,
				// and every later read is checked against this limit.
				int limit = Math.Min(dataLength, data.Length);
				index += EncryptedFileShadowHeader.FILE_SHADOW_SECURITY_LAYER_WATERMARK.Length;
				CheckHeaderRange_(index, 1, limit);
				encryptionData.Version = Convert.ToInt32(data[index]);
				index++;
				if (encryptionData.Version > 1)
				{
					CheckHeaderRange_(index, 1, limit);
					int len = Convert.ToInt32(data[index]);
					index++;
					if(len > 0)
					{
						CheckHeaderRange_(index, len, limit);
						encryptionData.Guid = Encoding.Unicode.GetString(data, index, len);
						index += len;
					}
				}
				
				CheckHeaderRange_(index, 4, limit);
				encryptionData.CryptoAlgorithm = BitConverter.ToInt32(data, index);;
				index += 4;
				CheckHeaderRange_(index, 4, limit);
				int keyLength = BitConverter.ToInt32(data, index);;
				index += 4;
				// Key, IV length, IV and the 8-byte data size are present only when the key length
				// is positive; otherwise Key, IV and DataSize are left unset.
				if (keyLength > 0)
				{
					// key
					CheckHeaderRange_(index, keyLength, limit);
					encryptionData.Key = new byte[keyLength];
					Array.Copy(data, index, encryptionData.Key, 0, keyLength);
					index += keyLength;
					// key detail
					CheckHeaderRange_(index, 4, limit);
					int ivLen = BitConverter.ToInt32(data, index);
					index += 4;
					if (ivLen > 0)
					{
						CheckHeaderRange_(index, ivLen, limit);
						encryptionData.IV = new byte[ivLen];
						Array.Copy(data, index, encryptionData.IV, 0, ivLen);
						index += ivLen;
					}
					CheckHeaderRange_(index, 8, limit);
					encryptionData.DataSize = BitConverter.ToInt64(data, index);
					index += 8;
				}
				
				if (encryptionData.Version > 2)
				{
					CheckHeaderRange_(index, 4, limit);
					ClientConstants.SSLCompressionAlgorithms compression = (ClientConstants.SSLCompressionAlgorithms)BitConverter.ToInt32(data, index);;
					index += 4;
					encryptionData.CompressionAlgorithm = ConvertCompressionType_(compression);
				}
				else
				{
					encryptionData.CompressionAlgorithm = ConvertCompressionType_(ClientConstants.SSLCompressionAlgorithms.GzipLibrary);
				}
			}
			else
			{
				// A buffer without the watermark is taken as headerless: algorithm code 1, gzip,
				// and DataStart stays 0 so the whole buffer is payload.
				encryptionData.CryptoAlgorithm = 1;
				encryptionData.CompressionAlgorithm = ConvertCompressionType_(ClientConstants.SSLCompressionAlgorithms.GzipLibrary);
			}
			encryptionData.DataStart = index;
			return encryptionData;
		}

		/// <summary>
		/// Unwraps the key with RSA PKCS#1 v1.5 padding (false selects no OAEP) and reverses its
		/// bytes whatever the algorithm, then applies the header's IV as is.
		/// </summary>
		public static SymmetricAlgorithm GetSymmetricAlgorithm(EncryptionData encryptionData, RSACryptoServiceProvider rsaCryptor)
		{
			byte[] key = rsaCryptor.Decrypt(encryptionData.Key, false);
			Array.Reverse(key);
			SymmetricAlgorithm symmetricAlgorithm = GetSymmetricAlgorithm_(encryptionData.CryptoAlgorithm);
			symmetricAlgorithm.Key = key;
			symmetricAlgorithm.IV = encryptionData.IV;
			return symmetricAlgorithm;
		}

		/// <summary>
		/// Uses Key as stored, so it fits data whose key is already unwrapped, such as after
		/// DecryptKey; for an unknown algorithm code the helper gives null and that is returned.
		/// </summary>
		public static SymmetricAlgorithm GetSymmetricAlgorithm(EncryptionData encryptionData)
		{
			SymmetricAlgorithm symmetricAlgorithm = GetSymmetricAlgorithm_(encryptionData.CryptoAlgorithm);
			if (symmetricAlgorithm != null)
			{
				symmetricAlgorithm.Key = encryptionData.Key;
				symmetricAlgorithm.IV = encryptionData.IV;
			}
			return symmetricAlgorithm;
		}

		/// <summary>
		/// Reverses after decryption while EncryptKey reverses before encryption, so an EncryptKey
		/// then DecryptKey round trip restores the original byte order.
		/// </summary>
		public static void DecryptKey(ref EncryptionData data, RSACryptoServiceProvider rsaCryptor)
		{
			data.Key = rsaCryptor.Decrypt(data.Key, false);
			if (data.CryptoAlgorithm == (int)ClientConstants.SSLEncryptionAlgorithms.Aes)
			{
				Array.Reverse(data.Key);
			}
		}

		/// <summary>
		/// The reverse happens in place on data.Key, which is then replaced with the RSA
		/// ciphertext.
		/// </summary>
		public static void EncryptKey(ref EncryptionData data, RSACryptoServiceProvider rsaCryptor)
		{
			if (data.CryptoAlgorithm == (int)ClientConstants.SSLEncryptionAlgorithms.Aes)
			{
				Array.Reverse(data.Key);
			}
			data.Key = rsaCryptor.Encrypt(data.Key, false);
		}

		/// <summary>
		/// The two flags are set independently: gzip with algorithm -1 gives Compressed only, while
		/// no compression with any other algorithm code gives Encrypted only.
		/// </summary>
		public static Event.FileShadowDataFlags GetShadowDataFlags(EncryptionData data)
		{
			Event.FileShadowDataFlags flags = 0;
			if(data.CompressionAlgorithm != CompressionType.None)
			{
				flags |= Event.FileShadowDataFlags.Compressed;
			}
			if(data.CryptoAlgorithm != -1)
			{
				flags |= Event.FileShadowDataFlags.Encrypted;
			}
			return flags;
		}

		private static SymmetricAlgorithm GetSymmetricAlgorithm_(int encryptionType)
		{
			switch (encryptionType)
			{
				case (int)ClientConstants.SSLEncryptionAlgorithms.TripleDES:
					return new TripleDESCryptoServiceProvider();
				case (int)ClientConstants.SSLEncryptionAlgorithms.Aes:
					SymmetricAlgorithm aes = AesCryptoServiceFactory.GetAesImplementation();
					// With no padding, input to this cipher must be a whole number of 16-byte AES
					// blocks.
					aes.Padding = System.Security.Cryptography.PaddingMode.None;
					return aes;
				default:
					return null;
			}
		}

		/// <summary>
		/// Testing index &gt; limit - count avoids computing index + count, which could overflow
		/// for a large count read from the data. Example: limit 20, index 18, count 4 gives 18 &gt;
		/// 16, so it throws.
		/// </summary>
		private static void CheckHeaderRange_(int index, int count, int limit)
		{
			if (index < 0 || count < 0 || index > limit - count)
			{
				throw new ArgumentException("Invalid file shadow header length");
			}
		}

		/// <summary>
		/// Only gzip and none are mapped; any other code read from a header throws
		/// ArgumentException, which ends GetEncrptionData.
		/// </summary>
		private static CompressionType ConvertCompressionType_(ClientConstants.SSLCompressionAlgorithms compression)
		{
			switch(compression)
			{
				case ClientConstants.SSLCompressionAlgorithms.GzipLibrary:
					return CompressionType.Gzip;
				case ClientConstants.SSLCompressionAlgorithms.None:
					return CompressionType.None;
			}
			throw new ArgumentException(string.Format("Invalid Security Layer compression type: {0}", (int)compression));
		}
	}
}
