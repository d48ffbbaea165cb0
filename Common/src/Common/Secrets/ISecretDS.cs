/*
 * Declares a disposable store of secrets, keyed by a secret id and an optional entity id together
 * with the entity type. It also lists the kinds of entity a secret can be bound to.
 */
using System;
using System.Collections.Generic;

namespace Caltavex.Common.Secrets
{
	public interface ISecretDS : IDisposable
	{
		Secret InsertSecret(string secretId, string secretData, Nullable<Int32> entityId, BoundEntityType entityType, bool removeOldSecrets);
		ICollection<Secret> GetSecrets(string secretId, Nullable<Int32> entityId, BoundEntityType entityType);
		/// <summary>
		/// Batch lookup takes collections of secret ids, entity ids and entity types.
		/// </summary>
		ICollection<Secret> GetSecrets(ICollection<string> secretIds, ICollection<Nullable<Int32>> entityIds, ICollection<BoundEntityType> entityTypes);
		int RemoveSecrets(string secretId, Nullable<Int32> entityId, BoundEntityType entityType);
		int RemoveAllSecrets(Nullable<Int32> entityId, BoundEntityType entityType);
	}

	public enum BoundEntityType
	{
		Global,
		User,
		Computer,
		Group,
		Container
	}
}
