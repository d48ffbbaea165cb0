/*
 * Writes published user and machine policies into the Windows registry. Publish chooses a key path
 * for each policy type from configuration and falls back to fixed HKCU or HKLM paths.
 * WritePolicies_ parses that path into hive and sub-key and creates a new GUID-named sub-key under
 * it. It then stores the payload in numbered binary chunks, together with its size and signature,
 * under value names supplied by GetNames_. No registry handle is kept between calls.
 */
using System;

using Microsoft.Win32;

using Caltavex.Utils.Config;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;

namespace Caltavex.Common.Policy.Publishing
{
	public class RegistryPublishSink : IPublishSink, IDisposable
	{
		#region IPublishSink members.

		public string Name
		{
			// Uses the runtime type, so a derived sink reports its own class name.
			get { return this.GetType().Name; }
		}

		public bool IsMandatory
		{
			get { return true; }
		}

		public void Publish(IConfiguration config, DlpPolicy master, System.Collections.Generic.Dictionary<PolicyTypes, PublishedPolicy> policies, System.Globalization.CultureInfo targetColture, IConfiguration persist)
		{
			PublishedPolicy policy;
			string keyName;


			// Each policy type is written only when present in the dictionary; a dictionary with
			// neither writes nothing.
			if (policies.TryGetValue(PolicyTypes.User, out policy))
			{
				try
				{
					// Any exception here, such as a missing item or a non-string value, falls back
					// to the default current-user key.
					keyName = (string) config["publishPolicyRegUserKeyName"];
				}

				catch (Exception)
				{
					keyName = DefualtUserRegistryKey_;
				}

				WritePolicies_(config, keyName, policy.Payload, policy.Signature);
			}

			if (policies.TryGetValue(PolicyTypes.Machine, out policy))
			{
				try
				{
					// Same fallback as for the user key, here to the local-machine default.
					keyName = (string) config["publishPolicyRegMachineKeyName"];
				}

				catch (Exception)
				{
					keyName = DefualtMachineRegistryKey_;
				}

				WritePolicies_(config, keyName, policy.Payload, policy.Signature);
			}
		}

		public void Unpublish(IConfiguration config, DlpPolicy master, System.Collections.Generic.Dictionary<PolicyTypes, PublishedPolicy> policies, IConfiguration persist)
		{
			//do nothing, used to delete a file that was already deleted when publishing and now deleted again
		}

		#endregion

		#region config constants

		public static class ConfigItems
		{
			public const string PublishPolicyRegFilesBoolean = "publishPolicyRegFiles";
			public const string PublishPolicyRegUserKeyNameString = "publishPolicyRegUserKeyName";
			public const string PublishPolicyRegMachineKeyNameString = "publishPolicyRegMachineKeyName";

			public const string PublishPolicySizeValueName = "publishPolicySize";
			public const string PublishPolicyValueName = "publishPolicy";
			public const string PublishSignatureValueName = "publishSignature";

		}
		
		#endregion


		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion

		#region defaults

		private const string DefualtUserRegistryKey_ = @"HKEY_CURRENT_USER\SOFTWARE\Caltavex\Protector";
		private const string DefualtMachineRegistryKey_ = @"HKEY_LOCAL_MACHINE\SOFTWARE\Caltavex\Protector";

		private const string DefualtPolicySizeValueName_ = "PolicySize";
		private const string DefualtPolicyValueName_ = "Policy";
		private const string DefualtSignatureValueName_ = "Signature";

		/// <summary>
		/// Upper bound in bytes for each chunk value that WritePolicies_ writes.
		/// </summary>
		private int MaxValueLength_ = ClientConstants.POLICY_CHUNK_SIZE;
		#endregion

