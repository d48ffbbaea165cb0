using System;
using System.Collections.Generic;
using System.Threading;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.Scheduler
{
    /// <summary>
    /// Runs each scheduled task on a timer of its own. A task's executions never overlap, and the
    /// state one execution returns is handed to the next.
    /// </summary>
    public class TasksScheduler : ITasksScheduler, IDisposable
    {
        private sealed class Entry
        {
            public IScheduledTask Task;
            public object State;
            public readonly List<Schedule> Schedules = new List<Schedule>();
            public readonly List<Timer> Timers = new List<Timer>();
            public readonly object RunLock = new object();
        }

        private readonly Tracer tracer_ = TracerFactory.GetTracer(typeof(TasksScheduler));
        private readonly Dictionary<string, Entry> tasks_ = new Dictionary<string, Entry>();
        private bool started_;

        public void Start()
        {
            lock (tasks_)
            {
                if (started_)
                {
                    return;
                }
                started_ = true;
                foreach (Entry entry in tasks_.Values)
                {
                    foreach (Schedule schedule in entry.Schedules)
                    {
                        Arm_(entry, schedule);
                    }
                }
            }
            tracer_.Info("Tasks scheduler started with {0} tasks", tasks_.Count);
        }

        public void Stop()
        {
            lock (tasks_)
            {
                started_ = false;
                foreach (Entry entry in tasks_.Values)
                {
                    foreach (Timer timer in entry.Timers)
                    {
                        timer.Dispose();
                    }
                    entry.Timers.Clear();
                }
            }
            tracer_.Info("Tasks scheduler stopped");
        }

        public void AddTask(IScheduledTask task)
        {
            lock (tasks_)
            {
                if (tasks_.ContainsKey(task.Name))
                {
                    throw new ArgumentException(string.Format("A task named {0} was already added", task.Name));
                }
                tasks_[task.Name] = new Entry { Task = task };
            }
        }

        public void AddSchedule(string taskName, Schedule schedule)
        {
            lock (tasks_)
            {
                Entry entry;
                if (!tasks_.TryGetValue(taskName, out entry))
                {
                    throw new KeyNotFoundException(string.Format("No task named {0}", taskName));
                }
                entry.Schedules.Add(schedule);
                if (started_)
                {
                    Arm_(entry, schedule);
                }
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Arm_(Entry entry, Schedule schedule)
        {
            Timer timer = null;
            timer = new Timer(delegate
            {
                Run_(entry);
                lock (tasks_)
                {
                    if (started_ && entry.Timers.Contains(timer))
                    {
                        timer.Change(Due_(schedule), Timeout.InfiniteTimeSpan);
                    }
                }
            });
            entry.Timers.Add(timer);
            timer.Change(Due_(schedule), Timeout.InfiniteTimeSpan);
        }

        private static TimeSpan Due_(Schedule schedule)
        {
            DateTime now = DateTime.Now;
            TimeSpan due = schedule.GetNextRun(now) - now;
            return due < TimeSpan.Zero ? TimeSpan.Zero : due;
        }

        private void Run_(Entry entry)
        {
            lock (entry.RunLock)
            {
                try
                {
                    object newState;
                    entry.Task.Execute(true, entry.State, out newState);
                    entry.State = newState;
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Scheduled task {0} failed", entry.Task.Name);
                }
            }
        }
    }
}
