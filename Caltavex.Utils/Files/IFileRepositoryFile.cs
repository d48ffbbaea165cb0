using System.IO;

namespace Caltavex.Utils.Files
{
    /// <summary>A file kept by a file repository, with numbered string tags stored beside it.</summary>
    public interface IFileRepositoryFile
    {
        string Id { get; }

        /// <summary>Where the file's content is stored.</summary>
        string Path { get; }

        bool Exists { get; }

        /// <summary>The size of the stored content in bytes; 0 when it is missing.</summary>
        long Size { get; }

        /// <summary>The tag's value; empty when the tag was never set.</summary>
        string this[uint tag] { get; set; }

        FileStream GetStream(FileMode mode, FileAccess access, FileShare share);

        FileStream GetStream(FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options);

        /// <summary>Deletes the content and the tags.</summary>
        void Delete();
    }
}
