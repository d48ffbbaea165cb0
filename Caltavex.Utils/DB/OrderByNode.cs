namespace Caltavex.Utils.DB
{
    /// <summary>An expression to sort by, and the direction.</summary>
    internal sealed class OrderByNode : SqlNode, IOrderBy
    {
        private readonly IExpression expression_;
        private readonly SortTypes sort_;

        public OrderByNode(IExpression expression, SortTypes sort)
        {
            expression_ = expression;
            sort_ = sort;
        }

        internal override string ToSql(SqlWriter writer)
        {
            return writer.Operand(expression_) + (sort_ == SortTypes.Descending ? " DESC" : " ASC");
        }
    }
}
