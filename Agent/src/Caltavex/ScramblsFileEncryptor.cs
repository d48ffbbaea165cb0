using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Caltavex.Utils.Trace;
using Caltavex.Utils.WinOS;
using Caltavex.Utils;

namespace Caltavex
{
	/// <summary>
	/// Scrambls file encryptor
	/// </summary>
	public class ScramblsFileEncryptor : MarshalByRefObject, IFileEncryptor
	{
		#region Scrambls error codes mapping

		public static class ScramblsErrorCodes
		{
			public const int DEFAULT_ERROR_CODE = 100000;
			public const int SUCCESS = 0;
			public const int ERR_READ_PIPE = 1;
			public const int ERR_ESTABLISH_PIPE = 2;
			public const int ERR_NO_INTERNET_CONNECTION = 3;
			public const int ERR_LOGIN_FAIL = 4;
			public const int ERR_INCORRECT_PARAM = 5;
			public const int ERR_READ_FILE_FAILED = 6;
			public const int ERR_FILE_NOT_FOUND = 7;
			public const int ERR_START_WATCHER_FAILED = 8;
			public const int ERR_START_GBCOLLECTOR_FAILED = 9;
			public const int ERR_UNKNOWN_ERROR = 10;
			public const int ERR_UNKNOWN_ERROR_BACKGROUNDWORKER = 11;
			public const int ERR_UNKNOWN_ERROR_ZIP = 12;
			public const int ERR_UNKNOWN_ERROR_UNZIP = 13;
			public const int ERR_CANCELED = 20;
			public const int ERR_NOT_AUTHORIZED = 21;
			public const int ERR_ITEM_CANT_BE_SCRAMBLED = 22;
			public const int ERR_COMMUNICATION_ERROR = 23;
			public const int ERR_USAGE_LIMIT_REACHED = 24;
			public const int ERR_ZIP_FAILED_MULTIPLE_FILES = 30;
			public const int ERR_ZIP_FAILED_LONG_PATH = 31;
			public const int ERR_ZIP_FAILED_ACCESS_PATH_ERROR = 32;
			public const int ERR_FILE_COPY_FAILED = 33;
			public const int ERR_OPEN_FILE_FAILED = 34;
			public const int ERR_INCORRECT_METADATA = 35;
			public const int ERR_RETRIEVE_KEY_FAILED = 36;
			public const int ERR_FILE_IN_USE = 37;
			public const int ERR_ACCESS_PATH_FAILED = 38;
			public const int ERR_CHANGE_GROUP_FAILED = 39;
		}

		#endregion

		const string TEMP_FOLDER_FORMAT = "735FB82422ED4D279E25719AC6DF7DFF-{0}";
		private static readonly object LOCK = new object();

		private const string ARGS_FORMAT_MULTIPLE = "/q /f /s 3 \"{0}\"";
		private const string ARGS_FORMAT_SINGLE = "/q 3 \"{0}\"";

		private readonly Tracer tracer_;

		private readonly string scramblsPath_;

		public ScramblsFileEncryptor()
		{
			// define the full path to Scrambls
			scramblsPath_ =
				Environment.ExpandEnvironmentVariables(
					WinEnvUtils.Is64BitOperatingSystem()
						? @"%ProgramFiles(x86)%\Scrambls\scrambls.exe"
						: @"%ProgramFiles%\Scrambls\scrambls.exe");

			tracer_ = TracerFactory.GetTracer(typeof(ScramblsFileEncryptor));
		}

		#region Overrides

		#region IFileEncryptor Members

		/// <summary>
		/// Encrypts a single file
		/// </summary>
		/// <param name="inFilePath">The file to encrypt</param>
		/// <param name="outFilePath">The output file</param>
		/// <returns>Error code</returns>
		public FileEncryptorErrorCodes EncryptFile(string inFilePath, out string outFilePath)
		{
			return EncryptFile(inFilePath, null, out outFilePath);
		}

