/*
 * Decides, for each launched process, which data channels the inspection filter should watch and
 * which file permissions it gets, and records an application whitelist per executable. Entry
 * points receive a filter Context, resolve the executable through IApplicationResolver, and match
 * it against the policy repository's known-application dictionary to find its application groups.
 * The result is an ApplicationInfo cached per unique name. GetApplicationConfiguration builds the
 * reply from the cache, the policy monitoring flags, the application-control configuration and the
 * whitelist provider. The process-exit and file-access handlers share per-process maps, a
 * scheduled task prunes the cache, and a policy update clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Caltavex.Common.Events;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.DataInspector;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Scheduler;
using Caltavex.Utils.Trace;
using Event = Caltavex.Common.Events.Event;

namespace Caltavex
{
    /// <summary>
    /// Two locks guard the shared state. processMappingLock_ covers appIds_ and exeHashes_, and
    /// applicationCacheLock_ covers applicationCache_. Resolving an application happens outside
    /// either lock.
    /// </summary>
    public class ApplicationManager : IApplicationManager
    {
        /// <summary>
        /// Written verbatim as the class attribute of every FilePermission element that
        /// GenerateWhiteList emits.
        /// </summary>
        private const string FILE_PERMISSION_CLASS_FILENAME = "72";
        /// <summary>
        /// Written verbatim as the operator attribute of every generated FilePermission element.
        /// </summary>
        private const string FILE_PERMISSION_OPERATOR_EQUALS = "1";
        private IInspectionDataSource inspectionDataSource_;
        private IReadOnlyPolicyRepository repository_;
        private Tracer tracer_;
        private IEventsDispatcher eventDispatcher_;
        private IConfiguration serviceConfig_;
        private IApplicationResolver applicationResolver_;
        /// <summary>
        /// The monitorX_ flags and resolveNewApps_ are only set in ProcessPolicies_. Until
        /// PolicyUpdated fires they keep their default false, so no channels depend on policy
        /// before that.
        /// </summary>
        private bool monitorApps_;
        private bool monitorPrinters_;
        private bool monitorWeb_;
        private bool monitorWPD_;
        private bool monitorNetworkShare_;
        private bool monitorFTP_;
        private bool resolveNewApps_;
        /// <summary>
        /// Maps a process id to the composite whitelist key built in GetApplicationConfiguration. A
        /// process has an entry only while whitelist recording or lookup applies to it, and
        /// HandleProcessExit removes it.
        /// </summary>
        private Dictionary<int, string> appIds_ = new Dictionary<int, string>();
        /// <summary>
        /// Maps a process id to its executable hash. OtherInstancesExist_ scans it to tell whether
        /// another tracked process runs the same binary.
        /// </summary>
        private Dictionary<int, string> exeHashes_ = new Dictionary<int, string>();
        /// <summary>
        /// Stays null until the service configuration holds an application-control policy. While it
        /// is null, IsChannelMonitored_ treats every channel as monitored and
        /// GetAppConfigFilePermissions_ returns no permissions.
        /// </summary>
        private ApplicationControlConfiguration appControlConfig_;
        private object processMappingLock_ = new object();
        /// <summary>
        /// Keyed by ApplicationInfo.GetUniqueName(application, process id), so the same executable
        /// in two processes gets two entries. ProcessPolicies_ empties it on every policy update
        /// and CleanUnusedProcessesInCache prunes dead processes from it.
        /// </summary>
        private Dictionary<string, ApplicationInfo> applicationCache_;
        private object applicationCacheLock_ = new object();
        private IAppWhiteListProvider whitelistProvider_;

        /// <summary>
        /// The order of steps matters here. The whitelist provider gets GenerateWhiteList as its
        /// XML builder, together with a run number from configuration; Convert.ToInt32 turns a
        /// missing value into 0. The configuration-change handler is subscribed and then invoked
        /// once, so appControlConfig_ exists before the first request. AddCleanupTask_ runs last
        /// and throws if the schedule setting is not valid XML.
        /// </summary>
        public ApplicationManager(IConfiguration serviceConfig)
        {
            this.serviceConfig_ = serviceConfig;
            inspectionDataSource_ = DIUtils.GetComponent<IInspectionDataSource>();
            repository_ = DIUtils.GetComponent<IReadOnlyPolicyRepository>();
            repository_.PolicyUpdated += PolicyUpdated_;
            tracer_ = TracerFactory.GetTracer(typeof(ApplicationManager));
            applicationCache_ = new Dictionary<string, ApplicationInfo>();
            eventDispatcher_ = DIUtils.GetComponent<IEventsDispatcher>();
            applicationResolver_ = DIUtils.GetComponent<IApplicationResolver>();
            whitelistProvider_ = new DBAppWhiteListDataSource(tracer_, GenerateWhiteList,
                Convert.ToInt32(serviceConfig["AppWhitelistRunNumber"]));
            serviceConfig_.OnConfigurationChange += ServiceConfig_OnConfigurationChange_;
            ServiceConfig_OnConfigurationChange_();
            AddCleanupTask_();
        }

        #region IApplicationManager

        /// <summary>
        /// Application file permissions xml format
        /// 
        /// 	<FilePermissions inspect='false'>
        /// 		<FilePermission operator="1" class="72"
        /// 			path="C:\\Program Files\\Internet Explorer\\|iexplore.exe" />
        /// 		<FilePermission operator="1" class="72" path="C:\\Temp\\|locktest.exe" />
        /// 	</FilePermissions>
        /// 
        /// </summary>
        /// <param name="filePaths"></param>
        /// <returns>file permissions xml</returns>
        public static string GenerateWhiteList(IEnumerable<string> filePaths)
        {
            // Turns a list of executable paths into one FilePermissions document with inspect set
            // to "False" (bool.ToString output). Each path becomes an element whose path attribute
            // splits the directory from the file name with '|'.
            XmlDocument filePermissionsXml = new XmlDocument();
            XmlElement rootNode = filePermissionsXml.CreateElement(Xml.FilePermissionsTag);
            rootNode.SetAttribute(Xml.FilePermissionsInspectAttr, false.ToString());
            filePermissionsXml.AppendChild(rootNode);

            foreach (string filePath in filePaths)
            {
                // Ensures the directory part ends in a separator. "C:\Temp\locktest.exe" gives
                // "C:\Temp", which becomes "C:\Temp\" and then "C:\Temp\|locktest.exe". A root
                // file such as "C:\a.exe" already yields "C:\", so nothing is appended.
                string dirName = Path.GetDirectoryName(filePath);
                if (dirName[dirName.Length - 1] != Path.DirectorySeparatorChar)
                    dirName = dirName + Path.DirectorySeparatorChar;
                string pathString = dirName + "|" + Path.GetFileName(filePath);

                XmlElement filePermNode = filePermissionsXml.CreateElement(Xml.FilePermissionTag);
                filePermNode.SetAttribute(Xml.FilePermissionOperatorAttr, FILE_PERMISSION_OPERATOR_EQUALS);
                filePermNode.SetAttribute(Xml.FilePermissionClassAttr, FILE_PERMISSION_CLASS_FILENAME);
                filePermNode.SetAttribute(Xml.FilePermissionPathAttr, pathString);
                rootNode.AppendChild(filePermNode);
            }

            // Only the serialized text is returned; the XmlDocument is discarded.
            return filePermissionsXml.OuterXml;
        }

        /// <summary>
        /// Builds the reply for a newly started process. The application is resolved through the
        /// cache, and channel flags are added first. If both app monitoring and the application's
        /// group call for it, the whitelist step follows. Any exception is logged and rethrown to
        /// the caller.
        /// </summary>
        public string GetApplicationConfiguration(Context context)
        {
            try
            {
                // Indexing [0] assumes the filter always sends the Application and ProcessIdInt32
                // keys with at least one value. A missing key fails here and lands in the catch
                // block.
                string applicationName = context["Application"][0];
                string processId = context["ProcessIdInt32"][0];
                tracer_.Info("GetApplicationConfiguration:.appname=.{0}.,processId=.{1}.", context["Application"][0],
                    context["ProcessIdInt32"][0]);
                ApplicationInfo appInfo = GetApplicationInfo_(applicationName, processId, GetUserName_(context));
                ApplicationConfigurationMessage reply = new ApplicationConfigurationMessage();
                AddChannelsConfiguration_(reply, appInfo);
                // Launch inspection starts enabled. Only the branch where the whitelist is not yet
                // available turns it off.
                reply.SetLaunchInspection(true);
                if (monitorApps_ && appInfo.IsMonitored)
                {
                    string exeHash = appInfo.Properties.ExeProp.ExecutableHash;
                    string commandLineArgs = context["CommandLineArguments"][0];
                    int procId = Convert.ToInt32(processId);
                    // Example whitelist key: hash "ABC", arguments a "b c" d (3 arguments), and no
                    // other tracked process with that hash give "ABC_3_False". The same binary
                    // launched with different argument counts, or as a second instance, therefore
                    // records and uses a separate whitelist.
                    string appId = string.Join("_", new string[] {exeHash,
                                                                        CommandLineArgsCount_(commandLineArgs).ToString(),
                                                                        OtherInstancesExist_(procId, exeHash).ToString()});
                    tracer_.Info("appId = " + appId);
                    // The process's key and hash are stored before the whitelist lookup.
                    // HandleAppLaunchFileAccess and HandleProcessExit need them in place while
                    // recording runs.
                    lock (processMappingLock_)
                    {
                        appIds_[procId] = appId;
                        exeHashes_[procId] = exeHash;
                    }
                    string userId = (string)serviceConfig_["UserId"];
                    string whitelist = whitelistProvider_.GetWhiteList(appId, userId);
                    // A null result means the provider has no finished whitelist for this key and
                    // user. Recording then starts for this process, and files it touches are
                    // collected through HandleAppLaunchFileAccess until HandleProcessExit ends
                    // recording.
                    if (whitelist != null)
                    {
                        tracer_.Info("White list is ready");
                        // The provider's whitelist XML is parsed and its root element added. A
                        // malformed string throws here and is rethrown by the catch block below.
                        reply.AddFilePermissions(ProcessProviderWhitelist_(whitelist));
                    }
                    else
                    {
                        tracer_.Info("White list isn't ready. Will set setLauncapplication to false");
                        whitelistProvider_.StartRecording(appId, processId, userId);
                        reply.SetLaunchInspection(false);
                    }
                    // Permissions from the application-control configuration are added in both
                    // branches, after any whitelist permissions.
                    reply.AddFilePermissions(GetAppConfigFilePermissions_(appInfo));
                }

                string appConfig = reply.ToString();
                tracer_.Info("send reply message {0}", appConfig);
                return appConfig;
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Ends whitelist recording for a process that had a whitelist key and drops both of its
        /// map entries. The lock covers the provider call as well, so it cannot interleave with
        /// RecordFile for the same process. An untracked process id does nothing.
        /// </summary>
        public void HandleProcessExit(Context context)
        {
            int pId = Convert.ToInt32(context["ProcessIdInt32"][0]);
            tracer_.Info("process " + pId + " exited");
            lock (processMappingLock_)
            {
                if (appIds_.ContainsKey(pId))
                {
                    whitelistProvider_.EndRecording(appIds_[pId], pId.ToString(), (string)serviceConfig_["UserId"]);
                    appIds_.Remove(pId);
                    exeHashes_.Remove(pId);
                }
            }
        }

        /// <summary>
        /// Forwards each non-empty file path to the whitelist recorder for the process's key. Items
        /// with null data or an empty path are skipped. The lock is taken per item, so if the
        /// process exits partway through, the remaining files are silently dropped.
        /// </summary>
        public void HandleAppLaunchFileAccess(Context context, IEnumerable<ItemData> dataItems)
        {
            int pId = Convert.ToInt32(context["ProcessIdInt32"][0]);
            string userId = (string)serviceConfig_["UserId"];
            foreach (ItemData item in dataItems)
            {
                if (item.Data != null && !String.IsNullOrEmpty(item.Data.FilePath))
                {
                    string filePath = item.Data.FilePath;
                    lock (processMappingLock_)
                    {
                        // Only processes that got a key in GetApplicationConfiguration are
                        // recorded; for any other process id, the file accesses are ignored.
                        if (appIds_.ContainsKey(pId))
                        {
                            whitelistProvider_.RecordFile(appIds_[pId], userId, filePath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get application information from cache or resove it and set new application data 
        /// </summary>
        /// <param name="contextInfo">Information form filter</param>
        /// <param name="dataItems">Not applicaple for applications</param>
        public bool UpdateApplicationContext(Context contextInfo, IList<ItemData> dataItems)
        {
            // No path in the method changes this value, so every return yields false.
            bool controlFilePermissionsValues = false;

            tracer_.Info("starting update applcation context");

            string applicationName = contextInfo["Application"][0];
            string processId = contextInfo["ProcessIdInt32"][0];

            tracer_.Info("update applcation context.appname=.{0}.,processId=.{1}.", contextInfo["Application"][0],
                contextInfo["ProcessIdInt32"][0]);
            string uniqueName = ApplicationInfo.GetUniqueName(applicationName, processId);

            ApplicationInfo appInfo;
            lock (applicationCacheLock_)
            {
                // The cache is read under the lock, but resolving a miss happens outside it. Two
                // concurrent callers may both resolve the same name; the indexer assignment then
                // simply keeps the last result.
                applicationCache_.TryGetValue(uniqueName, out appInfo);
            }
            if (appInfo == null)
            {
                // An empty application name returns before resolving and leaves nothing in the
                // cache, so the same call repeats the check next time.
                if (applicationName == null || applicationName.Length == 0)
                {
                    tracer_.Info(
                        "update applcation context:appname is null or length 0, processid={0}, returning and not doing resolve",
                        processId);
                    return controlFilePermissionsValues;
                }
                // Unlike GetApplicationInfo_, this path caches the result but never sends the
                // new-application event.
                ApplicationProperties properties = applicationResolver_.Resolve(applicationName);
                appInfo = new ApplicationInfo(applicationName, processId, properties);
                tracer_.Info("update applcation context:calling  SetApplicationData_ ");
                SetApplicationData_(appInfo, GetUserName_(contextInfo));
                tracer_.Info("update applcation context:after calling  SetApplicationData_ ");
                lock (applicationCacheLock_)
                {
                    applicationCache_[uniqueName ] = appInfo;
                }
            }

            // Applications matched to no group add nothing to the context.
            if (appInfo.GroupIds.Count == 0)
            {
                tracer_.Warning("executable {0} does not belong to any application group and has triggered an event",
                    appInfo.Properties.ExeProp.FullName);
                return controlFilePermissionsValues;
            }

            tracer_.Info("found {0} groups for application {1}", appInfo.GroupIds.Count, appInfo.Properties.ExeProp.FullName);
            UpdateContext_(contextInfo, appInfo);

            return controlFilePermissionsValues;
        }

        /// <summary>
        ///  CleanUp all unnecessary processes from cache by ID and Hash
        ///  Closed Applications are marked as not in use and cen be cleaned from cache
        /// </summary>
        public void CleanUnusedProcessesInCache()
        {
            // Takes a snapshot of the cache under the lock, checks each process id without holding
            // it, and then removes the collected names under the lock again. New entries added in
            // between are kept, and removing a name already gone is harmless.
            IList<string> cleanNames = new List<string>();

            List<ApplicationInfo> cachedApps;
            lock (applicationCacheLock_)
            {
                cachedApps = new List<ApplicationInfo>(applicationCache_.Values);
            }
            foreach (ApplicationInfo appInfo in cachedApps)
            {
                try
                {
                    // Process.GetProcessById throws ArgumentException when no process with that id
                    // is running, and that marks the entry for removal. Any other exception leaves
                    // the entry in the cache until a later run.
                    if (Process.GetProcessById(Convert.ToInt32(appInfo.ProcessId)) == null)
                    {
                        cleanNames.Add(appInfo.UniqueName);
                    }
                }
                catch (ArgumentException)
                {
                    cleanNames.Add(appInfo.UniqueName);
                }
                catch
                {
                }
            }

            lock (applicationCacheLock_)
            {
                foreach (string cleanName in cleanNames)
                {
                    applicationCache_.Remove(cleanName);
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Any policy change re-reads the monitoring flags for the configured service user name,
        /// not a per-request user, and empties the application cache. An exception is logged and
        /// rethrown into the event raiser.
        /// </summary>
        private void PolicyUpdated_(object sender, PolicyRequestHandler.PolicyUpdatedEventArgs e)
        {
            try
            {
                ProcessPolicies_(Convert.ToString(serviceConfig_["UserName"]));
            }
            catch (Exception ex)
            {
                tracer_.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// get User from contxt or from Service Config
        /// </summary>
        /// <param name="contextInfo"></param>
        /// <returns></returns>
        private string GetUserName_(Context contextInfo)
        {
            // A Context with a User entry wins. Otherwise the service-wide UserName setting is
            // used, converted with Convert.ToString.
            string userName;
            if (contextInfo["User"] != null)
            {
                userName = contextInfo["User"][0];
            }
            else
            {
                userName = Convert.ToString(serviceConfig_["UserName"]);
            }
            return userName;
        }

        // sets application details
        private void SetApplicationData_(ApplicationInfo appInfo, string userName)
        {
            tracer_.Info("start _SetApplicationData in");
            IList<object> appIds;

            try
            {
                appIds = repository_.CheckValueExistsInDictionary(
                    ReservedDefinitions.KnownApplications, appInfo.Properties.ExeProp.ExecutableHash,
                    CompareModes.Equals);

            }
            catch (SOperationAbortedException sex)
            {
                // An unknown-id error only changes the log text; it is still rethrown like any
                // other.
                if (sex.Error == Errors.IdUnknown)
                {
                    tracer_.Info("initial mode - initial policy - allowing all");
                }
                tracer_.Error(sex);
                throw;
            }

            try
            {
                // A hash miss falls back to a lookup keyed by file description and certificate
                // fields. That call can also add installer entries for four hard-coded file
                // descriptions.
                if ((appIds == null) || (appIds.Count == 0))
                {
                    appIds = CompareByCertificate_(appInfo, appIds);
                }

                // The matched ids are expanded to definition items. Their PublicInfo values then
                // become group ids in UpdateAppInfoFromDefItems_.
                if (appIds != null && appIds.Count > 0)
                {
                    tracer_.Info("SetApplicationData_:checking exe list");
                    IList<DefItem> appDefs = repository_.GetDefItems(StorageType.Shared, null,
                        ReservedDefinitions.KnownApplications, appIds);
                    UpdateAppInfoFromDefItems_(appInfo, appDefs, userName);
                }

                //if:hash of exe was not found, but Group was found by owerwrite by Filedescription
                if (appInfo.GroupIds.Count == 0)
                {
                    appInfo.IsMonitored = false;
                    tracer_.Info("checking iappInfo.Properties.InstallerPropArray count={0}",appInfo.Properties.InstallerPropArray.Count);
                    int count = 0;
                    foreach (InstallerProperties installProps in appInfo.Properties.InstallerPropArray)
                    {
                        tracer_.Info(
                            "count={0} from {1}. checking productname {2} or file description {3} if belongs to group. installProps.InstType={4}",
                            count, appInfo.Properties.InstallerPropArray.Count, installProps.ProductName,
                            appInfo.Properties.ExeProp.FileDescription,installProps.InstType);
                        // Only the first entry that is an msiexec or hard-coded install qualifies,
                        // unless the file description is one of the four fixed strings; then the
                        // first entry is used. Those four descriptions force the product name to
                        // one fixed value before prefix matching.
                        if (installProps.InstType == InstallerType.Msiexec || installProps.InstType == InstallerType.HardCoded
                            || appInfo.Properties.ExeProp.FileDescription == "Microsoft Edge" 
                            || appInfo.Properties.ExeProp.FileDescription == "Microsoft Edge Content Process" 
                            || appInfo.Properties.ExeProp.FileDescription == "Runtime Broker"
                            || appInfo.Properties.ExeProp.FileDescription == "Microsoft Edge Update")
                        {
                            if(appInfo.Properties.ExeProp.FileDescription == "Microsoft Edge Content Process")
                            {
                                installProps.ProductName = "Microsoft Edge";
                            }
                            if (appInfo.Properties.ExeProp.FileDescription == "Microsoft Edge Update")
                            {
                                installProps.ProductName = "Microsoft Edge";
                            }
                            if (appInfo.Properties.ExeProp.FileDescription == "Runtime Broker")
                            {
                                installProps.ProductName = "Microsoft Edge";
                            }

                            if (appInfo.Properties.ExeProp.FileDescription == "Microsoft Edge")
                            {
                                installProps.ProductName = "Microsoft Edge";
                            }
                            IList<DefItem> items = GetBestMatchs_(installProps.ProductName);
                            tracer_.Info(
                            "count={0} from {1},productName={2} contains executable {3},InstType={4}",
                            count, appInfo.Properties.InstallerPropArray.Count, installProps.ProductName, appInfo.Properties.ExeProp.FileDescription, installProps.InstType);
                            UpdateAppInfoFromDefItems_(appInfo, items, userName);
                            // The loop stops after the first qualifying entry, even if that entry
                            // yielded no group.
                            break;
                        }
                        else
                        {
                            tracer_.Info("count={0} from {1}.product {2} or file descr {3}  not belongs to group.installProps.InstType={4}",
                            count, appInfo.Properties.InstallerPropArray.Count, installProps.ProductName, 
                            appInfo.Properties.ExeProp.FileDescription,installProps.InstType);
                        }
                    }
                }

                tracer_.Info("SetApplicationData:exiting");
            }
            catch (SOperationAbortedException sex)
            {
                if (sex.Error == Errors.IdUnknown)
                {
                    tracer_.Info("Exception: problem:Errors.IdUnknown");
                }
                else
                {
                    tracer_.Info("Exception: problem:other error={0}",sex.Error);
                }
                tracer_.Error(sex);
                throw;
            }
        }

        /// <summary>
        /// Returns exeList unchanged unless the description, issuer and subject are all non-empty.
        /// In that case it returns the repository's match for the combined "FileDesc .. IssuedBy ..
        /// IssuedTo .." string. Independently, each of four fixed description strings appends an
        /// entry named after it to InstallerPropArray, which gives SetApplicationData_'s installer
        /// loop something to examine.
        /// </summary>
        private IList<object> CompareByCertificate_(ApplicationInfo appInfo, IList<object> exeList)
        {
            tracer_.Info("Executable hash wasn't found - checking by certificate");
            if (!String.IsNullOrEmpty(appInfo.Properties.ExeProp.FileDescription) &&
                !String.IsNullOrEmpty(appInfo.Properties.CertificProp.IssuedBy) &&
                !String.IsNullOrEmpty(appInfo.Properties.CertificProp.IssuedTo))
            {
                tracer_.Info(
                    "CompareByCertificate_:There's sufficient info to compare {0} by certificate",
                    appInfo.Properties.ExeProp.FileDescription);
                // The formatted string has to match the dictionary's stored value exactly, since
                // the comparison mode is Equals.
                exeList = repository_.CheckValueExistsInDictionary(
                    ReservedDefinitions.KnownApplications,
                    String.Format("FileDesc {0} IssuedBy {1} IssuedTo {2}",
                        appInfo.Properties.ExeProp.FileDescription,
                        appInfo.Properties.CertificProp.IssuedBy,
                        appInfo.Properties.CertificProp.IssuedTo),
                    CompareModes.Equals);
            }
            if (appInfo.Properties.ExeProp.FileDescription == "Microsoft Edge")
            {
                appInfo.Properties.InstallerPropArray.Add("Microsoft Edge");
                tracer_.Info("CompareByCertificat:appInfo.Properties.ExeProp.FileDescription ={0} is Microsoft Edge", appInfo.Properties.ExeProp.FileDescription);
            }
            else
            {
                tracer_.Info("CompareByCertificat:appInfo.Properties.ExeProp.FileDescription ={0} is not Microsoft Edge", appInfo.Properties.ExeProp.FileDescription);
            }
            if (appInfo.Properties.ExeProp.FileDescription == "Microsoft Edge Content Process")
            {
                appInfo.Properties.InstallerPropArray.Add("Microsoft Edge Content Process");
                tracer_.Info("CompareByCertificat:appInfo.Properties.ExeProp.FileDescription ={0} is Microsoft Edge Content Process", appInfo.Properties.ExeProp.FileDescription);
            }
            else
            {
                tracer_.Info("CompareByCertificat:appInfo.Properties.ExeProp.FileDescription ={0} is not Microsoft Edge Content Process", appInfo.Properties.ExeProp.FileDescription);
            }
            if (appInfo.Properties.ExeProp.FileDescription == "Microsoft Edge Update")
            {
                appInfo.Properties.InstallerPropArray.Add("Microsoft Edge Update");
                tracer_.Info("CompareByCertificat:appInfo.Properties.ExeProp.FileDescription ={0} is Microsoft Edge Update", appInfo.Properties.ExeProp.FileDescription);
            }
            else
            {
                tracer_.Info("CompareByCertificat:appInfo.Properties.ExeProp.FileDescription ={0} is not Microsoft Edge Update", appInfo.Properties.ExeProp.FileDescription);
            }
            if (appInfo.Properties.ExeProp.FileDescription == "Runtime Broker")
            {
                appInfo.Properties.InstallerPropArray.Add("Runtime Broker");
                tracer_.Info("YMCompareByCertificat:appInfo.Properties.ExeProp.FileDescription ={0} is Runtime Broker", appInfo.Properties.ExeProp.FileDescription);
            }
            else
            {
                tracer_.Info("YMCompareByCertificat:appInfo.Properties.ExeProp.FileDescription ={0} is not Runtime Broker", appInfo.Properties.ExeProp.FileDescription);
            }
            return exeList;
        }

        // updates application with provided details
        private void UpdateAppInfoFromDefItems_(ApplicationInfo appInfo, IEnumerable<DefItem> appDefs, string userName)
        {
            // Collects group ids from the definitions' PublicInfo and adds group 2 for a set of
            // fixed names or executable file names. It then asks the current user's policy whether
            // any of those groups needs application monitoring, and stores both the id list and
            // the answer on appInfo. A null appDefs leaves appInfo untouched.
            bool groupFound = false;
            if (appDefs != null)
            {
                IList<ulong> groupIds = new List<ulong>();
                ArrayList groupNames = new ArrayList();
                foreach (DefItem appDef in appDefs)
                {
                    // skip items set in 'Other' group
                    if (Convert.ToUInt64(appDef.PublicInfo) ==
                        Convert.ToUInt64(ReservedDefinitions.KnownApplications))
                    {
                        continue;
                    }
                    groupIds.Add(Convert.ToUInt64(appDef.PublicInfo));
                    tracer_.Info("UpdateAppInfoFromDefItems_:going to add {0}", appDef.PublicInfo);
                    groupNames.Add(appDef.PublicInfo);
                    tracer_.Info("UpdateAppInfoFromDefItems_: adding to groupnames {0},ReservedDefinitions.KnownApplications=={1}", appDef.PublicInfo, ReservedDefinitions.KnownApplications);
                }
                // The check works on both the full name and just the file name, and the file-name
                // comparison is case-sensitive. Each of the four blocks can add group 2, so one
                // executable may end up with repeated entries.
                if (appInfo.Properties.ExeProp.FullName == "Microsoft Edge" || Path.GetFileName(appInfo.Properties.ExeProp.FullName)== "msedge.exe" || Path.GetFileName(appInfo.Properties.ExeProp.FullName) == "microsoftedge.exe")
                {
                    tracer_.Info("UpdateAppInfoFromDefItems: trying groupIDS to add 2");
                    groupIds.Add(2);
                    tracer_.Info("UpdateAppInfoFromDefItems: trying groupNames to add 2");
                    groupNames.Add("2");
                    tracer_.Info("UpdateAppInfoFromDefItems:after Microsoft Edge both adding");
                }
                else
                {
                    tracer_.Info("UpdateAppInfoFromDefItems_: Not Microsoft Edge. Doing nothing. it is=.{0} and path=.{1}.",
                        appInfo.Properties.ExeProp.FullName,Path.GetFileName(appInfo.Properties.ExeProp.FullName));
                }

                if (appInfo.Properties.ExeProp.FullName == "Microsoft Edge Content Process" || Path.GetFileName(appInfo.Properties.ExeProp.FullName) == "microsoftedgecp.exe")
                {
                    tracer_.Info("UpdateAppInfoFromDefItems: trying groupIDS to add 2");
                    groupIds.Add(2);
                    tracer_.Info("UpdateAppInfoFromDefItems: trying groupNames to add 2");
                    groupNames.Add("2");
                    tracer_.Info("UpdateAppInfoFromDefItems:Microsoft Edge Content Process after both adding");
                }
                else
                {
                    tracer_.Info("UpdateAppInfoFromDefItems_: Not Microsoft Edge Content Process. Doing nothing. it is=.{0} and path=.{1}.",
                        appInfo.Properties.ExeProp.FullName, Path.GetFileName(appInfo.Properties.ExeProp.FullName));
                }

                if (appInfo.Properties.ExeProp.FullName == "Microsoft Edge Update" || Path.GetFileName(appInfo.Properties.ExeProp.FullName) == "microsoftedgeupdate.exe")
                {
                    tracer_.Info("UpdateAppInfoFromDefItems: trying groupIDS to add 2");
                    groupIds.Add(2);
                    tracer_.Info("UpdateAppInfoFromDefItems: trying groupNames to add 2");
                    groupNames.Add("2");
                    tracer_.Info("UpdateAppInfoFromDefItems:Microsoft Edge Update after both adding");
                }
                else
                {
                    tracer_.Info("UpdateAppInfoFromDefItems_: Not Microsoft Edge Update. Doing nothing. it is=.{0} and path=.{1}.",
                        appInfo.Properties.ExeProp.FullName, Path.GetFileName(appInfo.Properties.ExeProp.FullName));
                }

                if (appInfo.Properties.ExeProp.FullName == "Runtime Broker" || Path.GetFileName(appInfo.Properties.ExeProp.FullName) == "runtimebroker.exe")
                {
                    tracer_.Info("UpdateAppInfoFromDefItems: trying groupIDS to add 2");
                    groupIds.Add(2);
                    tracer_.Info("UpdateAppInfoFromDefItems: trying groupNames to add 2");
                    groupNames.Add("2");
                    tracer_.Info("YMUpdateAppInfoFromDefItems:Runtime Broker after both adding");
                }
                else
                {
                    tracer_.Info("YMUpdateAppInfoFromDefItems_: Not runtimebroker. Doing nothing. it is=.{0} and path=.{1}.",
                        appInfo.Properties.ExeProp.FullName, Path.GetFileName(appInfo.Properties.ExeProp.FullName));
                }

                {

                    // Policy data is fetched per user on each call. An empty groupNames array is
                    // still passed to the policy check.
                    ProcessedInspectionData data_ = inspectionDataSource_.GetInspectionData(userName, "$$$inspector");
                    tracer_.Info("UpdateAppInfoFromDefItems_:path FullName={0},Channels.ApplicationGroup={1}", 
                        Path.GetFileName(appInfo.Properties.ExeProp.FullName),Channels.ApplicationGroup);
                    if (data_.ChannelRequiresMonitoring(Channels.ApplicationGroup, groupNames.ToArray(typeof(string))))
                    {
                        // groupNames[0] is only read when the check succeeded; that happens only
                        // when at least one group name was collected.
                        tracer_.Info("Found application file {0} requires monitoring based on group {1}.",
                            Path.GetFileName(appInfo.Properties.ExeProp.FullName), groupNames[0]);
                        groupFound = true;
                    }
                    // GroupIds is replaced even when monitoring is not required.
                    // UpdateApplicationContext still reports those groups in the context.
                    appInfo.IsMonitored = groupFound;
                    appInfo.GroupIds = groupIds;


                    if (!groupFound)
                    {
                        tracer_.Info("application {0},raw file={1}, product desc={2} does not require monitoring",
                            Path.GetFileName(appInfo.Properties.ExeProp.FullName), appInfo.Properties.ExeProp.FullName,
                            appInfo.Properties.ExeProp.FileDescription);
                        return;
                    }
                    tracer_.Info("application {0},raw file={1}, product desc={2} REQUIRES monitoring",
                        Path.GetFileName(appInfo.Properties.ExeProp.FullName), appInfo.Properties.ExeProp.FullName,
                        appInfo.Properties.ExeProp.FileDescription);
                }

            }
        }

        //Description
        //Gets a list of DefItems that matches the product name.
        //If the application installed is Java1.6, all DefItems that *matches to Java* suffice.
        //
        //Algo
        //1)      Get all DefItems that are **Java** (=first word of productName). 
        //2)      For each DefItem, check if the name is a prefix of productName.
        //3)      If yes, add to the list. Return list at the end.
        private IList<DefItem> GetBestMatchs_(string productName)
        {
            // Returns an empty list for an empty name or when the first word has no dictionary
            // match. Example: "Java 6 Update 20" looks up "Java". Definitions whose values are
            // "Java" or "java 6" are kept, since the prefix test ignores case, but "JavaFX" is
            // dropped because it is not a prefix.
            IList<DefItem> items = new List<DefItem>();
            if (String.IsNullOrEmpty(productName))
            {
                tracer_.Warning("productName is empty: {0}", productName);
                return items;
            }
            // Only the first space-separated word is looked up. Names that differ after it are
            // told apart by the prefix check below.
            string[] productSuffixes = productName.Trim().Split(' ');

            IList<object> fileHashes = repository_.CheckValueExistsInDictionary(
                ReservedDefinitions.KnownApplications, productSuffixes[0],
                CompareModes.Equals);

            if (fileHashes.Count == 0)
            {
                return items;
            }

            IList<DefItem> defItems = repository_.GetDefItems(StorageType.Shared, null,
                ReservedDefinitions.KnownApplications, fileHashes);

            foreach (DefItem defItem in defItems)
            {
                if (productName.StartsWith(defItem.Value, StringComparison.InvariantCultureIgnoreCase))
                {
                    items.Add(defItem);
                }
            }

            return items;
        }

        // reads currect user's policies
        private void ProcessPolicies_(string userName)
        {
            tracer_.Info("Process policies");

            // Reads which channels the user's policy monitors. The printer flag uses the
            // non-short-circuit |, so both printer channels are always queried.
            ProcessedInspectionData data_ = inspectionDataSource_.GetInspectionData(userName, "$$$inspector");

            monitorApps_ = data_.ChannelRequiresMonitoring(Channels.ApplicationGroup);
            monitorPrinters_ = data_.ChannelRequiresMonitoring(Channels.LocalPrinter) |
                               data_.ChannelRequiresMonitoring(Channels.NetworkPrinter);
            monitorWeb_ = data_.ChannelRequiresMonitoring(Channels.Web);
            monitorWPD_ = data_.ChannelRequiresMonitoring(Channels.WPD);
            monitorNetworkShare_ = data_.ChannelRequiresMonitoring(Channels.NetworkShare);
            monitorFTP_ = data_.ChannelRequiresMonitoring(Channels.FTP);
            resolveNewApps_ = AgentUtils.IsResolveNewApplicationsSet();

            // The resolver is initialized only when application monitoring is on. Each policy
            // update that enables it initializes it again.
            if (monitorApps_)
                applicationResolver_.Init();

            // The cache is cleared last. Every application is then re-matched against the new
            // policy on its next request.
            lock (applicationCacheLock_)
            {
                applicationCache_.Clear();
            }
        }

        /// <summary>
        /// Sends one scanned-application event per installer entry. An application with no
        /// installer entries still produces exactly one event, using default installer properties.
        /// </summary>
        private void SendNewAppEvent_(ApplicationProperties appProps)
        {
            if (appProps.InstallerPropArray.Count == 0)
            {
                SendNewAppEvent_(appProps, new InstallerProperties());
                return;
            }

            tracer_.Info("SendNewAppEvent_ appProps.InstallerPropArray.Count={0}", appProps.InstallerPropArray.Count);
            foreach (InstallerProperties installProps in appProps.InstallerPropArray)
            {
                SendNewAppEvent_(appProps,installProps);
            }
        }

        /// <summary>
        /// Copies the executable, certificate and installer fields into a ClientScannedApplication
        /// event. The install type is sent as its integer value in text form.
        /// </summary>
        private void SendNewAppEvent_(ApplicationProperties appProps, InstallerProperties installerProps)
        {
            Event e = new Event(Event.Ids.ClientScannedApplication, Event.Scopes.Application);

            e[Event.Attributes.ApplicationResolverFieldExeName] = appProps.ExeProp.FullName;
            e[Event.Attributes.ApplicationResolverFieldExeSize] = appProps.ExeProp.Size.ToString();
            e[Event.Attributes.ApplicationResolverFieldExeCompanyName] = appProps.ExeProp.CompanyName;
            e[Event.Attributes.ApplicationResolverFieldExeVersion] = appProps.ExeProp.ProductVersion;
            e[Event.Attributes.ApplicationResolverFieldExeDescription] = appProps.ExeProp.FileDescription;
            e[Event.Attributes.ApplicationResolverFieldExeInternalName] = appProps.ExeProp.InternalFileName;
            e[Event.Attributes.ApplicationResolverFieldExeOriginalName] = appProps.ExeProp.OriginalFileName;
            e[Event.Attributes.ApplicationResolverFieldExeHash] = appProps.ExeProp.ExecutableHash;

            e[Event.Attributes.ApplicationResolverFieldCertPublisher] = appProps.CertificProp.IssuedBy;
            e[Event.Attributes.ApplicationResolverFieldCertIssuedTo] = appProps.CertificProp.IssuedTo;

            e[Event.Attributes.ApplicationResolverFieldAppName] = installerProps.InstallerName;
            e[Event.Attributes.ApplicationResolverFieldAppProductName] = installerProps.ProductName;
            e[Event.Attributes.ApplicationResolverFieldAppProductCode] = installerProps.ProductCode;
            e[Event.Attributes.ApplicationResolverFieldAppVersion] = installerProps.ProductVersion;
            e[Event.Attributes.ApplicationResolverFieldAppManufacturer] = installerProps.Manufacturer;
            e[Event.Attributes.ApplicationResolverFieldAppContact] = installerProps.ContactInformation;
            e[Event.Attributes.ApplicationResolverFieldAppWebSite] = installerProps.PublisherWebsite;
            e[Event.Attributes.ApplicationResolverFieldInstallType] = ((int)installerProps.InstType).ToString();
            eventDispatcher_.Dispatch(e);
        }

        /// <summary>
        /// Sends one hit event per installer entry, or a single one with default installer
        /// properties when there are none.
        /// </summary>
        private void SendHitEvent_(ApplicationProperties appProps)
        {
            if (appProps.InstallerPropArray.Count == 0)
            {
                SendHitEvent_(appProps, new InstallerProperties());
                return;
            }

            tracer_.Info("SendHitEvent:appProps.InstallerPropArray.Count={0}", appProps.InstallerPropArray.Count);
            foreach (InstallerProperties installProps in appProps.InstallerPropArray)
            {
                SendHitEvent_(appProps, installProps);
            }
        }

        /// <summary>
        /// An msiexec install is identified by product code; every other install type is identified
        /// by product name.
        /// </summary>
        private void SendHitEvent_(ApplicationProperties appProps, InstallerProperties installerProps)
        {
            Event e = new Event(Event.Ids.ClientApplicationHits, Event.Scopes.Application);
            e[Event.Attributes.ApplicationResolverFieldExeHash] = appProps.ExeProp.ExecutableHash;
            e[Event.Attributes.ApplicationResolverFieldInstallType] = ((int)installerProps.InstType).ToString();
            if (installerProps.InstType == InstallerType.Msiexec)
            {
                e[Event.Attributes.ApplicationResolverFieldAppProductCode] = installerProps.ProductCode;
            }
            else
            {
                e[Event.Attributes.ApplicationResolverFieldAppName] = installerProps.ProductName;
            }

            eventDispatcher_.Dispatch(e);
        }

        /// <summary>
        /// Looks up the decision in a fixed order, stopping at the first one that is configured:
        /// executable hash, the first installer entry only, the lower-cased file name, and then the
        /// channel default. Only an explicit DontInspect returns false, and without any
        /// application-control configuration every channel counts as monitored.
        /// </summary>
        private bool IsChannelMonitored_(ApplicationProperties properties, ApplicationControlChannels channel)
        {
            if (appControlConfig_ == null)
            {
                return true;
            }

            InspectionDecision dec = appControlConfig_.GetChannelInspectionDecision(InstallerType.None,
                properties.ExeProp.ExecutableHash, channel);
            if (dec == InspectionDecision.NotConfigured)
            {
                foreach (InstallerProperties installProps in properties.InstallerPropArray)
                {
                    dec = appControlConfig_.GetChannelInspectionDecision(installProps.InstType,
                        installProps.ProductName, channel);
                    break;
                }
            }

            if (dec == InspectionDecision.NotConfigured)
            {
                // try finding by file name (required for policy with backward compatibility)
                dec = appControlConfig_.GetChannelInspectionDecision(InstallerType.None, 
                        Path.GetFileName(properties.FullName).ToLower(), channel);
            }

            if (dec == InspectionDecision.NotConfigured)
            {
                dec = appControlConfig_.GetDefaultChannelInspectionDecision(channel);
            }

            tracer_.Info("IsChannelMonitored_ in.decision={0}", dec);
            return (dec != InspectionDecision.DontInspect);
        }

        /// <summary>
        /// Collects permission nodes in the same precedence order as IsChannelMonitored_: hash,
        /// first installer entry, lower-cased file name, then the user's defaults. It returns an
        /// empty list when there is no configuration or the UserId setting is empty. Nodes are
        /// appended, not merged, so overlapping rules from several sources all reach the reply.
        /// </summary>
        private List<XmlNode> GetAppConfigFilePermissions_(ApplicationInfo appInfo)
        {
            List<XmlNode> filePermissions = new List<XmlNode>();

            if (appControlConfig_ == null)
            {
                return filePermissions;
            }

            string userSid = (string)serviceConfig_["UserId"];
            string directoryName = Path.GetDirectoryName(appInfo.Properties.ExeProp.FullName);

            // A null UserId setting would throw here rather than return empty.
            if (userSid.Length == 0)
            {
                return filePermissions;
            }

            AddAppFilePermissionsToList_(filePermissions, userSid, directoryName,
                InstallerType.None, appInfo.Properties.ExeProp.ExecutableHash);

            foreach (InstallerProperties installProps in appInfo.Properties.InstallerPropArray)
            {
                AddAppFilePermissionsToList_(filePermissions, userSid, directoryName,
                    installProps.InstType, installProps.ProductName);
                break;
            }

            // app name set policies
            AddAppFilePermissionsToList_(filePermissions, userSid, directoryName,
                    InstallerType.None, Path.GetFileName(appInfo.Properties.FullName).ToLower());
           

            // add default permissions set for user group
            XmlNodeList defPermissions = appControlConfig_.GetDefaultFilePermissions(userSid);
            // Default permissions come last. Because the reply gets them after the
            // application-specific nodes, their relative order is preserved.
            foreach (XmlNode permission in defPermissions)
            {
                filePermissions.Add(permission);
            }

            return filePermissions;
        }

        /// <summary>
        /// A null result from the configuration adds nothing; it is not an error.
        /// </summary>
        private void AddAppFilePermissionsToList_(List<XmlNode> nodeList, string userSid, string directoryName,
            InstallerType installerType, string appId)
        {
            XmlNodeList filePermissions = appControlConfig_.GetFilePermissions(userSid, directoryName,
                    installerType, appId);

            if (filePermissions != null)
            {
                foreach (XmlNode permission in filePermissions)
                {
                    nodeList.Add(permission);
                }
            }
        }

        /// <summary>
        /// Rebuilds the application-control configuration from the policy text whenever
        /// configuration changes. If the setting is absent, the previous configuration is kept, or
        /// null on the first call.
        /// </summary>
        private void ServiceConfig_OnConfigurationChange_()
        {
            tracer_.Info("ServiceConfig_OnConfigurationChange_");
            if (serviceConfig_ != null &&
                serviceConfig_.HasItem(SettingsPolicyBody.ApplicationControlConfiguration))
            {
                string appControlPolicy =
                    (string)serviceConfig_[SettingsPolicyBody.ApplicationControlConfiguration];
                appControlConfig_ = new ApplicationControlConfiguration(appControlPolicy, tracer_);
            }
        }

        // set application environment details 
        private void UpdateContext_(Context contextInfo, ApplicationInfo appInfo)
        {
            // Adds every group id to the context, even one whose name lookup fails. A repository
            // exception for one group is logged as a warning and the loop moves on to the next
            // group.
            foreach (ulong groupId in appInfo.GroupIds)
            {
                contextInfo.AddInfo("ApplicationGroupId", groupId.ToString(), false);
                try
                {
                    IList<object> groups = repository_.CheckValueExistsInDictionary(
                        ReservedDefinitions.ApplicationGroupsRepository,
                        groupId.ToString(),
                        CompareModes.Equals);

                    bool groupFound = false;
                    if ((groups != null) && (groups.Count > 0))
                    {
                        IList<DefItem> defItemList = repository_.GetDefItems(StorageType.Shared, null,
                            ReservedDefinitions.ApplicationGroupsRepository, groups);
                        if ((defItemList != null) && (defItemList.Count > 0))
                        {
                            // A group matching several definitions adds a name for each of them.
                            foreach (DefItem defItem in defItemList)
                            {
                                contextInfo.AddInfo("ApplicationGroupName", defItem.Name, false);
                                groupFound = true;
                            }
                        }
                    }
                    if (!groupFound)
                    {
                        tracer_.Error("Failed to locate application group name");
                    }
                }
                catch (Exception e)
                {
                    tracer_.Warning(e, "get definition item for context update");
                }
            }

            if (appInfo.Properties.InstallerPropArray != null)
            {
                tracer_.Info("UpdateContext_ appInfo.Properties.InstallerPropArray.count={0}",
                             appInfo.Properties.InstallerPropArray.Count);
                // Only the first installer entry is considered. If its type is None, no installer
                // name is added at all.
                foreach (InstallerProperties installerProps in appInfo.Properties.InstallerPropArray)
                {
                    if (installerProps.InstType == InstallerType.None)
                    {
                        break;
                    }

                    contextInfo.AddInfo("InstallerName", installerProps.ProductName, false);
                    break;
                }
            }
        }

        /// <summary>
        /// File-read and paste channels require global app monitoring and a monitored group for
        /// this application. Print, HTTP, WPD, network-share and FTP channels depend only on their
        /// policy flags plus the per-application decision. Channels are added in a fixed order.
        /// </summary>
        private void AddChannelsConfiguration_(ApplicationConfigurationMessage message, ApplicationInfo appInfo)
        {
            if (monitorApps_ && appInfo.IsMonitored)
            {
                if (IsChannelMonitored_(appInfo.Properties, ApplicationControlChannels.FileSystemRead))
                {
                    message.AddChannel(ApplicationControlChannels.FileSystemRead);
                }

                if (IsChannelMonitored_(appInfo.Properties, ApplicationControlChannels.Paste))
                {
                    message.AddChannel(ApplicationControlChannels.Paste);
                }
            }

            // The && order keeps IsChannelMonitored_ from running when the policy flag is off.
            if (monitorPrinters_ && IsChannelMonitored_(appInfo.Properties, ApplicationControlChannels.Print))
            {
                message.AddChannel(ApplicationControlChannels.Print);
            }

            if (monitorWeb_ && IsChannelMonitored_(appInfo.Properties, ApplicationControlChannels.Http))
            {
                message.AddChannel(ApplicationControlChannels.Http);
            }

            if (monitorWPD_)
            {
                if (IsChannelMonitored_(appInfo.Properties, ApplicationControlChannels.WPDPaste))
                {
                    message.AddChannel(ApplicationControlChannels.WPDPaste);
                }

                if (IsChannelMonitored_(appInfo.Properties, ApplicationControlChannels.WPDDragAndDrop))
                {
                    message.AddChannel(ApplicationControlChannels.WPDDragAndDrop);
                }
            }

            if (monitorNetworkShare_)
            {
                if (IsChannelMonitored_(appInfo.Properties, ApplicationControlChannels.NetworkShareDragAndDrop))
                {
                    message.AddChannel(ApplicationControlChannels.NetworkShareDragAndDrop);
                }

                if (IsChannelMonitored_(appInfo.Properties, ApplicationControlChannels.NetworkSharePaste))
                {
                    message.AddChannel(ApplicationControlChannels.NetworkSharePaste);
                }
            }

            if (monitorFTP_)
            {
                if (IsChannelMonitored_(appInfo.Properties, ApplicationControlChannels.FTPPaste))
                {
                    message.AddChannel(ApplicationControlChannels.FTPPaste);
                }

                if (IsChannelMonitored_(appInfo.Properties, ApplicationControlChannels.FTPDragAndDrop))
                {
                    message.AddChannel(ApplicationControlChannels.FTPDragAndDrop);
                }
            }
        }

        private static XmlNode ProcessProviderWhitelist_(string whitelist)
        {
            // Setting XmlResolver to null keeps the load from fetching external resources. The
            // root element returned still belongs to this temporary document.
            XmlDocument xm = new XmlDocument();
            xm.XmlResolver = null;
            xm.LoadXml(whitelist);
            return xm.DocumentElement;
        }

        private ApplicationInfo GetApplicationInfo_(string applicationName, string processIdString,
            string userName)
        {
            // This is the cache-first variant used by GetApplicationConfiguration. Unlike
            // UpdateApplicationContext, it resolves even an empty application name and can send a
            // new-application event.
            string uniqueName = ApplicationInfo.GetUniqueName(applicationName, processIdString);
            lock (applicationCacheLock_)
            {
                if (applicationCache_.ContainsKey(uniqueName))
                {
                    return applicationCache_[uniqueName];
                }
            }
            // Resolution and matching happen outside the lock. A concurrent request for the same
            // key may resolve twice, and the later assignment wins.
            ApplicationProperties properties = applicationResolver_.Resolve(applicationName);
            ApplicationInfo appInfo = new ApplicationInfo(applicationName, processIdString, properties);
            SetApplicationData_(appInfo, userName);
            tracer_.Info("GetApplicationInfo_:calling pplicationCache_.Add with uniqueName={0}",uniqueName);
            lock (applicationCacheLock_)
            {
                applicationCache_[uniqueName] = appInfo;
            }
            // The event goes out only on the first resolution the resolver reports, and only when
            // the agent setting for resolving new applications is on. Cache hits never send it.
            if (properties.IsFirstTime && resolveNewApps_)
            {
                SendNewAppEvent_(properties);
            }

            return appInfo;
        }

        /// <summary>
        /// Reports whether any running process other than processId is tracked in exeHashes_ with
        /// the same hash. Ids of exited processes that are still in the map are not counted,
        /// because only currently running ids are checked.
        /// </summary>
        private bool OtherInstancesExist_(int processId, string exeHash)
        {
            bool retVal = false;
            // The process list is taken before acquiring the lock, which keeps the costly system
            // call outside it.
            Process[] processes = Process.GetProcesses();
            lock (processMappingLock_)
            {
                foreach (Process p in processes)
                {
                    if (p.Id != processId)
                    {
                        if (exeHashes_.ContainsKey(p.Id))
                        {
                            if (exeHashes_[p.Id] == exeHash)
                            {
                                retVal = true;
                                break;
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Calculate command line arguments count modeled after CommandLineToArgvW behavior
        /// </summary>
        /// <param name="commandLineArgs">command line arguments string</param>
        /// <returns>window command line arguments count</returns>
        private static int CommandLineArgsCount_(string commandLineArgs)
        {
            // Counts each start of a run of non-space characters that begins outside quotes.
            // Example: a "b c" d counts a, the opening quote and d, giving 3, because the start of
            // c falls inside quotes. An empty string gives 0, and a null argument throws in
            // foreach. Only the space character separates arguments; tabs do not.
            int count = 0;
            bool inQuotes = false;
            bool lastCharIsSpace = true;
            foreach (char c in commandLineArgs)
            {
                bool isSpace = c == ' ';
                if (lastCharIsSpace && !isSpace && !inQuotes)
                {
                    ++count;
                }
                lastCharIsSpace = isSpace;
                if (c == '\"')
                    inQuotes = !inQuotes;
            }
            return count;
        }

        private void AddCleanupTask_()
        {
            // The schedule comes from service configuration as XML. The task is registered before
            // its schedule, which is attached by the task's Name.
            ITasksScheduler scheduler = DIUtils.GetComponent<ITasksScheduler>();
            ApplicationManagerCacheCleanUpTask applicationManagerCacheCleanUpTask = new ApplicationManagerCacheCleanUpTask(this);
            string scheduleNode = (string)serviceConfig_[SettingsPolicyProperties.ScheduledTasks.ApplicationManagerCacheCleanUpTaskSchedule.ToString()];
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // A missing or malformed schedule setting throws here, and the exception propagates
            // out of the constructor.
            xmlDoc.LoadXml(scheduleNode);
            Schedule schedule = new Schedule(xmlDoc.DocumentElement);
            scheduler.AddTask(applicationManagerCacheCleanUpTask);
            scheduler.AddSchedule(applicationManagerCacheCleanUpTask.Name, schedule);
        }

        #endregion

        /// <summary>
        /// Element and attribute names for the FilePermissions document built by GenerateWhiteList,
        /// matching the format in that method's summary.
        /// </summary>
        private class Xml
        {
            public static readonly string FilePermissionsTag = "FilePermissions";
            public static readonly string FilePermissionsInspectAttr = "inspect";

            public static readonly string FilePermissionTag = "FilePermission";
            public static readonly string FilePermissionOperatorAttr = "operator";
            public static readonly string FilePermissionClassAttr = "class";
            public static readonly string FilePermissionPathAttr = "path";
        }
    }
}
