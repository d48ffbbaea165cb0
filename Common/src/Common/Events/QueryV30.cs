using System;

namespace Caltavex.Common.Events
{
	/// <summary>
	/// A saved event query; the id tells server-assigned queries from offline ones (OfflineQueryId
	/// or DynamicQueryId).
	/// </summary>
	[Serializable]
	public class QueryV30
	{
		public enum Types
		{
			Server,										// v3.0 server side Q
			Client,										// full client side v3.0 Q
			ClientText,									// Q that '.Type' effective only in that '.QueryText' to be used 
			FileShadowing,								// file shadowing Q
			FileShadowingText,							// file shadowing Q that '.Type' effective only in that '.QueryText' to be used 
		}

		// consts

		public const long OfflineQueryId	= -1;
		/// <summary>
		/// Both negative ids count as offline in IsOffline, so server ids are expected to be
		/// non-negative.
		/// </summary>
		public const long DynamicQueryId	= -2;

		// members

		private long _id;								// id assigned by server

		private Types _type;
		
		private string _name;							// q name
		private string _createdBy;						// user name who created this q. null if QueryV30 assigned by server
		private DateTime _lastModifiedDate;				// last modification to the q
		private DateTime _lastViewedDate;				// when was this q last viewed
		private string _description;					// q description

		private QueryBodyV30 _body;						// the Q body

		// interface

		private void ClearQuery()
		{
			// Same value as OfflineQueryId, so a query built without an id is offline.
			_id = -1;
			_type = Types.Client;
			
			_name = null;
			_createdBy = null;
			_lastModifiedDate = new DateTime();
			_lastViewedDate = new DateTime();
			_description = null;

			_body = new QueryBodyV30();
		}

		private QueryV30()
		{
			ClearQuery();
		}

		private QueryV30(long id)
		{
			ClearQuery();

			_id = id;
		}

		public long Id
		{
			get { return _id; }
			set { _id = value; }
		}

		public Types Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string CreatedBy
		{
			get { return _createdBy; }
			set { _createdBy = value; }
		}

		public DateTime LastModifiedDate
		{
			get { return _lastModifiedDate; }
			set { _lastModifiedDate = value; }
		}

		public DateTime LastViewedDate
		{
			get { return _lastViewedDate; }
			set { _lastViewedDate = value; }
		}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public QueryBodyV30 Body
		{
			get { return _body; }
			set { _body = value; }
		}

		public bool IsOffline
		{
			// True for either reserved negative id, not only OfflineQueryId.
			get { return (_id == OfflineQueryId) || (_id == DynamicQueryId); }
		}

		public static QueryV30 CreateOffline()
		{
			// make default initializaion

			return new QueryV30();
		}

		public static QueryV30 Create(long id)
		{
			// make default initializaion

			return new QueryV30(id);
		}

		/// <summary>
		/// Takes the given id instead of this one; the body is copied through Body.Copy, the
		/// strings and dates are carried over as they are.
		/// </summary>
		public QueryV30 Copy(long id)
		{
			// make default initializaion

			return new QueryV30(id)
				{
					Name = _name,
					Type = _type,
					CreatedBy = _createdBy,
					LastModifiedDate = _lastModifiedDate,
					LastViewedDate = _lastViewedDate,
					Description = _description,
					Body = _body.Copy(),
				};
		}

		/// <summary>
		/// Resets the owner and the modification date along with the id, so the query no longer
		/// looks server-owned; name, type, body and last viewed date are kept.
		/// </summary>
		public void MakeOffline()
		{
			_id = OfflineQueryId;
			_lastModifiedDate = new DateTime();
			_createdBy = null;
		}
	}
}
