/*
 * Declares a secret plugin whose get, insert and remove calls each take an extra parameter
 * dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Caltavex.Common.Secrets
{
	public interface ISecretPlugin
	{
		/// <summary>
		/// GetSecrets also takes a generateAndGet flag.
		/// </summary>
		ICollection<Secret> GetSecrets(string secretId, bool generateAndGet, IDictionary<string, object> additionalParams);
		Secret InsertSecret(string secretId, string secretData, IDictionary<string, object> additionalParams);
		int RemoveSecrets(Nullable<Int32> entityId, BoundEntityType entityType, IDictionary<string, object> additionalParams);
	}
}
