using Caltavex.Utils.Trace;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
    /// <summary>
    /// Contract that the task runner uses to run a configured step.
    /// </summary>
    public interface ITask
    {
        #region Properties

        /// <summary>
        /// Data that is relvant to the Task only
        /// </summary>
        string Name
        {
            get;
        }

        /// <summary>
        /// Execution code to be run
        /// </summary>
        /// <returns> true if task succeeded, false otherwise </returns>
        bool Execute();

        /// <summary>
        /// Number of child tasks this task contains.
        /// </summary>
        int SubTasksCount
        {
            get;
        }

        #endregion // Properties
    }
}
