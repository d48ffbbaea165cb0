using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Caltavex.Utils;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Resources;

using Caltavex.Tools.Troubleshooting.SDT.Core.Tasks;

namespace Caltavex.Tools.Troubleshooting.SDT.Core
{
	/// <summary>
	/// Process-wide singleton holding all named params shared between tasks; task-scoped keys are
	/// stored as "&lt;TaskName&gt;.&lt;Key&gt;".
	/// </summary>
	public class TaskContext
	{
		#region [Constants]
		public const string ContextElementName = "Context";
		private const string CONTEXT_ENTRY_PARAM_NAME = "Param";
		private const string PARAM_NAME_REGEX_GROUP = "ParamName";
		/// <summary>
		/// Matches references like ##Name##; names may hold letters, digits, dots and whitespace,
		/// so task-scoped keys such as ##Task.Key## resolve too.
		/// </summary>
		private static readonly Regex PARAM_REGEX = new Regex(@"\#\#(?<ParamName>[A-Za-z0-9\s.]*)\#\#", RegexOptions.Compiled);
		private const string UNIQUE_FOLDER_FORMAT = "{0}.{1}";
		private const string KEY_TEMP_DIR = "TempDir";
		private const string KEY_OUTPUT_DIR = "OutputDir";
		private const string KEY_BRAND = "Brand";
		private const string KEY_APP_DATA_DIR = "AppDataDir";
		private const string KEY_WINDOWS_SYS_TEMP_DIR = "WindowsSysTempDir";
		private const string KEY_SYSTEM_DIR = "SystemDir";
		private const string KEY_PRODUCT_DIR = "ProductDir";
		private const string KEY_PRODUCT_NAME = "ProductName";
		private const string TASK_PARAM_KEY_FORMAT = "{0}.{1}";
		
		private const string KEY_TRACE_CONFIG = "TraceConfig";
		#endregion

		#region [Members]
		private static TaskContext context_ = null;
		private XmlParamsDictionary params_ = null;	
		private bool uniqueDirsAreSet_ = false;
		#endregion
		
		#region [Constructors]
		private TaskContext(XmlElement contextElement)
		{
			if(ContextElementName != contextElement.Name)
			{
				throw new ArgumentException("Cannot create TaskContext, The passed xml node is not a valid context node!");
			}

			// Order matters: built-in params may be referenced by expansion, branding works on
			// expanded values, the tracer needs TraceConfig final, and logging needs the tracer.
			LoadParams_(contextElement);
			// Set after loading, so these built-ins overwrite any XML entries with the same keys.
			SetBasicParams_();
			ExpandParams_();
			BrandParams_();
			CreateTracer_();
			LogAllParams_();

		}
		#endregion

		#region [Private Methods]
		private void SetBasicParams_()
		{
			SystemDir = System.Environment.SystemDirectory;
			WindowsSysTempDir = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine) ?? Path.GetTempPath();
			AppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			ProductDir = FileUtils.ExtractDirectoryPathFromFileUri(Assembly.GetExecutingAssembly().CodeBase);
			ProductName = BrandingUtils.GetText("PRODUCT_NAME");
		}
		
		private void ExpandParams_()
		{
			if(params_.Count == 0)
			{
				return;
			}

			// Entries without references go straight into params_; referenced ones stay in
			// rawParams and move over once fully expanded.
			Dictionary<string, string> rawParams = params_;
			params_ = new XmlParamsDictionary();
			
			bool hasNoneExpandableParams = false;
			
			foreach (KeyValuePair<string,string> kvp in rawParams)
			{
				if(!PARAM_REGEX.IsMatch(kvp.Value))
				{
					SetParam(kvp.Key, kvp.Value);
					hasNoneExpandableParams = true;
				}
			}

			// With every value referencing another, nothing could ever resolve, so this fails
			// early.
			if(false == hasNoneExpandableParams)
			{
				throw new InvalidDataException("At least one non-expandable context parameter must be defined!");
			}

			// Because One expand can affect the others, 
			// Keep expanding while expanding is possible (Meaning that previous iteration succeeded to expand at least one param
			// And run over all params in each iteration (Not optimizable..)
			while(true)
			{
				int expandCount = 0;
				// Keys are copied because rawParams values are rewritten during the loop.
				string[] keys = new string[rawParams.Keys.Count];
				rawParams.Keys.CopyTo(keys,0);
				foreach (string key in keys)
				{
					string expVal;
					int count = ExpandParam_(rawParams[key], out expVal);
					
					expandCount = expandCount + count;
					rawParams[key] = expVal;
				
					// Only fully expanded values become visible; a partly expanded one stays
					// pending for the next pass.
					if(0 < count && false == PARAM_REGEX.IsMatch(expVal))
					{
						SetParam(key,expVal);
					}
				}
				
				// If no success to expand any after checking all params
				//OR success to expand all params
 				if( 0 >= expandCount || params_.Count == rawParams.Count )
				{
					// Exit the loop
					break;
				}
			}

			// Leftovers are cycles or references to undefined names; e.g. A=##B##, B=##A## leaves
			// 2 unexpanded.
			if (params_.Count != rawParams.Count)
			{
				throw new InvalidDataException(string.Format("Some context params are badly defined, Failed to expand {0} params", rawParams.Count - params_.Count));
			}
		}

