/*
 * Holds a protector controller's state: the type and protection status kept by the base class,
 * plus suspension time left, disk encryption status and progress, a technician flag and
 * authentication status, each behind a plain property.
 */
using System;
using Caltavex.Common.Policy;
using Caltavex.Common.InspectorEntities;

namespace Caltavex
{
    /// <summary>
    /// Marks the private fields for runtime serialization, so renaming or removing one changes the
    /// serialized form.
    /// </summary>
    [Serializable()]
    public class ProtectorControllerState : DefaultContollerState
    {
        long suspensionLeft_;
        Common.Encryptor.HardDiskEncryptionStatus encryptionStatus_;
        int encryptionProgress_;
        bool isTechnicianUser_;
        AuthenticationStatus authenticationStatus_;

        /// <summary>
        /// Only base values are set; other fields keep defaults (zero, false, enum zero) until
        /// assigned.
        /// </summary>
        public ProtectorControllerState(string controllerType, ProtectionStatus controllerState)
            : base(controllerType, controllerState)
        {

        }

        public long SuspensionLeft
        {
            set { suspensionLeft_ = value; }
            get { return suspensionLeft_; }
        }
        public AuthenticationStatus AuthenticationStatus
        {
            set { authenticationStatus_ = value; }
            get { return authenticationStatus_; }
        }

        public Common.Encryptor.HardDiskEncryptionStatus EncryptionStatus
        {
            set { encryptionStatus_ = value; }
            get { return encryptionStatus_; }
        }

        public int EncryptionProgress
        {
            // Stored as given, with no range check.
            set { encryptionProgress_ = value; }
            get { return encryptionProgress_; }
        }

        public bool IsTechnicianUser
        {
            set { isTechnicianUser_ = value; }
            get { return isTechnicianUser_; }
        }
    }
}
