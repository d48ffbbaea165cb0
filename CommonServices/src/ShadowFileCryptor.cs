using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Caltavex.Utils.Trace;
using Caltavex.Utils;
using static ClientConstants;
using Caltavex.Common.InspectorEntities;
using Caltavex.Utils.Files;


namespace Caltavex
{
    /// <summary>
    /// This class is a utility for ecrypting and decrypting
    /// shadow files using the Secure Storage Service
    /// </summary>
    public class ShadowFileCryptor : IDisposable
    {
        #region privates

        /// <summary>
        /// Index of the shadow id in the repository file's columns.
        /// </summary>
        private const uint SHADOW_ID_COLUMN = 1;

        private readonly ISecurityLayer secureStorage_;

        /// <summary>
        /// -1 means no key is open; the key is opened on first encryption and closed on dispose.
        /// </summary>
        private int asymetricKeyHandle_ = -1;

        private readonly SSLEncryptionAlgorithms encryptionAlg_;
        private readonly SSLCompressionAlgorithms compression_;
        private readonly Tracer tracer_;


        /// <summary>
        /// Gets the shadow id of latest version of the shadow file 
        /// </summary>
        /// <param name="shadowFilePath">shadow file path</param>
        /// <returns>GUID of the requested shadow</returns>
        public static string GetShadowId(string shadowFilePath)
        {
            var securityLayer = new SecurityLayerWrapper();

            // The object id bytes are read as UTF-16, matching the Encoding.Unicode used when the
            // id is embedded in EncryptShadow_.
            return Encoding.Unicode.GetString(securityLayer.GetObjectIdFromFile(shadowFilePath));
        }

        #endregion

        #region interface

        /// <summary>
        /// Initializes a new instance of the <see cref="ShadowFileCryptor"/> class with the specified encryption algorithm.
        /// </summary>
        /// <param name="encryptionAlg">The encryption alg.</param>
        public ShadowFileCryptor(Tracer tracer, SSLEncryptionAlgorithms encryptionAlg, bool compress)
        {
            tracer_ = tracer;

            secureStorage_ = SecurityLayerFactory.GetInstance();
            encryptionAlg_ = encryptionAlg;
            // The compress flag affects only the unencrypted path; encrypted shadows are always
            // gzipped first.
            compression_ = compress ? SSLCompressionAlgorithms.GZip : SSLCompressionAlgorithms.None;
        }

        /// <summary>
        /// Releases the secure-storage key handle if Dispose was never called.
        /// </summary>
        ~ShadowFileCryptor()
        {
            Dispose_(false);
        }


        /// <summary>
        /// Frees all allocated resources
        /// </summary>
        public void Dispose()
        {
            Dispose_(true);
        }

        /// <summary>
        /// Encrypts the shadow file using the secure storage
        /// </summary>
        /// <param name="file">the repository file holding the shadow id</param>
        /// <param name="fileToEncodePath">the path of the file to encrypt</param>
        /// <param name="encodedShadowPath">the path of the encrypted shadow file to create</param>
        public void EncodeShadow(IFileRepositoryFile file, string fileToEncodePath, string encodedShadowPath)
        {
            try
            {
                // The shadow id is embedded in the output so the file can later be matched back to
                // its repository entry.
                var guid = file[SHADOW_ID_COLUMN];

                if (encryptionAlg_ == SSLEncryptionAlgorithms.None)
                {
                    CompressShadow_(guid, fileToEncodePath, encodedShadowPath);
                }
                else
                {
                    // The temporary gzip file sits next to the source under a fresh GUID name, so
                    // concurrent encodings in the same folder do not collide.
                    var compressedFile = Path.Combine(Path.GetDirectoryName(fileToEncodePath), Guid.NewGuid().ToString());

                    CompressionUtils.CreateGZip(fileToEncodePath, compressedFile);

                    EncryptShadow_(guid, compressedFile, encodedShadowPath);

                    try
                    {
                        // A failed delete only logs a warning; the shadow has already been
                        // written, so the call still succeeds.
                        File.Delete(compressedFile);
                    }
                    catch (Exception ex)
                    {
                        tracer_.Warning(ex, "Failed to delete temp compressed file: '{0}'", compressedFile);
                    }

                    tracer_.Info("Successfully encrypted shadow file");
                }
            }
            catch (Exception ex)
            {
                tracer_.Error(ex, "Failed to encrypt shadow file");
                // Rethrown after logging so callers know no valid shadow was produced.
                throw;
            }
        }

