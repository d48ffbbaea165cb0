using System.Collections.Generic;
using System.Xml;

namespace Caltavex.Utils.Scheduler
{
    /// <summary>A scheduled task made from configuration: built by its default constructor, then initialized.</summary>
    public interface IInitializableScheduledTask : IScheduledTask
    {
        /// <param name="friendlyName">The unique name of the task.</param>
        /// <param name="initElement">The task's element in the configuration.</param>
        /// <param name="config">The objects the element's attributes name.</param>
        void Init(string friendlyName, XmlElement initElement, IDictionary<string, object> config);
    }
}
