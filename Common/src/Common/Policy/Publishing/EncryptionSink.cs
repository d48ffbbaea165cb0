using System;
using System.Collections.Generic;
using System.Globalization;
using Caltavex.Utils.Collections;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Crypto;
using Caltavex.Utils.Config;

namespace Caltavex.Common.Policy.Publishing {
	/// <summary>
	/// Used to encrypt the files
	/// </summary>
	public class EncryptionSink : IPublishSink, IDisposable {
		/// <summary>
		/// Types in the half-open range [0x400, 0x100000), plus Upgrade, use the legacy service.
		/// For example, 0x400 is legacy and 0x100000 is default.
		/// </summary>
		private const uint LegacyTypesStart = 0x400;
		private const uint LegacyTypesEnd = 0x100000;

		private IPolicyCryptoService defaultCryptoService_;
		private IPolicyCryptoService legacyCryptoService_;

		/// <summary>
		/// Initialize instance with default and fallback encryption services.
		/// </summary>
		/// <param name="defaultCryptoService">Default encryption service to use in most cases.</param>
		/// <param name="legacyCryptoService">Fallback encryption service used when encrypting existing (predating beta1) types for backwards compatibility.</param>
		public EncryptionSink(IPolicyCryptoService defaultCryptoService, IPolicyCryptoService legacyCryptoService) {
			// Either service may be null. It fails only when a policy needing it is published; the
			// check in Publish throws, and that is wrapped as EncryptionError.
			defaultCryptoService_ = defaultCryptoService;
			legacyCryptoService_ = legacyCryptoService;
		}

		#region IPublishSink Members

		/// <summary>
		/// Gets teh name of the sink
		/// </summary>
		public string Name {
			// Name is taken from the runtime type, so a subclass reports its own name.
			get { return GetType().Name; }
		}
		///<summary>
		/// Returns whether the component is mandatory
		/// </summary>
		public bool IsMandatory {
			// IsMandatory always returns true.
			get { return true; }
		}

		/// <summary>
		/// Encrypts the payload and computes its hash
		/// </summary>
		public void Publish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies,
		                    CultureInfo targetCulture, IConfiguration persist) {
			try {
				foreach (KeyValuePair<PolicyTypes, PublishedPolicy> policy in policies) {
					
					IPolicyCryptoService cryptoService = GetCryptoService_(policy.Key);
					if (cryptoService == null) {
						throw new ArgumentNullException("cryptoService");
					}				
					PublishedPolicy publishedPolicy = policy.Value;
					
					// Encrypt and sign payloads
					byte[] encryptionKey;
					byte[] messageData = cryptoService.EncryptMessage(publishedPolicy.Encoding, out encryptionKey);
					// The payload is the key bytes followed by the encrypted bytes, so a reader
					// must split it at the key length. The signature covers both.
					publishedPolicy.Payload = ListUtils.MergeBytes(encryptionKey, messageData);
					publishedPolicy.Signature = cryptoService.SignMessage(publishedPolicy.Payload);
					// The hash is taken over the plain encoding, not the encrypted payload.
					publishedPolicy.EncodindHash = Caltavex.Utils.Crypto.BasicCryptoUtils.ComputeHash(publishedPolicy.Encoding);
					
					// Definitions are encrypted only when registry publishing is enabled.
					// Otherwise their payload, signature and hash are left as they were.
					if (PublishSinkUtils.RegistryPublishingEnabled(master, config)) {
						messageData = cryptoService.EncryptMessage(publishedPolicy.DefinitionsEncoding, out encryptionKey); 
						publishedPolicy.DefinitionsPayload = ListUtils.MergeBytes(encryptionKey, messageData);
						publishedPolicy.DefinitionsSignature = cryptoService.SignMessage(publishedPolicy.DefinitionsPayload);
						publishedPolicy.DefinitionsEncodindHash = Caltavex.Utils.Crypto.BasicCryptoUtils.ComputeHash(publishedPolicy.DefinitionsEncoding);
					}
				}
			} catch (Exception e) {
				// One failure aborts the whole publish. Policies already handled in this loop keep
				// their new payloads.
				throw new SOperationAbortedException(e, Errors.EncryptionError);
			}
		}

		/// <summary>
		/// Not required
		/// </summary>
		/// <param name="config">configuration settings</param>
		/// <param name="master">master policy containing data for this operation</param>
		/// <param name="policies">policies to unpublish.</param>
		/// <param name="persist">persisted data from publish operation.</param>
		public void Unpublish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies,
		                      IConfiguration persist) {
			// Not required
		}
		#endregion

		/// <summary>
		/// Dispose self.
		/// </summary>
		public void Dispose() {
			// The sink owns both services and disposes them. One instance passed for both is
			// disposed twice.
			if (defaultCryptoService_ != null) {
				defaultCryptoService_.Dispose();
			}
			if (legacyCryptoService_ != null) {
				legacyCryptoService_.Dispose();
			}
		}

		/// <summary>
		/// Gets correct crypto service to use (default/legacy) by policy type.
		/// </summary>
		private IPolicyCryptoService GetCryptoService_(PolicyTypes type) {
			// All legacy types should use legacy service for backwards compatibility, all other types use default service.
			if ((((uint)type >= LegacyTypesStart) && ((uint) type < LegacyTypesEnd))
				||(type == PolicyTypes.Upgrade)) {
				// Null when no legacy service was given; Publish turns that into an error.
				return legacyCryptoService_;
			}

			return defaultCryptoService_;
		}
	}
}
