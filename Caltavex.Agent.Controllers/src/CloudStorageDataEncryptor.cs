using System;
using System.Collections.Generic;
using System.IO;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    /// <summary>
    ///     Encrypts a file encryption with ScrambleTransformation.SHRED (Authorized Encryption) using a given password file.
    ///     <para>
    ///     NOTE - this is not a general purpose encryptor, it partially implements an IDataEncryptor.
    ///     Required information (e.g. the original file) is injected by the caller - which is usually the PickUpFileSynchronizer.
    ///     </para>
    /// </summary>
    public class CloudStorageDataEncryptor : IDataEncryptor
    {
        #region Data Members

        private static readonly Tracer TRACER = TracerFactory.GetTracer(typeof(CloudStorageDataEncryptor));

        private readonly IFileEncryptorFactory fileEncryptorFactory_;

        #endregion // Data Members

        #region Construction

        public CloudStorageDataEncryptor(IFileEncryptorFactory fileEncryptorFactory)
        {
            fileEncryptorFactory_ = fileEncryptorFactory;
            TempAndDestinationPaths = new KeyValuePair<string, string>();
        }

        #endregion // Construction

        #region IDataEncryptor

        /// <summary>
        /// Key is the temp file to encrypt. Value is the full destination path, whose folder
        /// receives the encrypted file.
        /// </summary>
        public KeyValuePair<string, string> TempAndDestinationPaths { get; set; }


        public bool CanEncrypt(AgentIncidentInfo incidentInfo, Context context)
        {
            return fileEncryptorFactory_.GetFileEncryptor(context).CanEncrypt(TempAndDestinationPaths.Key);
        }

        public FileEncryptorErrorCodes Encrypt(AgentIncidentInfo incidentInfo, Context context)
        {
            TRACER.Info("Encrypting temporary file {0}, originally destined for {1}", TempAndDestinationPaths.Key, TempAndDestinationPaths.Value);

            string encryptedTempFilePath, encryptedFileName;
            var result = DataEncryptorHelper.Encrypt(fileEncryptorFactory_.GetFileEncryptor(context),
                TempAndDestinationPaths.Key, Path.GetFileName(TempAndDestinationPaths.Value),
                out encryptedTempFilePath, out encryptedFileName);

            // Encryption errors are passed back as they are, and nothing is copied to the
            // destination.
            if (result != FileEncryptorErrorCodes.Success)
            {
                return result;
            }

            try
            {
                // The encrypted file keeps the destination folder but uses the name from the
                // encryptor, which may differ from the original name.
                var destinationDirectory = Path.GetDirectoryName(TempAndDestinationPaths.Value);
                var destinationFilePath = Path.Combine(destinationDirectory, encryptedFileName);
                TRACER.Info("Copying encrypted file: {0} to {1}", encryptedTempFilePath, destinationFilePath);

                try
                {
                    FileUtils.MoveFile(encryptedTempFilePath, destinationFilePath, true);
                }
                catch (UnauthorizedAccessException)
                {
                    FileUtils.BackupCopy(encryptedTempFilePath, destinationFilePath);
                    // In case we checked the file was there before, but it didn't get deleted in the move - need to enforce, otherwise Pickup would trigger on this encrypted file
                    FileUtils.Delete(encryptedTempFilePath);
                }
            }
            catch (Exception e)
            {
                TRACER.Error(e, "Could not copy the encrypted file to the destination");
                return FileEncryptorErrorCodes.InternalError;
            }

            return FileEncryptorErrorCodes.Success;
        }

        #endregion
    }
}
