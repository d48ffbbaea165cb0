using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using Caltavex.Common.Queries;
using Caltavex.Utils.DB;
using Caltavex.Utils.DB.SQLite;
using Caltavex.Utils.Trace;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>A saved event query: its filters, read through the data-source configuration, select the rows they describe.</summary>
    public class QueryTests
    {
        private const string DataSources =
            "<dataSourceConfig><dataSource type='DataEvents' index='1' readTable='events' writeTable='events'>" +
            "<column name='UserName' type='System.String' assembly='mscorlib'><filter type='Text' modifier='Equals'/></column>" +
            "<column name='FileSize' type='System.Int64' assembly='mscorlib'><filter type='StorageSize' fieldUnits='Byte'/></column>" +
            "</dataSource></dataSourceConfig>";

        private const string SavedBody =
            "<Body><Version>3</Version><Type>DataEvents</Type>" +
            "<filter column='UserName' type='Text' enabled='true' modifier='Contains' text='ali'/>" +
            "<filter column='FileSize' type='StorageSize' enabled='true' minValue='2' maxValue='4' units='KiloByte'/>" +
            "<filter column='Unknown' type='Text' enabled='true' modifier='Equals' text='x'/></Body>";

        [Fact]
        public void ASavedQuerySelectsTheRowsItsFiltersDescribe()
        {
            Query.DatasourceConfig = new DataSourceConfig(DataSources);
            Query.QueryBody body = new Query.QueryBody(SavedBody);
            Query.QueryBody reloaded = new Query.QueryBody(body.ToXml());

            Assert.Equal(2, reloaded.Count());
            Assert.Equal(new[] { "alice" }, SelectUsers_(body));
            Assert.Equal(new[] { "alice" }, SelectUsers_(reloaded));
        }

        [Fact]
        public void AQueryOfANewerVersionIsRefused()
        {
            Query.DatasourceConfig = new DataSourceConfig(DataSources);

            Assert.Throws<ArgumentException>(() => new Query.QueryBody(SavedBody.Replace("<Version>3</Version>", "<Version>4</Version>")));
        }

        private static string[] SelectUsers_(Query.QueryBody body)
        {
            string dbPath = Path.Combine(Path.GetTempPath(), "query-" + Guid.NewGuid() + ".db");
            try
            {
                using (IDBManagerFactory factory = PooledDBManagerFactory.Instance(new SQLiteDBProvider(TracerFactory.GetTracer(typeof(QueryTests)), new DBInfo(null, dbPath, DBProviders.SQLite))))
                {
                    return factory.ExecuteDBMethod((db, builder) =>
                    {
                        db.ExecuteNonQuery("CREATE TABLE events (UserName TEXT, FileSize INTEGER)");
                        db.ExecuteNonQuery("INSERT INTO events VALUES ('alice', 1000), ('alice', 3000), ('malia', 5000), ('bob', 3000)");
                        DataTable rows = db.Select(builder.Select(builder.AllColumns, new IFromClause[] { builder.FromClause("events") }, body.ToPredicate(builder)));
                        string[] users = new string[rows.Rows.Count];
                        for (int i = 0; i < users.Length; i++)
                        {
                            users[i] = (string)rows.Rows[i]["UserName"];
                        }
                        return users;
                    });
                }
            }
            finally
            {
                File.Delete(dbPath);
            }
        }
    }
}
