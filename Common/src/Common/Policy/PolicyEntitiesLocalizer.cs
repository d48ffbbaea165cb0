/*
 * Localizes text by looking up placeholder keys in a resource set for the culture fixed at
 * construction. The resource set is named after the class's full name with ".Strings" appended.
 * Localize hands the whole text, the key pattern, the resources and the culture to
 * LocalizationUtils. GetString reads a single named entry directly.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Resources;
using System.Globalization;
using Caltavex.Utils;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Resources;

namespace Caltavex.Common.Policy
{
    /// <summary>
    ///  Usage:
    ///  PolicyEntitiesLocalizer localizer = new ...(cultureInfo);
    ///  string localizedText = localizer.Localize(nonLocalizeText);
    /// </summary>
    public class PolicyEntitiesLocalizer : ILocalizer
    {
        #region Constructors

        public PolicyEntitiesLocalizer(CultureInfo cultureInfo)
        {
            // Because the name comes from the type's full name, moving or renaming the class
            // changes which resource set is opened.
            string resourcesFileName = typeof(PolicyEntitiesLocalizer).FullName + ".Strings";
            resourceManager_ = LocalizationUtils.OpenResource(resourcesFileName);
            cultureInfo_ = cultureInfo;
        }
        #endregion

        #region Publics

        public string Localize(string text)
        {
            return LocalizationUtils.Localize(text, LocalizationKeyRegex, resourceManager_, cultureInfo_);
        }

        public string GetString(string name)
        {
            // ResourceManager.GetString returns null when the name has no entry.
            return resourceManager_.GetString(name, cultureInfo_);
        }

        #endregion

        #region Static Members

        /// <summary>
        /// Matches a key wrapped in double exclamation marks, for example "!!Title!!", and captures
        /// "Title" in group 1. Only letters, digits and underscores may appear between the markers.
        /// </summary>
        public static readonly Regex LocalizationKeyRegex = new Regex("!!(\\w+)!!", RegexOptions.Compiled);

        #endregion

        #region Members

        private ResourceManager resourceManager_;
        private CultureInfo cultureInfo_;

        #endregion
    }
}
