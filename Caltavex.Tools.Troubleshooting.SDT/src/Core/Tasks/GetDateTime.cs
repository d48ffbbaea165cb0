using System.Xml;
using System;

using Caltavex.Utils;
using Caltavex.Utils.Trace;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
	/// <summary>
	/// Captures local time once so all parts come from the same instant.
	/// </summary>
	public class GetDateTime : Task
	{
		#region [Constants]
		private const string KEY_YEAR		= "Year";
		private const string KEY_MONTH		= "Month";
		private const string KEY_DAY		= "Day";
		private const string KEY_HOURS		= "Hours";
		private const string KEY_MINUTES 	= "Minutes";
		private const string KEY_SECONDS 	= "Seconds";
		private const string KEY_M_SECONDS 	= "MSeconds";
		private const string KEY_TICKS 		= "Ticks";
		private const string KEY_DATE 		= "Date";
		private const string KEY_TIME 		= "Time";
		#endregion

		#region [Constructors]
		public GetDateTime(XmlElement taskElement, TaskContext context) : base(taskElement, context) { }
		#endregion

		#region [Overrides]

		protected override bool Execute_()
		{
		    DateTime now = DateTime.Now;

			// Parts are not zero-padded; e.g. 5 past 9 gives Hours "9" and Minutes "5".
			Year		= now.Year.ToString();
			Month		= now.Month.ToString();
			Day			= now.Day.ToString();
			Hours		= now.Hour.ToString();
			Minutes		= now.Minute.ToString();
			Seconds		= now.Second.ToString();
			MSeconds	= now.Millisecond.ToString();
			Ticks		= now.Ticks.ToString();
			// Separators are replaced with dots so Date and Time can be used in file and folder
			// names; the layout follows the current culture.
			Date		= now.ToShortDateString().Replace('/','.');
			Time		= now.ToShortTimeString().Replace(':','.');

			return true;
		}

		#endregion
		
		#region [Properties]
		public string Year
		{
			get { return GetParam(KEY_YEAR); }
			private set { SetParam(KEY_YEAR, value); }
		}

		public string Month
		{
			get { return GetParam(KEY_MONTH); }
			private set { SetParam(KEY_MONTH, value); }
		}

		public string Day
		{
			get { return GetParam(KEY_DAY); }
			private set { SetParam(KEY_DAY, value); }
		}

		public string Hours
		{
			get { return GetParam(KEY_HOURS); }
			private set { SetParam(KEY_HOURS, value); }
		}

		public string Minutes
		{
			get { return GetParam(KEY_MINUTES); }
			private set { SetParam(KEY_MINUTES, value); }
		}

		public string Seconds
		{
			get { return GetParam(KEY_SECONDS); }
			private set { SetParam(KEY_SECONDS, value); }
		}

		public string MSeconds
		{
			get { return GetParam(KEY_M_SECONDS); }
			private set { SetParam(KEY_M_SECONDS, value); }
		}

		public string Ticks
		{
			get { return GetParam(KEY_TICKS); }
			private set { SetParam(KEY_TICKS, value); }
		}

		public string Date
		{
			get { return GetParam(KEY_DATE); }
			private set { SetParam(KEY_DATE, value); }
		}

		public string Time
		{
			get { return GetParam(KEY_TIME); }
			private set { SetParam(KEY_TIME, value); }
		}
		#endregion
	}
}
