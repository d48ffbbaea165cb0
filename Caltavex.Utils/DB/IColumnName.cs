namespace Caltavex.Utils.DB
{
    /// <summary>A column of a table (or all of them, "*"), or an expression selected under a column name.</summary>
    public interface IColumnName : IExpression
    {
    }
}
