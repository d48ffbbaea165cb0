using System.Xml;
using System.Threading;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
	/// <summary>
	/// Pauses the run for IntervalMSec milliseconds.
	/// </summary>
	public class Sleep : Task
	{
		#region [Constants]
		private const string KEY_INTERVAL_M_SEC = "IntervalMSec";
		#endregion

		#region [Constructors]
		public Sleep(XmlElement taskElement, TaskContext context) : base(taskElement, context) { }
		#endregion

		#region [Overrides]

		protected override bool Execute_()
		{
			tracer_.Info("Sleeping {0} MSec", Interval);
			Thread.Sleep(Interval);
			return true;
		}
		#endregion

		#region [Properties]
		public int Interval
		{
			// Parsed on each read; non-numeric text throws, and a negative value other than -1
			// makes Thread.Sleep throw.
			get { return int.Parse(GetParam(KEY_INTERVAL_M_SEC)); }
		}
		#endregion
	}
}
