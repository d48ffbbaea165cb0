/*
 * Names the administrator message types and the groups they fall into. Each typed message from
 * SuspendProtection through MissingEncryptionApplication carries an AdminMessageTypes attribute,
 * whose Group property names its AdminMessageGroups member. The legacy device messages at the end
 * carry none. All values in both enums come from position.
 */
using System.Resources;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Resources;

namespace Caltavex.Common.Policy
{
	/// <summary>
	/// Group values are positional from AntiVirus = 0, so reordering changes the numbers the
	/// attributes resolve to.
	/// </summary>
	public enum AdminMessageGroups
	{
		AntiVirus,
		Inspection,
		MediaEncryption,
		MediaEncryptionOtherOrganization,
		Encryption,
		Suspension,
		UpdatePolicy,
		File,
		DataEncryptionIntegration
	}

	/// <summary>
	/// The 24 attributed members take 0 through 23, so the legacy list starts at
	/// SENT_TO_DEVICE_STOP = 24.
	/// </summary>
	public enum AdminMessageTypes
	{
		[AdminMessageTypes(Group = AdminMessageGroups.Suspension)]
		SuspendProtection,

		[AdminMessageTypes(Group = AdminMessageGroups.Suspension)]
		ResumeProtection,

		[AdminMessageTypes(Group = AdminMessageGroups.UpdatePolicy)]
		UpdatePolicy,

		[AdminMessageTypes(Group = AdminMessageGroups.Encryption)]
		MachineBlocked,

		[AdminMessageTypes(Group = AdminMessageGroups.Inspection)]
		InspectionBegin,

		[AdminMessageTypes(Group = AdminMessageGroups.Inspection)]
		InspectionEnd,

		[AdminMessageTypes(Group = AdminMessageGroups.Inspection)]
		NonSpooledPrinters,

        /// <summary>
        /// UserAuthenticationFailed, LocalUserAuthenticationFailed and Hibernation join
        /// MachineBlocked in the Encryption group.
        /// </summary>
        [AdminMessageTypes(Group = AdminMessageGroups.Encryption)]
		UserAuthenticationFailed,

		[AdminMessageTypes(Group = AdminMessageGroups.Encryption)]
		LocalUserAuthenticationFailed,

		[AdminMessageTypes(Group = AdminMessageGroups.Encryption)]
		Hibernation,

		[AdminMessageTypes(Group = AdminMessageGroups.File)]
		HideFileMessages,

		[AdminMessageTypes(Group = AdminMessageGroups.File)]
		ResumeFileMessages,

		[AdminMessageTypes(Group = AdminMessageGroups.AntiVirus)]
		AntiVirusScanStart,

		[AdminMessageTypes(Group = AdminMessageGroups.AntiVirus)]
		AntiVirusScanAskUser,

		[AdminMessageTypes(Group = AdminMessageGroups.AntiVirus)]
		AntiVirusScanEnd,

		[AdminMessageTypes(Group = AdminMessageGroups.AntiVirus)]
		AntiVirusScanFail,

		[AdminMessageTypes(Group = AdminMessageGroups.MediaEncryption)]
		MediaEncrypt,

		/// <summary>
		/// MediaEncryptOther and MediaDecryptNoPassword go to MediaEncryptionOtherOrganization,
		/// while the other Media members go to MediaEncryption.
		/// </summary>
		[AdminMessageTypes(Group = AdminMessageGroups.MediaEncryptionOtherOrganization)]
		MediaEncryptOther,

		[AdminMessageTypes(Group = AdminMessageGroups.MediaEncryptionOtherOrganization)]
		MediaDecryptNoPassword,

		[AdminMessageTypes(Group = AdminMessageGroups.MediaEncryption)]
		MediaDecryptPwdExceeded,
		
		[AdminMessageTypes(Group = AdminMessageGroups.MediaEncryption)]
		MediaDecryptPwdRequired,

		[AdminMessageTypes(Group = AdminMessageGroups.MediaEncryption)]
		MediaDecryptWrongPassword,

		[AdminMessageTypes(Group = AdminMessageGroups.MediaEncryption)]
		MediaBurnBlocked,

        [AdminMessageTypes(Group = AdminMessageGroups.DataEncryptionIntegration)]
        MissingEncryptionApplication,

		// Device messages of the legacy protector (no group).
		SENT_TO_DEVICE_STOP, RECEIVED_FROM_DEVICE_STOP, SENT_TO_DEVICE_COMPLETE, RECEIVED_FROM_DEVICE_COMPLETE,
		/// <summary>
		/// Counting on from 24, BLOCK is 28 and SAVE_BACKUP_DATA is 34.
		/// </summary>
		BLOCK, READ_ONLY, ENCRYPT, NO_ENCRYPTION, ALLOW, ALERT, SAVE_BACKUP_DATA
	}
}
