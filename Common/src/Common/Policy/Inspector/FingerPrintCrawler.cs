using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Caltavex.Common.Policy.Inspector
{
    /// <summary>
    /// Builds a fingerprints dictionary from files: every file under a folder (or the one file given)
    /// is read as text (the encoding from its byte order mark, UTF-8 otherwise) and fingerprinted with
    /// the configuration. The dictionary maps each fingerprint, as upper-case hex (the form the
    /// fingerprint search provider looks up), to the files it was found in.
    /// </summary>
    public class FingerPrintCrawler : IFingerPrintCrawler
    {
        private readonly FingerPrintsConfig config_;
        private readonly List<string> failedFiles_ = new List<string>();
        private volatile bool abort_;

        public FingerPrintCrawler(FingerPrintsConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            config_ = config;
        }

        public event ProgressHandler OnProgress;
        public event ErrorHandler OnError;

        /// <summary>The files of the last scan that could not be read.</summary>
        public IList<string> FailedFilesList
        {
            get { return failedFiles_; }
        }

        /// <summary>Stops a running scan after the file in hand; the scan returns what it found so far.</summary>
        public void AbortScan()
        {
            abort_ = true;
        }

        public IDictionary<string, IList<string>> Scan(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            abort_ = false;
            failedFiles_.Clear();
            string[] files = File.Exists(path) ? new string[] { path }
                : Directory.GetFiles(path, "*", SearchOption.AllDirectories);

            Dictionary<string, IList<string>> dictionary = new Dictionary<string, IList<string>>();
            FingerPrinter fingerPrinter = new FingerPrinter(config_);
            string currentFile = null;
            fingerPrinter.NewFingerprint += delegate(object sender, byte[] signature)
            {
                string key = ToHex_(signature);
                IList<string> sources;
                if (!dictionary.TryGetValue(key, out sources))
                {
                    sources = new List<string>();
                    dictionary.Add(key, sources);
                }
                if (!sources.Contains(currentFile))
                {
                    sources.Add(currentFile);
                }
            };

            uint completed = 0;
            foreach (string file in files)
            {
                if (abort_)
                {
                    break;
                }
                currentFile = file;
                try
                {
                    fingerPrinter.InspectText(File.ReadAllText(file, Encoding.UTF8));
                }
                catch (Exception e)
                {
                    failedFiles_.Add(file);
                    ErrorHandler onError = OnError;
                    if (onError != null)
                    {
                        onError(e, (uint)failedFiles_.Count);
                    }
                }
                completed++;
                ProgressHandler onProgress = OnProgress;
                if (onProgress != null)
                {
                    onProgress(completed, (uint)files.Length);
                }
            }
            return dictionary;
        }

        public void Dispose()
        {
            abort_ = true;
        }

        private static string ToHex_(byte[] bytes)
        {
            StringBuilder hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                hex.Append(b.ToString("X2"));
            }
            return hex.ToString();
        }
    }
}
