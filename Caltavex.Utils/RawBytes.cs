using System;
using System.IO;
using System.Text;

namespace Caltavex.Utils
{
    /// <summary>
    /// The raw content of an inspected item, held either as bytes in memory or as a file, with a
    /// unique id and the encoding of the text it holds (UTF-8 unless set).
    /// </summary>
    [Serializable]
    public class RawBytes : IDisposable
    {
        private string id_ = Guid.NewGuid().ToString();
        private byte[] bytes_;
        private readonly string filePath_;
        [NonSerialized]
        private readonly IRawBytesRepository repository_;
        private Encoding encoding_ = Encoding.UTF8;

        /// <summary>Content held in memory.</summary>
        public RawBytes(byte[] bytes, IRawBytesRepository repository)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }
            bytes_ = bytes;
            repository_ = repository;
        }

        /// <summary>Content that is the file at that path.</summary>
        public RawBytes(string filePath, IRawBytesRepository repository)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }
            filePath_ = filePath;
            repository_ = repository;
        }

        /// <summary>
        /// Content that is the file at that path. With saveRawBytes the file is first copied into the
        /// repository's folder (the system's temporary folder for another repository) and the copy is
        /// held, deleted on disposal; deleteFile deletes the held file on disposal.
        /// </summary>
        public RawBytes(string filePath, IRawBytesRepository repository, bool saveRawBytes, bool deleteFile)
            : this(saveRawBytes ? SaveCopy_(filePath, repository) : filePath, repository)
        {
            DeleteFileOnDisposal = saveRawBytes || deleteFile;
        }

        /// <summary>A folder item: its path is the FilePath, with no repository.</summary>
        public RawBytes(string folderPath)
            : this(folderPath, null)
        {
        }

        /// <summary>Whether Dispose deletes the file at FilePath.</summary>
        public bool DeleteFileOnDisposal { get; set; }

        /// <summary>Whether Dispose deletes the folder of FilePath (FilePath itself when it is a folder) once it is empty.</summary>
        public bool DeleteFileDirectoryOnDisposal { get; set; }

        /// <summary>
        /// Closes what this object keeps open on its file so that others may write or delete it. It keeps
        /// no stream of its own open: a stream from ToStream belongs to its caller.
        /// </summary>
        public void CloseStream()
        {
        }

        private static string SaveCopy_(string filePath, IRawBytesRepository repository)
        {
            RawBytesFSRepository fsRepository = repository as RawBytesFSRepository;
            string folder = fsRepository != null ? fsRepository.Folder : Path.GetTempPath();
            string copy = Path.Combine(folder, Guid.NewGuid().ToString("N") + Path.GetExtension(filePath));
            File.Copy(filePath, copy);
            return copy;
        }

        private void DeleteFiles_()
        {
            if (filePath_ == null)
            {
                return;
            }
            try
            {
                if (DeleteFileOnDisposal && File.Exists(filePath_))
                {
                    File.Delete(filePath_);
                }
                if (DeleteFileDirectoryOnDisposal)
                {
                    string folder = Directory.Exists(filePath_) ? filePath_ : Path.GetDirectoryName(filePath_);
                    if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder) && Directory.GetFileSystemEntries(folder).Length == 0)
                    {
                        Directory.Delete(folder);
                    }
                }
            }
            catch (IOException)
            {
                // Still in use; the temporary folders are cleaned later.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        public string Id
        {
            get { return id_; }
            set { id_ = value; }
        }

        /// <summary>Where the content is held.</summary>
        public enum RawState
        {
            Bytes,
            File
        }

        public RawState State
        {
            get { return bytes_ != null ? RawState.Bytes : RawState.File; }
        }

        /// <summary>The file holding the content; null for content held in memory.</summary>
        public string FilePath
        {
            get { return filePath_; }
        }

        public long Size
        {
            get { return Length; }
        }

        /// <summary>The content's bytes, read from the file when it is held there.</summary>
        public byte[] GetBytes()
        {
            return bytes_ ?? File.ReadAllBytes(filePath_);
        }

        /// <summary>Writes the content to the file at the path, replacing it.</summary>
        public void CopyTo(string path)
        {
            if (bytes_ != null)
            {
                File.WriteAllBytes(path, bytes_);
            }
            else
            {
                File.Copy(filePath_, path, true);
            }
        }

        /// <summary>The size of the content in bytes.</summary>
        public long Length
        {
            get { return bytes_ != null ? bytes_.Length : new FileInfo(filePath_).Length; }
        }

        public Encoding Encoding
        {
            get { return encoding_; }
            set { encoding_ = value; }
        }

        /// <summary>A new read-only stream over the content; null once content held in memory was released.</summary>
        public Stream ToStream()
        {
            if (bytes_ != null)
            {
                return new MemoryStream(bytes_, false);
            }
            return filePath_ != null ? File.OpenRead(filePath_) : null;
        }

        /// <summary>Releases the content held in memory; a file stays where it is unless DeleteFileOnDisposal or DeleteFileDirectoryOnDisposal asks otherwise.</summary>
        public void Dispose()
        {
            if (bytes_ != null)
            {
                bytes_ = null;
            }
            DeleteFiles_();
        }
    }
}
