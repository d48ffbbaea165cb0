using System;
using System.Xml;
using Microsoft.Win32;
using Caltavex.Utils.Trace;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
	/// <summary>
	/// Deletes one named value under Root\SubPath; the key itself is left in place.
	/// </summary>
	public class RegDel : RegTask
	{
		#region [Constants]
		private const string KEY_PATH = "SubPath";
		private const string KEY_VALUE_NAME = "ValueName";
		#endregion

		#region [Constructors]
		public RegDel(XmlElement taskElement, TaskContext context) : base(taskElement, context) { }
		#endregion

		#region [Overrides]

		protected override bool Execute_()
		{
			tracer_.Info("Deleting registery value: '{0}\\{1}\\{2}'", Root.ToString(), Path, ValueName);
			try
			{
				// Opened writable, since DeleteValue needs write access on the key.
				using (RegistryKey localMachineKey = Root.OpenSubKey(Path, true))
				{
					// A missing key is reported as task failure rather than thrown.
					if (null == localMachineKey)
					{
						tracer_.Error("The provided registry key does not exist!"); 
						return false;
					}

					// DeleteValue throws if the value does not exist, and the catch below logs and
					// rethrows it.
					localMachineKey.DeleteValue(ValueName);
				}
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
		public string Path
		{
			get { return GetParam(KEY_PATH); }
			set { SetParam(KEY_PATH, value); }
		}

		public string ValueName
		{
			get { return GetParam(KEY_VALUE_NAME); }
			set { SetParam(KEY_VALUE_NAME, value); }
		}
		#endregion
	}
}
