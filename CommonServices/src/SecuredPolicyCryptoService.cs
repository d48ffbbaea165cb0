/*
 * Encrypts and signs policy data with keys held in a secure storage layer, working through key
 * handles. SetSignatureKey and SetEncryptionKey create the stored keys when they are missing and
 * mark them preserved. EncryptMessage and SignMessage open the keys through lazily cached handles,
 * so those calls throw if the key is not yet in storage. Dispose or the finalizer closes any
 * handle that was opened.
 */
using System;
using Caltavex.Common.Policy;
using Caltavex.Utils.Crypto;
using Caltavex.Utils.Trace;

namespace Caltavex
{
	public class SecuredPolicyCryptoService : IPolicyCryptoService
	{
		/// <summary>
		/// Each encryption reads back an 8-byte IV, which matches the 8-byte block of TripleDES,
		/// the algorithm the encryption key is opened with.
		/// </summary>
		private const int IV_SIZE = 8;

		private readonly ISecurityLayer secureStorage_;
		/// <summary>
		/// Both handles hold -1 until their key is first opened; Dispose_ and the key properties
		/// test for that marker.
		/// </summary>
		private int signatureKeyHandle_;
		private int encryptionKeyHandle_;
		private readonly Tracer tracer_;

		public SecuredPolicyCryptoService(Tracer tracer): this(tracer, SecurityLayerFactory.GetInstance())
		{
		}

		public SecuredPolicyCryptoService(Tracer tracer, ISecurityLayer secureStorage)
		{
			tracer_ = tracer.Clone(typeof(SecuredPolicyCryptoService).Name);
			secureStorage_ = secureStorage;
            signatureKeyHandle_ = -1;
            encryptionKeyHandle_ = -1;
		}

		public void Dispose()
		{
			Dispose_(true);
		}

		~SecuredPolicyCryptoService()
        {
            Dispose_(false);
        }

		/// <summary>
		/// The value argument is never read. The stored key is generated only when it is not in
		/// storage; any other failure to open it is thrown. It is preserved whether or not it was
		/// just created.
		/// </summary>
		public void SetSignatureKey(string value)
		{
			// Opening the key through SignatureKey_ is the existence test; on success the handle
			// stays open and cached for SignMessage.
			try
			{
                var tmpSignatureKey = SignatureKey_;
            }
            catch (SecurityLayerException e) when (e.ErrorCode == ClientConstants.SSLErrorCodes.ERROR_CODE_SSL_KEY_NOT_FOUND)
			{
				tracer_.Info("ProtectorPolicySignatureKey not found - recreating.");
				string signaturePrivateKey;
				// The private key pair goes into one slot and the public key derived from it into
				// a separate verification slot, so the two stay a matching pair.
				using (var csp = CryptoUtils.GetPolicyRsaCryptoProvider())
					signaturePrivateKey = csp.ToXmlString(true);
				secureStorage_.SetKey(signaturePrivateKey, ClientConstants.SSLKeyTypes.ArmadilloItemKeyPair, EncryptionKeyIndexes.ProtectorPolicySignatureKey);
				var signaturePublicKey = BasicCryptoUtils.GetPublicRsaKey(signaturePrivateKey);
				secureStorage_.SetKey(signaturePublicKey, ClientConstants.SSLKeyTypes.ArmadilloItemPublicKey, EncryptionKeyIndexes.ProtectorPolicySignatureVerificationKey);
			}
			
			tracer_.Info("Preserving ProtectorPolicySignatureVerificationKey for Simon");
			secureStorage_.PreserveKey(ClientConstants.SSLKeyTypes.ArmadilloItemPublicKey, EncryptionKeyIndexes.ProtectorPolicySignatureVerificationKey, ClientConstants.ArmadilloItemPublicKey);
		}

