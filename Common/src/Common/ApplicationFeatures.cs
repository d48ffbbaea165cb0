using System;

namespace Caltavex.Common
{ 
	#region Enum Declarations

	/// <summary>
	/// Flags enum: each feature is one bit, so values combine with bitwise OR and must stay powers
	/// of two. For example Protector | Reporter = 0x2 | 0x4 = 0x6.
	/// </summary>
	[Flags]
	public enum ApplicationFeatures : ulong
	{
		/// <summary>
		/// None is zero, so testing (flags &amp; None) != 0 is never true; compare against None
		/// with equality instead.
		/// </summary>
		[VisibleFeatureAttribute(false)]
		None = 0x000000000UL,
		[VisibleFeatureAttribute(false)]
		BuiltIn = 0x000000001UL,

		// NOTE TO DEVELOPERS: Visible features are mainly used on inspector. Such are set to true/false in the Features table.

		[VisibleFeatureAttribute(true)]
		Protector = 0x000000002UL,
		[VisibleFeatureAttribute(true)]
		Reporter = 0x000000004UL,
		[VisibleFeatureAttribute(true)]
		MediaEncryption = 0x000000008UL,
		[VisibleFeatureAttribute(true)]
		ProtectorFileShadowing = 0x000000010UL,
		[VisibleFeatureAttribute(true)]
		Encryptor = 0x000000020UL,
		[VisibleFeatureAttribute(true)]
		InspectorEndpoint = 0x000000040UL,
		[VisibleFeatureAttribute(true)]
		InspectorNetwork = 0x000000080UL,
		[VisibleFeatureAttribute(true)]
		Discoverer = 0x000000100UL,
		[VisibleFeatureAttribute(true)]
		ContentBasedDataClassification = 0x000000200UL,	// value 512
		[VisibleFeatureAttribute(true)]
		InspectorPrivacyProtectionMode = 0x000000400UL,		// PPM Status - Used for counters. For license see PRIVPROT/ALLOW_PPM
		[VisibleFeatureAttribute(true)]
		SecureDevice = 0x000000800UL,		// CD Protector - Used for counters - not counted on client side, contains run-dependent data (client serve table)
		[VisibleFeatureAttribute(true)]
		ProtectorMac = 0x000001000UL,		// Mac Client
		[VisibleFeatureAttribute(true)]
		AntiVirus = 0x000002000UL,			// Overall anti virus class status
		[VisibleFeatureAttribute(true)]
		DiscovererMac = 0x000004000UL,		// Mac Discoverer
		[VisibleFeatureAttribute(true)]
		MobileAuthorization = 0x000008000UL,// Mobile authorization
		/// <summary>
		/// Bit 0x10000 is not assigned here, so the next feature after MobileAuthorization (0x8000)
		/// is 0x20000.
		/// </summary>
		[VisibleFeatureAttribute(true)]
		ReverseProxy = 0x000020000UL,	// Gateway as a reverse proxy
		[VisibleFeatureAttribute(true)]
		RedirectedStorage = 0x000040000UL,	// Two phase processing with the help of an external storage.
		/// <summary>
		/// Hidden from the visible feature list but marked as togglable, unlike the other features.
		/// </summary>
		[VisibleFeatureAttribute(false)]
		[TogglableFeatureAttribute(true)]
		ERASIntegration = 0x000080000UL,

		/// <summary>
		/// Any new feature must take an unused bit, or two features would share
		/// one and both test as present.
		/// </summary>
		[VisibleFeatureAttribute(true)]
		UATP =					0x000100000UL,

		// Agent capabilities that newer agent versions add (DlpPolicyUtils.AdjustFeaturesToAgentCapabilities).
		[VisibleFeatureAttribute(false)]
		MiscCommandsSupport =	0x000200000UL,
		[VisibleFeatureAttribute(false)]
		TrayIconNotificationBubble = 0x000400000UL,
		[VisibleFeatureAttribute(false)]
		KeyboardMonitoring =	0x000800000UL,
		[VisibleFeatureAttribute(false)]
		PrinterMonitoring =		0x001000000UL,
		[VisibleFeatureAttribute(false)]
		SdeZonePattern =		0x002000000UL,
		[VisibleFeatureAttribute(false)]
		DataBackup =			0x004000000UL,
		[VisibleFeatureAttribute(false)]
		QuarantineCommand =		0x008000000UL,
		/// <summary>The licence of the data protection agent, which takes its policies from the registry.</summary>
		DataProtection =		0x010000000UL,
	}
	#endregion
}
