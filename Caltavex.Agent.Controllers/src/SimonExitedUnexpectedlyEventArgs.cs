/*
 * Event data for SimonExitedUnexpectedly carrying a details string, fixed once constructed.
 */
namespace Caltavex
{
    public class SimonExitedUnexpectedlyEventArgs
    {
        private string details_;

        public SimonExitedUnexpectedlyEventArgs(string details)
        {
            details_ = details;
        }

        public string Details
        {
            get { return details_; }
        }
    }
}
