using System;
using System.Xml;
using Microsoft.Win32;
using Caltavex.Utils.Trace;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
	/// <summary>
	/// Reads one value under Root\SubPath and stores its text in the Data param for later tasks.
	/// </summary>
	public class RegGet : RegTask
	{
		#region [Constants]
		private const string KEY_PATH = "SubPath";
		private const string KEY_VALUE_NAME = "ValueName";
		private const string KEY_VALUE_DATA = "Data";
		#endregion

		#region [Constructors]
		public RegGet(XmlElement taskElement, TaskContext context) : base(taskElement, context) {}
		#endregion

		#region [Overrides]

		protected override bool Execute_()
		{
			tracer_.Info("Getting registery value: {0}\\{1}\\{2}", Root.ToString(), Path, ValueName);
			try
			{
				using (RegistryKey regKey = Root.OpenSubKey(Path, false))
				{
					if (null == regKey)
					{
						tracer_.Error("The provided registry key does not exist!");
						return false;
					}

					// GetValue returns null when the value name is absent.
					object dataObj = regKey.GetValue(ValueName);

					// For a multi-string value only the first entry is kept; an empty array would
					// throw here.
					if (dataObj is string[])
					{
						dataObj = (dataObj as string[])[0];
					}
					// A missing value makes the task fail and leaves Data unchanged.
					if (null == dataObj)
					{
						return false;
					}

					// Non-string data is stored via ToString, so binary data yields the type name,
					// not the bytes.
					ValueData = dataObj.ToString();
				}
			}
			catch (Exception e)
			{
				tracer_.Error(e);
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

		public string ValueData
		{
			get { return GetParam(KEY_VALUE_DATA); }
			set { SetParam(KEY_VALUE_DATA, value); }
		}
		#endregion
	}
}
