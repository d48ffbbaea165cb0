/*
 * Checks whether the principal given at construction holds the requested rights on a named
 * permission, handing the check to LoginUtils together with the stored tracer; the shorter
 * Validate overload passes true for throwException.
 */
using Caltavex.Utils.Trace;
using Caltavex.Utils;
using Caltavex.Utils.Services;

namespace Caltavex.Common.Login
{
  [Service("AccessRightsValidator")]
  public class AccessRightsValidator
  {
    private Tracer _tracer;
    private PrivilegedPrincipal _principal;

    public AccessRightsValidator(Tracer tracer, PrivilegedPrincipal principal)
    {
      // Both guards run before any field is set, so Validate can pass the fields on without null
      // checks.
      ArgumentGuard.NotNull(tracer);
      ArgumentGuard.NotNull(principal);

      _tracer = tracer;
      _principal = principal;  
    }

    public bool Validate(string permission, AccessRights.Rights rights)
    {
      return Validate(permission, rights, true);
    }

    public bool Validate(string permission, AccessRights.Rights rights, bool throwException)
    {
      ArgumentGuard.NotNullOrEmpty(permission);
      return LoginUtils.ValidateAccessRights(_tracer, _principal, permission, rights, throwException);
    }
  }
}
