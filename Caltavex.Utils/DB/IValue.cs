namespace Caltavex.Utils.DB
{
    /// <summary>A value; it reaches the database as a parameter of the statement, and may be changed between runs.</summary>
    public interface IValue : IExpression
    {
        object Value { get; set; }
    }
}
