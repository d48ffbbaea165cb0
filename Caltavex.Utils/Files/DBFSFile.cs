using System.IO;

namespace Caltavex.Utils.Files
{
    /// <summary>A file of a DBFSFileRepository.</summary>
    public class DBFSFile : IFileRepositoryFile
    {
        private readonly DBFSFileRepository repository_;
        private readonly string id_;
        private readonly string storedName_;

        internal DBFSFile(DBFSFileRepository repository, string id, string storedName)
        {
            repository_ = repository;
            id_ = id;
            storedName_ = storedName;
        }

        public string Id
        {
            get { return id_; }
        }

        public string Path
        {
            get { return repository_.PathOf(storedName_); }
        }

        public bool Exists
        {
            get { return File.Exists(Path); }
        }

        public long Size
        {
            get { return Exists ? new FileInfo(Path).Length : 0; }
        }

        public string this[uint tag]
        {
            get { return repository_.GetTag(id_, tag); }
            set { repository_.SetTag(id_, tag, value); }
        }

        public FileStream GetStream(FileMode mode, FileAccess access, FileShare share)
        {
            return GetStream(mode, access, share, 4096, FileOptions.None);
        }

        public FileStream GetStream(FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options)
        {
            if ((access & FileAccess.Write) != 0)
            {
                return repository_.OpenWrite(this, mode, access, share, bufferSize, options);
            }
            return new FileStream(Path, mode, access, share, bufferSize, options);
        }

        public void Delete()
        {
            repository_.Delete(id_, storedName_);
        }
    }
}
