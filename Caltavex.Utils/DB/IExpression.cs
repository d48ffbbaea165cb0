namespace Caltavex.Utils.DB
{
    /// <summary>A part of a statement that has a value: a column, a value, a function, a predicate or a sub-select.</summary>
    public interface IExpression
    {
    }
}
