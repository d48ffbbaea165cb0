using System;
using System.Collections;
using System.Data;
using System.IO;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.DB
{
    /// <summary>Writes the rows of a table as XML.</summary>
    public static class DBExportImportUtils
    {
        /// <summary>
        /// Writes the table's rows, with the schema of their columns, as a DataSet XML document
        /// whose row elements are named after the table.
        /// </summary>
        /// <param name="columns">the columns to write; null for all.</param>
        /// <param name="where">the rows to write; null for all.</param>
        /// <param name="orderBy">the order of the rows (IOrderBy items); null for the database's order.</param>
        public static void WriteXml(DBManager dbManager, string tableName, IEnumerable columns, IPredicate where, IEnumerable orderBy, TextWriter writer, Tracer tracer)
        {
            if (dbManager == null)
                throw new ArgumentNullException("dbManager");
            if (string.IsNullOrEmpty(tableName))
                throw new ArgumentNullException("tableName");
            if (writer == null)
                throw new ArgumentNullException("writer");

            IQueryBuilder builder = dbManager.QueryBuilder;
            ISelect select = builder.Select(columns ?? builder.AllColumns, new IFromClause[] { builder.FromClause(tableName) }, where, orderBy, null);
            using (DataTable table = dbManager.Select(select))
            {
                table.TableName = tableName;
                using (DataSet set = new DataSet("Export"))
                {
                    set.Tables.Add(table);
                    set.WriteXml(writer, XmlWriteMode.WriteSchema);
                    set.Tables.Remove(table);
                }
                if (tracer != null)
                    tracer.Info("Wrote {0} rows of table {1}", table.Rows.Count, tableName);
            }
        }
    }
}
