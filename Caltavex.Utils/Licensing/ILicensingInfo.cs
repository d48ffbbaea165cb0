namespace Caltavex.Utils.Licensing
{
    /// <summary>The features that the installed licence grants.</summary>
    public interface ILicensingInfo
    {
        bool IsFeatureEnabled(string featureName);

        /// <summary>The names of the features the licence grants.</summary>
        System.Collections.Generic.IEnumerable<string> GetEnabledFeatures();
    }
}
