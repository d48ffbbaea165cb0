namespace Caltavex.Utils.DB
{
    /// <summary>A condition: a comparison, or conditions joined by AND, OR and NOT.</summary>
    public interface IPredicate : IExpression
    {
    }
}
