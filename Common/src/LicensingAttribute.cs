using System;

namespace Caltavex
{
    namespace Common
    {
        /// <summary>
        /// Custom Attribute class used to mark enumaeration fields and their
        /// corresponding application features licensing state.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class LicensingAttribute : Attribute
        {
            /// <summary>
            /// This is restricted to enum fields by AttributeUsage, linking a field to the feature
            /// that licenses it.
            /// </summary>
            public LicensingAttribute(ApplicationFeatures feature)
            {
                Feature = feature;
            }

            public ApplicationFeatures Feature { get; private set; }
        }

        /// <summary>
        ///  Custom Attribute class used to mark enumaeration fields and their
        ///  indicate their visibility in the console
        /// </summary>
        public class VisibleFeatureAttribute : Attribute
        {
            /// <summary>
            /// This carries no AttributeUsage, so it can be applied to any target, though it is
            /// read for enum fields.
            /// </summary>
            public VisibleFeatureAttribute(bool isVisibleFeature)
            {
                IsVisibleFeature = isVisibleFeature;
            }

            /// <summary>
            ///  Gets a value indicating whether the tagged feature must be visible in the GUI
            /// </summary>
            public bool IsVisibleFeature { get; private set; }
        }

        /// <summary>
        ///  Custom Attribute class used to mark enumaeration fields and
        ///  indicate whether they can be switched off
        /// </summary>
        public class TogglableFeatureAttribute : Attribute
        {
            public TogglableFeatureAttribute(bool togglable)
            {
                Togglable = togglable;
            }

            /// <summary>
            ///  Gets a value indicating whether the tagged feature can be switched off
            /// </summary>
            public bool Togglable { get; private set; }


            /// <summary>
            /// Feature must be an exact ApplicationFeatures member name. An unknown name makes
            /// GetMember return an empty array, and indexing it throws IndexOutOfRangeException.
            /// </summary>
            public static bool IsTogglable(string feature)
            {

                // Determine whether the passed application feature is Togglable

                var memberInfos = typeof(ApplicationFeatures).GetMember(feature);
                // Inherited attributes are not searched. A member without the attribute counts as
                // not togglable.
                var attributes = memberInfos[0].GetCustomAttributes(typeof(TogglableFeatureAttribute), false);
                return (attributes.Length > 0) && ((TogglableFeatureAttribute)attributes[0]).Togglable;
            }
        }
    }
}
