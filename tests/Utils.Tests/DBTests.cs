using System;
using System.Data;
using System.IO;
using System.Xml;
using Caltavex.Utils.DB;
using Caltavex.Utils.DB.SQLite;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Exceptions.DB;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>The DB layer on a SQLite file: statements built, spelled with parameters and run.</summary>
    public class DBTests : IDisposable
    {
        private readonly string path_ = Path.Combine(Path.GetTempPath(), "utils-db-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly IDBManagerFactory factory_;
        private readonly DBManager db_;
        private readonly IQueryBuilder b_;

        public DBTests()
        {
            factory_ = PooledDBManagerFactory.Instance(new SQLiteDBProvider(null, new DBInfo(string.Empty, path_, DBProviders.SQLite)));
            db_ = factory_.AcquireConnectedDBManager();
            b_ = db_.QueryBuilder;
            db_.ExecuteNonQuery("CREATE TABLE computers (PK INTEGER PRIMARY KEY, Name TEXT UNIQUE, DN INTEGER, Token TEXT)");
            db_.ExecuteNonQuery("CREATE TABLE containers (PK INTEGER PRIMARY KEY, Name TEXT)");
            db_.ExecuteNonQuery("INSERT INTO containers VALUES (1, 'Sales'), (2, 'Staff')");
        }

        public void Dispose()
        {
            factory_.ReleaseDBManager(db_);
            factory_.Dispose();
            File.Delete(path_);
        }

        private int AddComputer_(string name, int dn, string token)
        {
            return db_.Insert(b_.InsertFromValues("computers", new[] { b_.ColumnName("Name"), b_.ColumnName("DN"), b_.ColumnName("Token") },
                                                  new[] { b_.Value(name), b_.Value(dn), b_.Value(token) }));
        }

        private long Count_(IPredicate where)
        {
            return Convert.ToInt64(db_.ExecuteScalar(b_.Select(new[] { b_.FuncCount(b_.ColumnName("*")) }, new[] { b_.FromClause("computers") }, where)));
        }

        [Fact]
        public void ValuesTravelAsParametersAndComeBackUnchanged()
        {
            string name = "pc'); DROP TABLE computers; --";
            AddComputer_(name, 1, null);

            DataTable rows = db_.Select(b_.Select(new[] { b_.ColumnName("Name") }, new[] { b_.FromClause("computers") },
                                                  PredicateUtils.CreateEqualsPredicate(b_, "Name", name)));

            Assert.Equal(name, rows.Rows[0]["Name"]);
            Assert.True(db_.IsExistingTable("computers"));
        }

        [Fact]
        public void ADuplicateKeyIsReportedAsDBExceptionDuplicateKey()
        {
            AddComputer_("pc1", 1, null);

            Assert.Throws<DBExceptionDuplicateKey>(() => AddComputer_("pc1", 2, null));
            Assert.IsNotType<DBExceptionDuplicateKey>(Assert.ThrowsAny<DBException>(() => db_.ExecuteNonQuery("SELECT * FROM missing")));
        }

        [Fact]
        public void RollbackDiscardsAndCommitKeeps()
        {
            db_.StartTransaction(IsolationLevel.Serializable);
            AddComputer_("pc1", 1, null);
            db_.Rollback();
            db_.StartTransaction(IsolationLevel.ReadCommitted);
            AddComputer_("pc2", 1, null);
            db_.Commit();

            Assert.Equal(1, Count_(null));
            Assert.False(db_.IsTransactionStarted());
            Assert.Throws<InvalidOperationException>(() => { db_.StartTransaction(); db_.StartTransaction(); });
        }

        [Fact]
        public void SetsNullsAndNegationMatchTheRowsTheyName()
        {
            AddComputer_("pc1", 1, "token");
            AddComputer_("pc2", 2, null);

            Assert.Equal(0, Count_(b_.BinaryPred(BinOperators.In, b_.ColumnName("Name"), b_.Set(new object[0]))));
            Assert.Equal(2, Count_(b_.UnaryPred(UnOperators.Not, b_.BinaryPred(BinOperators.InValues, b_.ColumnName("Name"), b_.Set(new object[0])))));
            Assert.Equal(1, Count_(PredicateUtils.CreateInSetPredicate(b_, "Name", new[] { "pc2", "pc9" })));
            // NOT of a bare column: the column holds no value.
            Assert.Equal(1, Count_(b_.UnaryPred(UnOperators.Not, b_.ColumnName("Token"))));
            Assert.Equal(1, Count_(PredicateUtils.CreateIsNotNullPredicate(b_, "Token")));
            Assert.Equal(2, Count_(PredicateUtils.CreateLikePredicateWithFreeSuffix(b_, "Name", "pc")));
            Assert.Equal(1, Count_(PredicateUtils.CombinePredicates(b_, BinOperators.LogicalAnd, null, PredicateUtils.CreateEqualsPredicate(b_, "DN", 2))));
            Assert.Equal(1, Count_(PredicateUtils.CreateMaskPredicate(b_, "DN", 2)));
        }

        [Fact]
        public void AStatementRunsAgainWithTheValuesAndTableItWasChangedTo()
        {
            IValue name = b_.Value("pc1");
            IInsertFromValues insert = b_.InsertFromValues("computers", new[] { b_.ColumnName("Name") }, new[] { name });
            Assert.Equal(1, db_.Insert(insert));
            name.Value = "pc2";
            Assert.Equal(1, db_.Insert(insert));

            IUpdateFromValues update = b_.UpdateFromValues(string.Empty, new[] { b_.ColumnAssignment("Name", b_.Value("x")) }, null);
            update.Table = b_.TableName("containers");
            update.Where = PredicateUtils.CreateEqualsPredicate(b_, "PK", 2);
            Assert.Equal(1, db_.Update(update));

            ISelect count = b_.Select(new[] { b_.FuncCount(b_.ColumnName("*")) }, new[] { b_.FromClause("computers") });
            ((IFromTable)count.From[0]).Table.Name = "containers";
            Assert.Equal(2L, Convert.ToInt64(db_.ExecuteScalar(count)));
            Assert.Equal(3, db_.Delete(b_.BulkDelete(new IDelete[] { b_.DeleteWhere("computers", null), b_.DeleteWhere("containers", PredicateUtils.CreateEqualsPredicate(b_, "Name", "x")) })));
        }

        [Fact]
        public void JoinsGroupsUnionsAndLimitsReadTheRightRows()
        {
            AddComputer_("pc1", 1, null);
            AddComputer_("pc2", 1, null);
            AddComputer_("pc3", 2, null);

            DataTable joined = db_.Select(b_.Select(
                new[] { b_.ColumnName("computers.Name"), b_.ColumnName("containers.Name", "Container"), b_.ColumnName("containers.PK") },
                new[] { b_.FromClause(JoinTypes.Inner, b_.TableName("computers"), b_.TableName("containers"), b_.ColumnName("computers.DN"), b_.ColumnName("containers.PK")) },
                null, new[] { b_.OrderBy(b_.ColumnName("computers.Name"), SortTypes.DESCENDING) }, null, 2));
            Assert.Equal(2, joined.Rows.Count);
            Assert.Equal("pc3", joined.Rows[0]["Name"]);
            Assert.Equal("Staff", joined.Rows[0]["Container"]);

            DataTable perContainer = db_.Select(b_.Select(new IExpression[] { b_.ColumnName("DN"), b_.ColumnExpression(b_.FuncCount(b_.ColumnName("*")), "Cnt") },
                new[] { b_.FromClause("computers") }, null, new[] { b_.OrderBy(b_.ColumnName("DN"), SortTypes.ASC) }, new[] { b_.ColumnName("DN") }));
            Assert.Equal(2L, Convert.ToInt64(perContainer.Rows[0]["Cnt"]));

            ISelect names = b_.UnionAll(b_.Select(new[] { b_.ColumnName("Name") }, new[] { b_.FromClause("computers") }),
                                        b_.Select(new[] { b_.ColumnName("Name") }, new[] { b_.FromClause("containers") }));
            Assert.Equal(5, db_.Select(names).Rows.Count);

            ISelect inner = b_.Select(new[] { b_.ColumnName("PK", "cpk") }, new[] { b_.FromClause("containers") }, PredicateUtils.CreateEqualsPredicate(b_, "Name", "Sales"));
            DataTable viaSub = db_.Select(b_.Select(new[] { b_.ColumnName("Name") }, new[] { b_.FromClause("computers", "c"), b_.FromClause(inner, "t") },
                b_.BinaryPred(BinOperators.Equals, b_.ColumnName("c.DN"), b_.ColumnName("t.cpk"))));
            Assert.Equal(2, viaSub.Rows.Count);
            Assert.Equal(1, Count_(b_.BinaryPred(BinOperators.Set, b_.ColumnName("DN"), b_.Select(new[] { b_.ColumnName("PK") }, new[] { b_.FromClause("containers") }, PredicateUtils.CreateEqualsPredicate(b_, "Name", "Staff")))));
        }

        [Fact]
        public void ANamedLockIsHeldUntilReleasedAndWorkGivesItsManagerBack()
        {
            DBManager other = factory_.AcquireConnectedDBManager();
            try
            {
                Assert.True(db_.GetLock("publish", 1));
                Assert.False(other.GetLock("publish", 0));
                db_.ReleaseLock("publish");
                Assert.True(other.GetLock("publish", 0));
                other.ReleaseLock("publish");
            }
            finally
            {
                factory_.ReleaseDBManager(other);
            }

            DBManager used = null;
            factory_.ExecuteDBMethod((dbManager, builder) => { used = dbManager; dbManager.StartTransaction(); });
            // The manager came back with its transaction rolled back and is handed out again.
            DBManager again = factory_.AcquireConnectedDBManager();
            Assert.Same(used, again);
            Assert.False(again.IsTransactionStarted());
            factory_.ReleaseDBManager(again);
        }

        [Fact]
        public void ATableIsWrittenAsXmlThatReadsBack()
        {
            AddComputer_("pc1", 1, "a<b");
            StringWriter writer = new StringWriter();

            DBExportImportUtils.WriteXml(db_, "computers", null, null, null, writer, null);

            DataSet read = new DataSet();
            read.ReadXml(new StringReader(writer.ToString()));
            Assert.Equal("a<b", read.Tables["computers"].Rows[0]["Token"]);
        }

        [Fact]
        public void DBInfoReadsItsFileBesideTheXmlAndNeedsAProvider()
        {
            string dir = Path.GetDirectoryName(path_);
            string xml = Path.Combine(dir, "dbinfo-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(xml, "<dbinfo provider=\"SQLite\" dbName=\"policy.db\" password=\"\"/>");
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(xml);
                DBInfo info = new DBInfo(doc.DocumentElement);
                Assert.Equal(DBProviders.SQLLite, info.DBProvider);
                Assert.Equal(Path.Combine(dir, "policy.db"), info.DBName);
                Assert.IsType<SQLiteDBProvider>(DBProviderFactory.GetDBProvider(null, info));

                doc.LoadXml("<dbinfo dbName=\"x.db\"/>");
                Assert.Throws<ArgumentException>(() => new DBInfo(doc.DocumentElement));
            }
            finally
            {
                File.Delete(xml);
            }
        }

        [Fact]
        public void AnErrorSpelledTwoWaysIsOneReasonAndKeepsItsReasonWhenWrapped()
        {
            Assert.Equal(Errors.DataSourceError, Errors.E_DATA_SOURCE_ERROR);
            SOperationAbortedException inner = new SOperationAbortedException(Errors.PolicyFetch, 12);

            Assert.Same(inner, SOperationAbortedException.FromException(inner, Errors.DataSourceError));
            Assert.Equal(Errors.DataSourceError, SOperationAbortedException.FromException(new IOException("x"), Errors.DataSourceError).Error);
            Assert.Equal("Policy 12 of 3", new SOperationAbortedException(Errors.PolicyFetch, "Policy {0} of {1}", 12, 3).Message);
        }
    }
}
