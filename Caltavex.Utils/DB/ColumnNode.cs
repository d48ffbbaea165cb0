namespace Caltavex.Utils.DB
{
    /// <summary>A column by name, or an expression under a column name (expression AS name).</summary>
    internal sealed class ColumnNode : SqlNode, IColumnName
    {
        private readonly string name_;
        private readonly IExpression expression_;

        public ColumnNode(string name, IExpression expression)
        {
            name_ = name;
            expression_ = expression;
        }

        public string Name
        {
            get { return name_; }
        }

        public bool IsPlainColumn
        {
            get { return expression_ == null; }
        }

        internal override string ToSql(SqlWriter writer)
        {
            if (expression_ == null)
                return writer.Dialect.Identifier(name_);
            return writer.Operand(expression_) + " AS " + writer.Dialect.Identifier(name_);
        }
    }
}
