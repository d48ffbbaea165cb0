
/*
 * Event data for SimonRunError carrying an error string fixed at construction.
 */
namespace Caltavex
{
    public class SimonRunErrorEventArgs
    {
        private string error_;

        public SimonRunErrorEventArgs(string error)
        {
            error_ = error;
        }

        public string Error
        {
            get { return error_; }
        }
    }
}
