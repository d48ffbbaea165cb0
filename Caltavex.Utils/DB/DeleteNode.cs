namespace Caltavex.Utils.DB
{
    /// <summary>DELETE FROM table [WHERE predicate].</summary>
    internal sealed class DeleteNode : SqlNode, IDeleteWhere
    {
        private readonly string table_;
        private readonly IPredicate where_;

        public DeleteNode(string table, IPredicate where)
        {
            table_ = table;
            where_ = where;
        }

        internal override string ToSql(SqlWriter writer)
        {
            string sql = "DELETE FROM " + writer.Dialect.Identifier(table_);
            return where_ == null ? sql : sql + " WHERE " + writer.Render(where_);
        }
    }
}
