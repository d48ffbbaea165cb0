using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Caltavex.Utils.DB;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    /// <summary>
    /// Keeps the application launch white lists in the agent's auto-whitelist database. A launch of an
    /// application (appId) by a user is recorded from StartRecording to EndRecording, with every file it
    /// accessed meanwhile. Once runNumber launches were recorded, the white list is generated from the
    /// files that every one of them accessed, stored, and the recorded launches are dropped. A launch
    /// that is started again under the same run id starts over.
    /// </summary>
    public class DBAppWhiteListDataSource : IAppWhiteListProvider
    {
        private const string RunsTable = "AppWhitelistRuns";
        private const string FilesTable = "AppWhitelistRunFiles";
        private const string WhitelistsTable = "AppWhitelists";

        private static readonly string[] SCHEMA =
        {
            "CREATE TABLE IF NOT EXISTS " + RunsTable + " (AppId TEXT NOT NULL, UserSid TEXT NOT NULL, RunId TEXT NOT NULL, Completed INTEGER NOT NULL)",
            "CREATE TABLE IF NOT EXISTS " + FilesTable + " (AppId TEXT NOT NULL, UserSid TEXT NOT NULL, RunId TEXT NOT NULL, FilePath TEXT NOT NULL)",
            "CREATE TABLE IF NOT EXISTS " + WhitelistsTable + " (AppId TEXT NOT NULL, UserSid TEXT NOT NULL, Whitelist TEXT NOT NULL)"
        };

        private readonly Tracer tracer_;
        private readonly Func<IEnumerable<string>, string> whiteListGenerator_;
        private readonly int runNumber_;
        private readonly IDBManagerFactory dbFactory_;
        private readonly object lock_ = new object();

        public DBAppWhiteListDataSource(Tracer tracer, Func<IEnumerable<string>, string> whiteListGenerator, int runNumber)
        {
            if (whiteListGenerator == null)
            {
                throw new ArgumentNullException("whiteListGenerator");
            }
            tracer_ = tracer ?? TracerFactory.GetTracer(typeof(DBAppWhiteListDataSource));
            whiteListGenerator_ = whiteListGenerator;
            runNumber_ = Math.Max(1, runNumber);
            dbFactory_ = DIUtils.GetComponent<IConnectionPoolFactory>().GetDBManagerFactory(AgentDataSources.AutoWhitelists);
            dbFactory_.ExecuteDBMethod((db, qb) =>
            {
                foreach (string statement in SCHEMA)
                {
                    db.ExecuteNonQuery(statement);
                }
            });
        }

        public string GetWhiteList(string appId, string userSID)
        {
            lock (lock_)
            {
                return dbFactory_.ExecuteDBMethod((db, qb) =>
                {
                    DataTable rows = db.Select(qb.Select(new IExpression[] { qb.ColumnName("Whitelist") },
                        new IFromClause[] { qb.FromClause(WhitelistsTable) }, AppAndUser_(qb, appId, userSID)));
                    return rows.Rows.Count > 0 ? Convert.ToString(rows.Rows[0]["Whitelist"]) : null;
                });
            }
        }

        public void StartRecording(string appId, string runId, string userSID)
        {
            lock (lock_)
            {
                dbFactory_.ExecuteDBMethod((db, qb) =>
                {
                    db.StartTransaction();
                    try
                    {
                        DeleteRun_(db, qb, appId, runId, userSID);
                        db.Insert(qb.InsertFromValues(RunsTable, Columns_(qb, "AppId", "UserSid", "RunId", "Completed"),
                            new IValue[] { qb.Value(appId), qb.Value(userSID ?? string.Empty), qb.Value(runId), qb.Value(0) }));
                        db.Commit();
                    }
                    catch
                    {
                        db.Rollback();
                        throw;
                    }
                });
            }
            tracer_.Info("Recording launch {0} of application {1}", runId, appId);
        }

        public void RecordFile(string appId, string userSID, string filePath)
        {
            lock (lock_)
            {
                dbFactory_.ExecuteDBMethod((db, qb) =>
                {
                    foreach (string runId in GetRuns_(db, qb, appId, userSID, false))
                    {
                        IPredicate sameFile = PredicateUtils.CombinePredicates(qb, BinOperators.And,
                            RunPredicate_(qb, appId, runId, userSID), PredicateUtils.CreateEqualsPredicate(qb, "FilePath", filePath));
                        DataTable existing = db.Select(qb.Select(new IExpression[] { qb.ColumnName("FilePath") },
                            new IFromClause[] { qb.FromClause(FilesTable) }, sameFile));
                        if (existing.Rows.Count == 0)
                        {
                            db.Insert(qb.InsertFromValues(FilesTable, Columns_(qb, "AppId", "UserSid", "RunId", "FilePath"),
                                new IValue[] { qb.Value(appId), qb.Value(userSID ?? string.Empty), qb.Value(runId), qb.Value(filePath) }));
                        }
                    }
                });
            }
        }

        public void EndRecording(string appId, string runId, string userSID)
        {
            lock (lock_)
            {
                dbFactory_.ExecuteDBMethod((db, qb) =>
                {
                    db.Update(qb.UpdateFromValues(RunsTable, new IColumnAssignment[] { qb.ColumnAssignment("Completed", qb.Value(1)) },
                        RunPredicate_(qb, appId, runId, userSID)));

                    List<string> completed = GetRuns_(db, qb, appId, userSID, true);
                    if (completed.Count < runNumber_)
                    {
                        return;
                    }

                    HashSet<string> common = null;
                    foreach (string completedRun in completed)
                    {
                        HashSet<string> files = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        DataTable rows = db.Select(qb.Select(new IExpression[] { qb.ColumnName("FilePath") },
                            new IFromClause[] { qb.FromClause(FilesTable) }, RunPredicate_(qb, appId, completedRun, userSID)));
                        foreach (DataRow row in rows.Rows)
                        {
                            files.Add(Convert.ToString(row["FilePath"]));
                        }
                        if (common == null)
                        {
                            common = files;
                        }
                        else
                        {
                            common.IntersectWith(files);
                        }
                    }

                    string whitelist = whiteListGenerator_(common);
                    db.StartTransaction();
                    try
                    {
                        db.Delete(qb.DeleteWhere(WhitelistsTable, AppAndUser_(qb, appId, userSID)));
                        db.Insert(qb.InsertFromValues(WhitelistsTable, Columns_(qb, "AppId", "UserSid", "Whitelist"),
                            new IValue[] { qb.Value(appId), qb.Value(userSID ?? string.Empty), qb.Value(whitelist) }));
                        db.Delete(qb.DeleteWhere(FilesTable, AppAndUser_(qb, appId, userSID)));
                        db.Delete(qb.DeleteWhere(RunsTable, AppAndUser_(qb, appId, userSID)));
                        db.Commit();
                    }
                    catch
                    {
                        db.Rollback();
                        throw;
                    }
                    tracer_.Info("White list of application {0} generated from {1} launches with {2} files", appId, completed.Count, common.Count);
                });
            }
        }

        public void DeleteAllRecords()
        {
            lock (lock_)
            {
                dbFactory_.ExecuteDBMethod((db, qb) =>
                {
                    db.Delete(qb.DeleteWhere(FilesTable, null));
                    db.Delete(qb.DeleteWhere(RunsTable, null));
                    db.Delete(qb.DeleteWhere(WhitelistsTable, null));
                });
            }
        }

        public void DeleteApplicationRecords(string appId)
        {
            lock (lock_)
            {
                dbFactory_.ExecuteDBMethod((db, qb) =>
                {
                    IPredicate app = PredicateUtils.CreateEqualsPredicate(qb, "AppId", appId);
                    db.Delete(qb.DeleteWhere(FilesTable, app));
                    db.Delete(qb.DeleteWhere(RunsTable, app));
                    db.Delete(qb.DeleteWhere(WhitelistsTable, app));
                });
            }
        }

        public string DumpRecords()
        {
            lock (lock_)
            {
                return dbFactory_.ExecuteDBMethod((db, qb) =>
                {
                    StringBuilder dump = new StringBuilder();
                    string[][] tables =
                    {
                        new[] { WhitelistsTable, "AppId", "UserSid", "Whitelist" },
                        new[] { RunsTable, "AppId", "UserSid", "RunId", "Completed" },
                        new[] { FilesTable, "AppId", "UserSid", "RunId", "FilePath" }
                    };
                    foreach (string[] tableColumns in tables)
                    {
                        string table = tableColumns[0];
                        string[] columns = new string[tableColumns.Length - 1];
                        Array.Copy(tableColumns, 1, columns, 0, columns.Length);
                        DataTable rows = db.Select(qb.Select(Columns_(qb, columns), new IFromClause[] { qb.FromClause(table) }));
                        dump.AppendLine(table + ":");
                        foreach (DataRow row in rows.Rows)
                        {
                            dump.AppendLine(string.Join(" | ", Array.ConvertAll(row.ItemArray, Convert.ToString)));
                        }
                    }
                    return dump.ToString();
                });
            }
        }

        private static List<string> GetRuns_(DBManager db, IQueryBuilder qb, string appId, string userSID, bool completed)
        {
            IPredicate where = PredicateUtils.CombinePredicates(qb, BinOperators.And,
                AppAndUser_(qb, appId, userSID), PredicateUtils.CreateEqualsPredicate(qb, "Completed", completed ? 1 : 0));
            DataTable rows = db.Select(qb.Select(new IExpression[] { qb.ColumnName("RunId") },
                new IFromClause[] { qb.FromClause(RunsTable) }, where));
            List<string> runs = new List<string>();
            foreach (DataRow row in rows.Rows)
            {
                runs.Add(Convert.ToString(row["RunId"]));
            }
            return runs;
        }

        private static void DeleteRun_(DBManager db, IQueryBuilder qb, string appId, string runId, string userSID)
        {
            db.Delete(qb.DeleteWhere(FilesTable, RunPredicate_(qb, appId, runId, userSID)));
            db.Delete(qb.DeleteWhere(RunsTable, RunPredicate_(qb, appId, runId, userSID)));
        }

        private static IPredicate AppAndUser_(IQueryBuilder qb, string appId, string userSID)
        {
            return PredicateUtils.CombinePredicates(qb, BinOperators.And,
                PredicateUtils.CreateEqualsPredicate(qb, "AppId", appId),
                PredicateUtils.CreateEqualsPredicate(qb, "UserSid", userSID ?? string.Empty));
        }

        private static IPredicate RunPredicate_(IQueryBuilder qb, string appId, string runId, string userSID)
        {
            return PredicateUtils.CombinePredicates(qb, BinOperators.And,
                AppAndUser_(qb, appId, userSID), PredicateUtils.CreateEqualsPredicate(qb, "RunId", runId));
        }

        private static IColumnName[] Columns_(IQueryBuilder qb, params string[] names)
        {
            return Array.ConvertAll(names, name => qb.ColumnName(name));
        }
    }
}
