/*
 * Wraps IFileEncryptor calls with tracing and turns any thrown exception into InternalError. The
 * batch form returns encrypted paths mapped to their file names, and the single-file form returns
 * the encrypted path and its file name. Non-success codes from the encryptor are logged and passed
 * back unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Caltavex.Utils;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    public static class DataEncryptorHelper
    {
        private static readonly Tracer TRACER = TracerFactory.GetTracer(typeof (DataEncryptorHelper));

        public static FileEncryptorErrorCodes Encrypt(
            IFileEncryptor fileEncryptor,
            IDictionary<string, string> pathsAndOriginalNames,
            out Dictionary<string, string> encryptedFiles)
        {
            TRACER.Info("Encrypting {0} files", pathsAndOriginalNames.Count);
            // Created before the call, so callers always get a non-null dictionary, which stays
            // empty when the encryptor reports failure.
            encryptedFiles = new Dictionary<string, string>();

            try
            {
                ICollection<string> encrypted;
                FileEncryptorErrorCodes ret = fileEncryptor.EncryptFiles(pathsAndOriginalNames, out encrypted);
                if (ret != FileEncryptorErrorCodes.Success)
                {
                    TRACER.Error("One or more files could not be encrypted: {0}", ret.ToString());
                    return ret;
                }

                foreach (string path in encrypted)
                {
                    // The key is the full encrypted path and the value its file name, e.g. a path
                    // ending in \out\a.doc maps to a.doc. Add throws on a duplicate path, which
                    // the catch turns into InternalError with a partly filled map.
                    encryptedFiles.Add(path, Path.GetFileName(path));
                }

                return FileEncryptorErrorCodes.Success;
            }
            catch (Exception ex)
            {
                TRACER.Error(ex, "Error while encrypting incident data");
            }

            // Reached only after an exception was caught and logged.
            return FileEncryptorErrorCodes.InternalError;
        }

        public static FileEncryptorErrorCodes Encrypt(
            IFileEncryptor fileEncryptor,
            string path,
            string originalName,
            out string encryptedFilePath,
            out string encryptedFileName)
        {
            TRACER.Info("Encrypting file: {0}", path);
            // Both outputs start as null. On a failure code encryptedFilePath keeps whatever the
            // encryptor wrote, while encryptedFileName stays null.
            encryptedFilePath = encryptedFileName = null;

            try
            {
                FileEncryptorErrorCodes ret = fileEncryptor.EncryptFile(path, originalName, out encryptedFilePath);
                if (ret != FileEncryptorErrorCodes.Success)
                {
                    TRACER.Error("The file could not be encrypted: {0}", ret.ToString());
                    return ret;
                }
                encryptedFileName = Path.GetFileName(encryptedFilePath);
                return FileEncryptorErrorCodes.Success;
            }
            catch (Exception e)
            {
                TRACER.Error(e, "Error while encrypting incident data");
            }

            return FileEncryptorErrorCodes.InternalError;
        }
    }
}
