namespace Caltavex.Utils.DB
{
    /// <summary>Empties a table.</summary>
    internal sealed class TruncateNode : SqlNode, ITruncateTable
    {
        private readonly ITableName table_;

        public TruncateNode(ITableName table)
        {
            table_ = table;
        }

        internal override string ToSql(SqlWriter writer)
        {
            return writer.Dialect.TruncateTable(writer.Render(table_));
        }
    }
}
