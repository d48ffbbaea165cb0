using System.Xml;

using Caltavex.Utils;
using Caltavex.Utils.Trace;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
	/// <summary>
	/// Shuts down tracing for the whole process, so later tasks' log calls are lost.
	/// </summary>
	public class StopTracer : Task
	{
		#region [Constructors]
		public StopTracer(XmlElement taskElement, TaskContext context) : base(taskElement, context) { }
		#endregion

		#region [Overrides]
		protected override bool Execute_()
		{
			Context_.FinishTrace();
			return true;
		}
		#endregion
	}
}
