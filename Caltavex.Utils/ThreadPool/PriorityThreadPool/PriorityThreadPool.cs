using System;
using System.Collections.Generic;
using System.Threading;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.ThreadPool.PriorityThreadPool
{
    /// <summary>
    /// A thread pool that runs its work items highest priority first. It keeps between min and max
    /// worker threads; a worker above the minimum ends after idleTimeout ms without work. When no worker
    /// is free, the per-priority timeout says how long an item waits before the pool adds a worker for it:
    /// 0 at once, a positive value after that many ms, -1 never (the item waits for a free worker).
    /// A priority missing from the table gets a worker at once.
    /// </summary>
    public class PriorityThreadPool
    {
        private readonly Tracer tracer_;
        private readonly int minThreads_;
        private readonly int maxThreads_;
        private readonly int idleTimeout_;
        private readonly string name_;
        private readonly IDictionary<SchedulerPriority, int> priorityTimeouts_;
        private readonly SortedDictionary<SchedulerPriority, Queue<WorkItem_>> queues_ =
            new SortedDictionary<SchedulerPriority, Queue<WorkItem_>>(Comparer<SchedulerPriority>.Create((a, b) => b.CompareTo(a)));
        private readonly object lock_ = new object();
        private int workers_;
        private int idleWorkers_;
        private int lastId_;
        private int threadNumber_;
        private bool stopped_;

        /// <summary>Raised with a queued item's state and the id the pool gave it, when the caller asks for it.</summary>
        public event Action<object, int> SetId;

        public PriorityThreadPool(Tracer tracer, int minThreads, int maxThreads, int idleTimeout, string name,
                                  IDictionary<SchedulerPriority, int> priorityTimeouts)
        {
            if (minThreads < 0 || maxThreads < 1 || minThreads > maxThreads)
            {
                throw new ArgumentOutOfRangeException("maxThreads");
            }
            tracer_ = tracer ?? TracerFactory.GetTracer(typeof(PriorityThreadPool));
            minThreads_ = minThreads;
            maxThreads_ = maxThreads;
            idleTimeout_ = idleTimeout;
            name_ = name;
            priorityTimeouts_ = priorityTimeouts ?? new Dictionary<SchedulerPriority, int>();
        }

        /// <summary>
        /// Queues callback(state) at the priority. With reportId set, SetId is raised with the state and
        /// the item's id before the item may run. Returns the id.
        /// </summary>
        public int QueueUserWorkItem(WaitCallback callback, SchedulerPriority priority, object state, bool reportId)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }
            WorkItem_ item = new WorkItem_(callback, priority, state, Interlocked.Increment(ref lastId_));
            if (reportId && SetId != null)
            {
                SetId(state, item.Id);
            }

            int timeout;
            if (!priorityTimeouts_.TryGetValue(priority, out timeout))
            {
                timeout = 0;
            }
            lock (lock_)
            {
                if (stopped_)
                {
                    throw new InvalidOperationException(string.Format("The thread pool {0} is stopped", name_));
                }
                Queue<WorkItem_> queue;
                if (!queues_.TryGetValue(priority, out queue))
                {
                    queue = new Queue<WorkItem_>();
                    queues_.Add(priority, queue);
                }
                queue.Enqueue(item);

                if (idleWorkers_ > 0)
                {
                    Monitor.Pulse(lock_);
                }
                else if (workers_ < minThreads_ || timeout == 0)
                {
                    StartWorker_();
                }
                else if (timeout > 0)
                {
                    item.Timer = new Timer(OnItemWaited_, item, timeout, Timeout.Infinite);
                }
            }
            return item.Id;
        }

        /// <summary>Stops the pool: queued items are dropped, and the workers end after their current item.</summary>
        public void Stop()
        {
            lock (lock_)
            {
                stopped_ = true;
                foreach (Queue<WorkItem_> queue in queues_.Values)
                {
                    foreach (WorkItem_ item in queue)
                    {
                        item.DisposeTimer();
                    }
                    queue.Clear();
                }
                Monitor.PulseAll(lock_);
            }
            tracer_.Info("Thread pool {0} stopped", name_);
        }

        private void OnItemWaited_(object state)
        {
            WorkItem_ item = (WorkItem_)state;
            lock (lock_)
            {
                item.DisposeTimer();
                if (!stopped_ && !item.Taken && idleWorkers_ == 0)
                {
                    StartWorker_();
                }
            }
        }

        // Called under lock_.
        private void StartWorker_()
        {
            if (workers_ >= maxThreads_)
            {
                return;
            }
            workers_++;
            Thread thread = new Thread(WorkerLoop_);
            thread.IsBackground = true;
            thread.Name = string.Format("{0}#{1}", name_, ++threadNumber_);
            thread.Start();
        }

        // Called under lock_.
        private WorkItem_ TakeNext_()
        {
            foreach (Queue<WorkItem_> queue in queues_.Values)
            {
                if (queue.Count > 0)
                {
                    WorkItem_ item = queue.Dequeue();
                    item.Taken = true;
                    item.DisposeTimer();
                    return item;
                }
            }
            return null;
        }

        private void WorkerLoop_()
        {
            while (true)
            {
                WorkItem_ item;
                lock (lock_)
                {
                    item = TakeNext_();
                    while (item == null)
                    {
                        if (stopped_)
                        {
                            workers_--;
                            return;
                        }
                        idleWorkers_++;
                        bool signaled = Monitor.Wait(lock_, idleTimeout_ > 0 ? idleTimeout_ : Timeout.Infinite);
                        idleWorkers_--;
                        item = stopped_ ? null : TakeNext_();
                        if (item == null && !signaled && workers_ > minThreads_)
                        {
                            workers_--;
                            return;
                        }
                    }
                }
                Run_(item);
            }
        }

        private void Run_(WorkItem_ item)
        {
            try
            {
                SchedulerUtils.SetCurrentThreadPriority(item.Priority,
                    item.Priority >= SchedulerPriority.Normal ? SchedulerIOPriority.Normal : SchedulerIOPriority.Idle);
                item.Callback(item.State);
            }
            catch (Exception ex)
            {
                tracer_.Error(ex, "Work item {0} of thread pool {1} failed", item.Id, name_);
            }
            finally
            {
                SchedulerUtils.SetCurrentThreadPriority(SchedulerPriority.Normal, SchedulerIOPriority.Normal);
            }
        }

        private class WorkItem_
        {
            public WorkItem_(WaitCallback callback, SchedulerPriority priority, object state, int id)
            {
                Callback = callback;
                Priority = priority;
                State = state;
                Id = id;
            }

            public WaitCallback Callback { get; private set; }
            public SchedulerPriority Priority { get; private set; }
            public object State { get; private set; }
            public int Id { get; private set; }
            public bool Taken { get; set; }
            public Timer Timer { get; set; }

            public void DisposeTimer()
            {
                if (Timer != null)
                {
                    Timer.Dispose();
                    Timer = null;
                }
            }
        }
    }
}
