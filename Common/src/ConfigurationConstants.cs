/*
 * Holds the name of the forceFIPSCompliance configuration setting as a constant.
 */
namespace Caltavex
{
    public static class ConfigurationConstants
    {
        public const string ForceFIPSCompliance = "forceFIPSCompliance";
    }
}
