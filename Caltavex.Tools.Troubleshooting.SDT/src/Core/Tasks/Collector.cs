#region Using

using System.Xml;
using Caltavex.Utils;
using Caltavex.Utils.Trace;

#endregion

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
    /// <summary>
    /// A batch type of its own, so configurations can name a Collector element. The factory builds
    /// it like any Batch subclass by passing the config element along.
    /// </summary>
    public class Collector : Batch
    {
        // Batch and subbatch will use general configuration element
        public Collector(XmlElement configElement, XmlElement taskElement, TaskContext context)
                : base(configElement, taskElement, context)
        {
        }
    }
}
