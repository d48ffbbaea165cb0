namespace Caltavex.Utils.DB
{
    /// <summary>A value, sent as a parameter. A hint for another engine is ignored.</summary>
    internal sealed class ValueNode : SqlNode, IValue
    {
        private readonly DBHint hint_;

        public ValueNode(object value, DBHint hint)
        {
            Value = value;
            hint_ = hint;
        }

        public object Value { get; set; }

        internal override string ToSql(SqlWriter writer)
        {
            return writer.Parameter(Value);
        }
    }
}
