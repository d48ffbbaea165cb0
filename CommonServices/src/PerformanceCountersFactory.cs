using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Caltavex.Utils;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    /// <summary>
    /// The agent's performance counters. Init declares the categories and counters that the
    /// PerformanceCounters.xml resource describes; each counter (named like a PerformanceCounters
    /// value) is kept as a number in this process and, on Windows, published to the system's
    /// performance counters of every instance it lists. Mono has no system counters to publish to.
    /// </summary>
    public class PerformanceCountersFactory : IDisposable
    {
        private static readonly PerformanceCountersFactory INSTANCE = new PerformanceCountersFactory();

        private readonly Dictionary<string, long[]> values_ = new Dictionary<string, long[]>();
        private readonly Dictionary<string, List<PerformanceCounter>> systemCounters_ = new Dictionary<string, List<PerformanceCounter>>();
        private Tracer tracer_ = TracerFactory.GetTracer(typeof(PerformanceCountersFactory));

        public static PerformanceCountersFactory Instance
        {
            get { return INSTANCE; }
        }

        public void Init(string categoriesXml, IPeformanceCountersParser parser, Tracer tracer)
        {
            tracer_ = tracer;
            foreach (PerformanceCategoryData category in parser.ParseCategories(categoriesXml))
            {
                foreach (PerformanceCounterData counter in category.Counters)
                {
                    Value_(counter.Name);
                }
                if (EnvironmentUtils.IsWindows() && !EnvironmentUtils.IsMonoRuntime())
                {
                    try
                    {
                        Publish_(category);
                    }
                    catch (Exception e)
                    {
                        tracer_.Warning(e, "The performance counters of category {0} are kept in the process only", category.Name);
                    }
                }
            }
            tracer_.Info("Performance counters declared: {0}", string.Join(", ", new List<string>(values_.Keys).ToArray()));
        }

        public void Increment(PerformanceCounters counter)
        {
            long value = Interlocked.Increment(ref Value_(counter.ToString())[0]);
            Set_(counter.ToString(), value);
        }

        public void Decrement(PerformanceCounters counter)
        {
            long value = Interlocked.Decrement(ref Value_(counter.ToString())[0]);
            Set_(counter.ToString(), value);
        }

        /// <summary>The counter's current value.</summary>
        public long GetValue(PerformanceCounters counter)
        {
            return Interlocked.Read(ref Value_(counter.ToString())[0]);
        }

        public void Dispose()
        {
            lock (systemCounters_)
            {
                foreach (List<PerformanceCounter> counters in systemCounters_.Values)
                {
                    foreach (PerformanceCounter counter in counters)
                    {
                        counter.Dispose();
                    }
                }
                systemCounters_.Clear();
            }
        }

        private void Publish_(PerformanceCategoryData category)
        {
            if (!PerformanceCounterCategory.Exists(category.Name))
            {
                CounterCreationDataCollection data = new CounterCreationDataCollection();
                foreach (PerformanceCounterData counter in category.Counters)
                {
                    data.Add(new CounterCreationData(counter.Name, counter.DisplayName, counter.CounterType));
                }
                PerformanceCounterCategory.Create(category.Name, category.Help, category.CategoryType, data);
            }
            lock (systemCounters_)
            {
                foreach (PerformanceCounterData counter in category.Counters)
                {
                    List<PerformanceCounter> instances = new List<PerformanceCounter>();
                    if (counter.Instances.Count == 0)
                    {
                        instances.Add(new PerformanceCounter(category.Name, counter.Name, false));
                    }
                    foreach (string instance in counter.Instances)
                    {
                        instances.Add(new PerformanceCounter(category.Name, counter.Name, instance, false));
                    }
                    systemCounters_[counter.Name] = instances;
                }
            }
        }

        private long[] Value_(string name)
        {
            lock (values_)
            {
                long[] value;
                if (!values_.TryGetValue(name, out value))
                {
                    value = new long[1];
                    values_.Add(name, value);
                }
                return value;
            }
        }

        private void Set_(string name, long value)
        {
            lock (systemCounters_)
            {
                List<PerformanceCounter> counters;
                if (systemCounters_.TryGetValue(name, out counters))
                {
                    foreach (PerformanceCounter counter in counters)
                    {
                        counter.RawValue = value;
                    }
                }
            }
        }
    }
}
