/*
 * Two outcomes of an install: a fresh install (0) or an install that was already present (1).
 */
namespace Caltavex.Common.Agent.Plugins
{
    public enum InstallResults
    {
        Installed = 0,
        AlreadyInstalled = 1
    }
}
