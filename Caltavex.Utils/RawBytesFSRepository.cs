using System.IO;

namespace Caltavex.Utils
{
    /// <summary>A folder that holds raw bytes kept in files; the folder is created when missing.</summary>
    public class RawBytesFSRepository : IRawBytesRepository
    {
        private readonly string folder_;

        /// <summary>A repository in the system's temporary folder.</summary>
        public RawBytesFSRepository()
            : this(Path.GetTempPath())
        {
        }

        public RawBytesFSRepository(string folder)
        {
            folder_ = folder;
            Directory.CreateDirectory(folder_);
        }

        public string Folder
        {
            get { return folder_; }
        }
    }
}
