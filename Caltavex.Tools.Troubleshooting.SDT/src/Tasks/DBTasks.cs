using System.Xml;

using Caltavex.Utils;
using Caltavex.Utils.DB;

namespace Caltavex.Tools.Troubleshooting.SDT.Tasks
{
	/// <summary>
	/// Common base for tasks that work on the database.
	/// </summary>
	public abstract class DBTasks : Core.Tasks.Task
	{
		protected DBTasks(XmlElement taskElement, Core.TaskContext context) : base(taskElement, context) {}
	}
}
