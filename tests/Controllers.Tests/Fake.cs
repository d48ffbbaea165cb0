using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Caltavex.Tests
{
    /// <summary>A service of the interface whose calls the answer function answers (default values without one).</summary>
    internal sealed class Fake<T> : RealProxy
    {
        private readonly Func<MethodInfo, object[], object> answer_;

        private Fake(Func<MethodInfo, object[], object> answer)
            : base(typeof(T))
        {
            answer_ = answer;
        }

        public static T Of(Func<MethodInfo, object[], object> answer = null)
        {
            return (T)new Fake<T>(answer).GetTransparentProxy();
        }

        public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage)message;
            MethodInfo method = (MethodInfo)call.MethodBase;
            object result = answer_ == null ? null : answer_(method, call.Args);
            if (result == null && method.ReturnType.IsValueType && method.ReturnType != typeof(void))
            {
                result = Activator.CreateInstance(method.ReturnType);
            }
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
