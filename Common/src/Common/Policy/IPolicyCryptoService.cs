/*
 * Holds the signing and encryption keys; EncryptMessage returns the ciphertext and hands back its
 * IV separately.
 */
using System;

namespace Caltavex.Common.Policy
{
	public interface IPolicyCryptoService : IDisposable
	{
		void SetSignatureKey(string value);
		void SetEncryptionKey(string value);
		byte[] EncryptMessage(byte[] message, out byte[] IV);
		byte[] SignMessage(byte[] message);
	}
}
