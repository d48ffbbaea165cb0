using System;
using System.Runtime.Remoting.Lifetime;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.Remoting
{
    /// <summary>A lease sponsor that renews leases while the object it is bound to is alive.</summary>
    public class ReferenceBoundSponsor : MarshalByRefObject, ISponsor
    {
        private static readonly TimeSpan RENEWAL = TimeSpan.FromMinutes(10);
        private readonly Tracer tracer_;
        private readonly WeakReference owner_;

        public ReferenceBoundSponsor(Tracer tracer, WeakReference owner)
        {
            tracer_ = tracer;
            owner_ = owner;
        }

        public TimeSpan Renewal(ILease lease)
        {
            if (owner_.IsAlive)
            {
                return RENEWAL;
            }
            tracer_.Debug("The lease's owner is gone; the lease is not renewed");
            return TimeSpan.Zero;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