		/// <summary>
		/// Encrypts a single file
		/// </summary>
		/// <param name="inFilePath">The file to encrypt</param>
		/// <param name="displayNameHint">A string that hints as to what should the new name be</param>
		/// <param name="outFilePath">The output file</param>
		/// <returns>Error code</returns>
		public FileEncryptorErrorCodes EncryptFile(string inFilePath, string displayNameHint, out string outFilePath)
		{
			outFilePath = null;

			if (!File.Exists(inFilePath))
			{
				return FileEncryptorErrorCodes.PathNotFound;
			}

			string fileToEncrypt = null;

			try
			{
				if (ScramblsUtils.IsScrambls(inFilePath))
				{
					CopyAlreadyEncryptedFile_(inFilePath, displayNameHint, out outFilePath);
					return FileEncryptorErrorCodes.Success;
				}

				// create a copy of the file so that if Scrambls fails the original file isn't destroyed
				if (string.IsNullOrEmpty(displayNameHint))
				{
					// GetTempFileName creates an empty zero-byte file, which File.Copy then
					// overwrites.
					fileToEncrypt = Path.GetTempFileName();
				}
				else
				{
					// Make sure the temp file name will be .scb1 and not .scb since .scb is considered as a previously
					// encrypted file and will just be copied
					fileToEncrypt = Path.Combine(Path.GetTempPath(), displayNameHint);

					// otherwise Scrambls will think the file is already encrypted since the extension is ".scb", and it will simply rename it
					if (string.Compare(Path.GetExtension(fileToEncrypt), ".scb", true) == 0)
					{
						fileToEncrypt = Path.ChangeExtension(fileToEncrypt, ".scb1");
					}
				}

				tracer_.Debug("Copying original file '{0}' to '{1}'", inFilePath, fileToEncrypt);
				File.Copy(inFilePath, fileToEncrypt, true);

				// The tool writes its output next to the input as "<input>.scb". The finally block
				// deletes only the temp input, so the output survives for the caller.
				return EncryptFile_(fileToEncrypt, out outFilePath);
			}
			catch (Exception exc)
			{
				tracer_.Error(exc, "Error Scrambling file: {0}", inFilePath);

				// outFilePath is only set once the tool step or the already-scrambled copy has
				// begun. A partial output left by an exception is removed here, but not an
				// already-scrambled input that sits in the temp folder under its display name.
				if (!String.IsNullOrEmpty(outFilePath) && outFilePath != inFilePath)
				{
					File.Delete(outFilePath);
				}

				return FileEncryptorErrorCodes.InternalError;
			}
			finally
			{
				// This also runs on success, because the temp copy is never returned to the
				// caller. A file already in the temp folder under its display name is the input
				// itself (the copy onto it failed), and stays.
				if (!String.IsNullOrEmpty(fileToEncrypt) && fileToEncrypt != inFilePath)
				{
					File.Delete(fileToEncrypt);
				}
			}
		}

		/// <summary>
		/// Encrypts several files
		/// </summary>
		/// <param name="inFilePaths">The paths to files to encrypt</param>
		/// <param name="outFilePaths">The encrypted file paths</param>
		/// <returns>Error code</returns>
		/// <remarks>
		/// Using this method has the added advantage of communicating with Scrambls
		/// once instead of for each file. The files are copied to a temporary folder
		/// and Scrambls is run once on a list of all the files in that folder.
		/// </remarks>
		public FileEncryptorErrorCodes EncryptFiles(ICollection<string> inFilePaths,
			out ICollection<string> outFilePaths)
		{
			// Dictionary.Add throws on duplicate input paths. That happens before the try block,
			// so the exception reaches the caller.
			Dictionary<string, string> inFilePathsAndDisplayNames = new Dictionary<string, string>(inFilePaths.Count);

			foreach (string inFilePath in inFilePaths)
			{
				inFilePathsAndDisplayNames.Add(inFilePath, null);
			}

			return EncryptFiles(inFilePathsAndDisplayNames, out outFilePaths);
		}

