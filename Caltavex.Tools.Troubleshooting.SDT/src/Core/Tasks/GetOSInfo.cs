using System.Xml;

using Caltavex.Utils;
using Caltavex.Utils.Trace;
using Caltavex.Utils.WinOS;

using Microsoft.Win32;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
	/// <summary>
	/// Publishes OS family, name, service pack, bitness, build and computer name as task params.
	/// </summary>
	public class GetOSInfo : Task
	{
		#region [Members]

		public enum Architecture
		{
			x86,
			x64
		} 
		#endregion

		#region [Constants]
		private const string BUILD_REG_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
		private const string BUILD_REG_NAME = "CurrentBuildNumber";
		private const string KEY_OS_SERVICE_PACK = "OSServicePack";
		private const string KEY_OS_FAMILY = "OSFamily";
		private const string KEY_OS_NAME = "OSName";
		private const string KEY_OS_ARCHITECTURE = "OSArchitecture";
		private const string KEY_OS_BUILD = "OSBuild";
		private const string KEY_COMPUTER_FULL_NAME = "ComputerFullName";
		#endregion

		#region [Constructors]
		public GetOSInfo(XmlElement taskElement, TaskContext context) : base(taskElement, context) { }
		#endregion

		#region [Overrides]
		protected override bool Execute_()
		{
			OSFamilies osFamily;
			OSNames osName;
			int servicePack;

			EnvironmentUtils.GetOSInfo(out osFamily, out osName, out servicePack);
			
			OSServicePack = servicePack.ToString();
			OSName = osName.ToString();
			OSFamily = osFamily.ToString();
			OSArchitecture = WinEnvUtils.Is64BitOperatingSystem() ? Architecture.x64 : Architecture.x86;
			// Defaults to "0" when the value is missing; GetValue returns null if the key itself
			// is absent, and ToString would then throw.
			OSBuildNo = Registry.GetValue(BUILD_REG_KEY,BUILD_REG_NAME,"0").ToString();
			ComputerFullName = EnvironmentUtils.GetFullComputerName();

			return true;
		}
		#endregion
		
		#region [Properties]
		public string OSServicePack
		{
			get { return GetParam(KEY_OS_SERVICE_PACK); }
			private set { SetParam(KEY_OS_SERVICE_PACK, value); }
		}
		
		public string OSName
		{
			get { return GetParam(KEY_OS_NAME); }
			private set { SetParam(KEY_OS_NAME, value); }
		}

		public string OSFamily
		{
			get { return GetParam(KEY_OS_FAMILY); }
			private set { SetParam(KEY_OS_FAMILY, value); }
		}
		
		public Architecture OSArchitecture
		{
			// Throws if the param is unset or holds text other than x86 or x64.
			get { return (Architecture)System.Enum.Parse(typeof(Architecture), GetParam(KEY_OS_ARCHITECTURE)); }
			private set { SetParam(KEY_OS_ARCHITECTURE, value.ToString());}
		}

		public string OSBuildNo
		{
			get { return GetParam(KEY_OS_BUILD); }
			set { SetParam(KEY_OS_BUILD, value); }
		}

		public string ComputerFullName
		{
			get { return GetParam(KEY_COMPUTER_FULL_NAME); }
			set { SetParam(KEY_COMPUTER_FULL_NAME, value); }
		}
		#endregion
	}
}
