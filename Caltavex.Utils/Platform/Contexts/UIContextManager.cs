using System;
using System.Collections.Generic;

namespace Caltavex.Utils.Platform.Contexts
{
    /// <summary>
    /// The UI contexts the program is in (a world, a mode): entered and exited in stack order;
    /// menu items show or enable themselves by the contexts present.
    /// </summary>
    public static class UIContextManager
    {
        private static readonly List<string> contexts_ = new List<string>();

        /// <summary>Raised after a context is entered or exited.</summary>
        public static event EventHandler ContextChanged;

        public static void EnterContext(string context)
        {
            ArgumentGuard.NotNullOrEmpty(context);
            lock (contexts_)
            {
                contexts_.Add(context);
            }
            OnContextChanged_();
        }

        /// <summary>Leaves the context entered last; with none entered it does nothing.</summary>
        public static void ExitContext()
        {
            lock (contexts_)
            {
                if (contexts_.Count == 0)
                {
                    return;
                }
                contexts_.RemoveAt(contexts_.Count - 1);
            }
            OnContextChanged_();
        }

        /// <summary>True when any of the contexts given is entered.</summary>
        public static bool ContainsAny(IEnumerable<string> contexts)
        {
            ArgumentGuard.NotNull(contexts, "contexts");
            lock (contexts_)
            {
                foreach (string context in contexts)
                {
                    if (contexts_.Contains(context))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static void OnContextChanged_()
        {
            EventHandler handler = ContextChanged;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }
    }
}