		private void BrandParams_()
		{
			string[] keys = new string[params_.Keys.Count];
			params_.Keys.CopyTo(keys, 0);

			foreach (string key in keys)
			{
				// Brand all values
				SetParam(key, BrandingUtils.BrandText(GetParam(key)));
			}
		}

		private void CreateTracer_()
		{
			// TraceConfig must be defined in the context XML and is taken relative to ProductDir.
			string loggerConfigPath = Path.Combine(ProductDir, params_[KEY_TRACE_CONFIG]);
			TracerFactory.Configure(loggerConfigPath, false);
			RuntimeTracer = TracerFactory.GetTracer(typeof (TaskContext));
		}

		private void LoadParams_(XmlNode contextElement)
		{
			params_ = new XmlParamsDictionary(contextElement.ChildNodes, CONTEXT_ENTRY_PARAM_NAME, true);
		}

		private void LogAllParams_()
		{
			StringBuilder sb = new StringBuilder("\n");
			
			foreach (KeyValuePair<string, string> kvp in params_)
			{
				sb.AppendFormat("{0}={1}\n", kvp.Key, kvp.Value);
			}

			RuntimeTracer.Debug(sb.ToString());
		}

		/// <summary>
		/// Returns how many references were replaced; undefined names are left in the text as they
		/// are.
		/// </summary>
		private int ExpandParam_(string param, out string expanded)
		{
			int expandedCount = 0;
			MatchCollection matches = PARAM_REGEX.Matches(param);
			
			if (0 == matches.Count)
			{
				expanded = param;
				return expandedCount;
			}

			expanded = (string)param.Clone();
			
			bool replacedInPass;
			do
			{
				replacedInPass = false;
				foreach (Match match in matches)
				{
					string pattern = match.Value;
					string paramName = match.Groups[PARAM_NAME_REGEX_GROUP].Value;

					if (IsParamDefined(paramName))
					{
						string paramValue = GetParam(paramName);
						// Replace swaps every occurrence of the pattern, so repeated references
						// count once per match.
						expanded = expanded.Replace(pattern, paramValue);
						expandedCount++;
						replacedInPass = true;
					}
				}
				
				matches = PARAM_REGEX.Matches(expanded);
			} while (replacedInPass && matches.Count > 0);

			return expandedCount;
		}

		/// <summary>
		/// Finds the first free "&lt;base&gt;.&lt;n&gt;" starting at 1; e.g. with Out.1 and Out.2
		/// present it returns 3.
		/// </summary>
		private static int FindUniquePathIndex_(string basePath)
		{
			int index = 1;
			while(Directory.Exists(String.Format(UNIQUE_FOLDER_FORMAT, EnvironmentUtils.ExpandEnvironmentStrings(basePath), index)))
			{
				index++;
			}
			return index;
		}
		
		#endregion
		
		#region [Properties]
		/// <summary>
		/// Only one context may exist per process; a second call throws.
		/// </summary>
		public static TaskContext Create(XmlElement context)
		{
			if (null!=context_)
			{
				throw new InvalidOperationException("The object TaskContext already created once, only one instance is allowed!");
			}
			
			Instance = new TaskContext(context);
			return Instance;
		}

		public static TaskContext Instance
		{
			get
			{
				if (null == context_)
				{
					throw new InvalidOperationException("Task context not exist, make sure to call Create method before.");
				}

				return context_;
			}
			private set { context_ = value; }
		}


		/// <summary>
		/// Returns the base itself if it is unused, else the first free numbered sibling.
		/// </summary>
		public static String GetUniqueFolderName(String baseFolder)
		{
			if(Directory.Exists(baseFolder))
			{
				return String.Format(UNIQUE_FOLDER_FORMAT, baseFolder, FindUniquePathIndex_(baseFolder));
			}
			return baseFolder;
		}

		/// <summary>
		/// Returns the highest existing numbered sibling, or the base when Out.1 does not exist.
		/// </summary>
		public static String GetLastUniqueFolderName(String baseFolder)
		{
			int unique = FindUniquePathIndex_(baseFolder);
			if(1 == unique)
			{
				return baseFolder;
			}
			return String.Format(UNIQUE_FOLDER_FORMAT, baseFolder, unique - 1);
		}