		/// <summary>
		/// Encrypts several files
		/// </summary>
		/// <param name="inFilePathsAndDisplayNames">The paths to files to encrypt and their display names (if not specified,
		/// the original name will be used)</param>
		/// <param name="outFilePaths">The encrypted file paths</param>
		/// <returns>Error code</returns>
		public FileEncryptorErrorCodes EncryptFiles(ICollection<KeyValuePair<string, string>> inFilePathsAndDisplayNames,
			out ICollection<string> outFilePaths)
		{
			// if there's just one file, encrypt it the "usual" way
			if (inFilePathsAndDisplayNames.Count == 1)
			{
				// The usual way names its output after the display name only. A file without one goes
				// through the folder below, which keeps its original name, as do zero or two or more
				// entries. An empty collection still creates a temp folder and runs the tool on an
				// empty list.
				foreach (KeyValuePair<string, string> filePathAndDisplayName in inFilePathsAndDisplayNames)
				{
					if (String.IsNullOrEmpty(filePathAndDisplayName.Value))
					{
						break;
					}

					string outFilePath;
					FileEncryptorErrorCodes result = EncryptFile(filePathAndDisplayName.Key, filePathAndDisplayName.Value, out outFilePath);
					outFilePaths = new string[] { outFilePath };

					return result;
				}
			}

			string folderPath = null;
			List<string> filePaths = null;

			outFilePaths = null;

		    try
			{
				filePaths = CopyFilesToTempFolder_(inFilePathsAndDisplayNames, out folderPath);

				return EncryptFolder_(folderPath, filePaths, out outFilePaths);
			}
		    catch (Exception exc)
		    {
		        tracer_.Error(exc, "Error while preparing temporary folder to Scrambl");
		        return FileEncryptorErrorCodes.InternalError;
		    }
			finally
			{
				// a failed run takes its plaintext copies, the list file and any partial output with it,
				// so nothing is left unencrypted and the folder is free again for later runs (only a
				// successful run lists its output files)
				if (filePaths != null && outFilePaths == null)
				{
					Directory.Delete(folderPath, true);
				}
			}
		}

		public bool CanEncrypt(string filePath)
		{
			return !ScramblsUtils.IsScrambls(filePath);
		}

		public bool CanEncrypt(ICollection<string> filePaths)
		{
			foreach (string filePath in filePaths)
			{
				// Returns true if at least one file is not yet scrambled.
				if (CanEncrypt(filePath))
					return true;
			}

			return false;
		}
		#endregion
		#endregion

		#region Encryption related

		private void CopyAlreadyEncryptedFile_(string inFilePath, string displayNameHint, out string outFilePath)
		{
			// Without a hint, ".scb" is appended to the fresh temp name. The empty file
			// GetTempFileName created stays behind in the temp folder.
			outFilePath = string.IsNullOrEmpty(displayNameHint) ? Path.GetTempFileName() + ".scb" : Path.Combine(Path.GetTempPath(), displayNameHint);
			tracer_.Info("Input file is already scrambled, copying '{0}' to '{1}'", inFilePath, outFilePath);
			File.Copy(inFilePath, outFilePath, true);
		}

		private FileEncryptorErrorCodes EncryptFile_(string filePath, out string outFilePath)
		{
			// This is the name the tool is expected to produce. A stale file with this name is
			// removed first, so its later existence proves this run produced it.
			outFilePath = filePath + ".scb";

			// this check has to be done here so that this class can be used by other applications as well
			if (File.Exists(scramblsPath_) == false)
			{
				return FileEncryptorErrorCodes.MissingDependency;
			}

			if (File.Exists(outFilePath))
			{
				tracer_.Warning("Output file already exists, deleting: {0}", outFilePath);
				File.Delete(outFilePath);
			}

			FileEncryptorErrorCodes errorCode;

			try
			{
				errorCode = RunScrambls_(filePath, ARGS_FORMAT_SINGLE);
			}
			catch (Exception exc)
			{
				tracer_.Error(exc, "Error while calling Scrambls");

				return FileEncryptorErrorCodes.InternalError;
			}

			if (errorCode == FileEncryptorErrorCodes.Success)
			{
				if (File.Exists(outFilePath) == false)
				{
					// An exit code of 0 without the expected output file is not treated as
					// success.
					return FileEncryptorErrorCodes.ExternalToolError;
				}
			}
			else
			{
				return errorCode;
			}

			return errorCode;
		}

