using System;
using System.Runtime.Remoting.Lifetime;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.Remoting
{
    /// <summary>A lease sponsor that renews every lease it is asked about, so the object never expires.</summary>
    public class ImmortalitySponsor : MarshalByRefObject, ISponsor
    {
        private static readonly TimeSpan RENEWAL = TimeSpan.FromMinutes(10);
        private readonly Tracer tracer_;

        public ImmortalitySponsor(Tracer tracer)
        {
            tracer_ = tracer;
        }

        public TimeSpan Renewal(ILease lease)
        {
            tracer_.Debug("Renewing an immortal lease");
            return RENEWAL;
        }

        /// <summary>The sponsor itself lives as long as the process.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
