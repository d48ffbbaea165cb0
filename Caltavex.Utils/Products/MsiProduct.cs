using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    /// <summary>
    /// A product that the Windows Installer installed. Its cached package (CachedMSI) is opened on
    /// demand to read the package's File table and to find where its files were installed.
    /// </summary>
    public class MsiProduct : Product, IDisposable
    {
        private const uint ERROR_SUCCESS = 0;
        private const uint ERROR_MORE_DATA = 234;
        private const int INSTALLSTATE_LOCAL = 3;

        private readonly Tracer tracer_;
        private string cachedMsi_;
        private string helpLink_;
        private string urlInfoAbout_;
        private IntPtr database_ = IntPtr.Zero;
        private Dictionary<string, FileRecord> fileTable_;

        public MsiProduct()
        {
            tracer_ = TracerFactory.GetTracer(typeof(MsiProduct));
        }

        /// <summary>The product of the cached package msiPath; openDatabase opens the package at once.</summary>
        public MsiProduct(string msiPath, string productCode, Tracer tracer, bool openDatabase)
        {
            tracer_ = tracer;
            cachedMsi_ = msiPath;
            ProductCode = productCode;
            if (openDatabase)
            {
                Database_();
            }
        }

        public string ProductVersion { get; set; }
        public string ProductCode { get; set; }

        /// <summary>The package the Windows Installer keeps for the product.</summary>
        public string CachedMSI
        {
            get { return cachedMsi_ ?? (cachedMsi_ = ProductInfo_("LocalPackage")); }
            set { cachedMsi_ = value; }
        }

        public string HelpLink
        {
            get { return helpLink_ ?? (helpLink_ = ProductInfo_("HelpLink")); }
            set { helpLink_ = value; }
        }

        public string URLInfoAbout
        {
            get { return urlInfoAbout_ ?? (urlInfoAbout_ = ProductInfo_("URLInfoAbout")); }
            set { urlInfoAbout_ = value; }
        }

        /// <summary>The package's File table by file key.</summary>
        public IDictionary<string, FileRecord> FileTable
        {
            get
            {
                if (fileTable_ == null)
                {
                    Dictionary<string, FileRecord> table = new Dictionary<string, FileRecord>();
                    foreach (string[] row in Query_("SELECT `File`, `Component_`, `FileName`, `Version` FROM `File`", 4))
                    {
                        table[row[0]] = new FileRecord(row[0], row[1], row[2], row[3]);
                    }
                    fileTable_ = table;
                }
                return fileTable_;
            }
        }

        /// <summary>Where the file was installed: the folder of its component's key path; empty when it is not installed here.</summary>
        public string FindFilePath(FileRecord file, string fileName)
        {
            foreach (string[] row in Query_("SELECT `Component`, `ComponentId` FROM `Component`", 2))
            {
                if (row[0] != file.Component || string.IsNullOrEmpty(row[1]))
                {
                    continue;
                }
                uint length = 1024;
                StringBuilder path = new StringBuilder((int)length);
                if (MsiGetComponentPath(ProductCode, row[1], path, ref length) != INSTALLSTATE_LOCAL || path.Length == 0)
                {
                    return string.Empty;
                }
                string keyPath = path.ToString();
                string folder = keyPath.EndsWith("\\", StringComparison.Ordinal) ? keyPath : Path.GetDirectoryName(keyPath);
                return Path.Combine(folder, fileName);
            }
            return string.Empty;
        }

        public void Dispose()
        {
            if (database_ != IntPtr.Zero)
            {
                MsiCloseHandle(database_);
                database_ = IntPtr.Zero;
            }
        }

        private IntPtr Database_()
        {
            if (database_ == IntPtr.Zero)
            {
                uint result = MsiOpenDatabase(CachedMSI, IntPtr.Zero, out database_);
                if (result != ERROR_SUCCESS)
                {
                    database_ = IntPtr.Zero;
                    throw new IOException(string.Format("Opening the installer package {0} failed, error {1}", CachedMSI, result));
                }
            }
            return database_;
        }

        private IEnumerable<string[]> Query_(string sql, int columns)
        {
            IntPtr view;
            uint result = MsiDatabaseOpenView(Database_(), sql, out view);
            if (result != ERROR_SUCCESS)
            {
                throw new IOException(string.Format("Querying the installer package {0} failed, error {1}", CachedMSI, result));
            }
            try
            {
                MsiViewExecute(view, IntPtr.Zero);
                IntPtr record;
                while (MsiViewFetch(view, out record) == ERROR_SUCCESS)
                {
                    string[] row = new string[columns];
                    try
                    {
                        for (int i = 0; i < columns; i++)
                        {
                            row[i] = RecordString_(record, (uint)i + 1);
                        }
                    }
                    finally
                    {
                        MsiCloseHandle(record);
                    }
                    yield return row;
                }
            }
            finally
            {
                MsiCloseHandle(view);
            }
        }

        private static string RecordString_(IntPtr record, uint field)
        {
            uint length = 256;
            StringBuilder value = new StringBuilder((int)length);
            uint result = MsiRecordGetString(record, field, value, ref length);
            if (result == ERROR_MORE_DATA)
            {
                value = new StringBuilder((int)++length);
                result = MsiRecordGetString(record, field, value, ref length);
            }
            return result == ERROR_SUCCESS ? value.ToString() : string.Empty;
        }

        private string ProductInfo_(string property)
        {
            if (string.IsNullOrEmpty(ProductCode))
            {
                return string.Empty;
            }
            uint length = 512;
            StringBuilder value = new StringBuilder((int)length);
            uint result = MsiGetProductInfo(ProductCode, property, value, ref length);
            if (result == ERROR_MORE_DATA)
            {
                value = new StringBuilder((int)++length);
                result = MsiGetProductInfo(ProductCode, property, value, ref length);
            }
            if (result != ERROR_SUCCESS)
            {
                tracer_.Debug("No {0} for product {1} (error {2})", property, ProductCode, result);
                return string.Empty;
            }
            return value.ToString();
        }

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiOpenDatabaseW")]
        private static extern uint MsiOpenDatabase(string databasePath, IntPtr persist, out IntPtr database);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiDatabaseOpenViewW")]
        private static extern uint MsiDatabaseOpenView(IntPtr database, string query, out IntPtr view);

        [DllImport("msi.dll")]
        private static extern uint MsiViewExecute(IntPtr view, IntPtr record);

        [DllImport("msi.dll")]
        private static extern uint MsiViewFetch(IntPtr view, out IntPtr record);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiRecordGetStringW")]
        private static extern uint MsiRecordGetString(IntPtr record, uint field, StringBuilder value, ref uint valueLength);

        [DllImport("msi.dll")]
        private static extern uint MsiCloseHandle(IntPtr handle);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiGetComponentPathW")]
        private static extern int MsiGetComponentPath(string productCode, string componentId, StringBuilder path, ref uint pathLength);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiGetProductInfoW")]
        private static extern uint MsiGetProductInfo(string productCode, string property, StringBuilder value, ref uint valueLength);
    }
}
