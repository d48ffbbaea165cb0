namespace Caltavex.Utils.DB
{
    /// <summary>A source of rows in a FROM clause: a table or a join.</summary>
    public interface IFromClause
    {
    }
}
