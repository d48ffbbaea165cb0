using System;
using System.Collections.Generic;

namespace Caltavex
{
    namespace Common
    {
        /// <summary>
        /// Helper class used to retrieve the features listed in the
        /// ApplicationFeatures enumeration.
        /// </summary>
        public static class ApplicationFeaturesFactory
        {
            /// <summary>
            /// Retrieves all the Application Features that are specified in ApplicationFeatures enumeration.
            /// </summary>
            /// <returns></returns>
            public static IList<ApplicationFeatures> GetAllFeatures()
            {
                // retrieve all the application features that are specified in ApplicationFeatures enumeration .

                var applicationFeaturesValues = Enum.GetValues(typeof(ApplicationFeatures));
                // The capacity is one less than the value count to leave out None. It is only a
                // sizing hint.
                var allFeatures = new List<ApplicationFeatures>(applicationFeaturesValues.Length - 1);

                foreach (ApplicationFeatures enumValue in applicationFeaturesValues)
                {
                    // None is excluded from the result, so every returned value is a real feature.
                    if (enumValue != ApplicationFeatures.None)
                    {
                        allFeatures.Add(enumValue);
                    }
                }

                return allFeatures;
            }


            /// <summary>
            /// Retrieves the names of the togglable Application Features that are specified in ApplicationFeatures enumeration.
            /// </summary>
            /// <returns></returns>
            public static ICollection<string> GetTogglableFeatureNames()
            {
                // retrieve the togglable application features that are specified in ApplicationFeatures enumeration .

                var featureNames = Enum.GetNames(typeof(ApplicationFeatures));
                var togglableFeatures = new List<string>();

                foreach (var name in featureNames)
                {
                    // Each name comes from Enum.GetNames, so the member lookup in IsTogglable
                    // always finds it.
                    if (TogglableFeatureAttribute.IsTogglable(name))
                    {
                        togglableFeatures.Add(name);
                    }
                }

                return togglableFeatures;
            }
        }
    }
}