		private FileEncryptorErrorCodes EncryptFolder_(string folderPath, ICollection<string> filePaths,
			out ICollection<string> outFilePaths)
		{
			outFilePaths = null;

			// this check has to be done here so that this class can be used by other applications as well
			if (File.Exists(scramblsPath_) == false)
			{
				return FileEncryptorErrorCodes.MissingDependency;
			}
			
			// A new GUID is drawn until the name is not taken in the folder. The list file sits
			// among the files it names.
			string listFilePath = GenerateUniqueFilePath_(folderPath, ".txt");

			// the return is a list of files in this folder that should not be processed. these are most probably
			// encrypted files that will simply be skipped.
			List<string> skippedFiles;
			WriteListFile_(listFilePath, filePaths, out skippedFiles);

			FileEncryptorErrorCodes errorCode;

			try
			{
				errorCode = RunScrambls_(listFilePath, ARGS_FORMAT_MULTIPLE);
			}
			catch (Exception exc)
			{
				tracer_.Error(exc, "Error while calling Scrambls");

				return FileEncryptorErrorCodes.InternalError;
			}

			if (errorCode != FileEncryptorErrorCodes.Success)
			{
				return errorCode;
			}

			outFilePaths = ListOutFilePaths_(folderPath, filePaths, skippedFiles, listFilePath);

			return FileEncryptorErrorCodes.Success;
		}

		private List<string> CopyFilesToTempFolder_(ICollection<KeyValuePair<string, string>> inFilePathsAndDisplayNames, 
			out string tempFolder)
		{
			tempFolder = string.Empty;

			// We use a different folder each time to prevent "folder is in use" errors caused by 
			// having more than one thread attempting to create the folder and encrypt its content
			// at the same time.
			lock (LOCK)
			{
				// Up to 1000 numbered folders are tried and the first missing or empty one wins.
				// If all are in use, the loop ends on the last name (index 999) and that non-empty
				// folder is reused.
				for (int i = 0; i < 1000; ++i)
				{
					tempFolder = Path.Combine(Path.GetTempPath(), string.Format(TEMP_FOLDER_FORMAT, i));

					// An empty leftover folder counts as free, so a folder another caller has
					// created but not yet filled can be picked too. The lock only covers callers
					// inside this process.
					if (!Directory.Exists(tempFolder) || Directory.GetFileSystemEntries(tempFolder).Length == 0)
					{
						break;
					}
				}

				Directory.CreateDirectory(tempFolder);

				tracer_.Debug("Created temporary folder '{0}' for encrypted files", tempFolder);

				var filePaths = new List<string>(inFilePathsAndDisplayNames.Count);
				try
				{
					foreach (var fileNameAndDisplayName in inFilePathsAndDisplayNames)
					{
						// use the provided display name if requested
						string fileName = String.IsNullOrEmpty(fileNameAndDisplayName.Value) ?
							Path.GetFileName(fileNameAndDisplayName.Key) : fileNameAndDisplayName.Value;
						string filePath = Path.Combine(tempFolder, fileName);
						// Copy is called without overwrite, so two inputs with the same file name or
						// display name throw here. The caller turns that into InternalError.
						File.Copy(fileNameAndDisplayName.Key, filePath);
						filePaths.Add(filePath);
					}
				}
				catch
				{
					// the copies made so far go with the folder, still under the lock, so no other run
					// has taken it
					Directory.Delete(tempFolder, true);
					throw;
				}

				tracer_.Debug("Copied {0} files to a temporary folder. Calling Scrambls on it.",
					inFilePathsAndDisplayNames.Count);
				return filePaths;
			}
		}

