/*
 * Event data that wraps a list of associations, giving its count and letting handlers walk the
 * list with foreach.
 */
using System;
using System.Collections;

namespace Caltavex.UI.Common.Controls.Basic
{
	public class AssociationEventArgs : System.EventArgs, IEnumerable
	{
		private IList _associations;

		public AssociationEventArgs(IList associations)
		{
			_associations = associations;
		}
		
		public int NumberOfAssociations
		{
			get { return _associations.Count; }
		}		

		public IEnumerator GetEnumerator()
		{
			return _associations.GetEnumerator();
		}
	}
}
