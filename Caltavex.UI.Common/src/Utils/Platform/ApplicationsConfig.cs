/*
 * Builds lists of application names from ApplicationFeatures values, one filtered by licensing and
 * one unconditional. The licensing service is fetched once in the constructor and queried again on
 * every read of the filtered list. Both lists keep the same fixed order and are newly built on
 * each read, so changing one does not affect later reads.
 */
using System.Collections.Generic;
using Caltavex.Common;
using Caltavex.Utils.Services;
using Caltavex.Utils.Licensing;

namespace Caltavex.UI.Common.Utils.Platform
{
    public class ApplicationsConfig
    {
        private ILicensingInfo _licensingInfo;

        public ApplicationsConfig(IServiceRegistry serviceReg)
        {
            _licensingInfo = serviceReg.GetService<ILicensingInfo>();
        }

        public IList<string> AvailableApplicationNames
        {
            get
            {
                List<string> retVal = new List<string>();

                // The string checked is the same one added to the list, so if only AuditManager is
                // enabled the result holds just that name.
                if (_licensingInfo.IsFeatureEnabled(ApplicationFeatures.Policies.ToString()))
                {
                    retVal.Add(ApplicationFeatures.Policies.ToString());
                }

                if (_licensingInfo.IsFeatureEnabled(ApplicationFeatures.DirectoryProxy.ToString()))
                {
                    retVal.Add(ApplicationFeatures.DirectoryProxy.ToString());
                }

                if (_licensingInfo.IsFeatureEnabled(ApplicationFeatures.AuditManager.ToString()))
                {
                    retVal.Add(ApplicationFeatures.AuditManager.ToString());
                }

                if (_licensingInfo.IsFeatureEnabled(ApplicationFeatures.SecurityReporter.ToString()))
                {
                    retVal.Add(ApplicationFeatures.SecurityReporter.ToString());
                }

                return retVal;
            }
        }

        /// <summary>
        /// Holds the same four names as AvailableApplicationNames, in the same order, without any
        /// licensing check, so a new application belongs in both lists.
        /// </summary>
        public IList<string> AllApplicationNames
        {
            get
            {
                List<string> retVal = new List<string>();

                retVal.Add(ApplicationFeatures.Policies.ToString());
                retVal.Add(ApplicationFeatures.DirectoryProxy.ToString());
                retVal.Add(ApplicationFeatures.AuditManager.ToString());
                retVal.Add(ApplicationFeatures.SecurityReporter.ToString());

                return retVal;
            }
        }

    }
}
