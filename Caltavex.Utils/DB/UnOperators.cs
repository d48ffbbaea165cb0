namespace Caltavex.Utils.DB
{
    /// <summary>The operators of IQueryBuilder.UnaryPred.</summary>
    public enum UnOperators
    {
        /// <summary>The operand IS NULL.</summary>
        IsNull,
        /// <summary>NOT the operand; NOT of a bare column means the column holds no value (IS NULL).</summary>
        Not,
    }
}
