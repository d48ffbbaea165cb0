using System;
using System.Collections.Generic;
using System.IO;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.Scheduler
{
    /// <summary>
    /// Deletes the files under the given folders that were last written longer ago than the retention
    /// period, and then the sub-folders that are left empty. A folder that does not exist is skipped;
    /// a file that cannot be deleted is traced and left for the next run.
    /// </summary>
    public class FileSystemCleanUpTask : IScheduledTask
    {
        private readonly Tracer tracer_;
        private readonly TimeSpan retentionPeriod_;
        private readonly List<string> paths_;

        public FileSystemCleanUpTask(Tracer tracer, TimeSpan retentionPeriod, ICollection<string> paths)
        {
            if (paths == null)
            {
                throw new ArgumentNullException("paths");
            }
            tracer_ = tracer ?? TracerFactory.GetTracer(typeof(FileSystemCleanUpTask));
            retentionPeriod_ = retentionPeriod;
            paths_ = new List<string>(paths);
        }

        public string Name
        {
            get { return GetType().Name; }
        }

        public void Execute(bool scheduled, object oldState, out object newState)
        {
            newState = oldState;
            DateTime oldest = DateTime.Now - retentionPeriod_;
            foreach (string path in paths_)
            {
                if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                {
                    continue;
                }
                int deleted = CleanFolder_(new DirectoryInfo(path), oldest, true);
                tracer_.Info("Cleaned {0}: {1} files older than {2} deleted", path, deleted, oldest);
            }
        }

        private int CleanFolder_(DirectoryInfo folder, DateTime oldest, bool isRoot)
        {
            int deleted = 0;
            try
            {
                foreach (FileInfo file in folder.GetFiles())
                {
                    if (file.LastWriteTime >= oldest)
                    {
                        continue;
                    }
                    try
                    {
                        file.Attributes = FileAttributes.Normal;
                        file.Delete();
                        deleted++;
                    }
                    catch (Exception e)
                    {
                        tracer_.Warning(e, "Failed to delete {0}", file.FullName);
                    }
                }
                foreach (DirectoryInfo sub in folder.GetDirectories())
                {
                    deleted += CleanFolder_(sub, oldest, false);
                }
                if (!isRoot && folder.GetFileSystemInfos().Length == 0)
                {
                    folder.Delete();
                }
            }
            catch (Exception e)
            {
                tracer_.Warning(e, "Failed to clean {0}", folder.FullName);
            }
            return deleted;
        }
    }
}
