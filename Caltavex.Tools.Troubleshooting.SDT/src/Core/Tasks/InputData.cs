/*
 * Prompts on the console with the task's Message parameter, reads one line typed by the user and
 * stores it back into the task's parameters as Input. Both values go through the base Task's
 * GetParam/SetParam, so the answer is kept with the task's other parameters rather than in a field
 * of this class.
 */
using System;
using System.Xml;
using Caltavex.Tools.Troubleshooting.SDT.Core;
using Caltavex.Tools.Troubleshooting.SDT.Core.Tasks;
using Caltavex.Utils.Trace;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
    public class InputData : Task
    {
        #region Fields

        private const string KEY_INPUT = "Input";
        private const string KEY_MESSAGE = "Message";

        #endregion // Fields

        #region Properties

        public string Message
        {
            get
            {
                return this.GetParam(KEY_MESSAGE);
            }
        }

        /// <summary>
        /// Write-only: Execute_ is its only user, and the line read from the console is stored
        /// under KEY_INPUT in the task's parameters.
        /// </summary>
        public string Input
        {
            set
            {
                this.SetParam(KEY_INPUT, value);
            }
        }

        #endregion //Properties

        #region Methods

        public InputData(XmlElement taskElement, TaskContext context) : base(taskElement, context)
        {
        }

        /// <summary>
        /// Any exception from writing or reading the console is traced and turned into a false
        /// result instead of being rethrown, unlike the other tasks here.
        /// </summary>
        protected override bool Execute_()
        {
            try
            {
                Console.WriteLine();
                Console.WriteLine(this.Message);
                this.Input = Console.ReadLine();
                return true;
            }
            catch (Exception exception)
            {
                this.tracer_.Error(exception);
                return false;
            }
        }

        #endregion // Methods
    }
}
