/*
 * Runs features looked up by name in FeatureManager, optionally after an access check by a
 * validator that is fetched by name from the dependency container on every call.
 */
using Caltavex.Common.Login;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Platform.Features;

namespace Caltavex.UI.Common.Features
{
	public abstract class FeatureUtils
	{
		public static bool ValidateAccessRights(string permission, AccessRights.Rights rights, bool throwException)
		{
            var validator = DIUtils.GetComponent<AccessRightsValidator>("AccessRightsValidator");
            return validator.Validate(permission, rights, throwException);
		}

		public static object Execute(string feature, params object[] args)
		{
			return FeatureManager.GetFeature(feature).Execute(args);
		}

		public static object Execute(string feature, string permission, AccessRights.Rights rights, AccessDeniedHandler accessDeniedFunc, params object[] args)
		{
			// A denial with a handler calls the handler and returns null without running the
			// feature; with no handler the Boolean result is ignored and the validator is asked to
			// throw instead.
			if (accessDeniedFunc != null)
			{
				if (!ValidateAccessRights(permission, rights, false))
				{
					accessDeniedFunc.Invoke(feature, permission, rights);
					return null;
				}
			}
			else
			{
				ValidateAccessRights(permission, rights, true);
			}

			return FeatureManager.GetFeature(feature).Execute(args);
		}
	}
}