		/// <summary>
		/// The value argument is never read. A new symmetric key is generated only when no key is
		/// stored; any other failure to open it is thrown.
		/// </summary>
		public void SetEncryptionKey(string value)
		{
			try
			{
                // Read only to find out whether the key is in storage.
                var tmpEncryptionKey = EncryptionKey_;
            }
			catch (SecurityLayerException e) when (e.ErrorCode == ClientConstants.SSLErrorCodes.ERROR_CODE_SSL_KEY_NOT_FOUND)
			{
				tracer_.Info("ProtectorPolicyEncryptionKey not found - recreating.");
				// The key comes from the algorithm's GenerateKey and is stored as Base64 text.
				var algorithm = CryptoUtils.GetPolicySymmetricAlgorithmProvider();
				algorithm.GenerateKey();
				var encryptionKey = Convert.ToBase64String(algorithm.Key);
				secureStorage_.SetKey(encryptionKey, ClientConstants.SSLKeyTypes.ArmadilloItemSymmetricKey, EncryptionKeyIndexes.ProtectorPolicyEncryptionKey);
			}

			tracer_.Info("Preserving ProtectorPolicyEncryptionKey for Simon");
			secureStorage_.PreserveKey(ClientConstants.SSLKeyTypes.ArmadilloItemSymmetricKey, EncryptionKeyIndexes.ProtectorPolicyEncryptionKey, ClientConstants.ArmadilloItemSymmetricKey);
		}

		/// <summary>
		/// A fresh IV is generated in storage for the encryption key, and 8 bytes of it are
		/// returned through iv before the message is encrypted with the same key handle.
		/// </summary>
		public byte[] EncryptMessage(byte[] message, out byte[] iv)
		{
			tracer_.Debug("Calling GenerateIV in Secure Storage");
			secureStorage_.GenerateIV(EncryptionKey_);
			tracer_.Debug("Calling GetIV in Secure Storage");
            iv = secureStorage_.GetIV(EncryptionKey_, IV_SIZE);
            tracer_.Debug("Calling Encrypt in Secure Storage");
            var encryptedData = secureStorage_.Encrypt(EncryptionKey_, message);
            tracer_.Debug("Called Encrypt in Secure Storage successfully");
			return encryptedData;
		}

		public byte[] SignMessage(byte[] message)
		{
            tracer_.Debug("Calling HashAndSign in Secure Storage");
			// Storage hashes the message with SHA-1 and signs the hash with the stored RSA key.
			var signature = secureStorage_.HashAndSign(SignatureKey_, message, ClientConstants.SSLHashTypes.Sha1);
            tracer_.Debug("Called HashAndSign in Secure Storage successfully");
			return signature;
		}

        /// <summary>
        /// Errors while closing are swallowed so the finalizer path cannot throw. After an explicit
        /// Dispose, suppressing finalization stops the finalizer from running this again.
        /// </summary>
        private void Dispose_(bool disposing)
		{
            if (signatureKeyHandle_ != -1)
            {
                try
                {
                    tracer_.Debug("Calling CloseKeyHandle in Secure Storage for signature key handle");
                    secureStorage_.CloseKeyHandle(signatureKeyHandle_);
                    tracer_.Debug("Called CloseKeyHandle in Secure Storage successfully");
                }
                catch{}
            }
            if (encryptionKeyHandle_ != -1)
            {
                try
                {
                    tracer_.Debug("Calling CloseKeyHandle in Secure Storage for encryption key handle");
                    secureStorage_.CloseKeyHandle(encryptionKeyHandle_);
                    tracer_.Debug("Called CloseKeyHandle in Secure Storage successfully");
                }
                catch { }
            }

            if (disposing)
                GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Opens the key on first access and caches the handle. If OpenKey throws, the field stays
		/// -1 and the next access tries again.
		/// </summary>
		private int SignatureKey_
		{
			get
			{
				if (signatureKeyHandle_ == -1)
				{
				    tracer_.Debug("Opening Secure Storage for ProtectorPolicySignatureKey");
					signatureKeyHandle_ = secureStorage_.OpenKey(EncryptionKeyIndexes.ProtectorPolicySignatureKey, ClientConstants.SSLEncryptionAlgorithms.Rsa);
                    tracer_.Debug("Called OpenKey in Secure Storage successfully");
				}

				return signatureKeyHandle_;
			}
		}

		private int EncryptionKey_
		{
			get
			{
				if (encryptionKeyHandle_ == -1)
				{
                    tracer_.Debug("Opening Secure Storage for ProtectorPolicyEncnryptionKey");
					encryptionKeyHandle_ = secureStorage_.OpenKey(EncryptionKeyIndexes.ProtectorPolicyEncryptionKey, ClientConstants.SSLEncryptionAlgorithms.TripleDES);
                    tracer_.Debug("Called OpenKey in Secure Storage successfully");
				}

				return encryptionKeyHandle_;
			}
		}
	}
}
