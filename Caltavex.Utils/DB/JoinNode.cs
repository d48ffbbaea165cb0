namespace Caltavex.Utils.DB
{
    /// <summary>left [INNER|LEFT] JOIN right ON leftColumn = rightColumn.</summary>
    internal sealed class JoinNode : SqlNode, IFromJoin
    {
        private readonly JoinTypes type_;
        private readonly IFromClause left_;
        private readonly ITableName right_;
        private readonly IColumnName leftColumn_;
        private readonly IColumnName rightColumn_;

        public JoinNode(JoinTypes type, IFromClause left, ITableName right, IColumnName leftColumn, IColumnName rightColumn)
        {
            type_ = type;
            left_ = left;
            right_ = right;
            leftColumn_ = leftColumn;
            rightColumn_ = rightColumn;
        }

        internal override string ToSql(SqlWriter writer)
        {
            return writer.Render(left_) + (type_ == JoinTypes.Left ? " LEFT JOIN " : " INNER JOIN ") + writer.Render(right_)
                + " ON " + writer.Render(leftColumn_) + " = " + writer.Render(rightColumn_);
        }
    }
}
