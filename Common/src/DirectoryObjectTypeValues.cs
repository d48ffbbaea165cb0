/*
 * Fixed numeric codes for directory object types, each a distinct power of two.
 */
namespace Caltavex
{
	public static class DirectoryObjectTypeValues
	{
		public static readonly uint Computer = 1;
		public static readonly uint User = 2;
		public static readonly uint Domain = 16;
		public static readonly uint OU = 8;
		public static readonly uint Oraganization = 32;
		public static readonly uint Group = 4;
	}
}
