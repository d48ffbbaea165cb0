
/*
 * Bit flags, so Repository and Memory can be combined as the value 3.
 */
namespace Caltavex {
    [System.Flags]
    public enum EventSessionStores {
        Repository = 1,		// normal files
        Memory = 2
    }
}
