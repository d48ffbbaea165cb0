using System;

namespace Caltavex.Utils
{
    /// <summary>
    /// An object handed from one process to another over remoting: the holder passes by
    /// reference, and Unwrap gives the object it holds.
    /// </summary>
    public class SecuredObject : MarshalByRefObject
    {
        private readonly object target_;

        public SecuredObject(object target)
        {
            target_ = target;
        }

        public object Unwrap()
        {
            return target_;
        }
    }
}
