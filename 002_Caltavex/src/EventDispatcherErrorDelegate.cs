using Caltavex.Utils.Broadcast;
using Caltavex.Utils.Debug;

namespace Caltavex {
    /// <summary>
    /// Receives an error message text from the event dispatcher.
    /// </summary>
    public delegate void EventDispatcherErrorDelegate(string errorMessage);
}
