/*
 * Exception carrying an SSL error code from ClientConstants along with the message and inner
 * exception; its Message appends that code so logged text shows it.
 */
using System;

namespace Caltavex
{
    /// <summary>
    /// Represents an exception specific to the Security Layer
    /// </summary>
    public class SecurityLayerException : Exception
    {
        private ClientConstants.SSLErrorCodes _errorCode;

        public SecurityLayerException(
               string message,
               Exception innerException,
               ClientConstants.SSLErrorCodes errorCode)
               : base(message, innerException)
        {
            _errorCode = errorCode;
        }

        /// <summary>
        /// Returns the full message
        /// </summary>
        public override string Message
        {
            get
            {
                // The enum is concatenated through ToString, giving text such as "Decrypt failed
                // Error Code: " followed by the member name.
                return base.Message + " Error Code: " + ErrorCode;
            }
        }

        public ClientConstants.SSLErrorCodes ErrorCode
        {
            get { return _errorCode; }
        }
    }
}
