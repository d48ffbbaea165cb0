using System.IO;
using System.IO.Compression;

namespace Caltavex.Utils
{
    /// <summary>Archive helpers.</summary>
    public static class CompressionUtils
    {
        /// <summary>How a stored payload is compressed.</summary>
        public enum CompressionType
        {
            None,
            Gzip
        }

        /// <summary>Writes the file gzip-compressed into a new file.</summary>
        public static void CreateGZip(string sourceFile, string targetFile)
        {
            using (FileStream target = File.Create(targetFile))
            {
                CreateGZip(sourceFile, target);
            }
        }

        /// <summary>Writes the file gzip-compressed into the stream, which stays open.</summary>
        public static void CreateGZip(string sourceFile, Stream target)
        {
            using (FileStream source = File.OpenRead(sourceFile))
            using (GZipStream gzip = new GZipStream(target, CompressionMode.Compress, true))
            {
                source.CopyTo(gzip);
            }
        }

        /// <summary>Writes the gzip data held in the bytes from offset, count long, uncompressed into a new file.</summary>
        public static void ExtractGZip(byte[] data, string targetFile, int offset, int count)
        {
            using (MemoryStream source = new MemoryStream(data, offset, count, false))
            using (GZipStream gzip = new GZipStream(source, CompressionMode.Decompress))
            using (FileStream target = File.Create(targetFile))
            {
                gzip.CopyTo(target);
            }
        }

        /// <summary>Writes the files of the folder and its subfolders into a new zip archive.</summary>
        public static void CreateZip32(string zipFile, string sourceFolder)
        {
            CreateZip32(zipFile, sourceFolder, true);
        }

        /// <summary>Extracts every entry of the zip archive into the folder (created if missing), keeping the entries' relative paths.</summary>
        public static void ExtractZip32(string zipFile, string targetFolder)
        {
            string root = Path.GetFullPath(targetFolder);
            using (ZipArchive zip = new ZipArchive(File.OpenRead(zipFile), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string target = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('/', Path.DirectorySeparatorChar)));
                    if (!target.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                    {
                        throw new IOException(string.Format("Zip entry {0} lies outside the target folder", entry.FullName));
                    }
                    if (entry.FullName.EndsWith("/"))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (Stream input = entry.Open())
                    using (FileStream output = new FileStream(target, FileMode.Create))
                    {
                        input.CopyTo(output);
                    }
                }
            }
        }

        /// <summary>Writes the files of the folder (with its subfolders when recursive) into a new zip archive, by their paths relative to the folder.</summary>
        public static void CreateZip32(string zipFile, string sourceFolder, bool recursive)
        {
            string root = Path.GetFullPath(sourceFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            using (ZipArchive zip = new ZipArchive(new FileStream(zipFile, FileMode.CreateNew), ZipArchiveMode.Create))
            {
                foreach (string file in Directory.GetFiles(root, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                {
                    string entryName = file.Substring(root.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                    using (Stream entry = zip.CreateEntry(entryName).Open())
                    using (FileStream input = File.OpenRead(file))
                    {
                        input.CopyTo(entry);
                    }
                }
            }
        }
    }
}
