using System.Text;

namespace Caltavex.Common.InspectorEntities
{
    /// <summary>
    /// This class should localize the file formats and categories
    /// to the relevant culture.
    /// </summary>
    public class FileFormatsLocalizer
    {
        #region Fields (3) 

        private const string _FILE_CATEGORIES_PREFIX = "FileCategories_";
        private System.Resources.ResourceManager _resourceManager;
        private System.Globalization.CultureInfo _cultureInfo;

        #endregion Fields 

        #region Constructors (1) 

        public FileFormatsLocalizer(System.Globalization.CultureInfo cultureInfo)
        {
            // Resources are looked up under this class's full name followed by ".Strings".
            _resourceManager = Caltavex.Utils.Resources.LocalizationUtils.OpenResource(typeof(FileFormatsLocalizer).FullName + ".Strings");
            _cultureInfo = cultureInfo;
        }

        #endregion Constructors 

        #region Public Methods (3) 

        /// <summary>
        /// Get the localized string for the given format name
        /// </summary>
        /// <param name="formatName">The file format name (equals to FileFormats enum strings).</param>
        /// <returns>Returns the localized string. Throws an exception in case of error.</returns>
        public string LocalizeFileFormat(string formatName)
        {
            // The format name must match a resource key exactly. These keys are the FileFormats
            // enum names.
            return Caltavex.Utils.Resources.LocalizationUtils.GetString(_resourceManager, _cultureInfo, formatName);
        }

        /// <summary>
        /// Get the localized string for the given file format enum entry.
        /// </summary>
        public string ToString(FileFormats format)
        {
            return Caltavex.Utils.Resources.LocalizationUtils.GetString(_resourceManager, _cultureInfo, format.ToString());
        }

        /// <summary>
        /// Get the localized string for the given file category enum entry.
        /// </summary>
        public string ToString(FileCategories category)
        {
            // Category keys carry the "FileCategories_" prefix so they cannot clash with format
            // names. For example, a category named Documents is looked up as
            // FileCategories_Documents.
            return Caltavex.Utils.Resources.LocalizationUtils.GetString(_resourceManager, _cultureInfo, _FILE_CATEGORIES_PREFIX + category.ToString());
        }

        #endregion Public Methods 
    }
}
