/*
 * Owns a native context handle. A zero handle counts as invalid, and releasing the handle calls
 * KeyViewFilter.ContextShutdown once.
 */
using System;
using System.Runtime.InteropServices;

namespace Caltavex
{
    class KVContext : SafeHandle
    {
        public KVContext()
            : base(IntPtr.Zero, true)
        {
        }

        protected override bool ReleaseHandle()
        {
            KeyViewFilter.ContextShutdown(handle);

            return true;
        }

        public override bool IsInvalid
        {
            get { return IntPtr.Zero == handle; }
        }
    }
}
