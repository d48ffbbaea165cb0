/*
 * Contracts for encrypting files through an encryptor that a factory picks for an incident
 * context. CanEncrypt tests one or many paths, and each encrypt call returns an error code, with
 * the encrypted file paths in out parameters.
 */
using Caltavex.Common.Policy.Inspector;
using System.Collections.Generic;

namespace Caltavex
{
    public interface IFileEncryptor
    {
        FileEncryptorErrorCodes EncryptFile(string inFilePath, out string outFilePath);

        FileEncryptorErrorCodes EncryptFile(string inFilePath, string displayNameHint, out string outFilePath);

        FileEncryptorErrorCodes EncryptFiles(ICollection<string> inFilePaths, out ICollection<string> outFilePaths);

        /// <summary>
        /// Each pair holds an input path and its display name.
        /// </summary>
        FileEncryptorErrorCodes EncryptFiles(ICollection<KeyValuePair<string, string>> inFilePathsAndDisplayNames, out  ICollection<string> outFilePaths);

        bool CanEncrypt(string filePath);

        bool CanEncrypt(ICollection<string> filePaths);
    }

    public interface IFileEncryptorFactory
    {
        IFileEncryptor GetFileEncryptor(Context incidentContext);
    }
}
