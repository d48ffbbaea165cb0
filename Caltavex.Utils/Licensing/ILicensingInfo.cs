namespace Caltavex.Utils.Licensing
{
    /// <summary>The features that the installed licence grants.</summary>
    public interface ILicensingInfo
    {
        bool IsFeatureEnabled(string featureName);
    }
}
