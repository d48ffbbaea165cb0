/*
 * Callback signature taking a uid, a DispatchResult and an Exception.
 */
using System;


namespace Caltavex {
    public delegate void AsyncDispatchEndedDelegate(string uid, DispatchResult result, Exception error);
}
