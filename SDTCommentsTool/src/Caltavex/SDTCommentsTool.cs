/*
 * Records free-text comments typed by the user through a tracer that is configured from an XML
 * file in the application folder. The constructor builds the controls, sets up branding and then
 * the tracer. Clicking Submit or pressing Ctrl+Enter in the text box goes through one shared write
 * routine. The form also logs when Windows asks to end the session, and loads its icon from
 * branding when it opens.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Caltavex.Utils.Resources;
using Caltavex.Utils.Trace;


namespace Caltavex
{
    public partial class SDTCommentsTool : Form
    {

        private const string TRACER_CONFIG_FILE = "SDTConfig.xml";

        private static Tracer tracer_;

        public SDTCommentsTool()
        {
            InitializeComponent();
            BrandingUtils.InitBranding();
            // This sets the static tracer_ that every handler here logs through, so it has to come
            // before those handlers can run.
            InitTracer_();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_QUERYENDSESSION)
            {
                tracer_.Info("Shutdown or Log off has been done");
            }

            // The message still goes on to base processing, so the default reply to the
            // end-session query is kept.
            base.WndProc(ref m);
        }

        private static int WM_QUERYENDSESSION = 0x0011;
        private void btSubmitClick_(object sender, EventArgs e)
        {
            WriteTraceInfo_();
        }

        private void WriteTraceInfo_()
        {
            // Empty text is not logged, but the box is still cleared and refocused either way.
            if (!string.IsNullOrEmpty(txtDescription_.Text))
            {
                tracer_.Info(txtDescription_.Text);
            }
            txtDescription_.Clear();
            txtDescription_.Focus();
        }

        private static void InitTracer_()
        {
            // The path is built from the application base, not the current directory, so the
            // config file must sit beside the executable.
            string tracerConfigPath = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, TRACER_CONFIG_FILE);
            TracerFactory.Configure(tracerConfigPath, false);
            tracer_ = TracerFactory.GetTracer(typeof(SDTCommentsTool));
        }

        private void btCloseClick_(object sender, EventArgs e)
        {
            Close();
        }

        private void SDTCommentsTool_Load(object sender, EventArgs e)
        {
            try
            {
                Icon = new Icon(new System.IO.MemoryStream(BrandingUtils.GetImage("MANAGEMENT_CONSOLE_ICON")));
            }
            catch (Exception ex)
            {
                // If the icon fails to load, the error is only traced and the form keeps its
                // default icon.
                tracer_.Error(ex);
            }
        }

        private void txtDescription__KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Return && e.Control)  // Check that CTRL + ENTER has been pressed
            {
                e.SuppressKeyPress = true;  // Eat the DING! key sound.
                WriteTraceInfo_();
            }
        }
    }
}
