using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

namespace Caltavex.Utils.Remoting
{
    /// <summary>
    /// Base of a client activated remoting object. With a sponsor, the sponsor is registered on the
    /// object's lease, so the object lives while the sponsor renews it; Dispose unregisters it.
    /// Without one the object keeps the lease its subclass or the remoting defaults give it.
    /// </summary>
    public abstract class CAOBase : MarshalByRefObject, IDisposable
    {
        private ISponsor sponsor_;

        protected CAOBase(ISponsor sponsor)
        {
            sponsor_ = sponsor;
        }

        /// <summary>The sponsor that keeps the object's lease alive, or null.</summary>
        public ISponsor Sponsor
        {
            get { return sponsor_; }
        }

        public override object InitializeLifetimeService()
        {
            ILease lease = (ILease)base.InitializeLifetimeService();
            if (lease != null && sponsor_ != null)
            {
                lease.Register(sponsor_);
            }
            return lease;
        }

        /// <summary>Unregisters the sponsor from the object's lease.</summary>
        public virtual void Dispose()
        {
            ISponsor sponsor = sponsor_;
            sponsor_ = null;
            if (sponsor == null)
            {
                return;
            }
            try
            {
                ILease lease = RemotingServices.GetLifetimeService(this) as ILease;
                if (lease != null)
                {
                    lease.Unregister(sponsor);
                }
            }
            catch (RemotingException)
            {
                // The object was never marshaled or is already disconnected.
            }
        }
    }
}
