/*
 * Keeps objects in stacking order, with the last element as the active, topmost one. Activate
 * moves an object to the end, and CloseLast removes the end and returns the new last, or null once
 * empty.
 */
using System;
using System.Collections;

namespace Caltavex.UI.Common.Utils
{
	public class ZOrder
	{
		private ArrayList _array = new ArrayList();

		public Object GetFirst()
		{
			if (this._array.Count != 0)
			{
				return this._array[0];
			}
			return null;
		}

		public Object GetLast()
		{
			if (this._array.Count != 0)
			{
				return this._array[this._array.Count - 1];
			}
			return null;
		}

		public void InsertAtEnd(Object obj)
		{
			this._array.Add(obj);
		}

		public void Activate(Object obj)
		{
			// Removes only the first occurrence; an absent object is simply appended.
			this._array.Remove(obj);
			this._array.Add(obj);
		}

		public Object CloseLast()
		{
			// The list must not be empty, since RemoveAt(-1) throws ArgumentOutOfRangeException.
			this._array.RemoveAt(this._array.Count - 1);
			if (this._array.Count != 0)
			{
				return this._array[this._array.Count - 1];
			}
			return null;
		}
	}
}
