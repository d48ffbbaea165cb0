/*
 * Records whether a suspension is in effect, when it started and how long it lasts, with
 * value-style equality over those three fields.
 */
using System;

namespace Caltavex.Common.Domain
{
    [Serializable()]
    public class SuspendInfo
    {
        /// <summary>
        /// Starts not suspended, with Start set to the current UTC time and a zero duration.
        /// </summary>
        public SuspendInfo()
        {
            IsSusspend = false;
            Start = DateTime.UtcNow;
            DurationInMinutes = TimeSpan.Zero; 
        }

        /// <summary>
        /// Using this constructor always marks the state as suspended, even when the duration is
        /// zero.
        /// </summary>
        public SuspendInfo(DateTime start, TimeSpan durationInMinutes)
        {
            IsSusspend = true;
            Start = start;
            DurationInMinutes = durationInMinutes;
        }

        public SuspendInfo(SuspendInfo susspendInfo)
        {
            IsSusspend = susspendInfo.IsSusspend;
            Start = susspendInfo.Start;
            DurationInMinutes = susspendInfo.DurationInMinutes;
        }

        public bool IsSusspend { get; set; }
        public DateTime Start { get; set; }
        public TimeSpan DurationInMinutes { get; set; }

        /// <summary>
        /// Compares all three fields. obj must be a non-null SuspendInfo, because the direct cast
        /// throws for any other type and the member access throws for null.
        /// </summary>
        public override bool Equals(object obj)
        {
            SuspendInfo suspendInfo = (SuspendInfo) obj;
            return (suspendInfo.IsSusspend.Equals(IsSusspend) &&
                    suspendInfo.DurationInMinutes.Equals(DurationInMinutes) &&
                    suspendInfo.Start.Equals(Start));
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
