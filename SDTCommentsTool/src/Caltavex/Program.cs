using System;
using System.Windows.Forms;

namespace Caltavex
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This must run before any window is created, so it stays ahead of Run.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SDTCommentsTool());
        }
    }
}
