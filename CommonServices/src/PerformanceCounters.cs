/*
 * Counter ids: priority queue size is zero and lazy inspection jobs is one.
 */
namespace Caltavex {
    public enum PerformanceCounters {
        PriorityQueueSize = 0,
        LazyInspectionJobs = 1
    }
}
