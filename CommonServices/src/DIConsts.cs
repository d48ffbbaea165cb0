/*
 * String keys for registering or resolving shared services by name; each constant's value is the
 * same text as its identifier.
 */
namespace Caltavex {
    public static class DIConsts {
        public const string ServiceConfig = "ServiceConfig";
        public const string ServerDBManagerFactory = "ServerDBManagerFactory";
        public const string ServerPolicyRepository = "ServerPolicyRepository";
        public const string PerformanceCountersFactory = "PerformanceCountersFactory";
    }
}
