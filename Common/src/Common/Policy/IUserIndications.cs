namespace Caltavex.Common.Policy
{
    /// <summary>
    /// Answer returned by AskUser. None means no choice was made, for example when the window could
    /// not be raised.
    /// </summary>
    public enum ImportUIResults
    {
        /// <summary>
        /// Left unchanged when AskUser returns false.
        /// </summary>
        None,
        UseExisting,
        UseImported
    }

    /// <summary>
    /// The interface defines GUI interactions that allow to ask the user to approve/cancel an action, notify a simple
    /// message, and notify an error message.
    /// The interface cannot throw any exception and should throw exception in case a GUI cannot be raised mainly due
    /// to aborted operation.
    /// </summary>
    public interface IUserIndications
    {
        /// <summary>
        /// Raises a Yes/No indication to the user and returns the answer. Possible results are ImportUIResults.UseExisting, and
        /// ImportUIResults.UseImported.
        /// </summary>
        /// <param name="messageKey">The body info of the indication.</param>
        /// <param name="result">True is Yes, False is No</param>
        /// <returns>True if succeed and false if failed to raise the window</returns>
        bool AskUser(string messageKey, out ImportUIResults result);

        /// <summary>
        /// Raises a Yes/No indication to the user and returns the answer. Possible results are ImportUIResults.UseExisting, and
        /// ImportUIResults.UseImported.
        /// </summary>
        /// <param name="messageKey">The body info of the indication.</param>
        /// <param name="captionKey">The caption of the indication window.</param>
        /// <param name="result">True is Yes, False is No</param>
        /// <returns>True if succeed and false if failed to raise the window</returns>
        bool AskUser(string messageKey, string captionKey, out ImportUIResults result);

        /// <summary>
        /// Raises an OK indication and waits for the user to click on the OK button.
        /// </summary>
        /// <param name="messageKey">The body info of the indication.</param>
        void NotifyUser(string messageKey);

        /// <summary>
        /// Raises an OK indication and waits for the user to click on the OK button.
        /// </summary>
        /// <param name="messageKey">The body info of the indication.</param>
        /// <param name="captionKey">The caption of the indication window.</param>
        void NotifyUser(string messageKey, string captionKey);

        /// <summary>
        /// Displays a warning indication to the user.
        /// </summary>
        /// <param name="messageKey">The body info of the indication.</param>
        void AlertUser(string messageKey);

        /// <summary>
        /// Displays a warning indication to the user.
        /// </summary>
        /// <param name="messageKey">The body info of the indication.</param>
        /// <param name="captionKey">The caption of the indication window.</param>
        void AlertUser(string messageKey, string captionKey);
    }
}