		/// <summary>
		/// Matches by prefix, so it also returns unrelated siblings whose names start with the base
		/// name.
		/// </summary>
		public static DirectoryInfo[] GetExistingUniques(String baseFolder)
		{
			DirectoryInfo baseDI = new DirectoryInfo(baseFolder);
			return baseDI.Parent.GetDirectories(baseDI.Name +"*",SearchOption.TopDirectoryOnly);
		}

		public string Brand
		{
			get { return GetParam(KEY_BRAND); }
			set { SetParam(KEY_BRAND, value); }
		}

		public string AppDataDir
		{
			get { return GetParam(KEY_APP_DATA_DIR); }
			set { SetParam(KEY_APP_DATA_DIR, value); }
		}

		public string WindowsSysTempDir
		{
			get { return GetParam(KEY_WINDOWS_SYS_TEMP_DIR); }
			set { SetParam(KEY_WINDOWS_SYS_TEMP_DIR, value); }
		}

		public string SystemDir
		{
			get { return GetParam(KEY_SYSTEM_DIR); }
			set { SetParam(KEY_SYSTEM_DIR, value); }
		}

		public string ProductDir
		{
			get { return GetParam(KEY_PRODUCT_DIR); }
			set { SetParam(KEY_PRODUCT_DIR, value); }
		}
		public string ProductName
		{
			get { return GetParam(KEY_PRODUCT_NAME); }
			set { SetParam(KEY_PRODUCT_NAME, value); }
		}

		/// <summary>
		/// Indexed directly rather than through GetParam, so a missing key throws without being
		/// logged.
		/// </summary>
		public string TempDir
		{
			get { return params_[KEY_TEMP_DIR]; }
			private set { params_[KEY_TEMP_DIR] = value; }
		}

		public string OutputDir
		{
			get { return params_[KEY_OUTPUT_DIR]; }
		}

		public Tracer RuntimeTracer { get; private set; }

		public Task.TaskCompletedHandler TaskCompleted
		{
			get{ return taskCompletedHandler_; }
			set
			{
				ArgumentGuard.NotNull(value);
				taskCompletedHandler_ = value;
			}
		}
		public Task.TaskStartedHandler TaskStarted
		{
			get{ return taskStartedHandler_; }
			set
			{
				ArgumentGuard.NotNull(value);
				taskStartedHandler_ = value;
			}
		}

		/// <summary>
		/// Empty delegates let callers invoke the handlers without null checks; the setters reject
		/// null.
		/// </summary>
		private Task.TaskCompletedHandler taskCompletedHandler_ = delegate{};
		private Task.TaskStartedHandler taskStartedHandler_ = delegate{};
		#endregion
		
		#region [Methods]

		public void FinishTrace()
		{
			TracerFactory.Shutdown();
		}
		
		public void SetParam(string key, string value)
		{
			params_[key] = value;
		}

		public void SetParam(ITask task, string key, string value)
		{
			SetParam(String.Format(TASK_PARAM_KEY_FORMAT, task.Name, key), value);
		}

		public string GetParam(string key)
		{
			try
			{
				return params_[key];
			}
			catch (Exception ex)
			{
				RuntimeTracer.Error(ex);
				throw;
			}
		}

		public string GetParam(ITask task, string key)
		{
			return GetParam(String.Format(TASK_PARAM_KEY_FORMAT, task.Name, key));
		}

		public bool IsParamDefined(string key)
		{
			return params_.ContainsKey(key);
		}

		public bool IsParamDefined(ITask task, string key)
		{
			return IsParamDefined(String.Format(TASK_PARAM_KEY_FORMAT, task.Name, key));
		}

		public string ExpandParam(string param)
		{
			string expandedParam;
		    ExpandParam_(param, out expandedParam);
			return EnvironmentUtils.ExpandEnvironmentStrings(expandedParam);
		}

		public void AddParamsNodes(XmlNodeList list, string keyPrefix, string nodesName)
		{
			params_.AddNodes(list, keyPrefix, nodesName);
		}

		/// <summary>
		/// TempDir may be switched to a unique folder only once per run, whether new or last.
		/// </summary>
		public void UseNewUniqueFolders()
		{
			if(uniqueDirsAreSet_)
			{
				RuntimeTracer.Error("Unique folders already set. Cannot set new unique folders again!");
				return;
			}
			uniqueDirsAreSet_ = true;
			TempDir = GetUniqueFolderName(TempDir);
		}

		public void UseLastUniqueFolders()
		{
			if (uniqueDirsAreSet_)
			{
				RuntimeTracer.Error("Unique folders already set. Cannot set last unique folders again!");
				return;
			}

			uniqueDirsAreSet_ = true;
			TempDir = GetLastUniqueFolderName(TempDir);
		}
		#endregion
	}
}
