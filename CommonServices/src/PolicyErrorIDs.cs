/*
 * Error id constant whose value is the same text as its own identifier.
 */
namespace Caltavex {
    public static class PolicyErrorIDs {
        public const string POLICY_FORMAT_ERROR_ID = "POLICY_FORMAT_ERROR_ID";
    }
}
