namespace Caltavex.Utils.DB
{
    /// <summary>column = value.</summary>
    internal sealed class AssignmentNode : SqlNode, IColumnAssignment
    {
        private readonly string column_;
        private readonly IExpression value_;

        public AssignmentNode(string column, IExpression value)
        {
            column_ = column;
            value_ = value;
        }

        internal override string ToSql(SqlWriter writer)
        {
            return writer.Dialect.Identifier(column_) + " = " + writer.Operand(value_);
        }
    }
}
