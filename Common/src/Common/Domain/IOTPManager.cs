using System;
using Caltavex.Utils.Exceptions;

namespace Caltavex.Common.Domain
{
    /// <summary>
    /// InitOTP returns one password hash for each of the five time periods.
    /// </summary>
    public interface IOTPManager : IDisposable
    {
        /// <summary>
        /// Initialize the OTP process on the client
        /// </summary>
        /// <param name="clientId">The ID of the client to init</param>
        [Throws(Errors.ClientIdInv, "Input client ID is invalid")]
        void InitOTP(string clientId, out byte[] period1PwdHash, out byte[] period2PwdHash, out byte[] period3PwdHash, out byte[] period4PwdHash, out byte[] period5PwdHash, out int sequenceLength, out int reInit);

        /// <summary>
        /// Get a new OTP for current client
        /// </summary>
        /// <param name="clientId">The ID of the client to init</param>
        [Throws(Errors.ClientIdInv, "Input client ID is invalid")]
        void GetNextOTP(string clientId, string note, OTPTimePeriods timePeriodIndex,
                    int expirationDurationInDays, out byte[] pwdHash, out int sequenceIndex);
    }
}
