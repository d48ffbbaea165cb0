/*
 * Packs and unpacks the buffer used to publish policies, compresses and decompresses single policy
 * encodings with zlib-framed deflate, and builds names for policy registry keys and legacy
 * policies. CreatePoliciesPublishBuffer and ParsePoliciesPublishBuffer share one layout: a 16-bit
 * version, a 16-bit policy count, then for each policy a 32-bit length with the signature bytes
 * and a 32-bit length with the encoding bytes. All numbers use BitConverter's machine byte order.
 * DeflatePolicy and InflatePolicy form a matching pair. The registry sub key name is static state
 * shared by RegistryPolicySubKeyName and GetPolicySubKeyGuid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;
using Caltavex.Utils;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Resources;

namespace Caltavex.Common.Policy
{
    public abstract class PolicyUtils
    {
        /// <summary>
        /// Resource keys that GetLegacyPolicyName looks up in the Caltavex.Common.Policy.Strings
        /// resources.
        /// </summary>
        public abstract class Strings
        {
            public const string LegacyPolicySettingsSuffix = "LegacyPolicySettingsSuffix";
            public const string LegacyPolicyEncryptorSuffix = "LegacyPolicyEncryptorSuffix";
        }

        #region Policies publish buffer
        /// <summary>
        /// Layout version written first in every publish buffer; ParsePoliciesPublishBuffer rejects
        /// any other value.
        /// </summary>
        private const ushort PolicyPublishBufferVersion_3_2_ = 1;
        private static readonly byte[] PolicyPublishBufferVersionBytes_3_2_ = BitConverter.GetBytes(PolicyPublishBufferVersion_3_2_);

        public static byte[] CreatePoliciesPublishBuffer(IList<byte[]> signatures, IList<byte[]> policyEncodings) {
            byte[] bytes;
            
            // When both lists are null, the buffer holds only the version and a zero count, four
            // bytes in all, which ParsePoliciesPublishBuffer reads back as no policies.
            if ((policyEncodings == null) && (signatures == null)) {
                bytes = BitConverter.GetBytes((ushort)0);
                byte[] invalidBuffer = new byte[bytes.Length + PolicyPublishBufferVersionBytes_3_2_.Length];
                Array.Copy(PolicyPublishBufferVersionBytes_3_2_, invalidBuffer, PolicyPublishBufferVersionBytes_3_2_.Length);
                Array.Copy(bytes, 0, invalidBuffer, PolicyPublishBufferVersionBytes_3_2_.Length, bytes.Length);

                return invalidBuffer;
            }
            
            // The two lists are read by index in parallel, so policyEncodings needs at least as
            // many items as signatures. The capacity is only an initial size.
            MemoryStream msBuffer = new MemoryStream(signatures.Count * 15000);
            
            bytes = PolicyPublishBufferVersionBytes_3_2_;
            msBuffer.Write(bytes, 0, bytes.Length);
            
            bytes = BitConverter.GetBytes((ushort)signatures.Count);
            msBuffer.Write(bytes, 0, bytes.Length);
                
            // Example: one policy with a 3-byte signature and a 5-byte encoding gives 2 + 2 + 4 +
            // 3 + 4 + 5 = 20 bytes.
            for (int i = 0; i < signatures.Count; ++i) {
                bytes = BitConverter.GetBytes(signatures[i].Length);
                msBuffer.Write(bytes, 0, bytes.Length);
                bytes = signatures[i];
                msBuffer.Write(bytes, 0, bytes.Length);

                bytes = BitConverter.GetBytes(policyEncodings[i].Length);
                msBuffer.Write(bytes, 0, bytes.Length);
                bytes = policyEncodings[i];
                msBuffer.Write(bytes, 0, bytes.Length);
            }

            // MemoryStream.ToArray still returns the contents after Close.
            msBuffer.Close();

            return msBuffer.ToArray();
        }

        public static void ParsePoliciesPublishBuffer(byte[] buffer, out IList signatures, out IList encodings) {
            // Read offset into buffer, advanced past each field as it is consumed.
            uint index = 0;

            #region Read Version
            ushort version = BitConverter.ToUInt16(buffer, (int)index);
            if (version != PolicyPublishBufferVersion_3_2_)
                throw new NotImplementedException(string.Format("unsupported policies publish version: {0}", version));
            index += sizeof(ushort);
            #endregion Read Version
            #region Read policies count
            ushort policyCount = BitConverter.ToUInt16(buffer, (int)index);
            signatures = new ArrayList(policyCount);
            encodings = new ArrayList(policyCount);
            index += sizeof(ushort);
            #endregion Read Policies count

            for (int i = 0; i < policyCount; ++i) {
                #region Read signature
                uint policySignatureLength = BitConverter.ToUInt32(buffer, (int)index);
                index += sizeof(uint);
                // The length is compared with the bytes left after its own prefix, so a corrupt
                // length fails with ArgumentException instead of reading past the end of the
                // buffer.
                if (policySignatureLength > buffer.Length - index)
                    throw new ArgumentException("policy signature length exceeds the publish buffer size", "buffer");
                byte[] policySignature = new byte[policySignatureLength];
                Array.Copy(buffer, index, policySignature, 0, policySignatureLength);
                index += policySignatureLength;
                #endregion Read signature
                #region Read policy buffer
                // The same variable is reused here to hold the encoding length.
                policySignatureLength = BitConverter.ToUInt32(buffer, (int)index);
                index += sizeof(uint);
                if (policySignatureLength > buffer.Length - index)
                    throw new ArgumentException("policy encoding length exceeds the publish buffer size", "buffer");
                byte[] policyEncoding = new byte[policySignatureLength];
                Array.Copy(buffer, index, policyEncoding, 0, policySignatureLength);
                index += policySignatureLength;
                #endregion Read policy buffer

                signatures.Add(policySignature);
                encodings.Add(policyEncoding);
            }
        }

        #endregion Policies publish buffer
        #region Deflated policy

        public static byte[] DeflatePolicy(byte[] policyEncoding) {
            
            // Level 1 is the fastest compression setting. The false argument keeps the zlib header
            // and trailer, which InflatePolicy, built with the same flag, expects.
            Deflater deflater = new Deflater(1, false);
            deflater.SetInput(policyEncoding);
            deflater.Finish();
                
            // Deflate is called until the stream is finished, each call filling at most input
            // length plus 100 bytes, so output that does not fit in one call is kept too.
            byte[] buffer = new byte[policyEncoding.Length + 100];
            MemoryStream result = new MemoryStream();
            while (!deflater.IsFinished) {
                int deflatedLength = deflater.Deflate(buffer);
                result.Write(buffer, 0, deflatedLength);
            }
                
            return result.ToArray();
        }
        
        public static byte[] InflatePolicy(byte[] compressedEncoding, out int length) {
            Inflater inflater = new Inflater(false);
            inflater.SetInput(compressedEncoding);
            
            // Starts at 12 times the compressed size and doubles until the stream finishes. The
            // array returned can be larger than the data, so callers must use only the first
            // length bytes. Input that ends before the stream does is rejected.
            byte[] result = new byte[compressedEncoding.Length * 12];
            int readBytes = 0;
            while (true) {
                // Each call continues at readBytes, so the output of earlier passes stays in place
                // when the array is grown and filled further.
                int inflated = inflater.Inflate(result, readBytes, result.Length - readBytes);
                readBytes += inflated;
                if (inflater.IsFinished) {
                    length = readBytes;
                    return result;
                }
                if (inflated == 0 && inflater.IsNeedingInput)
                    throw new ArgumentException("the compressed policy ends before its stream does", "compressedEncoding");
                byte[] tempResult = result;
                // Example: 100 compressed bytes start with a 1200-byte array, which grows to 2400
                // and then 4800, keeping the bytes already inflated.
                result = new byte[2 * tempResult.Length];
                Array.Copy(tempResult, 0, result, 0, tempResult.Length);
            }
        }
        #endregion Deflated policy


        #region Policy registry
        private static string registryPolicySubKeyName_ = "RegistryPolicySubKeyName";

        /// <summary>
        /// Looks up the config item whose name is the current RegistryPolicySubKeyName value. When
        /// that item is missing or null, a fresh GUID string is returned but not stored, so each
        /// such call gives a different value.
        /// </summary>
        public static string GetPolicySubKeyGuid(Utils.Config.IConfiguration config) {
            string guidStr = null;
            if (config.HasItem(RegistryPolicySubKeyName)) {
                guidStr = (string)config[RegistryPolicySubKeyName];
            }
            if (guidStr == null) {
                guidStr = Guid.NewGuid().ToString();
            }
            return guidStr;
        }
        
        /// <summary>
        /// The name is static, so a new value applies to every later GetPolicySubKeyGuid call in
        /// the process; null is refused.
        /// </summary>
        public static string RegistryPolicySubKeyName {
            get { return registryPolicySubKeyName_; }
            set {
                if (value == null)
                    throw new ArgumentNullException("RegistryPolicySubKeyName");

                registryPolicySubKeyName_ = value;
            }
        }
        #endregion Policy registry

        /// <summary>
        /// Only the feature markers $$$settings and $$$encryptor change the result, each appending
        /// a localized suffix after a space. Any other feature returns the policy name unchanged.
        /// </summary>
        public static string GetLegacyPolicyName(DlpPolicy policy, string feature)
        {
            ResourceManager rm = LocalizationUtils.OpenResource("Caltavex.Common.Policy.Strings");
            if (feature == "$$$settings")
            {

                return String.Format("{0} {1}", policy.Name, LocalizationUtils.GetString(rm, PolicyUtils.Strings.LegacyPolicySettingsSuffix));
            }
            if (feature == "$$$encryptor")
            {
                return String.Format("{0} {1}", policy.Name, LocalizationUtils.GetString(rm, PolicyUtils.Strings.LegacyPolicyEncryptorSuffix));
            }
            return policy.Name;
        }

        public const string PublishPolicyMergeEnabledBoolean = "publishPolicyMergeEnabled";
    }//PolicyUtils
}//Common.Policy
