using System;
using System.Xml.Serialization;

namespace Caltavex.Common.Policy
{
	/// <summary>
	/// Describes an entity by its id, type and name.
	/// </summary>
	[Serializable]
	public class EntityDescriptor
	{
		private uint _entityType;
		private uint _entityId;
		private string _entityName;
		private bool _readOnly;

		public EntityDescriptor(uint entityId, uint entityType, string entityName, bool readOnly)
		{
			_entityId = entityId;
			_entityType = entityType;
			_entityName = entityName;
			_readOnly = readOnly;
		}
		
		#region properties

		public uint EntityType
		{
			get{return _entityType;}
		}

		public uint EntityId
		{
			get{return _entityId;}
		}

		public string EntityName
		{
			get{return _entityName;}
		}

		public bool ReadOnly
		{
			get{return _readOnly;}
			set{_readOnly=value;}
		}
		#endregion //properties

		#region operator overrides function

		public override string ToString()
		{
			return _entityName;
		}

		/// <summary>
		/// Equality uses id, type and name, but ignores ReadOnly, so descriptors that differ only
		/// in that flag compare equal.
		/// </summary>
		public override bool Equals(object right)
		{
			// If parameter is null return false.
			if( right == null )
			{
				return false;
			}

			// If parameter is same reference as instance
			if( object.ReferenceEquals( this, right ) )
			{
				return true;
			}

			// if the types don't match, not equal
			if( this.GetType() != right.GetType() )
			{
				return false;
			}
            
			// Return true if the fields match:
			EntityDescriptor e = right as EntityDescriptor;
			// A null _entityName on this instance throws NullReferenceException here.
			return( this._entityId == e._entityId  &&  
					this._entityType == e._entityType &&
					this._entityName.Equals(e._entityName));
		}//end of Equals

		public override int GetHashCode()
		{
			// The name is left out of the hash, so equal objects still share a hash, while entries
			// that differ only by name collide.
			return (this._entityId.GetHashCode() ^ this._entityType.GetHashCode());
		}//end of GetHashCode
		#endregion //operator overrides function
	}
}
