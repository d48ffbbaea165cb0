using System;
using System.IO;

namespace Caltavex.Utils.OS.WinOS
{
    /// <summary>
    /// Raises Changed when one file is created, written, renamed or deleted. Events start once
    /// EnableRaisingEvents is set.
    /// </summary>
    public class FileWatcher : IDisposable
    {
        private readonly FileSystemWatcher watcher_;

        public event EventHandler Changed;

        public FileWatcher(string filePath)
        {
            FilePath = filePath;
            watcher_ = new FileSystemWatcher(Path.GetDirectoryName(Path.GetFullPath(filePath)), Path.GetFileName(filePath));
            watcher_.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size;
            watcher_.Changed += OnEvent_;
            watcher_.Created += OnEvent_;
            watcher_.Deleted += OnEvent_;
            watcher_.Renamed += OnEvent_;
        }

        public string FilePath { get; private set; }

        public bool EnableRaisingEvents
        {
            get { return watcher_.EnableRaisingEvents; }
            set { watcher_.EnableRaisingEvents = value; }
        }

        public void Dispose()
        {
            watcher_.Dispose();
        }

        private void OnEvent_(object sender, FileSystemEventArgs e)
        {
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
