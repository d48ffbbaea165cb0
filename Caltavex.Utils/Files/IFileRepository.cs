using System.Collections.Generic;

namespace Caltavex.Utils.Files
{
    /// <summary>A folder of files, each with an id and tags, that outlives the process.</summary>
    public interface IFileRepository
    {
        /// <summary>A new, empty file whose stored name starts with the file name's own name and keeps its extension.</summary>
        IFileRepositoryFile CreateFile(string fileName);

        /// <summary>A new, empty file named name + suffix, with the extension (given without the dot).</summary>
        IFileRepositoryFile CreateFile(string name, string suffix, string extension);

        IFileRepositoryFile GetFileById(string id);

        IFileRepositoryFile GetFileByPath(string path);

        bool IsRepositoryFile(string path);

        ICollection<string> GetFileIds();

        ICollection<string> GetFileIdsByTagValue(uint tag, string value);
    }
}
