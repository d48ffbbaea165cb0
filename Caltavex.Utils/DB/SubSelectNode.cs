namespace Caltavex.Utils.DB
{
    /// <summary>(select) alias, a sub-select as a source of rows.</summary>
    internal sealed class SubSelectNode : SqlNode, IFromClause
    {
        private readonly ISelect select_;
        private readonly string alias_;

        public SubSelectNode(ISelect select, string alias)
        {
            select_ = select;
            alias_ = alias;
        }

        internal override string ToSql(SqlWriter writer)
        {
            return "(" + writer.Render(select_) + ") " + writer.Dialect.Identifier(alias_);
        }
    }
}
