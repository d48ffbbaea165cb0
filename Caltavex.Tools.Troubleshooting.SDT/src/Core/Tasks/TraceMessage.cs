using System.Xml;

using Caltavex.Utils;
using Caltavex.Utils.Trace;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
	/// <summary>
	/// Writes Message to the log, optionally framed by marker lines so it stands out.
	/// </summary>
	public class TraceMessage : Task
	{
		#region [Constants]
		private const string KEY_MESSAGE	= "Message";
		private const string KEY_IS_MARKED = "IsMarked";
		private const string FORMAT_MESSAGE = "\t\t\t\t\t{0}";
		private const string MARKER_LINE = "---------------------------------------------------------------------------------------------------------------";
		#endregion

		#region [Constructors]
		public TraceMessage(XmlElement taskElement, TaskContext context) : base(taskElement, context) { }
		#endregion

		#region [Overrides]
		protected override bool Execute_()
		{
			if (Marked)
			{
				tracer_.Info(MARKER_LINE);
				tracer_.Info(FORMAT_MESSAGE, Message);
				tracer_.Info(MARKER_LINE);
			}
			else
			{
				tracer_.Info(Message);
			}
			return true;
		}
		#endregion
		
		#region [Properties]
		public string Message
		{
			get { return GetParam(KEY_MESSAGE); }
			set { SetParam(KEY_MESSAGE, value); }
		}

		public bool Marked
		{
			get
			{
				// The true argument treats IsMarked as optional; a missing or empty value means
				// unmarked, while other non-boolean text throws.
				string val = GetParam(KEY_IS_MARKED, true);
				return !string.IsNullOrEmpty(val) && bool.Parse(val);
			}
			set { SetParam(KEY_IS_MARKED, value.ToString()); }
		}
		#endregion
	}
}
