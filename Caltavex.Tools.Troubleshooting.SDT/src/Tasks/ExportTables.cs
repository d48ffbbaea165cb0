using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Collections.Generic;

using Caltavex.Utils;
using Caltavex.Utils.DB;
using Caltavex.Utils.Trace;

namespace Caltavex.Tools.Troubleshooting.SDT.Tasks
{
	/// <summary>
	/// Writes each table in the comma-separated Tables param to OutputDirectory\&lt;table&gt;.xml.
	/// </summary>
	public class ExportTables : DBTasks
	{
		#region [Constants]
		private const string KEY_OUTPUT_DIRECTORY = "OutputDirectory";
		private const string KEY_TABLES = "Tables";
		#endregion

		#region [Constructors]
		public ExportTables(XmlElement taskElement, Core.TaskContext context) : base(taskElement, context) {}
		#endregion
		
		#region [Overrides]

		protected override bool Execute_()
		{
			try
			{
				tracer_.Info("Export tabels from DB");
				
				// Connection details come from dbinfo.xml next to the assembly, not from task
				// params.
				DBInfo dbInfo = CreateDBInfo_();
				if (null == dbInfo)
				{
					tracer_.Error("Failed to create DBInfo");
					return false;
				}
				
				DBManager dbManager = GetDBManager_(dbInfo);
				if(null == dbManager)
				{
					tracer_.Error("Failed to create DBManager");
					return false;
				}
				
				// Names are split on ',' without trimming, so "A, B" yields a file named " B.xml".
				foreach (string table in GetTablesToExport_())
				{
					// An existing file of the same name is overwritten; the directory must already
					// exist.
					using (StreamWriter writer = new StreamWriter(Path.Combine(GetOutputDirectory_(),table+".xml")))
					{
						tracer_.Info("Export table - {0}",table);
						DBExportImportUtils.WriteXml(dbManager,
													 table,
													 null,
													 null,
													 null,
													 writer,
													 tracer_);
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				tracer_.Error(ex);
				throw;
			}
		}

		#endregion

		/// <summary>
		/// Returns null, after logging, on a missing file, bad XML or a DBInfo that fails to build,
		/// so the caller can report failure instead of throwing.
		/// </summary>
		private DBInfo CreateDBInfo_()
		{
			string dbDir = FileUtils.ExtractDirectoryPathFromFileUri(Assembly.GetExecutingAssembly().CodeBase);
			XmlDocument doc = new XmlDocument();
			string file = Path.Combine(dbDir, "dbinfo.xml");
			if(!File.Exists(file))
			{
				tracer_.Error("DBInfo not fount at {0}",file);
				return null;
			}
			try
			{
				doc.Load(file);
			}
			catch(Exception ex)
			{
				tracer_.Error(ex);
				return null;
			}

			try
			{
				return new DBInfo(doc.DocumentElement);
			}
			catch(Exception ex)
			{
				tracer_.Error(ex);
				return null;
			}
		}

		private DBManager GetDBManager_(DBInfo dbinfo)
		{
			return new DBManager(DBProviderFactory.GetDBProvider(tracer_,dbinfo), tracer_);
		}

		private IEnumerable<string> GetTablesToExport_()
		{
			return GetParam(KEY_TABLES).Split(',');
		}

		private String GetOutputDirectory_()
		{
			return GetParam(KEY_OUTPUT_DIRECTORY);
		}
	}
}
