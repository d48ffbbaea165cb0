/*
 * Builds an access rights set that grants every right on a fixed list of resources, and checks a
 * principal's rights for one resource, logging and optionally throwing when they fall short.
 */
using System;

namespace Caltavex.Common.Login
{ 
	public class LoginUtils
	{
		/// <summary>
		/// The constructor is private because every member is static.
		/// </summary>
		private LoginUtils()
		{ }

		/// <summary>
		/// Returns access rights that hold all the possible rights
		/// </summary>
		public static AccessRights GetFullAccessRights() 
		{
			AccessRights fullRights = new AccessRights();
			
			// Six resource names each receive AccessRights.Rights.All; any resource not in this
			// list gets no rights from this method.
			fullRights.AddRights("policies", AccessRights.Rights.All );
			fullRights.AddRights("logs", AccessRights.Rights.All );
			fullRights.AddRights("clients", AccessRights.Rights.All );
			fullRights.AddRights("globalPolicy", AccessRights.Rights.All );
			fullRights.AddRights("administration", AccessRights.Rights.All);
			fullRights.AddRights("domianPartitions", AccessRights.Rights.All);

			return fullRights;
		}

        [Caltavex.Utils.Exceptions.ThrowsAttribute(Caltavex.Utils.Exceptions.Errors.CANNOT_COMPLETE_OPERATION, "input principal is does not have the required rights to access the input resource")]
            public static void ValidateAccessRights(Caltavex.Utils.Trace.Tracer tracer, PrivilegedPrincipal principal, string resource, AccessRights.Rights rights)
        {
            // Delegates with throwException set to true, so a failed check always ends in an
            // exception rather than a return value.
            ValidateAccessRights(tracer, principal, resource, rights, true);
        }
        [Caltavex.Utils.Exceptions.ThrowsAttribute(Caltavex.Utils.Exceptions.Errors.CANNOT_COMPLETE_OPERATION, "input principal is does not have the required rights to access the input resource")]
        public static bool ValidateAccessRights(Caltavex.Utils.Trace.Tracer tracer, PrivilegedPrincipal principal, string resource, AccessRights.Rights rights, bool throwException)
		{
			bool isPrincipalHaveNeededRights = true;

			// Only the requested resource and rights are checked. When they are present, the
			// method returns true without logging.
			if(!principal.AccessRights.HasRights(resource, rights))
			{
                isPrincipalHaveNeededRights = false;

                // A null tracer skips the warning but does not change the outcome.
                if (tracer != null) {
                    tracer.Warning("{0} does not have {1} rights required to access {2}", principal.Identity.Name, rights, resource);
                }

                if (throwException)
                {
                    // The exception carries CANNOT_COMPLETE_OPERATION; when throwException is
                    // false, the caller gets false instead.
                    throw GetException(rights, resource);
                }
			}
			return isPrincipalHaveNeededRights;
		}

		/// <summary>
		/// Returns an Exception that signifies that the administrator user does not the have the needed login rights
		/// </summary>
		public static Caltavex.Utils.Exceptions.SOperationAbortedException GetException(AccessRights.Rights accessRights, params string[] resourceNames) 
		{
			return new Caltavex.Utils.Exceptions.SOperationAbortedException(Caltavex.Utils.Exceptions.Errors.CANNOT_COMPLETE_OPERATION);
		}
	}
}
