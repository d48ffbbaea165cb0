/*
 * Exception for policy elements, built from a format string and arguments passed unchanged to
 * InvalidInvocationException.
 */
using Caltavex.Utils.Exceptions;

namespace Caltavex.Common.Policy
{
	public class UndefinedPolicyElementException : InvalidInvocationException
	{
		public UndefinedPolicyElementException(string format, params object [] args)
			: base(format, args)
		{
			
		}//ctor
	}//class UndefinedPolicyElementException
}
