using System;
using System.Data;
using Caltavex.Utils.DB;
using Caltavex.Utils.Exceptions.DB;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>The DB layer's PostgreSQL provider: its dialect, errors and named locks.</summary>
    public class PostgreSQLTests
    {
        [Fact]
        public void StatementsRunInTheDialectWithValuesAsParameters()
        {
            string client = ServerDb.Unique("pc'); DROP TABLE licenseusage; --");
            ServerDb.Factory.ExecuteDBMethod((db, b) =>
            {
                Func<IInsert> insert = () => b.InsertFromValues("LicenseUsage", new[] { b.ColumnName("ClientId"), b.ColumnName("HardwareType"), b.ColumnName("Features") },
                                                                new[] { b.Value(client), b.Value(0u), b.Value("5") });
                db.Insert(insert());
                Assert.Throws<DBExceptionDuplicateKey>(() => db.Insert(insert()));

                // a string meets an integer column, the limit is a parameter, date arithmetic runs on the server
                DataTable rows = db.Select(b.Select(
                    new IExpression[] { b.ColumnName("Features"), b.ColumnExpression(b.FuncConcat(new IExpression[] { b.Value("id:"), b.ColumnName("ClientId") }), "Label"),
                            b.ColumnExpression(b.FuncSubDate(b.FuncNow(), 2, DateTimeUnits.Day), "Before") },
                    new[] { b.FromClause("licenseusage") },
                    PredicateUtils.CombinePredicates(b, BinOperators.And, PredicateUtils.CreateEqualsPredicate(b, "ClientId", client),
                                                     PredicateUtils.CreateMaskPredicate(b, "Features", 4)), null, null, 1));
                Assert.Equal(5L, rows.Rows[0]["Features"]);
                Assert.Equal("id:" + client, rows.Rows[0]["Label"]);
                Assert.InRange(((DateTime)rows.Rows[0]["Before"]) - DateTime.Now, TimeSpan.FromHours(-48.1), TimeSpan.FromHours(-47.9));
                Assert.True(db.IsExistingTable("Policies"));
            });
        }

        [Fact]
        public void ANamedLockExcludesOtherConnectionsUntilItIsReleased()
        {
            string name = ServerDb.Unique("lock");
            DBManager first = ServerDb.Factory.AcquireConnectedDBManager();
            DBManager second = ServerDb.Factory.AcquireConnectedDBManager();
            try
            {
                Assert.True(first.GetLock(name, 1));
                Assert.False(second.GetLock(name, 1));
                first.ReleaseLock(name);
                Assert.True(second.GetLock(name, 1));
                second.ReleaseLock(name);
            }
            finally
            {
                ServerDb.Factory.ReleaseDBManager(first);
                ServerDb.Factory.ReleaseDBManager(second);
            }
        }
    }
}
