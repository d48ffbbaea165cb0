using System;

namespace Lorrono.API.Filter
{

	//
	// <summary> * Exception from any operation on Filter </summary>
	//
	public class FilterException : Exception
	{
		/// <summary>
		/// Carries no message; callers that need a reason should use the string overload.
		/// </summary>
		public FilterException()
		{
		}

		public FilterException(string message) : base(message)
		{
		}
	}

}
