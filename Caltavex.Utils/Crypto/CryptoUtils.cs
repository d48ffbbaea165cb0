using System;
using System.Security.Cryptography;

namespace Caltavex.Utils.Crypto
{
    /// <summary>
    /// The algorithms the policy server and the agent share: policies are signed with RSA
    /// (SHA-1) and encrypted with Triple DES, and an encrypted policy or definition is its IV
    /// followed by the cipher text.
    /// </summary>
    public static class CryptoUtils
    {
        private const int POLICY_RSA_KEY_SIZE = 2048;

        public static RSACryptoServiceProvider GetPolicyRsaCryptoProvider()
        {
            return new RSACryptoServiceProvider(POLICY_RSA_KEY_SIZE);
        }

        public static SymmetricAlgorithm GetPolicySymmetricAlgorithmProvider()
        {
            return new TripleDESCryptoServiceProvider();
        }

        /// <summary>Splits an encrypted policy into its cipher text and the IV before it.</summary>
        public static void DecomposePolicyPayload(byte[] payload, out byte[] centerPayload, out byte[] iv)
        {
            Decompose_(payload, out centerPayload, out iv);
        }

        /// <summary>Splits an encrypted definition into its cipher text and the IV before it.</summary>
        public static void DecomposeDefinition(byte[] definition, out byte[] encryptedDefinition, out byte[] iv)
        {
            Decompose_(definition, out encryptedDefinition, out iv);
        }

        private static void Decompose_(byte[] data, out byte[] cipherText, out byte[] iv)
        {
            int ivSize;
            using (SymmetricAlgorithm algorithm = GetPolicySymmetricAlgorithmProvider())
            {
                ivSize = algorithm.BlockSize / 8;
            }
            if (data == null || data.Length < ivSize)
            {
                throw new ArgumentException("The encrypted data is shorter than its IV");
            }
            iv = new byte[ivSize];
            cipherText = new byte[data.Length - ivSize];
            Buffer.BlockCopy(data, 0, iv, 0, ivSize);
            Buffer.BlockCopy(data, ivSize, cipherText, 0, cipherText.Length);
        }
    }
}