        #endregion

        #region protected virtuals

        /// <summary>
        /// Handles Dispose/~object
        /// </summary>
        private void Dispose_(bool supressFinalize)
        {
            // Errors while closing the key are swallowed, so disposal and finalization never
            // throw.
            if (asymetricKeyHandle_ != -1)
            {
                try
                {
                    tracer_.Debug("ShadowFileCryptor::_Dispose - Calling CloseKeyHandle in Secure Storage");

                    secureStorage_.CloseKeyHandle(asymetricKeyHandle_);

                    tracer_.Debug("ShadowFileCryptor::_Dispose - Called CloseKeyHandle in Secure Storage successfully");
                }
                catch
                {
                }
            }

            if (supressFinalize)
            {
                // Called only from Dispose; the finalizer passes false.
                GC.SuppressFinalize(this);
            }
        }
        #endregion

        #region Privates

        private void CompressShadow_(string guid, string inFilePath, string outFilePath)
        {
            using (var outFile = new FileStream(outFilePath,
                                                FileMode.Create,
                                                FileAccess.Write,
                                                FileShare.Read))
            {
                // The header written before the payload records the shadow id and whether the
                // payload is gzipped, so a reader knows how to decode it.
                var header = CommonCryptoUtils.GetNoEncryptionData(guid,
                                                                   compression_);

                outFile.Write(header, 0, header.Length);

                if (SSLCompressionAlgorithms.GZip == compression_)
                {
                    Caltavex.Utils.CompressionUtils.CreateGZip(inFilePath, outFile);
                }
                else
                {
                    using (var inFile = File.OpenRead(inFilePath))
                    {
                        FileUtils.Copy(inFile, outFile);
                    }
                }

            }
        }

        /// <summary>
        /// Actually encodes the shadow file using the secure storage
        /// </summary>
        /// <param name="guid">the shadow id</param>
        /// <param name="inFilePath">the path of the file to encrypt</param>
        /// <param name="outFilePath">the path of the encrypted shadow file to create</param>
        private void EncryptShadow_(string guid, string inFilePath, string outFilePath)
        {
            // The key handle is opened once and reused for every shadow this instance encrypts.
            if (asymetricKeyHandle_ == -1)
            {
                tracer_.Debug("ShadowFileCryptor::EncryptShadow - Calling OpenKey in Secure Storage for EventsPublicKey");

                asymetricKeyHandle_ = secureStorage_.OpenKey(EncryptionKeyIndexes.EventsPublicKey, SSLEncryptionAlgorithms.RSA);

                tracer_.Debug("ShadowFileCryptor::EncryptShadow - Called OpenKey in Secure Storage successfully");
            }
            var encryptedId = Encoding.Unicode.GetBytes(guid);

            tracer_.Debug("ShadowFileCryptor::EncryptShadow - Calling EncryptFileWithEmbeddedKeys in Secure Storage");

            // Convert.ToByte throws OverflowException when the UTF-16 id exceeds 255 bytes; a
            // 36-character GUID string gives 72 bytes.
            secureStorage_.EncryptFileWithEmbeddedKeys(
                encryptedId, Convert.ToByte(encryptedId.Length),
                (int)encryptionAlg_,
                asymetricKeyHandle_, inFilePath, outFilePath);

            tracer_.Debug("ShadowFileCryptor::EncryptShadow - Called EncryptFileWithEmbeddedKeys in Secure Storage successfully");
        }

        #endregion
    }
}
