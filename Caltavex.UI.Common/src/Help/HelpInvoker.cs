using System;

using Caltavex.Utils.Platform.Features;

namespace Caltavex.UI.Common.Help
{
    /// <summary>
    /// Shows help through the ShowHelp platform feature rather than opening help files directly.
    /// </summary>
    public class HelpInvoker
    {
        /// <summary>
        /// Shows the help for the passed topic.
        /// </summary>
        /// <param name="helpTopic">The help topic to show.</param>
        public void ShowHelp(string helpTopic)
        {
            // The topic string goes to the feature unchanged; how it is handled is up to that
            // feature.
            Feature feature = FeatureManager.GetFeature(Features.ShowHelp);
            feature.Execute(helpTopic);
        }

        /// <summary>
        /// Internal class for holding features
        /// </summary>
        public class Features
        {
            public const String ShowHelp = "ShowHelp";
        }
    }
}
