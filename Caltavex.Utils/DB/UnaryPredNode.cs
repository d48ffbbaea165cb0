namespace Caltavex.Utils.DB
{
    /// <summary>IS NULL or NOT of an operand.</summary>
    internal sealed class UnaryPredNode : SqlNode, IPredicate
    {
        private readonly UnOperators op_;
        private readonly IExpression operand_;

        public UnaryPredNode(UnOperators op, IExpression operand)
        {
            op_ = op;
            operand_ = operand;
        }

        internal override string ToSql(SqlWriter writer)
        {
            ColumnNode column = operand_ as ColumnNode;
            // IS NULL, and NOT of a bare column: the column holds no value.
            if (op_ == UnOperators.IsNull || (column != null && column.IsPlainColumn))
                return writer.Operand(operand_) + " IS NULL";
            return "(NOT " + writer.Operand(operand_) + ")";
        }
    }
}
