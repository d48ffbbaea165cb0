using System;
using System.Collections.Generic;
using System.Diagnostics;
using Caltavex.Utils;
using Caltavex.Utils.Trace;
using System.Xml;
using System.IO;
using Caltavex.Utils.Config;
using System.Text.RegularExpressions;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
    /// <summary>
    /// Common base for the file system tasks; it adds nothing beyond the XML constructor, so these
    /// tasks cannot use the context-only constructor.
    /// </summary>
    public abstract class FSTask : Task
    {
        protected FSTask(XmlElement taskElement, TaskContext context) : base(taskElement, context) { }
    }

    /// <summary>
    /// this task verify folder existance on a given path, defined within SDT XML file
    /// </summary>
    public class DirExists : FSTask
    {
        private const string KEY_DIR_NAME = "DirectoryName";
        private const string KEY_EXISTS = "Exists";
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DirExists"/> class.
        /// </summary>
        /// <param name="taskElement">the XML element of the task</param>
        /// <param name="context">general information about SDT and the current task</param>
        public DirExists(XmlElement taskElement, TaskContext context) : base(taskElement, context) { }
        
        /// <summary>
        /// Executes the current task.
        /// </summary>
        /// <returns>indicates if execution succeeded</returns>
        protected override bool Execute_()
        {
            try
            {              
                tracer_.Info("Checking for existance of directory: {0}", DirectoryName);
                // The result is written back as a parameter, so a later task can use
                // "DirExists.Exists" style values as its Condition.
                Exists = Directory.Exists(DirectoryName);
                // Success here means the check ran, not that the directory exists; the answer is
                // only in the Exists parameter.
                return true;
            }
            catch(Exception ex)
            {
                tracer_.Error(ex);
                // Rethrowing with throw ex resets the stack trace to this line; Execute catches it
                // in any case.
                throw ex;
            }
        }
       
        /// <summary>
        /// directory to check
        /// </summary>
        public string DirectoryName 
        {
            get
            {
                return GetParam(KEY_DIR_NAME);
            }
            set
            {

                SetParam(KEY_DIR_NAME, value);
            }
        }
       
        /// <summary>
        /// Sets a value indicating whether dir exists.
        /// </summary>
        public bool Exists { set { SetParam(KEY_EXISTS, value.ToString()); } }
    }

	/// <summary>
	/// this task create folder on the disk, on a given path, defined within SDT XML file
	/// </summary>
    public class DirCreate : FSTask
	{
		private const string KEY_CREATION_PATH = "CreationPath";
        private const string KEY_CREATE_UNIQUE = "CreateUnique";

        /// <summary>
		/// Initializes a new instance of the <see cref="DirCreate"/> class.
        /// </summary>
        /// <param name="taskElement">the XML element of the task</param>
        /// <param name="context">general information about SDT and the current task</param>
		public DirCreate(XmlElement taskElement, TaskContext context): base(taskElement, context) { }
		
        /// <summary>
		/// Executes the current task.
		/// </summary>
        /// <returns>indicates if execution succeeded</returns>
        protected override bool Execute_()       
		{
			tracer_.Info("Creating Directory '{0}'", CreationPath);
			try
			{
                // With CreateUnique the path is replaced by a free name and stored back, so later
                // reads of CreationPath return the folder actually created.
                if(CreateUnique)
                {
                    CreationPath = TaskContext.GetUniqueFolderName(CreationPath);
                }
                else if(Directory.Exists(CreationPath))
                {
                    tracer_.Error("Directory already exist!");
                    // Without CreateUnique an existing directory is a failure, even though
                    // CreateDirectory would accept it.
                    return false;
                }
                Directory.CreateDirectory(CreationPath);
            }
            catch (Exception ex)
            {
                tracer_.Error(ex);
				throw;

			}
            return true;
        }

        /// <summary>
        /// folder path to be created
        /// </summary>
        public string CreationPath
        {
            get
            {
                return GetParam(KEY_CREATION_PATH);
            }
            set
            {
                SetParam(KEY_CREATION_PATH, value);
            }
        }
        /// <summary>
        /// if the folder is exists should another name be given
        /// </summary>
        public bool CreateUnique
        {
            get
            {
                string paramCreateUnique = GetParam(KEY_CREATE_UNIQUE, true);
                // A missing or empty CreateUnique means false; any other value must parse as a
                // boolean or the getter throws.
                return (!string.IsNullOrEmpty(paramCreateUnique)) && bool.Parse(paramCreateUnique);
            }
        }
    }

	/// <summary>
	/// this task remove specific directory from the file
    /// </summary>
    public class DirDelete : FSTask
	{
		private const string KEY_REMOVAL_PATH = "RemovalPath";
        
		/// <summary>
		/// Initializes a new instance of the <see cref="DirDelete"/> class.
        /// </summary>
        /// <param name="taskElement">the XML element of the task</param>
        /// <param name="context">general information about SDT and the current task</param>
		public DirDelete(XmlElement taskElement, TaskContext context): base(taskElement, context) { }

        /// <summary>
        /// Executes the current task.
        /// </summary>
        /// <returns>indicates if execution succeeded</returns>
		protected override bool Execute_()        
		{
			tracer_.Info("Removing Directory '{0}'", RemovalPath);

			try
			{
                if (!Directory.Exists(RemovalPath))
                {
                    tracer_.Error("The removal directory does not exist!");
                    return false;
                }
                // The delete is recursive, so all files and subfolders go with the directory.
                Directory.Delete(RemovalPath,true);
                return true;
            }
            catch (Exception ex)
			{
                tracer_.Error(ex);
				throw;

			}
		}

        /// <summary>
        /// folder path to remove
        /// </summary>
        public string RemovalPath
        {
            get
            {
                return GetParam(KEY_REMOVAL_PATH);
            }
            set
            {
                SetParam(KEY_REMOVAL_PATH, value);
            }
        }
    }

	/// <summary>
	/// this task move the source folder and all of it's content (until is empty) to the destination, if the destination is exists the source content merge inside the destiantion
	/// </summary>
    public class DirMove : FSTask
        {
        private const string KEY_SOURCE_DIR = "Source";
        private const string KEY_DESTINATION_DIR = "Destination";

        /// <summary>
		/// Initializes a new instance of the <see cref="DirMove"/> class.
        /// </summary>
        /// <param name="taskElement">the XML element of the task</param>
        /// <param name="context">general information about SDT and the current task</param>
		public DirMove(XmlElement taskElement, TaskContext context): base(taskElement, context) { }

        /// <summary>
        /// Executes the current task.
        /// </summary>
        /// <returns>indicates if execution succeeded</returns>
        protected override bool Execute_()
        {
            tracer_.Info("Moving Directory '{0}' To '{1}'", Source, Destination);

            try
            {
                if (!Directory.Exists(Source))
                {
                    tracer_.Error("The Source folder does not exist!");
                    return false;
                }
                if (Directory.Exists(Destination))
                {
                    // An existing destination is only a warning; the copy merges the source into
                    // it.
                    tracer_.Warning("The destination folder already exist!");
                }
                IDictionary<string, Exception> fileNameToExceptionMap;                
                FileUtils.CopyFolder(Source, Destination, true, out fileNameToExceptionMap);
                // The source is deleted only when every file copied; on any copy error the source
                // stays in place and each failure is traced.
                if (fileNameToExceptionMap == null || fileNameToExceptionMap.Count == 0)
                {
                    FileUtils.DeleteDirectory(Source);
                }
                else 
                {
                    foreach (string fileName in fileNameToExceptionMap.Keys)
                    {
                        tracer_.Error(fileNameToExceptionMap[fileName], 
                                      "File {0} is not deleted from {1}.", 
                                      fileName, Source);
                    }
                }
                // The task reports success even when some files failed to copy and the source was
                // kept.
                return true;
            }
            catch (Exception ex)
            {
                tracer_.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// directory to be moved
        /// </summary>
        public string Source
        {
            get
            {
                return GetParam(KEY_SOURCE_DIR);
            }
            set
            {
                SetParam(KEY_SOURCE_DIR, value);
            }
        }
        /// <summary>
        /// directory which will contain the source inside it, if the directory is exists then the content will be merge
        /// </summary>
        public string Destination
        {
            get
            {
                return GetParam(KEY_DESTINATION_DIR);
            }
            set
            {
                SetParam(KEY_DESTINATION_DIR, value);
            }
        }
    }

    /// <summary>
	/// this task copy the source folder and all of it's content to the destination, if the destination is exists the source content merge inside the destiantion
	/// </summary>
    public class DirCopy : FSTask
	{
		private const string KEY_SOURCE_DIR = "Source";
		private const string KEY_DESTINATION_DIR = "Destination";
		private const string KEY_FILTER = "Filter";

        /// <summary>
        /// Initializes a new instance of the <see cref="DirCopy"/> class.
        /// </summary>
        /// <param name="taskElement">the XML element of the task</param>
        /// <param name="context">general information about SDT and the current task</param>
        public DirCopy(XmlElement taskElement, TaskContext context) : base(taskElement, context) { }
        
        /// <summary>
        /// Executes the current task.
        /// </summary>
        /// <returns>indicates if execution succeeded</returns>
        protected override bool Execute_()        
        {
            Boolean IsCompleted = false;
			try
			{
				tracer_.Info("Copying Directory '{0}' To '{1}'", Source, Destination);
				if (!Directory.Exists(Source))
				{
					tracer_.Error("The Source folder {0} does not exist!", Source);
					return false;
				}
				// Without a filter the whole tree is copied; with a filter only the top level of
				// the source is searched.
				if(string.IsNullOrEmpty(Filter))
				{
					FileUtils.CopyFolder(Source, Destination, true);
				}
				else
				{
					tracer_.Info("Using filter:{0}", Filter);
					FileUtils.CopyFolders( Source, Destination, Filter, false, SearchOption.TopDirectoryOnly );
				}
                IsCompleted = true;
			}
			catch (Exception ex)
			{
				tracer_.Error(ex);
				throw ex;
			}
            return IsCompleted;
        }

        /// <summary>
		/// Gets or sets the source.
        /// </summary>
        /// <value>The source.</value>
        public string Source
        {
            get
            {
                return GetParam(KEY_SOURCE_DIR);
            }
            set
            {
                SetParam(KEY_SOURCE_DIR, value);
            }
        }
        /// <summary>
		/// Gets or sets the destination.
        /// </summary>
        /// <value>The destination.</value>
        public string Destination
        {
            get
            {
                return GetParam(KEY_DESTINATION_DIR);
            }
            set
            {
                SetParam(KEY_DESTINATION_DIR, value);
            }
        }
		/// <summary>
		/// Gets or sets the filter.
		/// </summary>
		/// <value>The filter.</value>
		public string Filter
		{
			get
			{
				return GetParam(KEY_FILTER, true);
			}
			set
			{
				SetParam(KEY_FILTER, value);
			}
		}
    }

	/// <summary>
	/// verify file exisatnce on a given path, defined within SDT XML file
	/// </summary>
	public class FileExists : FSTask
	{
		private const string KEY_FILE_NAME = "FileName";
		private const string KEY_EXISTS = "Exists";
		/// <summary>
		/// Initializes a new instance of the <see cref="FileExists"/> class.
		/// </summary>
		/// <param name="taskElement">the XML element of the task</param>
		/// <param name="context">general information about SDT and the current task</param>
		public FileExists(XmlElement taskElement, TaskContext context) : base(taskElement, context) { }

		/// <summary>
		/// Executes the current task.
		/// </summary>
		/// <returns>indicates if execution succeeded</returns>
		protected override bool Execute_()        
		{
			tracer_.Info("Checking for existance of file(s): {0}", Filename);
			// The directory and the name are split so that the name part may hold wildcards, for
			// example "C:\logs\*.txt" checks whether any .txt file is in C:\logs.
			DirectoryInfo dirInfo = new DirectoryInfo(Path.GetDirectoryName(Filename));
			if (!dirInfo.Exists)
			{
				tracer_.Error("The folder for the task '{0}' does not exist!", Name);
				// A missing folder sets Exists to false and also fails the task, unlike a missing
				// file, which succeeds with Exists false.
				Exists=false;
				return false;
			}
			Exists = (dirInfo.GetFiles(Path.GetFileName(Filename)).Length != 0);
			return true;
		}

		/// <summary>
		/// Gets or sets the file name.
		/// </summary>
		/// <value>The filename.</value>
		public string Filename
		{
			get
			{
				return GetParam(KEY_FILE_NAME);
			}
			set
			{
				SetParam(KEY_FILE_NAME, value);
			}
		}
		/// <summary>
		/// Sets a value indicating whether file exists.
		/// </summary>
		public bool Exists { set { SetParam(KEY_EXISTS, value.ToString()); } }
	}

	/// <summary>
	/// this task moves file to specific location
	/// </summary>
	public class FileMove : FSTask
	{
		private const string KEY_FILE_NAME = "FileName";
		private const string KEY_DESTINATION = "Destination";
		private const string KEY_OVERWRITE = "Overwrite";

		/// <summary>
		/// Initializes a new instance of the <see cref="FileMove"/> class.
		/// </summary>
		/// <param name="taskElement">the XML element of the task</param>
		/// <param name="context">general information about SDT and the current task</param>
		public FileMove(XmlElement taskElement, TaskContext context) : base(taskElement, context) { }

		/// <summary>
		/// Executes the current task.
		/// </summary>
		/// <returns>indicates if execution succeeded</returns>
		protected override bool Execute_()        
		{
			tracer_.Info("Moving file '{0}' To '{1}'", Filename, Destination);
			try
			{
				if (!File.Exists(Filename))
				{
					tracer_.Error("The source file does not exist!");
					return false;
				}

                // Destination is a full file path, not a folder; only its parent folder must
                // already exist.
                if (!new FileInfo(Destination).Directory.Exists)
				{
					tracer_.Error("The destination folder does not exist!");
					return false;
				}
				// Copy then delete instead of a move; the source is deleted only after a successful
				// copy, and the failure checks only trace, so the task still returns true.
				if (!FileUtils.CopyFile(Filename, Destination))
				{
					tracer_.Error("Can't copy the file - {0} to {1}",Filename,Destination);
				}
                else if (!FileUtils.Delete(Filename))
				{
					tracer_.Error("Can't delete the file - {0}",Filename);
				}

				}
            catch (Exception ex)
            {
                tracer_.Error(ex);
				throw;
			}
            return true;
        }

		/// <summary>
		/// Gets or sets the filename.
		/// </summary>
		/// <value>The filename.</value>
		public string Filename
		{
			get
			{
				return GetParam(KEY_FILE_NAME);
			}
			set
			{
				SetParam(KEY_FILE_NAME, value);
			}
		}

		/// <summary>
		/// Gets or sets the destination.
		/// </summary>
		/// <value>The destination.</value>
		public string Destination
		{
			get
			{
				return GetParam(KEY_DESTINATION);
			}
			set
			{
				SetParam(KEY_DESTINATION, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [override].
		/// </summary>
		/// <value><c>true</c> if [override]; otherwise, <c>false</c>.</value>
		public bool Overwrite
		{
			get
			{
				string paramOverwrite = GetParam(KEY_OVERWRITE, true);
				return (!string.IsNullOrEmpty(paramOverwrite) && bool.Parse(paramOverwrite));
			}
			set
			{
				SetParam(KEY_OVERWRITE, value.ToString());
			}
		}
	}

	/// <summary>
	/// this task copies file to specific location
	/// </summary>
	public class FileCopy : FSTask
	{
		private const string KEY_FILE_NAME = "FileName";
		private const string KEY_DEST_DIR = "DestDir";
        private const string KEY_OVERWRITE = "Overwrite";

        /// <summary>
		/// Initializes a new instance of the <see cref="FileCopy"/> class.
        /// </summary>
        /// <param name="taskElement">the XML element of the task</param>
        /// <param name="context">general information about SDT and the current task</param>
		public FileCopy(XmlElement taskElement, TaskContext context): base(taskElement, context) { }
		
        /// <summary>
        /// Executes the current task.
        /// </summary>
        /// <returns>indicates if execution succeeded</returns>
		protected override bool Execute_()        
        {
            // Overwrite is parsed here, before the try, so an unparsable value throws from the log
            // line straight to Execute.
            tracer_.Info("Copying file '{0}' to {1}, overwrite={2}.", FileName,DestinationDir,Overwrite);
			try
			{
                FileInfo fileInfo = new FileInfo(FileName);
				if (!fileInfo.Exists)
				{
					tracer_.Error("The source file does not exist!");
					return false;
				}
                
                // The destination keeps the source file name, for example "C:\a\x.log" into
                // "D:\out" becomes "D:\out\x.log".
                string fullDestPathName = Path.Combine(DestinationDir, fileInfo.Name);
                if (File.Exists(fullDestPathName))
                {
                    if (!Overwrite)
                    {
                        tracer_.Error("The file already exist in destination, Overwrite not set!");
                        return false;
                    }
                    else
                    {
                        // With Overwrite the existing file is deleted first, so the copy never
                        // meets an existing target.
                        FileUtils.Delete(fullDestPathName);
                    }
                }

                FileUtils.CopyFile(FileName, fullDestPathName);
            }
            catch (Exception ex)
            {
                tracer_.Error(ex);
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName
        {
            get
            {
                return GetParam(KEY_FILE_NAME);
            }
            set
            {
                SetParam(KEY_FILE_NAME, value);
            }
        }
        /// <summary>
        /// Gets or sets the destination dir.
        /// </summary>
        /// <value>The destination dir.</value>
        public string DestinationDir
        {
            get
            {
                return GetParam(KEY_DEST_DIR);
            }
            set
            {
                SetParam(KEY_DEST_DIR, value);
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [overwrite].
        /// </summary>
        /// <value><c>true</c> if [overwrite]; otherwise, <c>false</c>.</value>
        public bool Overwrite
        {
            get
            {
                string paramOverwrite = GetParam(KEY_OVERWRITE, true);
                return (!string.IsNullOrEmpty(paramOverwrite) && bool.Parse(paramOverwrite));
            }
            set
            {
                SetParam(KEY_OVERWRITE, value.ToString());
            }
        }

	}

    /// <summary>
    /// this task not finish yet
	/// should delete a specific file
    /// </summary>
	public class FileDelete : FSTask
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FileDelete"/> class.
        /// </summary>
        /// <param name="taskElement">the XML element of the task</param>
        /// <param name="context">general information about SDT and the current task</param>
		public FileDelete(XmlElement taskElement, TaskContext context): base(taskElement, context) { }
		
        /// <summary>
        /// Executes the current task.
        /// </summary>
        /// <returns>indicates if execution succeeded</returns>
		protected override bool Execute_()        
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}

	/// <summary>
	/// this task copy list files in some folder or in its underlying folders, or ALL files.
	/// the files filtering should be based on "|" espicied in the XML file configuaration
	/// </summary>
	public class FilesCopy : FSTask
	{
		private const string KEY_SOURCE_DIR = "SourceDir";
        private const string KEY_DESTINATION_DIR = "DestinationDir";
		private const string KEY_PATTERN = "Pattern";
		private const string KEY_OVERWRITE = "Overwrite";
		private const string KEYRECURSIVE = "recursive";
		private const char MULTI_PATTERN_SPLITTER = ',';
        
        /// <summary>
		/// Initializes a new instance of the <see cref="FilesCopy"/> class.
		/// </summary>
		/// <param name="taskElement">the XML element of the task</param>
		/// <param name="context">general information about SDT and the current task</param>
		public FilesCopy(XmlElement taskElement, TaskContext context) : base(taskElement, context) { }

		/// <summary>
		/// Executes the current task.
		/// </summary>
		/// <returns>indicates if execution succeeded</returns>
	    protected override bool Execute_() 		{
			// Both folders are checked before the try, so these failures return false without
			// tracing an exception.
			tracer_.Info("{0} from '{1}' To '{2}' using pattern {3}", GetType().Name, SourceDir, DestinationDir, Pattern);
			if (!Directory.Exists(SourceDir))
			{
				tracer_.Error("The source folder does not exist!");
				return false;
			}
			if (!Directory.Exists(DestinationDir))
			{
				tracer_.Error("The destination folder does not exist!");
				return false;
			}
			try
			{
				if (Recursive)
				{
					// Recursive copying flattens the tree into one folder, so same-named files
					// from different subfolders land on one target; the whole Pattern goes to
					// GetFiles as a single pattern and Overwrite is not used.
					foreach (string fullFileName in Directory.GetFiles(SourceDir, Pattern, SearchOption.AllDirectories))
					{
						FileUtils.CopyFile(fullFileName, Path.Combine(DestinationDir, Path.GetFileName(fullFileName)));
					}
				}
				else
				{
					// Only the non-recursive path splits Pattern by commas, for example
					// "*.log,*.txt" becomes two separate copies.
					string[] patterns = Pattern.Split(MULTI_PATTERN_SPLITTER);
					foreach(string pat in patterns)
					{
						FileUtils.CopyFiles(SourceDir, DestinationDir, pat, Overwrite);
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				tracer_.Error(ex);
				throw;
			}
		}
		/// <summary>
		/// Gets or sets the source dir.
		/// </summary>
		/// <value>The source dir.</value>
		public string SourceDir
		{
			get 
			{ 
				return GetParam(KEY_SOURCE_DIR); 
			}
			set 
			{ 
				SetParam(KEY_SOURCE_DIR, value); 
			}
		}

		/// <summary>
		/// Gets or sets the destination dir.
		/// </summary>
		/// <value>The destination dir.</value>
		public string DestinationDir
		{
			get
			{
				return GetParam(KEY_DESTINATION_DIR); 
			}
			set 
			{ 
				SetParam(KEY_DESTINATION_DIR, value); 
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [overwrite].
		/// </summary>
		/// <value><c>true</c> if [overwrite]; otherwise, <c>false</c>.</value>
		public bool Overwrite
        {
            get
            {
				string paramOverwrite = GetParam(KEY_OVERWRITE, true);
				return ( (!string.IsNullOrEmpty(paramOverwrite)) && bool.Parse(paramOverwrite) );
			}
			set
			{ 
				SetParam(KEY_OVERWRITE, value.ToString()); 
			}
		}

		/// <summary>
		/// Gets or sets the pattern for file selection.
		/// </summary>
		/// <value>The pattern.</value>
        public string Pattern
		{
			get 
			{ 
				return GetParam(KEY_PATTERN); 
			}
			set 
			{ 
				SetParam(KEY_PATTERN, value); 
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether going to do recursive copy.
		/// </summary>
		/// <value><c>true</c> if this instance is recursive; otherwise, <c>false</c>.</value>
		public bool Recursive
        {
            get
            {
				string paramRecursive = GetParam(KEYRECURSIVE, true);
				return (!string.IsNullOrEmpty(paramRecursive) && bool.Parse(paramRecursive));
			}
			set
			{ 
				SetParam(KEYRECURSIVE, value.ToString()); 
			}
		}
	}

    /// <summary>
    /// this task moves list files in some folder or in its underlying folders, or ALL files.
	/// the files filtering should be based on "|" espicied in the XML file configuaration
    /// </summary>
    public class FilesMove : FilesCopy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilesMove"/> class.
        /// </summary>
        /// <param name="taskElement">the XML element of the task</param>
        /// <param name="context">general information about SDT and the current task</param>
        public FilesMove(XmlElement taskElement, TaskContext context): base(taskElement, context) { }
        
        /// <summary>
        /// Executes the current task.
        /// </summary>
        /// <returns>indicates if execution succeeded</returns>
        protected override bool Execute_()
        {
			try
			{
				 // Files are deleted only after the copy reported success, and the delete uses the
				 // full Pattern string as given.
				 if (base.Execute_())
				 {
					 FileUtils.DeleteFileByPattern(SourceDir, Pattern);
					 return true;
				 }
				 else
				 {
					 return false;
				 }
        }
			catch (Exception ex)
			{
				tracer_.Error(ex);
				throw;
			}
        }
    }
			
	/// <summary>
	/// The task will recieve filename, and will replace the pattern string recieved in this format \\string1/string2/ with String2
	/// the file will be create after this operation is compeleted with this small changes in this file
	/// </summary>
	public class FileRegExSearchReplace : FSTask
	{
		private const string KEY_TEMP_DIR = "TempDir";
		private const string KEY_SEARCH_PATTERN = "SearchPattern";
		private const string KEY_REPLACE_PATTERN = "ReplacePattern";
		private const string KEY_FILE_NAME = "FileName";

        /// <summary>
		/// Initializes a new instance of the <see cref="FileRegExSearchReplace"/> class.
        /// </summary>
        /// <param name="taskElement">the XML element of the task</param>
        /// <param name="context">general information about SDT and the current task</param>
		public FileRegExSearchReplace(XmlElement taskElement, TaskContext context): base(taskElement, context) { }

        /// <summary>
        /// Gets or sets the temp dir.
        /// </summary>
        /// <value>The temp dir.</value>
        public string TempDir
		{
			get
			{
				return GetParam(KEY_TEMP_DIR);
			}
			set
			{
				SetParam(KEY_TEMP_DIR, value);
			}
		}
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName
        {
            get
            {
                return GetParam(KEY_FILE_NAME);
            }
            set
            {
                SetParam(KEY_FILE_NAME, value);
            }
        }
        /// <summary>
        /// Gets or sets the search pattern.
        /// </summary>
        /// <value>The search pattern.</value>
        public string SearchPattern
        {
            get
            {
                return GetParam(KEY_SEARCH_PATTERN);
            }
            set
            {
                SetParam(KEY_SEARCH_PATTERN, value);
            }
        }
        /// <summary>
        /// Gets or sets the replace pattern.
        /// </summary>
        /// <value>The replace pattern.</value>
        public string ReplacePattern
        {
            get
            {
                return GetParam(KEY_REPLACE_PATTERN);
            }
            set
            {
                SetParam(KEY_REPLACE_PATTERN, value);
            }
        }
		
		/// <summary>
		/// Executes the current task.
		/// </summary>
		/// <returns>indicates if execution succeeded</returns>
		protected override bool Execute_()        
        {
					try
				{
                    // TempDir is created if absent and always deleted in finally, so it must not
                    // point at a folder whose content is needed.
                    Directory.CreateDirectory(TempDir);
					string tempFileName = Path.Combine(TempDir, Path.GetFileName(FileName));
					
					//// read stream to go through the file and change specific string 
					using(StreamReader streamReader = new StreamReader(FileName))
					{

						// write stream to create the file with the edits in it 
						using( StreamWriter streamWriter = new StreamWriter(tempFileName))
						{
							// Peek returns -1 at end of file and also 0 for a NUL character; the
							// loop stops on either.
							while(streamReader.Peek() > 0)
							{							
							  // The replacement runs per line, so patterns cannot span line
							  // breaks; WriteLine rewrites every line ending in the platform's
							  // newline form.
							  streamWriter.WriteLine(Regex.Replace(streamReader.ReadLine(),SearchPattern,ReplacePattern)); 
							}
						}
					}
					// The rewritten file replaces the original only after both streams are closed
					// by the using blocks.
					FileUtils.MoveFile(tempFileName,FileName,true);
                return true;
            }
			catch (Exception ex)
			{
					tracer_.Error(ex);
					// Errors here are traced and returned as false, not thrown, so Execute reports
					// failure without the exception passing through.
					return false;
					}
			finally
			{
				try
				{
					FileUtils.DeleteDirectory(TempDir);
				}
				catch(Exception ex)
				{
					tracer_.Error(ex, "Failed to delete temp directory \"{0}\"", TempDir);
				}
			}
		}
	}
	/// <summary>
	/// passed on an xml file, search for special value of attributename or itemname, and checks the value or exitence of it <br/>
	/// in the example the attributename was '<add key' itemname was 'contentEncoding', if the retrived value is 'none' <br/>
	/// than Execute_'s will result in true, while if the it's 'blabla' the value of the exists attribute is set to false <br/>
    /// </summary>
    public class FileXMLSerachConfigurationValue : FSTask
	{
		private const string KEY_EXISTS = "Exists";
		private const string KEY_SEARCH_VALUE = "SearchValue";
		private const string KEY_FILE_NAME = "FileName";
		private const string ATTRIBUTE_NAME = "AttributeName";
		private const string ITEM_NAME = "ItemName";

        /// <summary>
		/// Initializes a new instance of the <see cref="FileXMLSerachConfigurationValue"/> class.
        /// </summary>
        /// <param name="taskElement">the XML element of the task</param>
        /// <param name="context">general information about SDT and the current task</param>
		public FileXMLSerachConfigurationValue(XmlElement taskElement, TaskContext context): base(taskElement, context) { }
		/// <summary>
		/// Gets or sets the search value.
		/// </summary>
		/// <value>The search value.</value>
        public string SearchValue
        {
            get 
            {
              return GetParam(KEY_SEARCH_VALUE);
            }
            set
            {
              SetParam(KEY_SEARCH_VALUE, value); 
            }
        }
		/// <summary>
		/// Gets or sets the name of the attribute.
		/// </summary>
		/// <value>The name of the attribute.</value>
		public string AttributeName
        {
            get
            {
                return GetParam(ATTRIBUTE_NAME);
            }
            set
            {
                SetParam(ATTRIBUTE_NAME, value);
            }
        }
        /// <summary>
		/// Gets or sets the name of the item.
        /// </summary>
        /// <value>The name of the item.</value>
		public string ItemName
        {
            get
            {
                return GetParam(ITEM_NAME);
            }
            set
            {
                SetParam(ITEM_NAME, value);
            }
        }
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName
        {
            get
            {
                return GetParam(KEY_FILE_NAME);
            }
            set
            {
                SetParam(KEY_FILE_NAME, value);
            }
        }
		/// <summary>
		/// Sets a value indicating whether XML exists.
		/// </summary>
		public bool Exists { set { SetParam(KEY_EXISTS, value.ToString()); } }
		        /// <summary>
        /// Executes the current task.
        /// </summary>
        /// <returns>indicates if execution succeeded</returns>
		protected override bool Execute_()        
        {
            try
            {
                ////reading the file
                IConfiguration config = new Caltavex.Utils.Config.ReadOnlyXmlFileBasedConfiguration(FileName, AttributeName);
                // The match is an exact ordinal string comparison against SearchValue; a missing
                // item fails the task through the catch rather than setting Exists false.
                Exists = config[ItemName].ToString() == SearchValue;
                return true;
            }
            catch (Exception e)
            {
                tracer_.Error(e, "FileXMLSerachValue task error");
                return false;
            }
        }
	}
	/// <summary>
	/// this task search for a file content, and will verify if the string comperison worked, the file filter and the recursive options are based on | and * seperator.
    /// </summary>
	public class FilesCopyByContent : FSTask
	{
		private const string KEY_SOURCE_DIR = "SourceDir";
		private const string KEY_DESTINATION_DIR = "DestinationDir";
		private const string KEY_FILES_FILTER = "FilesFilter";
		private const string KEY_FILE_CONTENT_FILTER = "FileContentFilter";
        private const string KEY_RECURSE = "Recurse";
        private string filesFilterOptimized_;
		private Regex contentFilterOptimized_;
		private int copyCount_;

        /// <summary>
        /// Initializes a new instance of the <see cref="FilesCopyByContent"/> class.
        /// </summary>
        /// <param name="taskElement">the XML element of the task</param>
        /// <param name="context">general information about SDT and the current task</param>
        public FilesCopyByContent(XmlElement taskElement, TaskContext context) : base(taskElement, context) { }
        
        /// <summary>
        /// Executes the current task.
        /// </summary>
        /// <returns>indicates if execution succeeded</returns>
        protected override bool Execute_()
        {
			tracer_.Info("{0} from: {1} to: {2} files: {3} content: {4}", GetType().Name, SourceDir, DestinationDir, FilesFilter, FileContentFilter);
			if (!Directory.Exists(SourceDir))
			{
				tracer_.Error("The source folder does not exist!");
				return false;
			}
			if (!Directory.Exists(DestinationDir))
			{
				tracer_.Error("The destination folder does not exist!");
				return false;
			}
			try
			{
                // Filters are read once before enumeration because each property read parses the
                // parameters again and builds a new Regex.
                filesFilterOptimized_ = FilesFilter;
                contentFilterOptimized_ = FileContentFilter;

				// The counter is reset on every run, since the instance can execute more than
				// once.
				copyCount_ = 0;

				FileUtils.EnumerateFiles(SourceDir, MatchAndCopy_, filesFilterOptimized_, Recurse);

                tracer_.Info("Copied {0} files", copyCount_);
                return true;
			}
            catch (Exception ex)
            {
                tracer_.Error(ex);
				throw;
            }
		}

        private void MatchAndCopy_( FileInfo fsInfo )
		{
			try
			{
				if( FileContentMatch_( fsInfo, contentFilterOptimized_))
				{
                    if (FileUtils.CopyFile(fsInfo.FullName,Path.Combine(DestinationDir,fsInfo.Name)))
                    {
                        copyCount_++;
                    }
                }
			}
			catch(Exception ex)
			{
                // A failing read or copy is traced and skipped so one bad file does not stop
                // enumeration of the rest.
                tracer_.Error(ex);
			}
		}

        private static bool FileContentMatch_(FileInfo fileInfo, Regex contentFilter)
		{
            // No content filter, or an empty pattern, matches every file, so only the file name
            // filter applies.
            if (contentFilter==null || string.IsNullOrEmpty(contentFilter.ToString()))
			{
				return true;
			}

            using ( FileStream file = new FileStream( fileInfo.FullName, FileMode.Open, FileAccess.Read ) )
			{
                // The reader detects the encoding from a byte order mark, otherwise it reads as
                // UTF-8.
                using ( TextReader reader = new StreamReader( file, true ) )
				{
				   while(reader.Peek() != -1)
				   {
					   string lineContent = reader.ReadLine();
					   // The first matching line is enough; the rest of the file is not read.
					   if(contentFilter.IsMatch(lineContent))
					   {
						   return true;
					   }
				   }
			}
		}
			return false;
		}

        /// <summary>
        /// Gets the source dir.
        /// </summary>
        /// <value>The source dir.</value>
        public string SourceDir
		{
			get
			{
				return GetParam(KEY_SOURCE_DIR);
			}
			set
			{
				SetParam(KEY_SOURCE_DIR, value);
			}
		}
        /// <summary>
        /// Gets the --destination dir.
        /// </summary>
        /// <value>the destination dir.</value>
        public string DestinationDir
		{
			get
			{
				return GetParam(KEY_DESTINATION_DIR);
			}
			set
			{
				SetParam(KEY_DESTINATION_DIR, value);
			}
		}
        /// <summary>
        /// Gets the files filter.
        /// </summary>
        /// <value>The files filter.</value>
        public string FilesFilter
		{
			get
			{
				return GetParam(KEY_FILES_FILTER, true);
			}
			set
			{
                SetParam(KEY_FILES_FILTER, value);
            }
        }
        /// <summary>
        /// Gets the file content filter.
        /// </summary>
        /// <value>The file content filter.</value>
        public Regex FileContentFilter
		{
			get
            {
				// A missing FileContentFilter gives null, which FileContentMatch_ treats as
				// matching every file.
				if (!IsParamExists(KEY_FILE_CONTENT_FILTER))
				{
					return null;
				}
				return new Regex(GetParam(KEY_FILE_CONTENT_FILTER));
			}
			set
			{
				SetParam(KEY_FILE_CONTENT_FILTER, value.ToString());
			}
		}
        /// <summary>
        /// Gets the recurse.
        /// </summary>
        /// <value>The recurse.</value>
        public bool Recurse
		{
			get
            {
                string recurseStr = GetParam(KEY_RECURSE, true);
                // Unlike the other flags here, Recurse defaults to true when missing or empty.
                return (string.IsNullOrEmpty(recurseStr) || bool.Parse(recurseStr));
			}
			set
			{
				SetParam(KEY_RECURSE, value.ToString());
			}
		}
    }
    /// <summary>
    /// This task is meant to find the file version of a file or a wildcard of files
    /// </summary>
    public class GetFileVersion : FSTask
    {
        #region consts & privates
        private static readonly char[] MULTI_PATTERN_SPLITTER = new char[] { ',', '|' };

        private const string KEY_SOURCE_DIR = "SourceDir";
        private const string KEY_PATTERN = "Pattern";
        private const string KEY_OUTPUT_FILE = "OutputFile";
        private const string KEY_RECURSIVE = "Recursive";
        #endregion consts & privates

        /// <summary>
        /// Initializes a new instance of the <see cref="GetFileVersion"/> class.
        /// </summary>
        /// <param name="taskElement">the XML element of the task</param>
        /// <param name="context">general information about SDT and the current task</param>
        public GetFileVersion( XmlElement taskElement, TaskContext context ) : base( taskElement, context ) { }
        
        #region Properties

        /// <summary>
        /// Gets the source dir.
        /// </summary>
        /// <value>The source dir.</value>
        public string SourceDir
        {
            get
            {
                return GetParam(KEY_SOURCE_DIR);
            }
            set
            {
                SetParam(KEY_SOURCE_DIR, value);
            }
        }

        /// <summary>
        /// Gets the pattern.
        /// </summary>
        /// <value>The pattern.</value>
        public string Pattern
        {
            get
            {
                return GetParam(KEY_PATTERN);
            }
            set
            {
                SetParam(KEY_PATTERN, value);
            }
        }

        /// <summary>
        /// Gets the output file.
        /// </summary>
        /// <value>The output file.</value>
        public string OutputFile
        {
            get
            {
                return GetParam( KEY_OUTPUT_FILE );
            }
            set
            {
                SetParam(KEY_OUTPUT_FILE, value);
            }
        }

        /// <summary>
        /// Gets the recursive.
        /// </summary>
        /// <value>The recursive.</value>
        public bool Recursive
        {
            get
            {
                string paramRecursive = GetParam(KEY_RECURSIVE, true);
                return ( !string.IsNullOrEmpty( paramRecursive ) && bool.Parse( paramRecursive ) );
            }
            set
            {
                SetParam(KEY_RECURSIVE, value.ToString());
            }
        }
        #endregion Properties

        #region ITask methods

        /// <summary>
        /// Executes the current task.
        /// </summary>
        /// <returns>indicates if execution succeeded</returns>
        protected override bool Execute_()
        {
            if( !Directory.Exists(SourceDir) )
            {
                tracer_.Error("The source folder does not exist!");
                return false;
            }

            try
            {
                // Both commas and bars separate patterns, and empty pieces are dropped, for
                // example "*.dll||*.exe" gives two patterns.
                string[] patterns = Pattern.Split( MULTI_PATTERN_SPLITTER, StringSplitOptions.RemoveEmptyEntries );

                foreach( string pattern in patterns )
                {
                    // A file matching two patterns is listed once per pattern.
                    string[] files = Directory.GetFiles( SourceDir, pattern, Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly );

                    foreach( string file in files )
                    {
                        try
                        {
                            FileVersionInfo fileVerInfo = FileVersionInfo.GetVersionInfo( file );
                            string outputMessage = string.Format( "File: {0} \tFile Version: {1} \tProduct Version: {2} \tPath: {3}\n", FileUtils.GetFileName( file ), fileVerInfo.FileVersion, fileVerInfo.ProductVersion, file );
                            // Each line is appended, so repeated runs add to the output file
                            // instead of replacing it.
                            File.AppendAllText( OutputFile, outputMessage );
                        }
                        catch( Exception ex )
                        {
                            // A file whose version cannot be read is only warned about and
                            // skipped; the task still succeeds.
                            tracer_.Warning( ex, "couldn't retrieve file information for {0}", file );
                        }
                    }
                }

                return true;
            }
            catch( Exception ex )
            {
                tracer_.Error( ex );
                return false;
            }
        }

        #endregion ITask methods        
    }
}
