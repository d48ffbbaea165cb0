using System;
using System.Collections.Generic;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Trace;


namespace Caltavex
{
    /// <summary>
    /// Forwards the actual functionality to the main helper.
    /// </summary>
    public class RemoteDataParserHelper : IDataParserHelper
    {
        /// <summary>
        /// The main helper. Will be supplied at construction.
        /// </summary>
        private IDataParserHelper theMainHelper_;
        /// <summary>
        /// Kept separate from any tracer the main helper holds; every failure path in this class
        /// reports through it, so it must not be null.
        /// </summary>
        private Tracer tracer_;  // don't shadow the Agent's tracer!
        public RemoteDataParserHelper(IDataParserHelper theMainHelper, Tracer tracer)
        {
            tracer_ = tracer;
            // A null main helper is tolerated: it is logged, left unset, and every forwarding call
            // below then does nothing and returns its empty result.
            if (null != theMainHelper)
            {
                theMainHelper_ = theMainHelper;
                return;
            }

            tracer_.Error("No DataParserHelper was supplied!");
        }

        #region IDataParserHelper Members

        /// <summary>
        /// Call the inspector to retrieve more data about the resource. Ignore exceptions!
        /// </summary>
        /// <param name="ctx">Resource's context.</param>
        /// <param name="dataInfo">Data to be retrieved. The retrieved data will contain invalid value for empty entries</param>
        public void GetMoreDataInfo(Context ctx, IDictionary<DataInfo, string> dataInfo)
        {
            // Exceptions from the main helper are swallowed, so a parser always gets control back;
            // any entry left unfilled in dataInfo must be treated as unavailable.
            try
            {
                if (null != theMainHelper_)
                {
                    theMainHelper_.GetMoreDataInfo(ctx, dataInfo);
                }
            }
            catch (Exception e)
            {
                // Do not care. Parser should deal with missing info.
                tracer_.Error(e, "Ignoring exception in GetMoreDataInfo!");
            }
        }

        /// <summary>
        /// Get a new parser for the supplied data. Uses the inspector supplied to the main helper.
        /// </summary>
        /// <param name="data">Container data to parse.</param>
        /// <param name="ctx">Sub-Resource's context.</param>
        /// <param name="idGenerator">generator for unique IDs within the current item/inspection context</param>
        /// <param name="callingParserName">last parser that was called in the chain</param>
        /// <returns>The new parser, or null if none could be found.</returns>
        public IDataParser GetNewParser(RawBytes data, Context ctx, Context.IDGenerator idGenerator, string callingParserName)
        {
            // Returns null both when no main helper exists and when it throws, so callers cannot
            // tell a failure from "no parser found".
            try
            {
                if (null != theMainHelper_)
                {
                    return theMainHelper_.GetNewParser(data, ctx, idGenerator, callingParserName);
                }
            }
            catch (Exception e)
            {
                // Do not care. Parser should deal with missing info.
                tracer_.Error(e, "Ignoring exception in GetNewParser, return null!");
            }

            return null;
        }

        /// <summary>
        /// Update the thread priority according to the context.
        /// </summary>
        /// <param name="ctx">The context. If priority does not exist, uses normal;</param>
        public void UpdateParserPriority(Caltavex.Common.Policy.Inspector.Context ctx)
        {
            // crawling conext creating this object does not contain inspection priority
            if (ctx != null && ctx.Contains("InspectionPriority"))
            {
                // Enum.Parse throws on a value that is not a SchedulerPriority name or number;
                // only the first value stored under the key is used. Priorities below Normal get
                // idle IO priority, Normal and above get normal IO.
                SchedulerPriority priority = (SchedulerPriority)Enum.Parse(typeof(SchedulerPriority), ctx["InspectionPriority"][0]);
                // IO priority == normal, unless thread is deferred or low
                SchedulerUtils.SetCurrentThreadPriority(priority, priority >= SchedulerPriority.Normal ? SchedulerIOPriority.Normal : SchedulerIOPriority.Idle);
            }
            else
            {
                // Without the key the thread is reset to normal priority, so a priority left by an
                // earlier context on a reused thread does not carry over.
                SchedulerUtils.SetCurrentThreadPriority(SchedulerPriority.Normal, SchedulerIOPriority.Normal);
            }
        }
        #endregion
    }
}
