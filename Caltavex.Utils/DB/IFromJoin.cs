namespace Caltavex.Utils.DB
{
    /// <summary>Two sources of rows joined on two columns.</summary>
    public interface IFromJoin : IFromClause
    {
    }
}
