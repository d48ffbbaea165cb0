using System;
using System.Diagnostics;
using System.Text;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils
{
    /// <summary>
    /// Opens a new e-mail in the user's mail program through a mailto: link: recipient, subject and
    /// body are each optional.
    /// </summary>
    public class MailLauncher
    {
        private readonly Tracer tracer_;
        private readonly bool asynchronous_;

        /// <summary>
        /// When asynchronous is set, the mail program is started on a pool thread, so a slow start
        /// does not hold the window, and a failure is traced; otherwise a failure is thrown.
        /// </summary>
        public MailLauncher(Tracer tracer, bool asynchronous)
        {
            tracer_ = tracer;
            asynchronous_ = asynchronous;
        }

        /// <summary>The mailto: link of the e-mail, e.g. "mailto:a@b.com?subject=Hi%20there".</summary>
        private static string BuildMailTo_(string to, string subject, string body)
        {
            StringBuilder link = new StringBuilder("mailto:");
            link.Append(Uri.EscapeDataString(to ?? string.Empty).Replace("%40", "@"));
            char separator = '?';
            if (!string.IsNullOrEmpty(subject))
            {
                link.Append(separator).Append("subject=").Append(Uri.EscapeDataString(subject));
                separator = '&';
            }
            if (!string.IsNullOrEmpty(body))
            {
                link.Append(separator).Append("body=").Append(Uri.EscapeDataString(body));
            }
            return link.ToString();
        }

        public void SendEMail(string to, string subject, string body)
        {
            string link = BuildMailTo_(to, subject, body);
            if (!asynchronous_)
            {
                Launch_(link);
                return;
            }
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    Launch_(link);
                }
                catch (Exception e)
                {
                    if (tracer_ != null)
                    {
                        tracer_.Error(e, "Cannot start the mail program for {0}", link);
                    }
                }
            });
        }

        private static void Launch_(string link)
        {
            ProcessStartInfo info = new ProcessStartInfo(link);
            info.UseShellExecute = true;
            using (Process.Start(info))
            {
            }
        }
    }
}
