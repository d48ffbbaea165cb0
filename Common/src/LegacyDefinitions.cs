/*
 * Holds a single legacy definition identifier as a fixed enum value.
 */
namespace Caltavex
{
	public enum LegacyDefinitions : int
	{
		DataStamps = 1073741851,
	}
}
