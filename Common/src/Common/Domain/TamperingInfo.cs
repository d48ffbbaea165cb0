/*
 * Records whether tampering was detected and the date tied to it, with equality over both fields.
 */
using System;

namespace Caltavex.Common.Domain
{
    [Serializable()]
    public class TamperingInfo
    {
        /// <summary>
        /// Starts not tampered. Date is the current local time, unlike SuspendInfo, which uses UTC.
        /// </summary>
        public TamperingInfo()
        {
            IsTampered = false;
            Date = DateTime.Now;
        }

        /// <summary>
        /// Supplying a date always marks the info as tampered.
        /// </summary>
        public TamperingInfo(DateTime date)
        {
            IsTampered = true;
            Date = date;
        }

        public TamperingInfo(TamperingInfo tamperingInfo)
        {
            IsTampered = tamperingInfo.IsTampered;
            Date = tamperingInfo.Date;
        }

        public bool IsTampered { get; set; }
        public DateTime Date { get; set; }

        /// <summary>
        /// obj must be a non-null TamperingInfo, since the direct cast throws otherwise.
        /// </summary>
        public override bool Equals(object obj)
        {
            TamperingInfo tamperingInfo = (TamperingInfo)obj;
            return (tamperingInfo.Date.Equals(Date) &&
                    tamperingInfo.IsTampered.Equals(IsTampered));
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
