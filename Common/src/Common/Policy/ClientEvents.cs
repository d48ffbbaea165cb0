/*
 * Numeric codes for client events, backed by ulong. They are single codes, not flags: the enum has
 * no Flags attribute. Some values share bits, such as HostNameChanged (0x40001) and
 * UninstallFailed (0x40000).
 */
using System.Resources;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Resources;

namespace Caltavex.Common.Policy
{
	public enum ClientEvents : ulong
	{
		SentEvents              = 0x00040,

		FailedToSendEvents		= 0x00080,

		StartedLogging          = 0x00020,

		PolicyUpdated           = 0x00100,

		PolicyUpdateFailed      = 0x00200,

		InternalError           = 0x00400,

		FileLimitExceeded       = 0x00800,

		DiskSizeExceeded        = 0x01000,

		//just a suspension event
		Suspended               = 0x02000,

		//an admin resume or suspension
		AdminSuspended          = 0x200000,

		SuspensionFailure       = 0x04000,

		Resumed                 = 0x08000,

		Installed               = 0x10000,

		Uninstalled             = 0x20000,

		UninstallFailed         = 0x40000,

		Tampering               = 0x80000,

		Status                  = 0x100000,

		BadAdminPwd             = 0x400000,

		FileCacheFull           = 0x70000001,

		/// <summary>
		/// Works out to 0x70000002.
		/// </summary>
		FileCacheResumed        = FileCacheFull + 1,

		//hdEncryption
		HDEOSNotSupported       = 0x70000020,

		/// <summary>
		/// The HD codes run from 0x70000005 to 0x70000014, with HDEOSNotSupported at 0x70000020
		/// listed ahead of them.
		/// </summary>
		HDEncryptionStarted     = 0x70000005,

		HDEncryptionFinished    = 0x70000007,

		HDDecryptionStarted     = 0x70000008,

		HDDecryptionFinished    = 0x7000000A,

		HDPartialEncryption     = 0x70000010,

		HDEncryptionFailed      = 0x70000011,

		HDWrongAccessPwd        = 0x7000000C,

		HDNotAuthenticatedAccess = 0x7000000D,

		HDUserEnrolled          = 0x70000012,

		HDTechnicianUserAccess  = 0x70000013,

		HDUserAuthenticationFailure  = 0x70000014,

		HostNameChanged         = 0x40001,

		/// <summary>
		/// 0x100000000 fits only because the enum is backed by ulong; neither int nor uint could
		/// hold it.
		/// </summary>
		ClientMissingEvents = 0x100000000,

        UserAuthenticationFailure = 0x100000001,

        MachineAuthenticationFailure = 0x100000002,

        #region Mobile Events
        /// <summary>
        /// 0x80000000 and above are also beyond int range; the mobile codes skip 0x80000002.
        /// </summary>
        MobileDeviceAuthenticated = 0x80000000,

        MobileDeviceAuthenticationFailed = 0x80000001,

        MobileDeviceLocked = 0x80000003,

        MobileDevicePending = 0x80000004,
        #endregion
	}
}
