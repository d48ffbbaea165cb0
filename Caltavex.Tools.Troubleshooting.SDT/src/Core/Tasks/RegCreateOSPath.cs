using System;
using System.Xml;
using Microsoft.Win32;
using Caltavex.Utils.WinOS;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
	/// <summary>
	/// Picks 64Path or 32Path by the running OS bitness and stores it as path, so later tasks can
	/// reference one name.
	/// </summary>
	public class RegCreateOSPath : RegTask
	{
		#region [Constants]
		private const string KEY32_PATH = "32Path";
		private const string KEY64_PATH = "64Path";
		private const string KEY_PATH = "path";

		#endregion

		#region [Constructors]
		public RegCreateOSPath(XmlElement taskElement, TaskContext context) : base(taskElement, context) {}
		#endregion

		#region [Overrides]
		protected override bool Execute_()
		{
			try
			{
				// Decided by the OS, not by the process, so a 32-bit process on a 64-bit OS still
				// gets 64Path.
				RegPath = (WinEnvUtils.Is64BitOperatingSystem()) ? Reg64Path : Reg32Path;
			}
			catch (Exception ex)
			{

				tracer_.Error(ex);
				throw;
			}

			return true;
		}
		#endregion

		#region [Properties]
		public string Reg32Path
		{
			get { return GetParam(KEY32_PATH); }
			set { SetParam(KEY32_PATH, value); }
		}

		public string Reg64Path
		{
			get { return GetParam(KEY64_PATH); }
			set { SetParam(KEY64_PATH, value); }
		}

		public string RegPath
		{
			get { return GetParam(KEY_PATH); }
			set { SetParam(KEY_PATH, value); }
		}
		#endregion
	}
}
