/*
 * Sends one request to several user sessions at once and returns the first reply.
 * SendRequestToUsers starts a background thread for each session, each calling the supplied
 * delegate, and then blocks on an AutoResetEvent. The event is set either by the first thread to
 * return a reply or by the last thread to finish. A compare-and-exchange on returnValueSet_ lets
 * only the first reply through and drops later ones. A thread whose delegate throws is traced and
 * counts only toward the finish count.
 */
using System;
using System.Collections.Generic;
using Caltavex.Utils.Trace;
using System.Threading;

namespace Caltavex
{
    public class UserSessionSynchronizer<RET, ARG>
        where RET: class
    {
        public delegate RET SendRequestDelegate<T, S>(uint userSessionId, S arg)
            where T: class;
        
        public UserSessionSynchronizer(SendRequestDelegate<RET, ARG> sendRequestCallback,
            Tracer tracer)
        {
            tracer_ = tracer;
            sendRequest_ = sendRequestCallback;
        }

        #region Public Methods
        /// <summary>
        /// Returns null when userSessions is empty, when every delegate call throws, or when the
        /// first reply is itself null. The shared fields are reset here, so running one call at a
        /// time per instance keeps them consistent. Example: for sessions 3, 5 and 7 where 5
        /// replies first, its reply is stored and the event is set. The method then returns while 3
        /// and 7 may still run, and their replies are ignored.
        /// </summary>
        public RET SendRequestToUsers(ICollection<uint> userSessions, ARG arg)
        {
            returnValue_ = null;
            returnValueSet_ = 0;
            try
            {
                if (userSessions.Count == 0)
                {
                    tracer_.Info("No sessions exist, returning without sending to any user");
                    return returnValue_;
                }

                tracer_.Info("SendRequestToUsers to {0} User's Sessions", userSessions.Count);

                AutoResetEvent autoEvent = new AutoResetEvent(false);

                List<Thread> threads = new List<Thread>(userSessions.Count);
                // Set before any thread starts, so an early finisher cannot bring the count to
                // zero while threads are still being created.
                activeThreadCount_ = userSessions.Count;

                foreach (uint userSessionId in userSessions)
                {
                    tracer_.Debug("Send request to Session #" + userSessionId);

                    ParameterizedThreadStart ts = new ParameterizedThreadStart(
                        SendRequestThread_);
                    Thread thread = new Thread(ts);
                    thread.IsBackground = true;
                    thread.Name = "SendRequestThread";

                    thread.Start(new SendRequestArguments_<ARG>(
                        userSessionId, arg, autoEvent));
                }
                // Has no timeout: it wakes on the first reply, or once every thread has finished.
                autoEvent.WaitOne();

                foreach (Thread thread in threads)
                {
                    if (thread != null && thread.IsAlive)
                    {
                        thread.Abort();
                    }
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Requests are not sent to user because of the error");
            }
            return returnValue_;
        }

        /// <summary>
        /// Runs on each worker thread with the SendRequestArguments_ built by SendRequestToUsers.
        /// </summary>
        private void SendRequestThread_(Object o)
        {
            SendRequestArguments_<ARG> userArg = 
                (SendRequestArguments_<ARG>)o;
            try
            {
                RET temp = sendRequest_(
                    userArg.SessionId,
                    userArg.Argument);
                tracer_.Debug("Got Reply from Session #" + userArg.SessionId);
                if (Interlocked.CompareExchange(ref returnValueSet_, 1, 0) == 0) // Interlocked - using this function to make a quick atomic check/set operation
                {
                    returnValue_ = temp; // Get returned value from thread
					userArg.AutoEvent.Set(); // Signal main thread that there is a result
                }
            }
            catch (Exception e)
            {
                tracer_.Warning(e, "Request not sent to user, continuing.");
            }
            finally
            {
                // The decrement runs whether the call succeeded or threw. The thread that brings
                // the count to zero sets the event, which wakes the caller when no reply came
                // first.
                if (Interlocked.Decrement(ref activeThreadCount_) <= 0)
                {
                    userArg.AutoEvent.Set(); // Signal main thread that all threads have finished
                }
            }
        }
       
        #endregion

        #region Private Members

        /// <summary>
        /// Bundles the session id, the request argument and the call's event, so one object can
        /// pass through ParameterizedThreadStart.
        /// </summary>
        private class SendRequestArguments_<T>
        {
            public uint SessionId;
            public T Argument;
            public AutoResetEvent AutoEvent;

            public SendRequestArguments_(
                    uint sessionId,
                    T arg,
                    AutoResetEvent autoEvent)
            {
                SessionId = sessionId;
                Argument = arg;
                AutoEvent = autoEvent;
            }
        } // end of SendRequestArguments_

        #endregion

        #region Fields
        /// <summary>
        /// First reply of the current call, written only by the thread that wins the exchange on
        /// returnValueSet_.
        /// </summary>
        private RET returnValue_;
        /// <summary>
        /// Returns to 0 at the start of each call, so every call can store its own first reply.
        /// </summary>
        private int returnValueSet_ = 0; // Legal values are 0 or 1. This is required to act as a lock mechanism, as in C# bool values are not guaranteed to be atomic.
        private readonly Tracer tracer_;
        private readonly SendRequestDelegate<RET, ARG> sendRequest_;
        /// <summary>
        /// Number of threads of the current call still running, reset to the session count at the
        /// start of each call.
        /// </summary>
        private int activeThreadCount_;
        #endregion
    }
}