		private static ICollection<string> ListOutFilePaths_(string folderPath, IEnumerable<string> filePaths, 
			ICollection<string> skippedFiles, string listFilePath)
		{
			// the original folder is going to contain the scrambled files, so we need to delete all the original
			// files. those that were skipped should be preserved.
			foreach (string inFilePath in filePaths)
			{
				if (skippedFiles.Contains(inFilePath))
				{
					continue;
				}

				File.Delete(inFilePath);
			}

			File.Delete(listFilePath);

			var outFilePaths = new List<string>();
			// The tool's output lands in the same folder. What is left after the originals and the
			// list file are deleted is the scrambled output plus the skipped files, which are
			// returned unchanged.
			foreach (string filePath in Directory.GetFiles(folderPath))
			{
				// Directory.GetFiles already returns full paths. Combining a rooted path with the
				// folder yields that path unchanged.
				outFilePaths.Add(Path.Combine(folderPath, filePath));
			}

			return outFilePaths;
		}

		private static void WriteListFile_(string listFilePath, IEnumerable<string> filePaths, 
			out List<string> skippedFiles)
		{
			skippedFiles = new List<string>();

			// The list is written as UTF-16 with a byte order mark, one path per line, and is
			// passed to the tool in place of a single file.
			using (StreamWriter sw = new StreamWriter(listFilePath, false, Encoding.Unicode))
			{
				foreach (string filePath in filePaths)
				{
					// Skipped files stay in the folder untouched and end up in the returned output
					// list as they are.
					if (ScramblsUtils.IsScrambls(filePath))
					{
						// if the file was already encrypted, take it out of the list before running Scrambls
						// since Scrambls treats non-encrypted files as a failure, and we want to keep them.
						skippedFiles.Add(filePath);
					}
					else
					{
						sw.WriteLine(filePath);
					}
				}
			}
		}
		
		private static string GenerateUniqueFilePath_(string folderPath, string extension)
		{
			string fileName = Guid.NewGuid().ToString("N") + extension;
			string filePath = Path.Combine(folderPath, fileName);

			if (File.Exists(filePath))
			{
				return GenerateUniqueFilePath_(folderPath, extension);
			}
			else
			{
				return filePath;
			}
		}

		private FileEncryptorErrorCodes RunScrambls_(string path, string argsFormat)
		{
			ProcessStartInfo psi = new ProcessStartInfo(scramblsPath_);
			psi.Arguments = string.Format(argsFormat, path);
			psi.UseShellExecute = false;

			tracer_.Info("Calling scrambls: {0} {1}", scramblsPath_, psi.Arguments);

			using (Process process = Process.Start(psi))
			{
				Debug.Assert(process != null);

				// we want to wait until Scrambls is done so that we don't throw off the IRestoreAgent
				process.WaitForExit();

				return ConvertExistCode_(process.ExitCode);
			}
		}

		#endregion

		#region Result related

		private static FileEncryptorErrorCodes ConvertExistCode_(Int32 exitCode)
		{
			switch (exitCode)
			{
				case ScramblsErrorCodes.SUCCESS:
					return FileEncryptorErrorCodes.Success;

				case ScramblsErrorCodes.ERR_READ_FILE_FAILED:
				case ScramblsErrorCodes.ERR_ITEM_CANT_BE_SCRAMBLED:
				case ScramblsErrorCodes.ERR_OPEN_FILE_FAILED:
				case ScramblsErrorCodes.ERR_FILE_IN_USE:
				case ScramblsErrorCodes.ERR_ACCESS_PATH_FAILED:
					// All of these exit codes are reported as AccessDenied, not as
					// separate failures.
					return FileEncryptorErrorCodes.AccessDenied;
					
				case ScramblsErrorCodes.ERR_FILE_NOT_FOUND:
					return FileEncryptorErrorCodes.PathNotFound;
				
				case ScramblsErrorCodes.ERR_CANCELED:
					return FileEncryptorErrorCodes.UserAborted;

				default:
					// Any exit code not listed above, such as login or connection failures,
					// becomes ExternalToolError.
					return FileEncryptorErrorCodes.ExternalToolError;
			}
		}

		#endregion

	}
}
