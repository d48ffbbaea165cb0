namespace Caltavex.Utils.DB
{
    /// <summary>COUNT of an expression.</summary>
    public interface IFuncCount : IExpression
    {
    }
}
