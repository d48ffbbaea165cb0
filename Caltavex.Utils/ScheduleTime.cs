using System;
using System.Globalization;

namespace Caltavex.Utils
{
    /// <summary>A time of day, to the minute, written "HH:mm" (24-hour clock).</summary>
    [Serializable]
    public class ScheduleTime
    {
        private const string Format = "HH:mm";

        private readonly int hour_;
        private readonly int minute_;

        public ScheduleTime(int hour, int minute)
        {
            if (hour < 0 || hour > 23)
            {
                throw new ArgumentOutOfRangeException("hour");
            }
            if (minute < 0 || minute > 59)
            {
                throw new ArgumentOutOfRangeException("minute");
            }
            hour_ = hour;
            minute_ = minute;
        }

        /// <summary>Reads "HH:mm" (also "H:mm"); throws FormatException otherwise.</summary>
        public static ScheduleTime Parse(string time)
        {
            if (time == null)
            {
                throw new ArgumentNullException("time");
            }
            DateTime parsed = DateTime.ParseExact(time.Trim(), new string[] { Format, "H:mm" },
                CultureInfo.InvariantCulture, DateTimeStyles.None);
            return new ScheduleTime(parsed.Hour, parsed.Minute);
        }

        /// <summary>The time since midnight.</summary>
        public TimeSpan ToTimeSpan()
        {
            return new TimeSpan(hour_, minute_, 0);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}", hour_, minute_);
        }
    }
}
