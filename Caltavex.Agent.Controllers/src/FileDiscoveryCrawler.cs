using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading;

using Caltavex.Utils.Trace;
using Caltavex.Common.Events;
using Caltavex.Utils;

namespace Caltavex
{
    /// <summary>
    /// FileDiscoveryCrawler
    ///   go through all fixed drives, and sequentially pass the fixed drives' files and the drives' files
    ///     to the appropriate file crawler events
    /// if a file Matches only the SanitizeFileCtx
    ///   send only this file to the file handler
    /// if a file Matches only the InspectFileCtx
    ///   send only this file to the file handler
    /// if a file Matches both SanitizeFileCtx & InspectFileCtx
    ///   send only this file to the file handler with both contexts
    /// when the file handler returns, remember we sent this file, and continue the crawl
    /// </summary>
    public class FileDiscoveryCrawler : ICrawler
    {
        public event FileHandlerDelegate FileHandlerEvent;

        private Tracer tracer_;
        private FileDiscoveryConfiguration config_;
        private string fileLastScanned_;

        public FileDiscoveryCrawler(DiscoveryConfiguration config, Tracer tracer)
        {
            this.tracer_ = tracer;
            LoadDiscoveryConfig_(config);
        }

        /// <summary>
        /// Start the craweling.
        /// </summary>
        public void Start()
        {
            try
            {
                // The finally block clears the active flag even if the scan throws.
                AgentUtils.SetDiscovererActive(true);
                // The saved file path is the resume point; anything that sorts at or before it is
                // skipped until it is passed.
                fileLastScanned_ = GetLastFileScanned_();
                ScanDrives_();
            }
            finally
            {
                AgentUtils.SetDiscovererActive(false);
            }
        }

        /// <summary>
        /// Scan drives
        /// </summary>
        private void ScanDrives_()
        {
            if (!string.IsNullOrEmpty(fileLastScanned_))
            {
                tracer_.Debug("Continuing scan at " + fileLastScanned_);
            }
            // Drives are visited in the order GetDrives returns them, and resuming relies on that
            // order matching the string order of their paths.
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                bool goodDrive = EnvironmentUtils.IsWindows();
                //only parse Windows local drives
                if (goodDrive && EnvironmentUtils.IsWindows())
                {
                    goodDrive = (drive.DriveType == System.IO.DriveType.Fixed);
                }

                if (goodDrive)
                {
                    string driveName = drive.RootDirectory.FullName;
                    if (AlreadyScanned_(driveName))
                    {
                        // it's been scanned already, so skip.
                    }
                    else
                    {
                        tracer_.Info("Starting to scan drive " + driveName);
                        ScanFolder_(driveName);
                    }
                }
                else
                {
                    tracer_.Info("Skipping drive " + drive.Name);
                }
            }

            // Elsewhere every mount is a drive (/proc, /sys, network file systems), so the scan
            // keeps to the folders that the configuration's path rules name.
            if (!EnvironmentUtils.IsWindows())
            {
                foreach (string folder in GetConfiguredFolders_())
                {
                    tracer_.Info("Starting to scan folder " + folder);
                    ScanFolder_(folder);
                }
            }
        }

        /// <summary>
        /// The existing folders named by the path rules of the categories that inspect, in string
        /// order, leaving out folders inside another one of them.
        /// </summary>
        private List<string> GetConfiguredFolders_()
        {
            List<string> folders = new List<string>();
            foreach (CrawlerInspectionCategory category in config_.Categories)
            {
                foreach (MatchRule rule in category.Rules)
                {
                    string folder = Environment.ExpandEnvironmentVariables(rule.Value).TrimEnd(Path.DirectorySeparatorChar);
                    if (category.Action != CrawlerAction.None && rule.Type == MatchType.PathExpandEnvVars &&
                        Directory.Exists(folder) && !folders.Contains(folder))
                    {
                        folders.Add(folder);
                    }
                }
            }
            folders.Sort();
            return folders.FindAll(folder => !folders.Exists(other => folder.StartsWith(other + Path.DirectorySeparatorChar)));
        }

