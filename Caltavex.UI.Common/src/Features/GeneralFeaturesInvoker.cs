/*
 * Exposes general UI actions as typed methods, each passing a feature name from the nested
 * constants to the base invoker. Administration and policy actions add a permission name and a
 * required right, while ChangeRole and ValidateMailSender skip the permission check. Results come
 * back as object and are cast to the return type here.
 */
using System;
using Caltavex.Common.Mail;
using Rights = Caltavex.Common.Login.AccessRights.Rights;

namespace Caltavex.UI.Common.Features
{
    public class GeneralFeaturesInvoker : BaseFeaturesInvoker
    {
        public static class Features
        {

            public const string ShowDataLabeling = "ShowDataLabeling";
            public const string ChangeRole = "ChangeRole";
            public const string ShowAdministration = "ShowAdministration";
            public const string ShowAdministrationWithInitialPage = "ShowAdministrationWithInitialPage";
            public const string UpdateMailManager = "UpdateMailManager";
            public const string ValidateMailSender = "ValidateMailSender";
            public const string ShowGlobalPolicy = "ShowGlobalPolicy";
        }

        #region GeneralFeatures

        public void ChangeRole()
        {
            ExecuteFeature(Features.ChangeRole);
        }

        public void ShowAdministration()
        {
            ExecuteFeature(Features.ShowAdministration, "administration", Rights.Read);
        }

        public bool UpdateMailManager(MailManager mailManager)
        {
            // Unboxing to bool throws if the executed feature returns null or a non-boolean
            // object.
            return (bool)ExecuteFeature(Features.UpdateMailManager, "administration", Rights.Write, mailManager);
        }

        public Exception ValidateMailSender(MailSender tempSender)
        {
            // A reference cast, so a null result comes back as null rather than throwing.
            return (Exception)ExecuteFeature(Features.ValidateMailSender, tempSender);
        }

        public void OpenGlobalPolicy()
        {
            ExecuteFeature(Features.ShowGlobalPolicy, "globalPolicy", Rights.Read);
        }
        
        public void OpenDataLabeling()
        {
            // Data labeling is gated by the same "globalPolicy" permission as OpenGlobalPolicy.
            ExecuteFeature(Features.ShowDataLabeling, "globalPolicy", Rights.Read);
        }

        public void ShowAdministrationWithInitialPage( int initialPageId)
        {
          ExecuteFeature(Features.ShowAdministrationWithInitialPage, "administration", Rights.Read, initialPageId);
        }
      #endregion
    }
}
