/*
 * Builds a text message for an event by replacing every $$Name$$ token in a format string with the
 * event's attribute of that name, passed through a localizer. GetMessage holds a lock while it
 * stores the event in a field, runs the regex replace whose evaluator reads that field, and then
 * clears it, so the evaluator sees an event only during a GetMessage call. A missing attribute
 * either shows as "(Name?)" or disappears, depending on the constructor flag.
 */
using System;
using System.Text.RegularExpressions;
using Caltavex.Utils;

namespace Caltavex.Common.Events
{
    public class EventMessageFormatter
    {
        public interface ILocalizer
        {
            string Localize(string attribute, string value);
        }

        public EventMessageFormatter(EventLocalizer eventLocalizer, bool ignoreMissingAttributes)
        {
            lock_ = new object();

            // Group 1 captures the word characters between the two $$ pairs, so "$$GID$$" gives
            // "GID".
            regex_ = new Regex("\\$\\$(\\w+)\\$\\$", RegexOptions.Compiled);
            // Used as the format until MessageFormat is assigned.
            format_ = "Event $$GID$$";
            localizer_ = new Localizer_(eventLocalizer);
            // The delegate is created once here and reused by every GetMessage call.
            matchEvaluator_ = GetAttributeValue_;
            ignoreMissingAttributes_ = ignoreMissingAttributes;
        }

        public string MessageFormat
        {
            get { return format_; }
            set
            {
                if (value == null) { throw new ArgumentNullException("MessageFormat"); }
                format_ = value;
            }
        }

        public string GetMessage(Event ev)
        {
            // The lock is needed because event_ is shared between this method and
            // GetAttributeValue_; without it, two concurrent calls could read each other's event
            // or a null one.
            lock (lock_)
            {
                event_ = ev;
                string msg = regex_.Replace(format_, matchEvaluator_);
                event_ = null;

                return msg;
            }
        }

        public ILocalizer Localizer
        {
            set
            {
                if (value == null) { throw new ArgumentNullException("Localizer"); }
                localizer_ = value;
            }
            get { return localizer_; }
        }

        private string GetAttributeValue_(Match match)
        {
            // var name found in message...
            string attr = match.Groups[1].Value;
            // its value in event...
            string value = event_[attr];

            // undefined var or event attribute?
            if (value == null)
            {
                // For the format "User $$Foo$$" where Foo is absent, the result is "User (Foo?)"
                // when the flag is false and "User " when it is true.
                if (!ignoreMissingAttributes_)
                {
                    return string.Format("({0}?)", attr);
                }

                return string.Empty;
            }

            return localizer_.Localize(attr, value);
        }

        #region ILocalizer Members

        private class Localizer_ : ILocalizer
        {
            public Localizer_(EventLocalizer eventLocalizer) { eventLocalizer_ = eventLocalizer; }

            EventLocalizer eventLocalizer_;

            #region ILocalizer Members

            /// <summary>
            /// Only the processing client OS name attribute is changed: its value is parsed as an
            /// integer, cast to OSNames and turned into text by the event localizer, and every
            /// other value comes back unchanged.
            /// </summary>
            public string Localize(string attribue, string value)
            {
                if (attribue == Event.Attributes.ProcessingClientOSName)
                {
                    return eventLocalizer_.ToString((OSNames)(Convert.ToInt32(value)));
                }

                return value;
            }

            #endregion
        }

        #endregion

        private Regex regex_;
        private object lock_;
        private string format_;
        private ILocalizer localizer_;
        private Event event_;
        private MatchEvaluator matchEvaluator_;
        private bool ignoreMissingAttributes_;
    }  // class EventMessageFormatter
}
