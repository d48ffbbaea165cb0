using System;
using System.Threading;

namespace Caltavex.Utils.OS.WinOS
{
    public delegate void OSMonitorSignalledHandler(BaseOSMonitor sender, EventArgs e);

    /// <summary>
    /// Watches a state of the machine that should hold (a file, a registry value, an ini entry).
    /// Once started it checks the state every few seconds; the first time the state no longer
    /// holds, it stops and raises Signalled. Start arms it again.
    /// </summary>
    public abstract class BaseOSMonitor
    {
        private static readonly TimeSpan CHECK_PERIOD = TimeSpan.FromSeconds(2);

        private readonly object lock_ = new object();
        private Timer timer_;

        public event OSMonitorSignalledHandler Signalled;

        /// <summary>
        /// Set by the owner to tell which application the monitor belongs to.
        /// </summary>
        public string Tag { get; set; }

        public void Start()
        {
            lock (lock_)
            {
                if (timer_ == null)
                {
                    timer_ = new Timer(Check_, null, CHECK_PERIOD, CHECK_PERIOD);
                }
            }
        }

        public void Stop()
        {
            lock (lock_)
            {
                if (timer_ != null)
                {
                    timer_.Dispose();
                    timer_ = null;
                }
            }
        }

        /// <summary>
        /// True while the watched state holds.
        /// </summary>
        protected abstract bool IsStateValid_();

        private void Check_(object state)
        {
            bool valid;
            try
            {
                valid = IsStateValid_();
            }
            catch (Exception)
            {
                // A state that cannot be read (a locked file, a denied key) is checked again next time.
                return;
            }

            lock (lock_)
            {
                if (valid || timer_ == null)
                {
                    return;
                }
                timer_.Dispose();
                timer_ = null;
            }

            OSMonitorSignalledHandler handler = Signalled;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
