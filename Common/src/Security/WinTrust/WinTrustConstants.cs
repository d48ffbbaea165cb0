using System;

namespace Security.WinTrust
{
	/// <summary>
	/// Values follow the WinVerifyTrust WINTRUST_DATA structure and must not be renumbered.
	/// </summary>
	internal enum WinTrustDataUIChoice : uint
	{
		All = 1,
		None = 2,
		NoBad = 3,
		NoGood = 4
	}

	internal enum WinTrustDataUIContext : uint
	{
		Execute = 0,
		Install = 1
	}

	internal enum WinTrustDataRevocationChecks : uint
	{
		None = 0x00000000,
		WholeChain = 0x00000001
	}

	/// <summary>
	/// HRESULT values returned by WinVerifyTrust; any nonzero result means the subject was not
	/// accepted.
	/// </summary>
	internal enum WinVerifyTrustResult : uint
	{
		Success = 0,
		ProviderUnknown = 0x800b0001,     // Trust provider is not recognized on this system    
		ActionUnknown = 0x800b0002,       // Trust provider does not support the specified action    
		SubjectFormUnknown = 0x800b0003,  // Trust provider does not support the form specified for the subject    
		SubjectNotTrusted = 0x800b0004    // Subject failed the specified verification action 
	}

	internal enum WinTrustDataChoice : uint
	{
		File = 1,
		Catalog = 2,
		Blob = 3,
		Signer = 4,
		Certificate = 5
	}

	/// <summary>
	/// Verify opens verification state that must later be released with a Close call.
	/// </summary>
	internal enum WinTrustDataStateAction : uint
	{
		Ignore = 0x00000000,
		Verify = 0x00000001,
		Close = 0x00000002,
		AutoCache = 0x00000003,
		AutoCacheFlush = 0x00000004

	}

	/// <summary>
	/// Bit flags combined into the provider flags field; revocation check bits select how far
	/// revocation is checked.
	/// </summary>
	[Flags]
	internal enum WinTrustDataProvFlags : uint
	{
		UseIe4TrustFlag = 0x00000001,
		NoIe4ChainFlag = 0x00000002,
		NoPolicyUsageFlag = 0x00000004,
		RevocationCheckNone = 0x00000010,
		RevocationCheckEndCert = 0x00000020,
		RevocationCheckChain = 0x00000040,
		RevocationCheckChainExcludeRoot = 0x00000080,
		SaferFlag = 0x00000100,    // Used by software restriction policies.
		HashOnlyFlag = 0x00000200,
		UseDefaultOsverCheck = 0x00000400,
		LifetimeSigningFlag = 0x00000800,
		CacheOnlyUrlRetrieval = 0x00001000 // affects CRL retrieval and AIA retrieval
	}
}
