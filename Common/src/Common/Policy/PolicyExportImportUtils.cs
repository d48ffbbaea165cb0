using System;
using System.IO;
using System.Xml;
using System.Security;
using System.Security.Permissions;
using System.Collections.Generic;

using ICSharpCode.SharpZipLib.Zip;

using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.WinOS;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy {
	/// <summary>
	/// set of static methods to use for policy export/import
	/// </summary>
	public class PolicyExportImportUtils {
		#region nested class DescriptorParamsDictionaryKeys
		/// <summary>
		/// the keys that access the values in the export descriptor params dictionary returned in LoadExportDescriptorFile
		/// </summary>
		public abstract class DescriptorParamsDictionaryKeys {
			/// <summary>
			/// the key for the exported policy file name (ParamType.String)
			/// </summary>
			public const string ExportedPolicyFileName = "ExportedPolicyFileName";
			/// <summary>
			/// the key for the exported policy's IsInstalled flag (ParamType.Bool)
			/// </summary>
			public const string IsBuiltInPolicy = "IsBuiltInPolicy";
			/// <summary>
			/// the key for the exported definition file names (ParamType.List)
			/// </summary>
			public const string ExportedDefinitionsFileNames = "ExportedDefinitionsFileNames";
			/// <summary>
			/// the key for the exported item tree's file name 
			/// </summary>
			public const string ExportedItemsFileName = "ExportedItemsFileName";
			/// <summary>
			/// the key for the exported relations table's file name
			/// </summary>
			public const string ExportedRelationsTableFileName = "ExportedRelationsTableFileName";
			/// <summary>
			/// the key for the list of entries names of the exported roots 
			/// </summary>
			public const string RootEntries = "RootEntries";
		}
		#endregion

		#region nested class DescriptorStrings
		/// <summary>
		/// the string values that are used in the exported package's export descriptor
		/// </summary>
		public abstract class DescriptorStrings {
			/// <summary>
			/// the tag for the root of the export descriptor xml
			/// </summary>
			public const string ExportDescriptorRootTag = "exportDescriptor";
			/// <summary>
			/// the type attribute for the root of the export descriptor xml
			/// </summary>
			public const string ExportDescriptorTypeAttribute = "type";
			/// <summary>
			/// the tag for the export policy data in the export descriptor xml
			/// </summary>
			public const string ExportDescriptorPolicyTag = "policy";
			/// <summary>
			/// the attribute that indicates whether a policy is built-in for the export policy data element in the export descriptor xml
			/// </summary>
			public const string ExportDescriptorBuiltInAttr = "builtIn";
			/// <summary>
			/// the tag inside the policy data that contains a list of the paths of the exported definitions
			/// </summary>
			public const string ExportDescriptorDefinitionsTag = "definitions";
			/// <summary>
			/// the tag for a single definition path inside the exported definition path containers
			/// </summary>
			public const string ExportDescriptorDefinitionTag = "definition";
			/// <summary>
			/// the tag inside the policy data that points to the path of the exported item tree
			/// </summary>
			public const string ExportDescriptorItemsTag = "defItems";
			/// <summary>
			/// the tag that sits inside the export item path element and specifies a root
			/// </summary>
			public const string ExportDescriptorRootItemTag = "root";
			/// <summary>
			/// the entry attribute in the export item path root element that specifies the entry to export
			/// </summary>
			public const string ExportDescriptorRootItemEntryAttr = "entry";
			/// <summary>
			/// the tag inside the policy data that points to the path of the exported relations table
			/// </summary>
			public const string ExportDescriptorRelationsTag = "relations";
			/// <summary>
			/// the attribute that the descriptor item tags use to store the path of its content
			/// </summary>
			public const string ExportDescriptorFileNameAttr = "path";
			/// <summary>
			/// the file name of the descriptor file that is packaged in an exported package
			/// </summary>
			public const string ExportDescriptorFileName = "ExportDescriptor.dat";
		}
		#endregion

		#region static methods to read and write the export descriptor file
		/// <summary>
		/// load the export descriptor file from the directory for a newly exported package
		/// </summary>
		/// <param name="dirPath">the directory path</param>
		/// <returns>returns a dictionary set init with all the export descriptor data for use</returns>
		public static IDictionary<string, object> LoadExportDescriptorFile(string dirPath) {
			// Keys are added only for the parts present, so callers must test for the optional
			// ones before reading them.
			Dictionary<string, object> paramsDictionary = new Dictionary<string, object>();
			XmlDocument doc;
			XmlElement rootEl;
			ExportImportType eType;
			XmlElement partEl;
			XmlElement defsPartEl;
			XmlElement itemsPartEl;
			XmlElement relPartEl;
			XmlNode tmpNode;
			XmlNode subpartEl;
			string tmpStr;
			
			try {
				doc = new XmlDocument();
				try {
					doc.Load(Path.Combine(dirPath, DescriptorStrings.ExportDescriptorFileName));
				} catch(Exception e) {
					// A missing or malformed descriptor file is reported as UnspecifiedError.
					throw SOperationAbortedException.FromException(e, Errors.UnspecifiedError);
				}
				rootEl = doc.DocumentElement;
				// The type attribute is required. Enum.Parse is case-sensitive and throws on an
				// unknown name; the outer catch turns that into UnspecifiedError.
				eType = (ExportImportType) Enum.Parse(typeof(ExportImportType), XmlUtils.GetAttributeValue(rootEl, DescriptorStrings.ExportDescriptorTypeAttribute, true));

				// The three types share one path. Policy requires the policy element, Item
				// requires defItems and Definition requires definitions. For a Policy, items and
				// definitions are both optional.
				switch (eType) {
					case ExportImportType.Item:
					case ExportImportType.Definition:
					case ExportImportType.Policy:
						if (eType == ExportImportType.Policy) {
							partEl = (XmlElement) XmlUtils.GetNode(rootEl, DescriptorStrings.ExportDescriptorPolicyTag, true);
							paramsDictionary.Add(DescriptorParamsDictionaryKeys.ExportedPolicyFileName, XmlUtils.GetAttributeValue(partEl, DescriptorStrings.ExportDescriptorFileNameAttr, true));
							// builtIn is required. Convert.ToBoolean accepts "true" or "false" in
							// any case and throws FormatException on anything else.
							paramsDictionary.Add(DescriptorParamsDictionaryKeys.IsBuiltInPolicy, Convert.ToBoolean(XmlUtils.GetAttributeValue(partEl, DescriptorStrings.ExportDescriptorBuiltInAttr, true)));
						}
						
						if (eType != ExportImportType.Definition) {
							// defItems is mandatory only for Item. For a Policy without it, none
							// of the item or relations keys are added.
							tmpNode = XmlUtils.GetNode(rootEl, DescriptorStrings.ExportDescriptorItemsTag, (eType == ExportImportType.Item));
							if (tmpNode != null) {
								itemsPartEl = (XmlElement) tmpNode;
								paramsDictionary.Add(DescriptorParamsDictionaryKeys.ExportedItemsFileName, XmlUtils.GetAttributeValue(itemsPartEl, DescriptorStrings.ExportDescriptorFileNameAttr, true));
								
								// RootEntries holds the entry attribute of every root child of
								// defItems.
								paramsDictionary.Add(DescriptorParamsDictionaryKeys.RootEntries, XmlUtils.GetChildElementsAttributeValues(itemsPartEl, DescriptorStrings.ExportDescriptorRootItemTag, DescriptorStrings.ExportDescriptorRootItemEntryAttr, true));
								
								// A relations element is required whenever defItems is present.
								relPartEl = (XmlElement) XmlUtils.GetNode(rootEl, DescriptorStrings.ExportDescriptorRelationsTag, true);
								paramsDictionary.Add(DescriptorParamsDictionaryKeys.ExportedRelationsTableFileName, XmlUtils.GetAttributeValue(relPartEl, DescriptorStrings.ExportDescriptorFileNameAttr, true));
							}
						}
						
						// definitions is mandatory only for Definition. For Item and Policy its
						// absence just leaves the key out.
						tmpNode = XmlUtils.GetNode(rootEl, DescriptorStrings.ExportDescriptorDefinitionsTag, (eType == ExportImportType.Definition));
						if (tmpNode != null) {
							defsPartEl = (XmlElement) tmpNode;
							paramsDictionary.Add(DescriptorParamsDictionaryKeys.ExportedDefinitionsFileNames, XmlUtils.GetChildElementsAttributeValues(defsPartEl, DescriptorStrings.ExportDescriptorDefinitionTag, DescriptorStrings.ExportDescriptorFileNameAttr, true));
						}
						break;
					
					default:
						// Reached by any parsed value other than the three handled types.
						throw new SOperationAbortedException(Errors.InvalidOrMissingPolicyData, "Export type is unknown");
				}
				
				return paramsDictionary;
			} catch (SOperationAbortedException) {
				// Rethrown unchanged so the specific error code is not replaced by
				// UnspecifiedError.
				throw;
			} catch(Exception e) {
				throw SOperationAbortedException.FromException(e, Errors.UnspecifiedError);
			}
		}
		#endregion

		#region static zip/unzip/directory-creation helper methods
		/// <summary>
		/// Creates a temp folder
		/// </summary>
		/// <param name="prefix">a unique path name prefix</param>
		/// <returns>the path of the created folder</returns>
		/// <exception cref="SOperationAbortedException">there was a problem with creating the temporary zip folder</exception>
		public static string CreateTempFolder(string prefix) {
			try {
				string path = Path.GetTempPath();
				// The name is made unique inside the current user's temp path, with the prefix at
				// its start.
				string folder = FileUtils.CreateUniqueFileName(path, prefix);
				Directory.CreateDirectory(folder);

				return folder;
			} catch (Exception e) {
				throw SOperationAbortedException.FromException(e, Errors.UnspecifiedError);
			}
		}

		/// <summary>
		/// Creates a temp folder, makes sure that it's permissions allow any user to create folders inside it
		/// </summary>
		/// <param name="prefix">a unique path name prefix</param>
		/// <param name="impersonator">An impersonator object to assist in creating a folder with the correct privileges</param>
		/// <returns>the path of the created folder</returns>
		/// <exception cref="SOperationAbortedException">there was a problem with creating the temporary zip folder</exception>
		public static string CreateTempFolder(string prefix, WindowsUserImpersonator impersonator) {
			try {
				string path;
				string folder;
			
				// The impersonator is disposed when this block ends, so the same instance should
				// not be handed to another call afterwards.
				using (impersonator) {
					impersonator.Impersonate();
					// The folder is placed under CommonApplicationData\Temp rather than the user's
					// temp path.
					path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
					path = Path.Combine(path, "Temp");
					// make sure it exists
					Directory.CreateDirectory(path);					
					folder = FileUtils.CreateUniqueFileName(path, prefix);
					Directory.CreateDirectory(folder);
				}

				return folder;
			} catch (SOperationAbortedException) {
				// Already carries its own code, so it is not rewrapped as
				// UnspecifiedErrorWhileImpersonating.
				throw;
			} catch (Exception e) {
				throw SOperationAbortedException.FromException(e, Errors.UnspecifiedErrorWhileImpersonating);
			}
		}

		/// <summary>
		/// Creates a temp folder in a parent folder
		/// </summary>
		/// <param name="parentFolderPath">the path of the parent folder</param>
		/// <param name="prefix">a unique path name prefix</param>
		/// <returns>the path of the created folder</returns>
		/// <exception cref="SOperationAbortedException">there was a problem with creating the temporary zip folder</exception>
		public static string CreateTempSubFolder(string parentFolderPath, string prefix) {
			try {
				string folder = FileUtils.CreateUniqueFileName(parentFolderPath, prefix);
				Directory.CreateDirectory(folder);

				return folder;
			} catch (Exception e) {
				throw SOperationAbortedException.FromException(e, Errors.UnspecifiedError);
			}
		}

		/// <summary>
		/// Creates a temp folder in a parent folder and impersonates the caller
		/// </summary>
		/// <param name="parentFolderPath">the path of the parent folder</param>
		/// <param name="prefix">a unique path name prefix</param>
		/// <param name="impersonator">An impersonator object to assist in creating a folder with the correct privileges</param>
		/// <returns>the path of the created folder</returns>
		/// <exception cref="SOperationAbortedException">there was a problem with creating the temporary zip folder</exception>
		public static string CreateTempSubFolder(string parentFolderPath, string prefix, WindowsUserImpersonator impersonator) {
			try {
				string folder;
				
				using (impersonator) {
					impersonator.Impersonate();
					folder = FileUtils.CreateUniqueFileName(parentFolderPath, prefix);
					Directory.CreateDirectory(folder);
				}

				return folder;
			} catch (SOperationAbortedException) {
				throw;
			} catch (Exception e) {
				throw SOperationAbortedException.FromException(e, Errors.UnspecifiedErrorWhileImpersonating);
			}
		}

		/// <summary>
		/// Extracts a zip file into a new temporary folder
		/// </summary>
		/// <param name="zipPath">the zip file path</param>
		/// <returns>the path of the folder that was newly created and to which the zip contents were extracted</returns>
		/// <exception cref="SOperationAbortedException">there was a problem with creating the temporary zip folder or in extracting the zip file</exception>
		public static string ExtractZipToNewTempFolder(string zipPath) {
			try {
				//create the temp folder
				string newDirName = PolicyExportImportUtils.CreateTempFolder(string.Empty);
				if (!File.Exists(zipPath)) {
					throw new SOperationAbortedException(Errors.FailedToLoadZip_FileNotFound, "File not found {0}", zipPath);
				}
				CompressionUtils.ExtractZip32(zipPath, newDirName);
				
				return newDirName;
			} catch (SOperationAbortedException) {
				throw;
			} catch (Exception e) {
				throw SOperationAbortedException.FromException(e, Errors.UnspecifiedError);
			}
		}

		/// <summary>
		/// Extracts a zip file into a new temporary folder, impersonates to the caller if an impersonator is given
		/// </summary>
		/// <param name="zipPath">the zip file path</param>
		/// <param name="impersonator">an impersonator object that must be not null, it will assist in extration the policy zip</param>
		/// <returns>the path of the folder that was newly created and to which the zip contents were extracted</returns>
		/// <exception cref="SOperationAbortedException">there was a problem with creating the temporary zip folder or in extracting the zip file</exception>
		public static string ExtractZipToNewTempFolder(string zipPath, WindowsUserImpersonator impersonator) {
			try {
				//create the temp folder
				string newDirName = PolicyExportImportUtils.CreateTempFolder(string.Empty, impersonator);
				
				using (impersonator) {
					impersonator.Impersonate();
					// The existence check and extraction run under impersonation, so they reflect
					// the caller's access to the zip.
					if (!File.Exists(zipPath)) {
						throw new SOperationAbortedException(Errors.FailedToLoadZip_FileNotFound, "File not found {0}", zipPath);
					}
					CompressionUtils.ExtractZip32(zipPath, newDirName);
				}

				return newDirName;
			} catch (SOperationAbortedException) {
				throw;
			} catch (Exception e) {
				throw SOperationAbortedException.FromException(e, Errors.UnspecifiedErrorWhileImpersonating);
			}
		}

		/// <summary>
		/// Extracts a zip file into a new temporary folder in a parent folder
		/// </summary>
		/// <param name="parentFolder">the path of the parent folder</param>
		/// <param name="zipPath">the zip file path</param>
		/// <returns>the path of the folder that was newly created and to which the zip contents were extracted</returns>
		/// <exception cref="SOperationAbortedException">there was a problem with creating the temporary zip folder or in extracting the zip file</exception>
		public static string ExtractZipToNewTempSubFolder(string parentFolder, string zipPath) {
			try {
				//create the temp folder
				if (!File.Exists(zipPath)) {
					throw new SOperationAbortedException(Errors.FailedToLoadZip_FileNotFound, "File not found {0}", zipPath);
				}
				string newDirName = PolicyExportImportUtils.CreateTempSubFolder(parentFolder, string.Empty);
				CompressionUtils.ExtractZip32(zipPath, newDirName);
				
				return newDirName;
			} catch (SOperationAbortedException) {
				throw;
			} catch (Exception e) {
				throw SOperationAbortedException.FromException(e, Errors.UnspecifiedError);
			}
		}

		/// <summary>
		/// Extracts a zip file into a new temporary folder in a parent folder, impersonates to the caller if an impersonator is given
		/// </summary>
		/// <param name="parentFolder">the path of the parent folder</param>
		/// <param name="zipPath">the zip file path</param>
		/// <param name="impersonator">an impersonator object that must be not null, it will assist in extration the policy zip</param>
		/// <returns>the path of the folder that was newly created and to which the zip contents were extracted</returns>
		/// <exception cref="SOperationAbortedException">there was a problem with creating the temporary zip folder or in extracting the zip file</exception>
		public static string ExtractZipToNewTempSubFolder(string parentFolder, string zipPath, WindowsUserImpersonator impersonator) {
			try {
				//create the temp folder
				string newDirName = PolicyExportImportUtils.CreateTempSubFolder(parentFolder, string.Empty, impersonator);
				
				using (impersonator) {
					impersonator.Impersonate();
					if (!File.Exists(zipPath)) {
						throw new SOperationAbortedException(Errors.FailedToLoadZip_FileNotFound, "File not found {0}", zipPath);
					}
					CompressionUtils.ExtractZip32(zipPath, newDirName);
				}

				return newDirName;
			} catch (SOperationAbortedException) {
				throw;
			} catch (Exception e) {
				throw SOperationAbortedException.FromException(e, Errors.UnspecifiedErrorWhileImpersonating);
			}
		}

		/// <summary>
		/// zip a directory contents and deletes the directory afterwards, impersonates the caller
		/// </summary>
		/// <param name="zipPath">the zip file path</param>
		/// <param name="exportDirPath">the directory path</param>
		/// <param name="impersonator">an impersonator object that must be not null, it will assist in compessing the policy zip</param>
		/// <exception cref="SOperationAbortedException">there was a problem with compressing the directory</exception>
		public static void ZipAndDeleteDirectory(string zipPath, string exportDirPath, WindowsUserImpersonator impersonator) {
			try {
				using (impersonator) {// should be done as the caller in order to retain permissions for the policy zip file
					impersonator.Impersonate();
					CompressionUtils.CreateZip32(zipPath, exportDirPath);
					// The directory is deleted only after the zip was created; if zipping throws,
					// the directory stays.
					FileUtils.DeleteDirectory(exportDirPath);
				}
			} catch (Exception e) {
				// Every exception is wrapped here, including an SOperationAbortedException from
				// the helpers, under UnspecifiedErrorWhileImpersonating.
				throw SOperationAbortedException.FromException(e, Errors.UnspecifiedErrorWhileImpersonating);
			}
		}

		/// <summary>
		/// zip a directory contents and deletes the directory afterwards
		/// </summary>
		/// <param name="zipPath">the zip file path</param>
		/// <param name="exportDirPath">the directory path</param>
		/// <exception cref="SOperationAbortedException">there was a problem with compressing the directory</exception>
		public static void ZipAndDeleteDirectory(string zipPath, string exportDirPath) {
			try {
				CompressionUtils.CreateZip32(zipPath, exportDirPath);
				// Deletion follows a successful zip only; a zip failure leaves the directory in
				// place.
				FileUtils.DeleteDirectory(exportDirPath);
			} catch (Exception e) {
				throw SOperationAbortedException.FromException(e, Errors.UnspecifiedError);
			}
		}

		/// <summary>
		/// deletes a directory if it exists
		/// </summary>
		/// <param name="dirPath">directory path</param>
		/// <param name="impersonator">The ActiveUserImpersonator to use</param>
		/// <returns>true on success</returns>
		public static bool DeleteDirectoryIfExists(string dirPath, WindowsUserImpersonator impersonator) {
			// Null or empty means nothing to delete and counts as success, without impersonating.
			if (dirPath == null || dirPath == string.Empty) {
				return true;
			}
			
			try {
				using (impersonator) {
					impersonator.Impersonate();
					if (Directory.Exists(dirPath)) {
						FileUtils.DeleteDirectory(dirPath);
					}
					// Also true when the directory did not exist.
					return true;
				}
			} catch (Exception) {
				// Any failure, including a failed impersonation, is reported as false rather than
				// thrown.
				return false;
			}
		}

		/// <summary>
		/// deletes a directory if it exists
		/// </summary>
		/// <param name="dirPath">directory path</param>
		/// <returns>true on success</returns>
		public static bool DeleteDirectoryIfExists(string dirPath) {
			// Null or empty counts as success, as in the impersonating overload.
			if (string.IsNullOrEmpty(dirPath)) {
				return true;
			}
			
			try {
				if (Directory.Exists(dirPath)) {
					FileUtils.DeleteDirectory(dirPath);
				}
				return true;
			} catch (Exception) {
				return false;
			}
		}
		#endregion
	}
}
