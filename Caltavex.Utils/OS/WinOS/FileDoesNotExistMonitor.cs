using System.IO;

namespace Caltavex.Utils.OS.WinOS
{
    /// <summary>
    /// Signals when the file, given relative to a folder, comes into existence.
    /// </summary>
    public class FileDoesNotExistMonitor : BaseOSMonitor
    {
        private readonly string path_;

        public FileDoesNotExistMonitor(string folder, string relativePath)
        {
            path_ = Path.Combine(folder, relativePath);
        }

        protected override bool IsStateValid_()
        {
            return !File.Exists(path_);
        }
    }
}
