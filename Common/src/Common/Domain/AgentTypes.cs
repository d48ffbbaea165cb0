using System;

namespace Caltavex.Common.Domain
{
    /// <summary>
    /// Zero stands for an unknown or unset provider.
    /// </summary>
    public enum DirectoryProviderType
    {
        Unknown = 0,
        eDirectory = 1,
        ActiveDirectory = 2
    }

    /// <summary>
    /// The status of the host's encryption operation/state.
    /// </summary>
    public enum EncryptionStatus
    {
        /// <summary>
        /// Host reported that it's not encrypted (even though it might never been encrypted).
        /// </summary>
        NotEncrypted = 0,	   //Host not encrypted

        /// <summary>
        /// Host is currently decrypting.
        /// </summary>
        Decrypting = 1,		   //Host is decrypting - in process

        /// <summary>
        /// Host is currently encrypting.
        /// </summary>
        Encrypting = 2,		   //Host is encrypting - in process

        /// <summary>
        /// Host reported that it's encrypted.
        /// </summary>
        Encrypted = 3,		   //Host is encrypted

        /// <summary>
        /// Host's operating system is not supported by Encryptor.
        /// </summary>
        OSNotSupported = 4,	   //Host is in 'Not supported mode' - host is running on unsupported OS 

        /// <summary>
        /// Host reported that it's partially encrypted.
        /// </summary>
        PartiallyEncrypted = 5	   //Host is partialy encrypted
    }

    /// <summary>
    /// Status of content inspection on the client.
    /// </summary>
    public enum ContentInspectionStatus
    {
        /// <summary>
        /// If the policy is loaded, this value will reflect the client's connection
        /// to the policy server, otherwise this will be NotInitialized.
        /// </summary>
        NotInitialized = 0,
        /// <summary>
        /// Connected to policy server
        /// </summary>
        Connected = 1,
        /// <summary>
        /// Status is always set when policy is loaded, the true inspection status may be SlowLink, Connected, Disconnected
        /// </summary>
        SlowLink = 2,
        /// <summary>
        /// Content inspection on the client has a connection to the policy server but the client can not connect to it.
        /// </summary>
        Disconnected = 3		//Client content-inspection is in fail-open mode
    }

    /// <summary>
    /// The status of the discovery operation on the client.
    /// </summary>
    public enum DiscoveryStatus
    {
        /// <summary>
        /// Explicit values are kept for persisted or reported scan state.
        /// </summary>
        NotScanned = 0,
        Scanning = 1,
        ScanStoppedOnError = 2,
        ScanComplete = 3
    }

    /// <summary>
    /// Bit flags, so a client may report any combination of installed components.
    /// </summary>
    [Flags]
    public enum ClientComponents
    {
        Protector = 0x0001,
        Encryptor = 0x0002,
        Inspector = 0x0004,
        Discovery = 0x0008
    }

    /// <summary>
    /// InitOTP and IinitializeOTP share the value 228, so both map to the same notification and
    /// cannot be told apart by value.
    /// </summary>
    public enum ClientNotifications
    {
        SubmitLogs = 222,
        InitOTP = 228,	 //notifying client to fetch OTP of idle localac clients
        UpdateGPOPolicy = 223,
        UpdateRegPolicy = 225,
        IinitializeOTP = 228,
        SetPolicyServer = 232,
        DiscoveryScanNow = 235,
        /// <summary>
        /// Int32.MaxValue sits outside the numeric range of the others.
        /// </summary>
        SetPolicyServers = Int32.MaxValue
    }

    /// <summary>
    /// Zero-based indexes that select one of the five period hashes returned by the OTP
    /// initialisation.
    /// </summary>
    public enum OTPTimePeriods
    {
        TimePeriod1 = 0x0000,
        TimePeriod2 = 0x0001,
        TimePeriod3 = 0x0002,
        TimePeriod4 = 0x0003,
        TimePeriod5 = 0x0004,
    }
}
