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
        private readonly string id_ = Guid.NewGuid().ToString();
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

        public string Id
        {
            get { return id_; }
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

        /// <summary>Releases the content held in memory; a file stays where it is.</summary>
        public void Dispose()
        {
            if (bytes_ != null)
            {
                bytes_ = null;
            }
        }
    }
}
