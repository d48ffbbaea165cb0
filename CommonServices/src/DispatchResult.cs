
/*
 * Outcome codes of a dispatch, numbered explicitly from zero to three.
 */
namespace Caltavex {
    public enum DispatchResult {
        Sent = 0,
        Store = 1,
        Ignored = 2,
        Error = 3
    }
}