		#region ctor
		Tracer tracer_;
		public RegistryPublishSink(Tracer tracer)
		{
			// Cloned so trace output from this sink carries its own name.
			tracer_ = tracer.Clone("RegistryPublishSink");
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Each value name is the configured string when the item exists, otherwise the matching
		/// default.
		/// </summary>
		private void GetNames_(IConfiguration config, out string sizeValueName, out string policyValueName, out string signatureValueName)
		{
			sizeValueName = DefualtPolicySizeValueName_;
			if (config.HasItem("publishPolicySize"))
			{
				sizeValueName = (string) config["publishPolicySize"];
			}

			policyValueName = DefualtPolicyValueName_;
			if (config.HasItem("publishPolicy"))
			{
				policyValueName = (string) config["publishPolicy"];
			}

			signatureValueName = DefualtSignatureValueName_;
			if (config.HasItem("publishSignature"))
			{
				signatureValueName = (string) config["publishSignature"];
			}
		}


		/// <summary>
		/// The key must be "BASE\sub\path"; only HKEY_LOCAL_MACHINE/HKLM, HKEY_CURRENT_USER/HKCU and HKEY_USERS base
		/// names are accepted, anything else aborts before any value is written.
		/// </summary>
		private void WritePolicies_(IConfiguration config, string key, byte[] payload, byte[] signature)
		{
			string baseKey, subKey;
			RegistryKey rootKey = null;
			RegistryKey registryKey = null;

			if (!ParseRegistryKey_(key, out baseKey, out subKey))
			{
				throw new SOperationAbortedException(Errors.E_MALFORMED_POLICY, "Illegal Windows registry key '{0}'", key);
			}

			try
			{
				// windows API

				if (baseKey == "HKEY_LOCAL_MACHINE" || baseKey == "HKLM")
				{
					rootKey = Registry.LocalMachine.CreateSubKey(subKey);
				}
				else if (baseKey == "HKEY_CURRENT_USER" || baseKey == "HKCU")
				{
					rootKey = Registry.CurrentUser.CreateSubKey(subKey);
				}
				else if (baseKey == "HKEY_USERS")
				{
					// HKEY_USERS opens under Registry.Users, so the sub-key
					// path is resolved relative to HKEY_USERS.
					rootKey = Registry.Users.CreateSubKey(subKey);
				}
				else
				{
					throw new SOperationAbortedException(Errors.E_INVALID_ARGUMENT, "Unknown Windows registry base key '{0}'", baseKey);
				}

				// A fresh upper-case GUID sub-key per call means each publish adds a new sub-key
				// under the configured key instead of overwriting an earlier one.
				string guid = Guid.NewGuid().ToString().ToUpper();
				registryKey = rootKey.CreateSubKey(guid);
				tracer_.Info("writing policy to {0}", registryKey.Name);
			}
			catch (Exception e)
			{
				throw new SOperationAbortedException(e, Errors.E_WINDOWS_API_FAILED, "Failed to open/create Windows registry sub-key '{0}'", key);
			}


			string sizeValueName, policyValueName, signatureValueName;
			GetNames_(config, out sizeValueName, out policyValueName, out signatureValueName);


			try
			{
				// The int length is stored as a registry DWORD and the signature as binary, so a
				// reader can check the reassembled chunks against the size.
				registryKey.SetValue(sizeValueName, payload.Length);
				registryKey.SetValue(signatureValueName, signature);

				// Ceiling division: with a chunk size of 4 and a 10-byte payload, numChunks is 2 +
				// 1 = 3, giving Policy1 (4 bytes), Policy2 (4) and Policy3 (2) under the default
				// name; an empty payload writes no chunks.
				int numChunks = (payload.Length/MaxValueLength_) + ((payload.Length%MaxValueLength_) == 0 ? 0 : 1);
				int dataSize = payload.Length;
				for (int i = 1; i <= numChunks; i++)
				{
					// next section

					string name = policyValueName + i;
					int start = (i - 1)*MaxValueLength_;
					// dataSize counts the bytes still unwritten, so only the last chunk can be
					// shorter than MaxValueLength_.
					int size = Math.Min(MaxValueLength_, dataSize);
					byte[] section = new byte[size];

					Array.Copy(payload, start, section, 0, size);

					registryKey.SetValue(name, section);

					dataSize -= size;
				}
			}
			catch (Exception e)
			{
				throw new SOperationAbortedException(e, Errors.E_WINDOWS_API_FAILED, "Failed to write policy to the registry key '{0}'", key);
			}
			finally
			{
				// Errors while flushing or closing are only traced, so they never replace the
				// write exception or fail a completed write.
				try
				{
					// flush
					rootKey.Flush();
					// close
					rootKey.Close();
					registryKey.Close();
				}
				catch (Exception exc)
				{
					tracer_.Error(exc);
				}
			}
		}

		private bool ParseRegistryKey_(string key, out string baseKey, out string subKey)
		{
			// Splits at the first backslash: 'HKCU\SOFTWARE\X' gives base 'HKCU' and sub-key
			// 'SOFTWARE\X'; a key with no backslash, or ending right after it, is rejected.
			int ind = key.IndexOf('\\');

			if (ind == -1 || ind + 1 == key.Length)
			{
				baseKey = string.Empty;
				subKey = string.Empty;
				return false;
			}

			baseKey = key.Substring(0, ind);
			subKey = key.Substring(ind + 1);

			return true;
		}

		#endregion

	}
}
