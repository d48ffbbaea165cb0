#region Using

using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Xml;
using Caltavex.Tools.Troubleshooting.SDT.Core;
using Caltavex.Utils;
using Caltavex.Utils.Trace;

#endregion

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
    /// <summary>
    /// Walks every IIS web server instance under the W3SVC metabase path and writes, per site, a
    /// CSV of its own and its virtual directories' properties into a folder named after the site.
    /// It also copies the site's logs, web.config files and the machine.config of the ASP.NET
    /// version mapped to .aspx.
    /// </summary>
    public class IISCollectSettings : IISTasks
    {
        #region WebSetting Properties

        protected const string WEB_SERVER_SCHEMA = "IIsWebServer";
        protected const string SERVER_COMMENT_PROPERTY = "ServerComment";
        protected const string LOG_FILE_DIRECTORY_PROPERTY = "LogFileDirectory";
        protected const string SCRIPT_MAPS_PROPERTY = "ScriptMaps";
        protected const string WEB_SITE_PATH_PROPERTY = "Path";
  
        #endregion

        #region Parameter Keys

        private const string KEY_PROPERY_TO_IGONRE = "ProperyToIgonre";
        private const string KEY_OUTPUT_DIRECTORY = "OutputDirectory";
        private const string KEY_LOGS_DIRECTORY_FILTER = "LogsDirectoryFilter";

        #endregion

        public IISCollectSettings(XmlElement taskElement, TaskContext context)
            : base(taskElement, context)
        {
        }

        protected override bool Execute_()
        {
            try
            {
                tracer_.Info("Collecting IIS settings");

                // Splitting the configured list on ',' gives exact property names to skip.
                // Matching is case sensitive and does not trim spaces, so "A, B" skips "A" and "
                // B".
                var propToIgonre = new List<string>(ProperyToIgonre_());

                var rootDirectory = new DirectoryEntry(W3SVCPath);

                foreach (DirectoryEntry websiteInstance in rootDirectory.Children)
                {
                    // Other children of the W3SVC root (filters, application pools and the like)
                    // are skipped. Only entries whose schema class is the web server class are
                    // treated as sites.
                    if (websiteInstance.SchemaClassName == WEB_SERVER_SCHEMA)
                    {
                        // The site's ServerComment becomes both the output folder name and the CSV
                        // file name. Two sites with the same comment write into the same folder,
                        // and the later one overwrites the CSV.
                        string name = websiteInstance.Properties[SERVER_COMMENT_PROPERTY][0].ToString();

                        // The log directory is read before the CSV is written, but the logs are
                        // copied only after the writer is closed.
                        string websiteInstanceLogsDirectory = websiteInstance.Properties[LOG_FILE_DIRECTORY_PROPERTY][0].ToString();
                        
                        string websiteDirectoryName = Path.Combine(GetOutputDirectory_(), name);
                        string websiteInstanceCsv = Path.Combine(websiteDirectoryName, name + ".csv");

                        // The folder has to exist before the StreamWriter opens the CSV inside it;
                        // otherwise the constructor throws.
                        Directory.CreateDirectory(websiteDirectoryName);

                        using (StreamWriter sw = new StreamWriter(websiteInstanceCsv))
                        {
                            // First line of the CSV, e.g. "WebSite Instance ID : 1 - Default Web
                            // Site".
                            sw.WriteLine("WebSite Instance ID : {0} - {1}", websiteInstance.Name, name);
                                    
                            //Collect properties of website instance
                            foreach (string propertyName in websiteInstance.Properties.PropertyNames)
                            {
                                //skip app pool - create a cycle
                                if (propertyName != "AppPoolId"  &&
                                        !propToIgonre.Contains(propertyName))
                                {
                                    sw.Write(propertyName);
                                    PropertyValueCollection websiteInstanceCollection = websiteInstance.Properties[propertyName];

                                    foreach (object websiteInstanceProperty in websiteInstanceCollection)
                                    {
                                        // A multi-valued property is written as one row: the name
                                        // followed by every value, each prefixed with a comma.
                                        // Values are not quoted, so a value that contains a comma
                                        // shifts the columns.
                                        sw.Write(',' + websiteInstanceProperty.ToString());
                                    }

                                    sw.WriteLine();
                                }
                            }

                            //for each virtual dir in web site
                            foreach (DirectoryEntry virtualDir in websiteInstance.Children)
                            {
                                //collect the properties of virtual dir 
                                foreach (string propertyName in virtualDir.Properties.PropertyNames)
                                {
                                    // Virtual directories are filtered only by the configured
                                    // list; the AppPoolId exclusion applies just to the site
                                    // level.
                                    if (!propToIgonre.Contains(propertyName))
                                    {
                                        sw.Write(propertyName);
                                        PropertyValueCollection virtualDirCollection = virtualDir.Properties[propertyName];

                                        foreach (object virtualDirProperty in virtualDirCollection)
                                        {
                                            sw.Write(',' + virtualDirProperty.ToString());
                                        }
                                        sw.WriteLine();
                                    }
                                }

                                //Copy web config (web.config)
                                CopyWebConfig_(virtualDir.Properties[WEB_SITE_PATH_PROPERTY], websiteDirectoryName);
                            }
                        }

                        // Failures here and in the config copies are logged inside the helpers and
                        // do not stop the remaining sites.
                        CopyDirectoryLogs_(websiteInstanceLogsDirectory, websiteDirectoryName);
                        CopyMachineConfig_(websiteInstance.Properties[SCRIPT_MAPS_PROPERTY], websiteDirectoryName);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                tracer_.Error(ex);
                // Any directory service or I/O failure aborts the whole collection after it is
                // traced.
                throw ex;
            }
        }

        /// <summary>
        /// Finds the first script map whose text contains ".aspx" and takes the folder of its
        /// second comma-separated field as the framework folder. Then copies Config\machine.config
        /// from that folder, when it exists, into the site folder.
        /// </summary>
        private void CopyMachineConfig_(PropertyValueCollection scriptMaps, string websiteDirectoryName)
        {
            try
            {
                tracer_.Info("Copy machine config");

                string scriptMapAspxDirectoryVersion = string.Empty;

                // Script maps look like ".aspx,<handler dll path>,...". Field 1 is the handler
                // path, so its directory is the framework version folder.
                foreach (string scriptMap in scriptMaps)
                {
                    if (scriptMap.Contains(".aspx"))
                    {
                        // Version of asp.net is stored in path C:\Windows\Microsoft.NET\Framework(64)\v(Version)
                        scriptMapAspxDirectoryVersion = Path.GetDirectoryName(scriptMap.Split(',')[1]);
                        break;
                    }
                }

                // If no script map mentions .aspx, nothing is copied, and the task still succeeds.
                if (string.IsNullOrEmpty(scriptMapAspxDirectoryVersion))
                {
                    tracer_.Error("aspx directory version didn't found");
                    return;
                }

                string machineConfigDirectory = Path.Combine(scriptMapAspxDirectoryVersion, "Config");
                string machineConfigFile = Path.Combine(machineConfigDirectory, "machine.config");

                if (!File.Exists(machineConfigFile))
                {
                    tracer_.Error("machine.config file didn't found at {0}", machineConfigDirectory);
                    return;
                }

                FileUtils.CopyFile(machineConfigFile, Path.Combine(websiteDirectoryName, "machine.config"));
            }
            catch (Exception e)
            {
                tracer_.Error(e);
            }
        }

        /// <summary>
        /// Copies web.config from the first physical path of a virtual directory. Every virtual
        /// directory of a site copies to the same destination name, so the last one found wins.
        /// </summary>
        private void CopyWebConfig_(PropertyValueCollection paths, string websiteDirectoryName)
        {
            try
            {
                tracer_.Info("Copy web site config (web.config)");


                // Virtual directories without a Path property have nothing to copy.
                if (paths.Count == 0)
                {
                    return;
                }

                string webConfigFile = Path.Combine(paths[0].ToString(), "web.config");

                if (!File.Exists(webConfigFile))
                {
                    tracer_.Error("web.config didn't found  for {0}", webConfigFile);
                    return;
                }

                FileUtils.CopyFile(webConfigFile, Path.Combine(websiteDirectoryName, "web.config"));
            }
            catch (Exception e)
            {
                tracer_.Error(e);
            }
        }

        /// <summary>
        /// With no filter, the whole log folder is copied, including subfolders. With a filter,
        /// only the top-level subfolders matching it are copied.
        /// </summary>
        private void CopyDirectoryLogs_(string sourcePath, string destPath)
        {
            tracer_.Info("Copying IIS logs Directory '{0}' ", sourcePath);
            try
            {
                if (!Directory.Exists(sourcePath))
                {
                    tracer_.Error("The Source folder {0} does not exist!", sourcePath);
                    return;
                }

                string logFilterDirectory = LogsDirectoryFilter_();
                if (string.IsNullOrEmpty(logFilterDirectory))
                {
                    FileUtils.CopyFolder(sourcePath, destPath, true);
                }
                else
                {
                    tracer_.Info("Using filter:{0}", logFilterDirectory);
                    FileUtils.CopyFolders(sourcePath, destPath, logFilterDirectory, false, SearchOption.TopDirectoryOnly);
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e);
            }
        }
        
        private IEnumerable<string> ProperyToIgonre_()
        {
            return GetParam(KEY_PROPERY_TO_IGONRE).Split(',');
        }

        private string LogsDirectoryFilter_()
        {
            return GetParam(KEY_LOGS_DIRECTORY_FILTER);
        }

        private string GetOutputDirectory_()
        {
            return GetParam(KEY_OUTPUT_DIRECTORY);
        }
    }

    /// <summary>
    /// Writes "Major.Minor" of the installed IIS, read from the InetStp registry key, into
    /// IISVersion.txt in the output directory.
    /// </summary>
    public class IISVersion : IISTasks
    {
        #region Parameter Keys

        private const string KEY_OUTPUT_DIRECTORY = "OutputDirectory";

        #endregion

        public IISVersion(XmlElement taskElement, TaskContext context)
            : base(taskElement, context)
        {
        }

        protected override bool Execute_()
        {
            try
            {
                tracer_.Info("Get the IIS version");


                // The file is created even when IIS is absent, so an empty IISVersion.txt means
                // the key or one of the values was missing.
                using (StreamWriter stream = new StreamWriter(System.IO.Path.Combine(GetOutputDirectory_(), "IISVersion.txt")))
                {
                    using (var openSubKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\InetStp", false))
                    {
                        if (openSubKey != null)
                        {
                            // -1 is the default returned when a value is absent. The cast assumes
                            // both values are stored as DWORDs; any other kind throws here.
                            var majorVersion = (int)openSubKey.GetValue("MajorVersion", -1);
                            var minorVersion = (int)openSubKey.GetValue("MinorVersion", -1);
                            if (majorVersion != -1 && minorVersion != -1)
                            {
                                // For example, MajorVersion 10 and MinorVersion 0 produce "10.0".
                                Version version = new Version(majorVersion, minorVersion);
                                stream.WriteLine(version.ToString());
                            }
                        }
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

        private string GetOutputDirectory_()
        {
            return GetParam(KEY_OUTPUT_DIRECTORY);
        }
    }

}
