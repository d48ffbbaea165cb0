using System;
using System.Diagnostics;
using System.Windows.Forms;
using Caltavex.Utils;
using Caltavex.Utils.Trace;

namespace Caltavex.UI.Common.Messaging.Controls
{
    /// <summary>
    /// A link of a message window that starts the configured process with its arguments when it
    /// is clicked; a failure to start it is traced.
    /// </summary>
    public class MCActionLinkControl : LinkLabel
    {
        private static readonly Tracer tracer_ = TracerFactory.GetTracer(typeof(MCActionLinkControl));
        private readonly ActionLinkConfig config_;
        private readonly string id_;

        public MCActionLinkControl(ActionLinkConfig config, string id)
        {
            ArgumentGuard.NotNull(config, "config");
            config_ = config;
            id_ = id;
            AutoSize = false;
            Text = config.Text;
            Height = PreferredHeight;
        }

        /// <summary>The control id of the link in the template.</summary>
        public string Id
        {
            get { return id_; }
        }

        protected override void OnLinkClicked(LinkLabelLinkClickedEventArgs e)
        {
            base.OnLinkClicked(e);
            try
            {
                Process.Start(new ProcessStartInfo(config_.Process, config_.Args) { UseShellExecute = true });
                Links[0].Visited = true;
            }
            catch (Exception ex)
            {
                tracer_.Error(ex, "Failed starting the action link's process {0}", config_.Process);
            }
        }
    }
}
