using System;

namespace Caltavex.Utils
{
    /// <summary>Time values shared by the product.</summary>
    public static class TimingUtils
    {
        /// <summary>The date that stands for "never set".</summary>
        public static readonly DateTime DateTimeNullValue = DateTime.MinValue;

        /// <summary>The span of value units.</summary>
        public static TimeSpan GetTimeSpan(uint value, TimeUnits units)
        {
            switch (units)
            {
                case TimeUnits.Seconds: return TimeSpan.FromSeconds(value);
                case TimeUnits.Minutes: return TimeSpan.FromMinutes(value);
                case TimeUnits.Hours: return TimeSpan.FromHours(value);
                case TimeUnits.Days: return TimeSpan.FromDays(value);
                default: throw new ArgumentOutOfRangeException("units");
            }
        }
    }
}
