/*
 * Carries two ID strings, one to remove and one to keep, set once in the constructor and read-only
 * afterwards. ToString prints the remaining ID first and shows "Null" for a missing one.
 */
using System;

namespace Caltavex.Common.Authentication
{
	public class UpdateInternalIdContext
	{
		private string _RemovableID;
		private string _RemainingID;

		public string RemainingID
		{
			get { return _RemainingID; }
		}

		public string RemovableID
		{
			get { return _RemovableID; }
		}

		public UpdateInternalIdContext( string RemovableID, string RemainingID )
		{
			this._RemovableID = RemovableID;
			this._RemainingID = RemainingID;
		}

		public override string ToString()
		{
			return String.Format( "RemainingID: {0}, RemovableID: {1}",
			                     this._RemainingID == null ? "Null" : this._RemainingID,
			                     this._RemovableID == null ? "Null" : this._RemovableID );
		}
	}
}
