using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Caltavex.Utils.Config;
using Caltavex.Utils.DB;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.Files
{
    /// <summary>
    /// A file repository whose files sit in a folder and whose ids and tags sit in a metadata
    /// database (tables repositoryfiles and repositorytags). When a repository has a
    /// FileModifiedHandler, content written to one of its files goes to a temporary file first and
    /// the handler turns it into the stored file (e.g. compressing or encrypting it).
    /// </summary>
    public class DBFSFileRepository : IFileRepository
    {
        /// <summary>Settings the repository reads from its configuration whenever it uses them.</summary>
        public enum MutableConfigKeys
        {
            /// <summary>The most files the repository holds; creating one more fails with NoSpaceLeft.</summary>
            NumberOfShadowCopies
        }

        /// <summary>Makes the stored file encodedPath of the content written to fileToEncodePath.</summary>
        public delegate void FileModifiedHandler(IFileRepositoryFile file, string fileToEncodePath, string encodedPath);

        private const string FILES_TABLE = "repositoryfiles";
        private const string TAGS_TABLE = "repositorytags";

        private readonly Tracer tracer_;
        private readonly string folder_;
        private readonly string tempFolder_;
        private readonly IDBManagerFactory dbFactory_;
        private readonly FileModifiedHandler fileModifiedHandler_;
        private readonly IConfiguration mutableConfig_;

        public DBFSFileRepository(Tracer tracer, string folder, string tempFolder, IDBManagerFactory dbFactory,
                                  FileModifiedHandler fileModifiedHandler, IConfiguration mutableConfig)
        {
            tracer_ = tracer;
            folder_ = Path.GetFullPath(folder);
            tempFolder_ = Path.IsPathRooted(tempFolder) ? tempFolder : Path.Combine(Path.GetDirectoryName(folder_), tempFolder);
            dbFactory_ = dbFactory;
            fileModifiedHandler_ = fileModifiedHandler;
            mutableConfig_ = mutableConfig;
            Directory.CreateDirectory(folder_);
            if (fileModifiedHandler_ != null)
            {
                Directory.CreateDirectory(tempFolder_);
            }
        }

        /// <summary>Creates the metadata tables in a new database.</summary>
        public static void CreateSQLiteMetadataDB(IDBManagerFactory dbFactory, Tracer tracer)
        {
            DBManager db = dbFactory.AcquireConnectedDBManager();
            try
            {
                db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + FILES_TABLE + " (id TEXT PRIMARY KEY, name TEXT NOT NULL UNIQUE)");
                db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + TAGS_TABLE + " (id TEXT NOT NULL, tag INTEGER NOT NULL, value TEXT, PRIMARY KEY (id, tag))");
                tracer.Info("Created the file repository metadata");
            }
            finally
            {
                dbFactory.ReleaseDBManager(db);
            }
        }

        public IFileRepositoryFile CreateFile(string fileName)
        {
            return CreateFile(Path.GetFileNameWithoutExtension(fileName ?? string.Empty), string.Empty,
                              Path.GetExtension(fileName ?? string.Empty).TrimStart('.'));
        }

        public IFileRepositoryFile CreateFile(string name, string suffix, string extension)
        {
            CheckQuota_();
            string id = Guid.NewGuid().ToString();
            string baseName = (name ?? string.Empty) + (suffix ?? string.Empty);
            string storedName = (baseName.Length == 0 ? id : baseName + "_" + id) +
                                (string.IsNullOrEmpty(extension) ? string.Empty : "." + extension);
            IQueryBuilder qb = DB.QueryBuilder.Instance;
            Run_(db => db.Insert(qb.InsertFromValues(FILES_TABLE, new[] { qb.ColumnName("id"), qb.ColumnName("name") },
                                                     new[] { qb.Value(id), qb.Value(storedName) })));
            File.Create(Path.Combine(folder_, storedName)).Dispose();
            return new DBFSFile(this, id, storedName);
        }

        public IFileRepositoryFile GetFileById(string id)
        {
            DataTable rows = Select_(PredicateUtils.CreateEqualsPredicate(DB.QueryBuilder.Instance, "id", id));
            if (rows.Rows.Count == 0)
            {
                throw new SOperationAbortedException(Errors.FileNotFound, "No repository file with id {0}", id);
            }
            return Existing_(id, (string)rows.Rows[0]["name"]);
        }

        public IFileRepositoryFile GetFileByPath(string path)
        {
            string name = NameOf_(path);
            DataTable rows = name == null ? null : Select_(PredicateUtils.CreateEqualsPredicate(DB.QueryBuilder.Instance, "name", name));
            if (rows == null || rows.Rows.Count == 0)
            {
                throw new SOperationAbortedException(Errors.FileNotFound, "{0} is not a repository file", path);
            }
            return Existing_((string)rows.Rows[0]["id"], name);
        }

        public bool IsRepositoryFile(string path)
        {
            string name = NameOf_(path);
            return name != null && Select_(PredicateUtils.CreateEqualsPredicate(DB.QueryBuilder.Instance, "name", name)).Rows.Count > 0;
        }

        public ICollection<string> GetFileIds()
        {
            return Ids_(Select_(null));
        }

        public ICollection<string> GetFileIdsByTagValue(uint tag, string value)
        {
            IQueryBuilder qb = DB.QueryBuilder.Instance;
            IPredicate where = PredicateUtils.CombinePredicates(qb, BinOperators.And,
                PredicateUtils.CreateEqualsPredicate(qb, "tag", (long)tag),
                PredicateUtils.CreateEqualsPredicate(qb, "value", value));
            DataTable rows = null;
            Run_(db => rows = db.Select(qb.Select(new[] { qb.ColumnName("id") }, new[] { qb.FromClause(TAGS_TABLE) }, where)));
            return Ids_(rows);
        }

        internal string PathOf(string storedName)
        {
            return Path.Combine(folder_, storedName);
        }

        internal string GetTag(string id, uint tag)
        {
            IQueryBuilder qb = DB.QueryBuilder.Instance;
            object value = null;
            Run_(db => value = db.ExecuteScalar(qb.Select(new[] { qb.ColumnName("value") }, new[] { qb.FromClause(TAGS_TABLE) }, TagKey_(qb, id, tag))));
            return value == null || value == DBNull.Value ? string.Empty : (string)value;
        }

        internal void SetTag(string id, uint tag, string value)
        {
            IQueryBuilder qb = DB.QueryBuilder.Instance;
            Run_(db =>
            {
                db.StartTransaction();
                db.Delete(qb.DeleteWhere(TAGS_TABLE, TagKey_(qb, id, tag)));
                db.Insert(qb.InsertFromValues(TAGS_TABLE, new[] { qb.ColumnName("id"), qb.ColumnName("tag"), qb.ColumnName("value") },
                                              new[] { qb.Value(id), qb.Value((long)tag), qb.Value(value) }));
                db.Commit();
            });
        }

        internal void Delete(string id, string storedName)
        {
            File.Delete(PathOf(storedName));
            IQueryBuilder qb = DB.QueryBuilder.Instance;
            Run_(db =>
            {
                db.StartTransaction();
                db.Delete(qb.DeleteWhere(TAGS_TABLE, PredicateUtils.CreateEqualsPredicate(qb, "id", id)));
                db.Delete(qb.DeleteWhere(FILES_TABLE, PredicateUtils.CreateEqualsPredicate(qb, "id", id)));
                db.Commit();
            });
        }

        /// <summary>Opens the stream that writes a file's content: through a temporary file when the repository encodes its files.</summary>
        internal FileStream OpenWrite(DBFSFile file, FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options)
        {
            if (fileModifiedHandler_ == null)
            {
                return new FileStream(file.Path, mode, access, share, bufferSize, options);
            }
            string tempPath = Path.Combine(tempFolder_, Guid.NewGuid().ToString());
            return new EncodingStream(tempPath, share, bufferSize, options, delegate
            {
                try
                {
                    File.Delete(file.Path);
                    fileModifiedHandler_(file, tempPath, file.Path);
                }
                finally
                {
                    File.Delete(tempPath);
                }
            });
        }

        private IFileRepositoryFile Existing_(string id, string storedName)
        {
            if (!File.Exists(PathOf(storedName)))
            {
                throw new SOperationAbortedException(Errors.ShadowRemovedLocally, "The file {0} of the repository was removed", PathOf(storedName));
            }
            return new DBFSFile(this, id, storedName);
        }

        private string NameOf_(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string full = Path.GetFullPath(path);
            return string.Equals(Path.GetDirectoryName(full), folder_, StringComparison.Ordinal) ? Path.GetFileName(full) : null;
        }

        private void CheckQuota_()
        {
            string key = MutableConfigKeys.NumberOfShadowCopies.ToString();
            if (mutableConfig_ != null && mutableConfig_.HasItem(key))
            {
                long limit = Convert.ToInt64(mutableConfig_[key]);
                if (GetFileIds().Count >= limit)
                {
                    throw new SOperationAbortedException(Errors.NoSpaceLeft, "The repository {0} holds its {1} files", folder_, limit);
                }
            }
        }

        private static IPredicate TagKey_(IQueryBuilder qb, string id, uint tag)
        {
            return PredicateUtils.CombinePredicates(qb, BinOperators.And,
                PredicateUtils.CreateEqualsPredicate(qb, "id", id),
                PredicateUtils.CreateEqualsPredicate(qb, "tag", (long)tag));
        }

        private DataTable Select_(IPredicate where)
        {
            IQueryBuilder qb = DB.QueryBuilder.Instance;
            DataTable rows = null;
            Run_(db => rows = db.Select(where == null
                ? qb.Select(new[] { qb.ColumnName("id"), qb.ColumnName("name") }, new[] { qb.FromClause(FILES_TABLE) })
                : qb.Select(new[] { qb.ColumnName("id"), qb.ColumnName("name") }, new[] { qb.FromClause(FILES_TABLE) }, where)));
            return rows;
        }

        private static ICollection<string> Ids_(DataTable rows)
        {
            List<string> ids = new List<string>();
            foreach (DataRow row in rows.Rows)
            {
                ids.Add((string)row["id"]);
            }
            return ids;
        }

        private void Run_(Action<DBManager> action)
        {
            DBManager db = dbFactory_.AcquireConnectedDBManager();
            try
            {
                action(db);
            }
            finally
            {
                dbFactory_.ReleaseDBManager(db);
            }
        }

        /// <summary>A write stream that hands its content to the repository's handler when it is closed.</summary>
        private sealed class EncodingStream : FileStream
        {
            private Action closed_;

            public EncodingStream(string path, FileShare share, int bufferSize, FileOptions options, Action closed)
                : base(path, FileMode.Create, FileAccess.Write, share, bufferSize, options)
            {
                closed_ = closed;
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                Action closed = closed_;
                closed_ = null;
                if (disposing && closed != null)
                {
                    closed();
                }
            }
        }
    }
}
