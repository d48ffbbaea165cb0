/*
 * Forwards file encryption to an IFileEncryptor hosted in an end-user session; the remote object
 * does the work, and this class only checks arguments and contains failures. The constructor reads
 * the encryptor type name from the RemoteFileEncryptorType setting of the "ServiceConfig"
 * component, asks the IEndUserMessageHandler for a hosted object of that type and unwraps it once.
 * Argument checks run outside the try blocks, so their exceptions reach the caller. An exception
 * from the remote object is logged and turned into a result: the encrypt methods return Failure
 * and the CanEncrypt methods return true.
 */
using System;
using System.Collections.Generic;

using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.DependencyInjection;
using static Caltavex.Utils.ReflectionUtils;
using Caltavex.Utils.Remoting;
using Caltavex.Utils.Trace;

namespace Caltavex {
  public class UserSessionFileEncryptor : IFileEncryptor {
    private static readonly Tracer TRACER = TracerFactory.GetTracer(typeof(UserSessionFileEncryptor));

    private readonly IFileEncryptor remoteEncryptor_;

    /// <summary>
    /// uint.MaxValue selects the handler overload that takes no session id; any other value names
    /// the session. Errors during lookup or unwrap are not caught and leave the constructor.
    /// </summary>
    public UserSessionFileEncryptor(uint userSessionId) {
      TRACER.Debug("Initialized for user session {0}", userSessionId);
      IConfiguration agentSrvConfig = DIUtils.GetComponent<IConfiguration>("ServiceConfig");
      string uesFileEncryptorType = (string) agentSrvConfig["RemoteFileEncryptorType"];
      TypeDetails fileEncryptorType = new TypeDetails(uesFileEncryptorType);
      IEndUserMessageHandler uesMessageHandler = DIUtils.GetComponent<IEndUserMessageHandler>();
      SecuredObject fileEncryptorSecObj = userSessionId == uint.MaxValue ?
                                            uesMessageHandler.GetUserSessionHostedObject(fileEncryptorType) :
                                            uesMessageHandler.GetUserSessionHostedObject(userSessionId, fileEncryptorType);
      this.remoteEncryptor_ = (IFileEncryptor) fileEncryptorSecObj.Unwrap();
    }

    /// <summary>
    /// Passes uint.MaxValue, so the hosted object is requested without a session id.
    /// </summary>
    public UserSessionFileEncryptor()
      : this(UInt32.MaxValue) {}

    //This function must initialize out_param 'outFilePath'
    public FileEncryptorErrorCodes EncryptFile(string inFilePath, out string outFilePath) {
      ArgumentGuard.NotNullOrEmpty(inFilePath, "inFilePath");
      TRACER.Info("Encrypting file {0}", inFilePath);
      // Assigned before the try because C# requires an out parameter to be set on every return
      // path, including the catch that returns Failure.
      outFilePath = null;
      //No implicit whole-function try/catch, must be > all cases handled
      try {
        return this.remoteEncryptor_.EncryptFile(inFilePath, out outFilePath);
      } catch(Exception ex) {
        TRACER.Error(ex, "Could not encrypt file {0} to path {1}", inFilePath, outFilePath);
        return FileEncryptorErrorCodes.Failure;
      }
    }

    public FileEncryptorErrorCodes EncryptFile(string inFilePath, string displayNameHint, out string outFilePath) {
      ArgumentGuard.NotNullOrEmpty(inFilePath, "inFilePath");
      TRACER.Info("Encrypting file {0}", inFilePath);
      // Same flow as the one-path overload; displayNameHint is passed through without a check.
      outFilePath = null;
      //No implicit whole-function try/catch, must be > all cases handled
      try {
        return this.remoteEncryptor_.EncryptFile(inFilePath, displayNameHint, out outFilePath);
      } catch(Exception ex) {
        TRACER.Error(ex, "Could not encrypt file {0} to path {1}", inFilePath, outFilePath);
        return FileEncryptorErrorCodes.Failure;
      }
    }

    //This function must initialize out_param 'outFilePath'
    public FileEncryptorErrorCodes EncryptFiles(ICollection<string> inFilePaths, out ICollection<string> outFilePaths) {
      // Both null and empty collections are rejected here, while CanEncrypt(ICollection) rejects
      // only null.
      ArgumentGuard.NotNullOrEmpty(inFilePaths, "inFilePaths");
      TRACER.Info("Encrypting {0} files", inFilePaths.Count);
      // outFilePaths is left null if the remote call throws before setting it.
      outFilePaths = null;
      //No implicit whole-function try/catch, must be > all cases handled
      try {
        return this.remoteEncryptor_.EncryptFiles(inFilePaths, out outFilePaths);
      } catch(Exception ex) {
        TRACER.Error(ex, "Could not encrypt files");
        return FileEncryptorErrorCodes.Failure;
      }
    }
    public FileEncryptorErrorCodes EncryptFiles(ICollection<KeyValuePair<string, string>> inFilePathsAndDisplayNames, out ICollection<string> outFilePaths) {
      ArgumentGuard.NotNullOrEmpty(inFilePathsAndDisplayNames, "inFilePaths");
      TRACER.Info("Encrypting {0} files", inFilePathsAndDisplayNames.Count);
      outFilePaths = null;
      //No implicit whole-function try/catch, must be > all cases handled
      try {
        return this.remoteEncryptor_.EncryptFiles(inFilePathsAndDisplayNames, out outFilePaths);
      } catch(Exception ex) {
        TRACER.Error(ex, "Could not encrypt files");
        return FileEncryptorErrorCodes.Failure;
      }
    }

    public bool CanEncrypt(string filePath) {
      ArgumentGuard.NotNullOrEmpty(filePath, "filePath");
      //No implicit whole-function try/catch, must be > all cases handled
      try {
        bool ret = this.remoteEncryptor_.CanEncrypt(filePath);
        TRACER.Info("Can encrypt file '{0}' is {1}", filePath, ret);
        return ret;
      } catch(Exception ex) {
        TRACER.Error(ex, "Cannot determine whether file can be encrypted");
        // When the remote check throws, the answer is true rather than false.
        return true;
      }
    }

    /// <summary>
    /// An empty collection passes this guard and goes to the remote object as is.
    /// </summary>
    public bool CanEncrypt(ICollection<string> filePaths) {
      ArgumentGuard.NotNull(filePaths, "filePaths");
      //No implicit whole-function try/catch, must be > all cases handled
      try {
        bool ret = this.remoteEncryptor_.CanEncrypt(filePaths);
        TRACER.Info("Can encrypt {0} files is {1}", filePaths.Count, ret);
        return ret;
      } catch(Exception ex) {
        TRACER.Error(ex, "Cannot determine whether files can be encrypted");
        return true;
      }
    }
  }
}
