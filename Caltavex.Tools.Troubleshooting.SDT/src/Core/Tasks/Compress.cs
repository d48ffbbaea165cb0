#region Using

using System;
using System.IO;
using System.Xml;
using Caltavex.Tools.Troubleshooting.SDT.Core;
using Caltavex.Utils;

#endregion

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
    /// <summary>
    /// Zips a source folder into a destination archive and refuses to replace an existing archive
    /// unless Overwrite is set.
    /// </summary>
    public class Compress : Task
    {
        #region Parameter Keys

        private const string KEY_SOURCE_FOLDER = "SourceFolder";
        private const string KEY_DESTINATION_FILE = "DestinationFile";
        private const string KEY_OVERWRITE = "Overwrite";

        #endregion

        public Compress(XmlElement taskElement, TaskContext context)
            : base(taskElement, context)
        {
        }

        protected override bool Execute_()
        {
            tracer_.Info("Compressing the folder '{0}' into '{1}'", SourceFolder, DestinationFile);

            try
            {
                if (!Directory.Exists(SourceFolder))
                {
                    tracer_.Error("The source folder does not exist!");
                    return false;
                }

                // The old archive is deleted before zipping, so a failure during CreateZip32
                // leaves no archive at all.
                if (File.Exists(DestinationFile))
                {
                    if (!Overwrite)
                    {
                        tracer_.Error("The destination archive already exists, overwrite option didn't specified!");
                        return false;
                    }

                    File.Delete(DestinationFile);
                }

                CompressionUtils.CreateZip32(DestinationFile, SourceFolder, true);
            }
            catch (Exception ex)
            {
                tracer_.Error(ex);
                throw;
            }

            return true;
        }

        public string SourceFolder
        {
            get { return GetParam(KEY_SOURCE_FOLDER); }
            set { SetParam(KEY_SOURCE_FOLDER, value); }
        }

        public string DestinationFile
        {
            get { return GetParam(KEY_DESTINATION_FILE); }
            set { SetParam(KEY_DESTINATION_FILE, value); }
        }

        public bool Overwrite
        {
            get
            {
                String retVal = GetParam(KEY_OVERWRITE, true);
                // A missing or empty value means false. Any text other than true/false
                // (case-insensitive) makes bool.Parse throw.
                return !string.IsNullOrEmpty(retVal) && bool.Parse(retVal);
            }
            set { SetParam(KEY_OVERWRITE, value.ToString()); }
        }
    }
}
