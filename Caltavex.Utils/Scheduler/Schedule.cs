using System;

namespace Caltavex.Utils.Scheduler
{
    /// <summary>When a scheduled task runs.</summary>
    public class Schedule
    {
        private readonly TimeSpan period_;

        protected Schedule(TimeSpan period)
        {
            if (period <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("period");
            }
            period_ = period;
        }

        /// <summary>
        /// A periodic schedule written as an element with a "period" attribute in TimeSpan form
        /// ("d.hh:mm:ss"), e.g. &lt;schedule period="1.00:00:00"/&gt; for once a day.
        /// </summary>
        public Schedule(System.Xml.XmlElement element)
            : this(TimeSpan.Parse(element.GetAttribute("period"), System.Globalization.CultureInfo.InvariantCulture))
        {
        }

        /// <summary>Every period, the first time one period after the scheduler starts.</summary>
        public static Schedule Periodic(TimeSpan period)
        {
            return new Schedule(period);
        }

        /// <summary>The time of the first run after the given time.</summary>
        public virtual DateTime GetNextRun(DateTime after)
        {
            return after + period_;
        }
    }
}
