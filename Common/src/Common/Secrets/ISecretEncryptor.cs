/*
 * Declares a disposable encryptor that turns a Secret into an encrypted Secret and back.
 */
using System;

namespace Caltavex.Common.Secrets
{
	public interface ISecretEncryptor : IDisposable
	{
		Secret Encrypt(Secret secret);
		Secret Decrypt(Secret encryptedSecret);
	}
}
