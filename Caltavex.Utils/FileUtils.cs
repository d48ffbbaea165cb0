using System;
using System.Collections.Generic;
using System.IO;

namespace Caltavex.Utils
{
    /// <summary>File and folder operations. Without overwrite, files already at the destination are kept.</summary>
    public static class FileUtils
    {
        private static readonly char[] FILTER_SEPARATORS = { '|' };

        /// <summary>The folder of a file given as a URI, e.g. an assembly's CodeBase.</summary>
        public static string ExtractDirectoryPathFromFileUri(string fileUri)
        {
            return Path.GetDirectoryName(new Uri(fileUri).LocalPath);
        }

        public static string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        /// <summary>Copies all the text left in the reader to the writer, in blocks of that many characters.</summary>
        public static void Copy(TextReader reader, TextWriter writer, int bufferSize)
        {
            char[] buffer = new char[bufferSize];
            int read;
            while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
            {
                writer.Write(buffer, 0, read);
            }
        }

        /// <summary>Copies a file over any file at the destination; false when it could not.</summary>
        /// <summary>Writes the file's content into the repository file.</summary>
        public static void Copy(string sourcePath, Caltavex.Utils.Files.IFileRepositoryFile target)
        {
            using (FileStream source = File.OpenRead(sourcePath))
            using (FileStream destination = target.GetStream(FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                Copy(source, destination);
            }
        }

        /// <summary>Writes the bytes into the repository file.</summary>
        public static void Copy(byte[] bytes, Caltavex.Utils.Files.IFileRepositoryFile target)
        {
            using (FileStream destination = target.GetStream(FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                destination.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>Copies the rest of the source stream into the target stream.</summary>
        public static void Copy(Stream source, Stream target)
        {
            source.CopyTo(target);
        }

        public static bool CopyFile(string source, string destination)
        {
            try
            {
                File.Copy(source, destination, true);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>Copies the files of the source folder (not its subfolders) that match the pattern.</summary>
        public static void CopyFiles(string sourceDir, string destinationDir, string pattern, bool overwrite)
        {
            foreach (string file in Directory.GetFiles(sourceDir, pattern))
            {
                CopyOne_(file, Path.Combine(destinationDir, Path.GetFileName(file)), overwrite);
            }
        }

        /// <summary>Copies the folder with all its content into the destination; throws if a file failed.</summary>
        public static void CopyFolder(string source, string destination, bool overwrite)
        {
            IDictionary<string, Exception> errors;
            CopyFolder(source, destination, overwrite, out errors);
            foreach (KeyValuePair<string, Exception> error in errors)
            {
                throw new IOException(string.Format("{0} file(s) failed to copy, the first {1}", errors.Count, error.Key), error.Value);
            }
        }

        /// <summary>Copies the folder with all its content into the destination; each file that failed is returned with its error.</summary>
        public static void CopyFolder(string source, string destination, bool overwrite, out IDictionary<string, Exception> errors)
        {
            errors = new Dictionary<string, Exception>();
            Directory.CreateDirectory(destination);
            foreach (string dir in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.Combine(destination, RelativePath_(source, dir)));
            }
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                try
                {
                    CopyOne_(file, Path.Combine(destination, RelativePath_(source, file)), overwrite);
                }
                catch (Exception ex)
                {
                    errors[file] = ex;
                }
            }
        }

        /// <summary>Copies each subfolder of the source that matches the filter, with its content, to the same place under the destination.</summary>
        public static void CopyFolders(string source, string destination, string filter, bool overwrite, SearchOption option)
        {
            foreach (string dir in Directory.GetDirectories(source, filter, option))
            {
                CopyFolder(dir, Path.Combine(destination, RelativePath_(source, dir)), overwrite);
            }
        }

        /// <summary>Deletes a file; false when it could not.</summary>
        public static bool Delete(string file)
        {
            try
            {
                File.Delete(file);
                return !File.Exists(file);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>Deletes the folder with all its content, if it exists.</summary>
        public static void DeleteDirectory(string dir)
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        public static void DeleteFileByPattern(string dir, string pattern)
        {
            foreach (string file in Directory.GetFiles(dir, pattern))
            {
                File.Delete(file);
            }
        }

        /// <summary>Calls the action once for each file that matches one of the '|'-separated filters (all files when empty).</summary>
        public static void EnumerateFiles(string dir, Action<FileInfo> action, string filter, bool recurse)
        {
            HashSet<string> seen = new HashSet<string>();
            string[] patterns = string.IsNullOrEmpty(filter) ? new[] { "*" } : filter.Split(FILTER_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
            foreach (string pattern in patterns)
            {
                foreach (FileInfo file in new DirectoryInfo(dir).GetFiles(pattern, recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                {
                    if (seen.Add(file.FullName))
                    {
                        action(file);
                    }
                }
            }
        }

        /// <summary>A path in the folder, of a name that starts with the prefix, that no file or folder has yet.</summary>
        public static string CreateUniqueFileName(string folder, string prefix)
        {
            string path;
            do
            {
                path = Path.Combine(folder, prefix + Guid.NewGuid().ToString("N"));
            }
            while (File.Exists(path) || Directory.Exists(path));
            return path;
        }

        public static void MoveFile(string source, string destination, bool overwrite)
        {
            if (overwrite && File.Exists(destination))
            {
                File.Delete(destination);
            }
            File.Move(source, destination);
        }

        /// <summary>An existing folder that is no link (reparse point), so a walk does not loop.</summary>
        public static bool IsRegularDirectory(string path)
        {
            return Directory.Exists(path) && (File.GetAttributes(path) & FileAttributes.ReparsePoint) == 0;
        }

        /// <summary>An existing file that is no folder, link (reparse point) or device.</summary>
        public static bool IsRegularFile(string path)
        {
            return File.Exists(path) &&
                   (File.GetAttributes(path) & (FileAttributes.Directory | FileAttributes.ReparsePoint | FileAttributes.Device)) == 0;
        }

        /// <summary>
        /// Copies a UTF-16 text stream to another, leaving out the end-of-file character (U+001A)
        /// that printing to a file puts last.
        /// </summary>
        public static void WriteUnicodeStreamWithOutEOF(Stream input, Stream output)
        {
            MemoryStream buffer = new MemoryStream();
            Copy(input, buffer);
            byte[] bytes = buffer.ToArray();
            int length = bytes.Length;
            if (length >= 2 && bytes[length - 2] == 0x1A && bytes[length - 1] == 0)
            {
                length -= 2;
            }
            output.Write(bytes, 0, length);
        }

        /// <summary>Copies a file over the destination where moving onto it is refused.</summary>
        public static void BackupCopy(string source, string destination)
        {
            File.Copy(source, destination, true);
        }

        /// <summary>
        /// The 8.3 form of an existing path (kernel32's GetShortPathName); the path itself where the
        /// system has no short names (Unix) or the call fails.
        /// </summary>
        public static string GetShortPathName(string path)
        {
            if (!EnvironmentUtils.IsWindows())
            {
                return path;
            }
            System.Text.StringBuilder shortPath = new System.Text.StringBuilder(260);
            uint length = GetShortPathNameW_(path, shortPath, (uint)shortPath.Capacity);
            return length == 0 || length > shortPath.Capacity ? path : shortPath.ToString();
        }

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetShortPathNameW", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint GetShortPathNameW_(string longPath, System.Text.StringBuilder shortPath, uint bufferLength);

        private static void CopyOne_(string source, string destination, bool overwrite)
        {
            if (overwrite || !File.Exists(destination))
            {
                File.Copy(source, destination, true);
            }
        }

        private static string RelativePath_(string root, string path)
        {
            return path.Substring(root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1);
        }
    }
}
