namespace Caltavex
{
    /// <summary>A row of a Windows Installer package's File table.</summary>
    public class FileRecord
    {
        public FileRecord(string file, string component, string fileName, string version)
        {
            File = file;
            Component = component;
            FileName = fileName;
            Version = version;
        }

        /// <summary>The row's key.</summary>
        public string File { get; private set; }

        /// <summary>The key of the component that installs the file.</summary>
        public string Component { get; private set; }

        /// <summary>The file's name as the table writes it: "SHORT~1.EXE|Long Name.exe", or one name.</summary>
        public string FileName { get; private set; }

        public string Version { get; private set; }

        /// <summary>The long name of the file (the short name when the table gives no other).</summary>
        public string LongName()
        {
            int separator = FileName.IndexOf('|');
            return separator < 0 ? FileName : FileName.Substring(separator + 1);
        }
    }
}
