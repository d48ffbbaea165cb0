namespace Caltavex.Utils.DB
{
    /// <summary>INSERT INTO table (columns) VALUES (values).</summary>
    internal sealed class InsertNode : SqlNode, IInsertFromValues
    {
        private readonly string table_;
        private readonly System.Collections.IEnumerable columns_;
        private readonly System.Collections.IEnumerable values_;

        public InsertNode(string table, System.Collections.IEnumerable columns, System.Collections.IEnumerable values)
        {
            table_ = table;
            columns_ = columns;
            values_ = values;
        }

        internal override string ToSql(SqlWriter writer)
        {
            return "INSERT INTO " + writer.Dialect.Identifier(table_) + " (" + List(columns_, writer) + ") VALUES (" + List(values_, writer) + ")";
        }
    }
}
