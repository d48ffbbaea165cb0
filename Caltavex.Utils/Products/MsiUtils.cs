using System;
using System.IO;
using System.Security.Cryptography;

namespace Caltavex
{
    /// <summary>Facts about installer packages and the files they install.</summary>
    public static class MsiUtils
    {
        /// <summary>When the package last changed (UTC ticks); a package that changes gets a new value.</summary>
        public static long GetMsiTimeStamp(string msiPath)
        {
            return File.GetLastWriteTimeUtc(msiPath).Ticks;
        }

        /// <summary>The SHA-256 hash of the file, in upper-case hexadecimal.</summary>
        public static string GetHash(string filePath)
        {
            using (FileStream file = File.OpenRead(filePath))
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(file)).Replace("-", string.Empty);
            }
        }
    }
}
