/*
 * Encrypts the files queued in PathsAndOriginalNames for an email incident and, on success,
 * records an attachments modification on the incident's security decision. The file encryptor is
 * fetched from the factory on each call using the given context, so CanEncrypt and Encrypt each
 * ask the factory separately.
 */
using System.Collections.Generic;

using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    public class EmailDataEncryptor : IDataEncryptor
    {
        private static readonly Tracer TRACER = TracerFactory.GetTracer(typeof (EmailDataEncryptor));

        private readonly IFileEncryptorFactory fileEncryptorFactory_;

        public EmailDataEncryptor(IFileEncryptorFactory fileEncryptorFactory)
        {
            fileEncryptorFactory_ = fileEncryptorFactory;
            PathsAndOriginalNames = new Dictionary<string, string>();
        }

        #region IDataEncryptor Members

        /// <summary>
        /// Filled by callers before Encrypt. Keys are file paths and values are original names,
        /// handed as-is to the file encryptor.
        /// </summary>
        public IDictionary<string, string> PathsAndOriginalNames { get; private set; }

        public bool CanEncrypt(AgentIncidentInfo incidentInfo, Context context)
        {
            // Only the queued paths are checked; incidentInfo is not used.
            return fileEncryptorFactory_.GetFileEncryptor(context)
                .CanEncrypt(PathsAndOriginalNames.Keys);
        }

        public FileEncryptorErrorCodes Encrypt(AgentIncidentInfo incidentInfo, Context context)
        {
            if (PathsAndOriginalNames.Count == 0)
            {
                TRACER.Info("There are no files to encrypt - skipping");
                return FileEncryptorErrorCodes.Success;
            }

            Dictionary<string, string> encryptedFiles;
            FileEncryptorErrorCodes ret = DataEncryptorHelper.Encrypt(
                fileEncryptorFactory_.GetFileEncryptor(context),
                PathsAndOriginalNames,
                out encryptedFiles);

            // On failure nothing is added to the security decision, so this encryptor leaves the
            // email unmodified.
            if (ret != FileEncryptorErrorCodes.Success)
            {
                return ret;
            }

            TRACER.Debug("Applying email modifications using the encrypted files");
            incidentInfo.SecurityDecision.DataModifications.Add(
                new EmailAttachmentsModificationRequest(encryptedFiles)
            );

            return FileEncryptorErrorCodes.Success;
        }

        #endregion
    }
}
