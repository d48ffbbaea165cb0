using System;

namespace Caltavex.Utils.DB
{
    /// <summary>Two operands joined by an operator.</summary>
    internal sealed class BinaryPredNode : SqlNode, IBinaryPred
    {
        private readonly BinOperators op_;
        private readonly IExpression left_;
        private readonly IExpression right_;

        public BinaryPredNode(BinOperators op, IExpression left, IExpression right)
        {
            op_ = op;
            left_ = left;
            right_ = right;
        }

        internal override string ToSql(SqlWriter writer)
        {
            string left = writer.Operand(left_);
            switch (op_)
            {
                case BinOperators.And: return "(" + left + " AND " + writer.Operand(right_) + ")";
                case BinOperators.Or: return "(" + left + " OR " + writer.Operand(right_) + ")";
                case BinOperators.Equals: return left + " = " + writer.Operand(right_);
                case BinOperators.NotEquals: return left + " <> " + writer.Operand(right_);
                case BinOperators.Greater: return left + " > " + writer.Operand(right_);
                case BinOperators.GreaterThanOrEquals: return left + " >= " + writer.Operand(right_);
                case BinOperators.Less: return left + " < " + writer.Operand(right_);
                case BinOperators.LessThanOrEquals: return left + " <= " + writer.Operand(right_);
                case BinOperators.Like: return left + " LIKE " + writer.Operand(right_);
                case BinOperators.In:
                    SetNode set = right_ as SetNode;
                    // Nothing is in an empty set; not every engine takes "IN ()".
                    if (set != null && set.IsEmpty)
                        return "(1 = 0)";
                    return left + " IN " + (set != null ? writer.Render(set) : "(" + writer.Render(right_) + ")");
                default:
                    throw new NotSupportedException("Unknown operator " + op_);
            }
        }
    }
}
