using System;
using System.IO;

namespace Caltavex.Utils
{
    /// <summary>
    /// Recognizes files that the Scrambls encryptor produced: the encryptor writes its output as
    /// "&lt;input&gt;.scb" and takes a file with that extension as already encrypted.
    /// </summary>
    public static class ScramblsUtils
    {
        public const string ScramblsExtension = ".scb";

        public static bool IsScrambls(string filePath)
        {
            return !string.IsNullOrEmpty(filePath) &&
                   string.Equals(Path.GetExtension(filePath), ScramblsExtension, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Whether the stream reads a Scrambls file; only a file stream can tell (a stream in memory has no file name).</summary>
        public static bool IsScrambls(Stream stream)
        {
            FileStream fileStream = stream as FileStream;
            return fileStream != null && IsScrambls(fileStream.Name);
        }
    }
}
