/*
 * Runs named features through FeatureUtils.Execute, either with a permission name, required rights
 * and the stored access-denied handler, or with arguments alone; subclasses wrap these calls in
 * typed methods.
 */
using Rights = Caltavex.Common.Login.AccessRights.Rights;

namespace Caltavex.UI.Common.Features
{
    public abstract class BaseFeaturesInvoker
    {
        private AccessDeniedHandler _accessDeniedFunc;

        protected object ExecuteFeature(string feature, string permission, Rights rights, params object[] args)
        {
            return FeatureUtils.Execute(feature, permission, rights, _accessDeniedFunc, args);
        }

        protected object ExecuteFeature(string feature, params object[] args)
        {
            return FeatureUtils.Execute(feature, args);
        }

        /// <summary>
        /// Write-only; until it is set, the permission overload passes a null handler.
        /// </summary>
        public AccessDeniedHandler AccessDeniedFunction
        {
            set { _accessDeniedFunc = value; }
        }
    }
}
