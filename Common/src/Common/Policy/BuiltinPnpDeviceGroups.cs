using System;

namespace Caltavex.Common.Policy
{
	/// \brief Seperate the built in PnP device group from specific group definitions
	/// \brief the reason from using this enum in on definitely no meant to be compatible with C++, 
	/// the enum value must fetch a member in the database
	[Flags]
	public enum BuiltinPnpDeviceGroups
	{
		/// <summary>
		/// Values must match database members, as noted above; do not renumber.
		/// </summary>
		Printing			= 0x00000020,
		Hid					= 0x00000040,
		Imaging				= 0x00000080,
		Networking			= 0x00000100,
		AudioVideo			= 0x00000400,
		SmartCards			= 0x00000800,
		ContentSecurity		= 0x00002000,

		WinCEDevices		= 0x01000000,
		BlackberryDevices	= 0x02000000,
		PalmOSDevices		= 0x04000000,
		SymbianDevices		= 0x08000000,
		MobilePhones		= 0x10000000,
		KeyLoggers			= 0x20000000,
		/// <summary>
		/// IPhones and Android are MobilePhones + 1 and + 2, so they share MobilePhones' bit and a
		/// flag test for MobilePhones also matches them.
		/// </summary>
		IPhones				= MobilePhones + 1,
		Android				= MobilePhones + 2,

		Unknown				= 0x00040000,
	}
}
