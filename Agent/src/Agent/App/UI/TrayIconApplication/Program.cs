using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Caltavex;
using Caltavex.Utils.Resources;

[assembly: InternalsVisibleTo("Tray.Tests")]

namespace Agent.App.UI.TrayIconApplication
{
    /// <summary>
    /// The tray application's start: "Agent.exe" runs in the tray, "Agent.exe /options" shows the
    /// Options window as soon as the agent is reached, and "Agent.exe &lt;volume file&gt;" asks the agent
    /// to open that encrypted volume (the exit code is the agent's answer).
    /// </summary>
    internal static class Program
    {
        private const string OPTIONS_ARGUMENT = "/options";

        [STAThread]
        private static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            BrandingUtils.InitBranding();

            bool showOptionsDialog = args.Length > 0 && string.Equals(args[0], OPTIONS_ARGUMENT, StringComparison.OrdinalIgnoreCase);
            if (args.Length > 0 && !showOptionsDialog)
            {
                return (int)AppContext.OpenEncryptedVolume(args[0], AgentUtils.CreateTracer("DataProtectionAgent"));
            }

            Application.Run(new AppContext(showOptionsDialog));
            return 0;
        }
    }
}
