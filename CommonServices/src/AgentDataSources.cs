
/*
 * Data sources with fixed integer codes from zero to four.
 */
namespace Caltavex {
    public enum AgentDataSources {
        Policy = 0,
        AgentConfig = 1,
        DataStorage = 2,
        Applications = 3,
        AutoWhitelists = 4
    }
}
