/*
 * Pairs a policy ID with the descriptor of its associated entity and collects a set of hit
 * entities for that association. Hits live in a hashtable created on the first AddHit, keyed by
 * descriptor with the entity name as value; HitCount, RemoveHit and enumeration treat the
 * not-yet-created table as empty.
 */
using System;
using System.Collections;

namespace Caltavex.Common.Policy
{
	[Serializable]
	public class Association : IEnumerable
	{
		/// <summary>
		/// Held as object and returned unchanged; no type is enforced.
		/// </summary>
		private object _policyId;
		private EntityDescriptor _descriptor;
		private IDictionary      _hits;

		public Association(object policyId, uint entityId, uint entityType, string entityName, bool readOnly) :
			this(policyId, new EntityDescriptor(entityId, entityType, entityName, readOnly))
		{
		}

		public Association(object policyId, EntityDescriptor descriptor)
		{
			_policyId = policyId;
			_descriptor = descriptor;
		}

		public object PolicyId
		{
			get
			{
				return _policyId;
			}
		}

		public EntityDescriptor Descriptor
		{
			get
			{
				return _descriptor;
			}
		}


		public void AddHit(uint entityId, uint entityType, string entityName, bool readOnly)
		{
			AddHit(new EntityDescriptor(entityId, entityType, entityName, readOnly));
		}

		public void AddHit(EntityDescriptor descriptor)
		{
			if (_hits == null)
			{
				_hits = new Hashtable();
			}
			// Indexer assignment, so adding a descriptor equal to an existing key overwrites that
			// entry instead of throwing.
			_hits[descriptor] = descriptor.EntityName;
		}


		public void RemoveHit(uint entityId, uint entityType, string entityName, bool readOnly)
		{
			RemoveHit(new EntityDescriptor(entityId, entityType, entityName, readOnly));
		}

		public void RemoveHit(EntityDescriptor descriptor)
		{
			if (_hits == null)
			{
				return;
			}
			_hits.Remove(descriptor);
		}

		public int HitCount
		{
			get
			{
				if (_hits == null)
				{
					return 0;
				}
				return _hits.Count;
			}
		}

		#region IEnumerable Members

		/// <summary>
		/// Returns an empty enumerator when no hit was ever added, so a foreach
		/// over this object yields nothing in that case.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			if (_hits == null)
			{
				return new object[0].GetEnumerator();
			}
			// Enumerates the keys, so foreach yields EntityDescriptor objects, not names, in the
			// hashtable's order.
			return _hits.Keys.GetEnumerator();
		}

		#endregion
    }
}
