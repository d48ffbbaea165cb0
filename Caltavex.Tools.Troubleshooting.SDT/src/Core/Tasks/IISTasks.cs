using System.Xml;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
    /// <summary>
    /// abstract.
    /// super class for all IIS tasks.
    /// </summary>
    public abstract class IISTasks : Task
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IISTasks"/> class.
        /// </summary>
        /// <param name="taskElement">the XML element of the task</param>
        /// <param name="context">general information about SDT and the current task</param>
        protected IISTasks(XmlElement taskElement, TaskContext context) : base( taskElement, context ) { }
        
        /// <summary>
        /// path for the IIS virtual user.
        /// </summary>
        protected const string W3SVCPath = "IIS://LocalHost/w3svc";
    }
}
