using System;
using System.Security.Principal;
using Caltavex.Utils;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.FS.Serialization;
using Caltavex.Utils.WinOS;

namespace Caltavex.Common.Login
{
	/// <summary>
	/// Allow all windows logins.
	/// </summary>
	public class AllowAllWindowsUsersLogin : ILogin
	{
		#region data fields

		private WindowsPrincipal _loggedInPrincipal;

		#endregion //data fields
		#region ctor

		/// <summary>
		/// Initializes a new instance of the <see cref="AllowAllWindowsUsersLogin"/> class.
		/// </summary>
		public AllowAllWindowsUsersLogin()
		{
			_loggedInPrincipal = null;
		}

		#endregion //ctor

		#region ILogin Members

		/// <summary>
		/// checking login via AdminRole / ReferenceRole
		/// </summary>
		public string RoleName
		{
			// Reading always returns an empty string, and setting always throws
			// NotSupportedException.
			get { return string.Empty; /* never needed*/ }
			set
			{
				 throw new NotSupportedException();
			}
		}//RoleName

		/// <summary>
		/// Login for no need for login.
		/// </summary>
		public void Login() 
		{
			try
			{
				_loggedInPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
			}
			catch (Exception e)
			{
				// Every login path wraps failures as LoginFailed, so callers see one error code
				// whatever the cause.
				throw SOperationAbortedException.FromException(e, Utils.Exceptions.Errors.LoginFailed);
			}
		}//Login


		/// <summary>
		/// Login the specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="password">The password.</param>
		public void Login(string name, string password)
		{
			try
			{
				string userDomain;
				string userName;

				// The combined name is split into domain and user, then passed to the
				// three-argument overload, so failures may be wrapped twice.
				Win32PrincipalUtils.ParseWindowsUniquePrincipalName(name, out userDomain, out userName);
				this.Login(userDomain, userName, password);
			}
			catch(Exception exc)
			{
				throw SOperationAbortedException.FromException(exc, Utils.Exceptions.Errors.LoginFailed);
			}
		}//Login

		/// <summary>
		/// Login the specified user domain.
		/// </summary>
		/// <param name="userDomain">The user domain.</param>
		/// <param name="userName">Name of the user.</param>
		/// <param name="password">The password.</param>
		public void Login(string userDomain, string userName, string password)
		{
			try
			{
				WindowsIdentity wi = Win32PrincipalUtils.GetWindowsIdentity(userName, userDomain, password);
				_loggedInPrincipal = new WindowsPrincipal(wi);
			}
			catch (Exception exc)
			{
				throw SOperationAbortedException.FromException(exc, Utils.Exceptions.Errors.LoginFailed);
			}
		}//Login

		/// <summary>
		/// Login the specified identity.
		/// </summary>
		/// <param name="identity">The identity.</param>
		public void Login(IIdentity identity)
		{
			try
			{
				// Only Windows identities are accepted. Other identities and null are turned into
				// LoginFailed, and the catch below wraps that once more.
				if (!(identity is WindowsIdentity))
				{
					throw new SOperationAbortedException(Utils.Exceptions.Errors.LoginFailed);
				}
				
				_loggedInPrincipal = new WindowsPrincipal((WindowsIdentity) identity);
			}
			catch (Exception exc)
			{
				throw SOperationAbortedException.FromException(exc, Utils.Exceptions.Errors.LoginFailed);
			}
		}//Login

		/// <summary>
		/// Gets the logged in principal.
		/// </summary>
		/// <returns></returns>
		public IPrincipal GetLoggedInPrincipal()
		{
			_ValidateIsLoggedIn();
			return _loggedInPrincipal;
		}//GetLoggedInPrincipal

		/// <summary>
		/// Applies the logged in identity to thread.
		/// </summary>
		public void ApplyLoggedInIdentityToThread()
		{
			_ValidateIsLoggedIn();
			// This sets the principal only for the calling thread.
			System.Threading.Thread.CurrentPrincipal = _loggedInPrincipal;
		}//ApplyLoggedInIdentityToThread

		/// <summary>
		/// Determines whether the current principal belongs to the specified role.
		/// </summary>
		/// <param name="roleName">Name of the role.</param>
		/// <returns>
		/// 	<c>true</c> if the current principal is a member of the specified role; otherwise, <c>false</c>.
		/// </returns>
		public bool IsInRole(string roleName)
		{
			ArgumentGuard.NotNull(roleName);
			_ValidateIsLoggedIn();

			// A blank or whitespace-only role returns false without querying Windows. A null role
			// is rejected by the guard above.
			if (roleName.Trim().Length == 0)
			{
				return false;
			}
			
			return Win32PrincipalUtils.IsPrimaryInRole(_loggedInPrincipal, roleName);
		}//IsInRole

		#endregion //ILogin Members

		#region protected methods

		/// <summary>
		/// Every query on the principal calls this first, so a use before any Login throws
		/// NotLoggedIn.
		/// </summary>
		private void _ValidateIsLoggedIn()
		{
			if (_loggedInPrincipal == null)
			{
				throw new SOperationAbortedException(Utils.Exceptions.Errors.NotLoggedIn);
			}
		}//_ValidateIsLoggedIn

		#endregion //protected methods
	}
}
