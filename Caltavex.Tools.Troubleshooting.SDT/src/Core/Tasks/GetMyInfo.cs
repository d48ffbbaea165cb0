using System;
using System.Xml;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
	/// <summary>
	/// Publishes a fixed version string and the application base directory.
	/// </summary>
	public class GetMyInfo : Task
	{
		#region [Constants]
		private const string KEY_SDK_VERION = "Version";
		private const string KEY_LOCATION = "Location";
		#endregion

		#region [Constructors]
		public GetMyInfo(XmlElement taskElement, TaskContext context) : base(taskElement, context) { }
		#endregion

		#region [Overrides]
		protected override bool Execute_()
		{
			// Hard-coded value, not read from the assembly.
			Version = "3.4.10111.0";
			Location = AppDomain.CurrentDomain.BaseDirectory;
			return true;
		}	
		#endregion
		
		#region [Properties]
		public string Version
		{
			get { return GetParam(KEY_SDK_VERION); }
			private set { SetParam(KEY_SDK_VERION, value); }
		}

		public string Location
		{
			get { return GetParam(KEY_LOCATION); }
			private set { SetParam(KEY_LOCATION, value); }
		}
		#endregion
	}
}