        /// <summary>
        /// because the events are at the more primitive level of sanitize/inspect, we need to do
        /// the classification on the path and filename before sending it to the file events handlers.
        /// </summary>
        /// <param name="dirPath"></param>
        private void ScanFolder_(string dirPath)
        {
            try
            {
                if (AlreadyScanned_(dirPath) || !FileUtils.IsRegularDirectory(dirPath))
                {
                    return;
                }
            }
            catch (PathTooLongException)
            {
                tracer_.Warning("Path is too long and will not be scanned: {0}", dirPath);
                return;
            }
            // All entries are listed and sorted before any is handled, so the visiting order is
            // ordinal path order, matching the comparison in AlreadyScanned_.
            List<FileSystemObject_> fileSystemObjectList = new List<FileSystemObject_>();
            {
                try
                {
                    foreach (string fileName in Directory.GetFiles(dirPath))
                    {
                        fileSystemObjectList.Add(new FileSystemObject_(fileName, false));
                    }

                    // Without recursion only the drive root's files are scanned.
                    if (config_.RecursiveScan == true)
                    {
                        foreach (string folderName in Directory.GetDirectories(dirPath))
                        {
                            fileSystemObjectList.Add(new FileSystemObject_(folderName, true));
                        }
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // silent fail - there are lots of UnauthorizedAccessExceptions
                    // on Vista.  It's better that we not log each one - because it will
                    // take up too much data...
                    return;
                }
                catch (Exception e)
                {
                    tracer_.Warning(e, "Failed to list files for <{0}>.", dirPath);
                    return;
                }
            }

            // The sort must stay consistent with the string comparison in AlreadyScanned_, or a
            // resumed scan could skip files it never visited.
            fileSystemObjectList.Sort(new FileSystemObject_());
            //Scan each file object (recurisvely scan folders)
            foreach (FileSystemObject_ fileSystemObject in fileSystemObjectList)
            {
                if (fileSystemObject.IsFolder == true)
                {
                    ScanFolder_(fileSystemObject.Path);
                }
                else
                {
                    ScanFile_(fileSystemObject.Path);
                }
            }
        }

        /// <summary>
        /// Structure in which FileSystemObjects will be cached
        /// </summary>
        private class FileSystemObject_ : IComparer<FileSystemObject_>
        {
            public string Path;
            public bool IsFolder;

            public FileSystemObject_()
            {
            }

            public FileSystemObject_(string path, bool isFolder)
            {
                this.Path = path;
                this.IsFolder = isFolder;
            }

            /// <summary>
            /// Compares two FileSystemObject by their paths
            /// </summary>
            public Int32 Compare(FileSystemObject_ x, FileSystemObject_ y)
            {
                return x.Path.CompareTo(y.Path);
            }
        }

        /// <summary>
        /// Return the last file sanned, as is specidied by lastFileScanned_registry value
        /// </summary>
        /// <returns>File last scanned, or String.Empty if doesn't exists</returns>
        private String GetLastFileScanned_()
        {
            string lastFileScanned = string.Empty;
            try
            {
                // Check for the last file that we started scanning
                lastFileScanned = AgentUtils.GetCurrentDiscoveryFileScanned();
            }
            catch(Exception e)
            {
                tracer_.Error(e, "Get last file scanned failed, starting over.");
            }
            return lastFileScanned;
        }

        /// <summary>
        /// Scan file for all categorization rules
        /// </summary>
        /// <param name="fileName">File to scan</param>
        private void ScanFile_(string fileName)
        {
            // Scan only if the passed file wasn't scanned yet
            if (AlreadyScanned_(fileName) || !FileUtils.IsRegularFile(fileName) || MatchCategories_(fileName) == CrawlerAction.None)
            {
                return;
            }

            //Notify clients about the sanitise or inspect event 
            if (FileHandlerEvent != null)
            {
                FileHandlerEvent(this, fileName);
            }

            // Success - Remember that we just started handling this file
            fileLastScanned_ = String.Empty;
            try
            {
                // The path is saved after the handler returns; if it fails to save, a later
                // restart resumes from an earlier file.
                AgentUtils.SetCurrentDiscoveryFileScanned(fileName);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Could not set last file scanned {0}", fileName);
            }

            //Sleep between 2 inspections - so that we don't consume all resource
            Thread.Sleep(config_.SleepBetweenIncidents);
        }

        /// <summary>
        /// Check whether the passed fileName was already scanned
        /// </summary>
        /// <param name="path"></param>
        /// <returns>true - already scanned, false - not scanned</returns>
        private bool AlreadyScanned_(string path)
        {
            if (string.IsNullOrEmpty(fileLastScanned_))
            {
                return false;
            }

            // A path counts as done if it sorts before the resume point and is not its prefix, or
            // equals it. Example: with resume point "C:\\b\\x.txt", "C:\\a" is done, but "C:\\b"
            // is entered because it is a prefix.
            int compareResult = fileLastScanned_.CompareTo(path);
            return (((compareResult > 0) && (!fileLastScanned_.StartsWith(path))) || (compareResult == 0)); //substring check for folder, equals check for file
        }

        #region Handle FileDiscoveryConfiguration
        private void LoadDiscoveryConfig_(DiscoveryConfiguration config)
        {
            config_ = config.Configurations["fileDiscoveryConfiguration"] as FileDiscoveryConfiguration;
            if (config_ == null)
            {
                tracer_.Error("got null FileDiscoveryConfiguration - defaulting to empty configuration with action=Inspect, recursive=true");
                // The fallback inspects every file, scans recursively and sleeps 1000 between
                // handled files.
                config_ = new FileDiscoveryConfiguration(CrawlerAction.Inspect, true, 1000);
                return;
            }

            tracer_.Debug("got FileDiscoveryConfiguration:");
            foreach (CrawlerInspectionCategory category in config_.Categories)
            {
                tracer_.Debug("Action={0} on the following matches: ", category.Action);
                foreach (MatchRule matchRule in category.Rules)
                {
                    tracer_.Debug(" - ({0}) {1}", matchRule.Type, matchRule.Value);
                }
            }
        }

        /// <summary>
        /// check which category the file is in.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>returns the inspection category - Sanitize, Inspect or None</returns>
        private CrawlerAction MatchCategories_(string fileName)
        {
            CrawlerAction action = config_.DefaultAction;
            bool categoryMatched = false;
            // Matching is done on the lowercased path; prefix and extension rules are lowercased
            // too.
            fileName = fileName.ToLower();

            foreach (CrawlerInspectionCategory category in config_.Categories)
            {
                foreach (MatchRule rule in category.Rules)
                {
                    switch (rule.Type)
                    {
                        case MatchType.PathExpandEnvVars:
                            // Expanded rule values are cached on the rule, so changes to
                            // environment variables after the first use are not picked up.
                            if (rule.CachedValue == null)
                            {
                                rule.CachedValue = Environment.ExpandEnvironmentVariables(rule.Value).ToLower();
                                tracer_.Debug("Caching rule value '{0}' as '{1}'", rule.Value, rule.CachedValue);
                            }

                            // An empty expansion is skipped, because every path starts with "".
                            if (rule.CachedValue != String.Empty && fileName.StartsWith(rule.CachedValue))
                            {
                                categoryMatched = true;
                            }
                            break;
                        case MatchType.PathRegexExpandEnvVars:
                            try
                            {
                                if (rule.CachedValue == null)
                                {
                                    // Expanded variable values are regex-escaped, so a path such
                                    // as "C:\\Users" matches literally inside the pattern.
                                    EnvironmentUtils.EnvVariableAdjuster adjuster = new EnvironmentUtils.EnvVariableAdjuster(Regex.Escape);
                                    rule.CachedValue = EnvironmentUtils.ExpandEnvironmentStrings(rule.Value, adjuster);
                                    tracer_.Debug("Caching regex rule value '{0}' as '{1}'", rule.Value, rule.CachedValue);
                                }

                                if (Regex.IsMatch(fileName, rule.CachedValue, RegexOptions.IgnoreCase))
                                {
                                    categoryMatched = true;
                                }
                            }
                            catch (Exception exp)
                            {
                                tracer_.Error(exp, "illegal regex: " + rule.Value);
                            }
                            break;
                        case MatchType.Extension:
                            // The extension rule is compared with a dot added, for example rule
                            // "DOCX" matches "a.docx".
                            if (Path.GetExtension(fileName) == ("." + rule.Value.ToLower()))
                            {
                                categoryMatched = true;
                            }

                            break;
                    }
                    // The first category with a matching rule decides the action; if none matches,
                    // DefaultAction is used.
                    if (categoryMatched)
                    {
                        // this category matched - set the action
                        action = category.Action;
                        break;  // no need to search through the rest of this category.
                    }
                }
                if (categoryMatched)
                {
                    break; // no need to search through other categories.
                }
            }

            return action;
        }
        #endregion Handle FileDiscoveryConfiguration
    }
}
