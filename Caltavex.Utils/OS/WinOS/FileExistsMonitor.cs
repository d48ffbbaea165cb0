using System.IO;

namespace Caltavex.Utils.OS.WinOS
{
    /// <summary>
    /// Signals when the file no longer exists.
    /// </summary>
    public class FileExistsMonitor : BaseOSMonitor
    {
        private readonly string path_;

        public FileExistsMonitor(string path)
        {
            path_ = path;
        }

        protected override bool IsStateValid_()
        {
            return File.Exists(path_);
        }
    }
}
