namespace Caltavex.Utils.Resources
{
    /// <summary>Localizes texts in which resource keys are marked, and looks up single strings.</summary>
    public interface ILocalizer
    {
        /// <summary>The text with each marked resource key replaced by its localized string.</summary>
        string Localize(string text);

        /// <summary>The localized string of the name, or null when there is none.</summary>
        string GetString(string name);
    }
}
