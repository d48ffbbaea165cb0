namespace Caltavex.Utils.DB
{
    /// <summary>MAX of an expression.</summary>
    public interface IFuncMax : IExpression
    {
    }
}
