/*
 * Contract for logging a user in, with no arguments, with name and password, with domain, name and
 * password, or from an existing identity, and then reading the logged-in principal and checking
 * roles.
 */
using System.Security.Principal;
using Caltavex.Utils.Exceptions;

namespace Caltavex.Common.Login
{
	public interface ILogin
	{
		string RoleName { get; set; }

		[Throws(Errors.UserNotAllowed, "User is not allowed to login to the application")]
		void Login();
		
		[Throws(Errors.UnauthenticatedUser, "No user of the input user name and password")]
		[Throws(Errors.UserNotAllowed, "User is not allowed to login to the application")]
		void Login(string name, string password);
		
		[Throws(Errors.UnauthenticatedUser, "No user of the input user name and password")]
		[Throws(Errors.UserNotAllowed, "User is not allowed to login to the application")]
		void Login(string userDomain, string userName, string password);
		
		[Throws(Errors.UnauthenticatedUser, "No user of the input user name and password")]
		[Throws(Errors.UserNotAllowed, "User is not allowed to login to the application")]
		void Login(IIdentity identity);

		/// <summary>
		/// Declared to throw NoUserLoggedIn, so a Login overload must succeed first; the same holds
		/// for the two members below.
		/// </summary>
		[Throws(Errors.NoUserLoggedIn, "No user is currently logged in")]
		IPrincipal GetLoggedInPrincipal();
		
		[Throws(Errors.NoUserLoggedIn, "No user is currently logged in")]
		void ApplyLoggedInIdentityToThread();
		
		[Throws(Errors.NoUserLoggedIn, "No user is currently logged in")]
		bool IsInRole(string roleName);
	}
}
