namespace Caltavex.Utils.DB
{
    /// <summary>The name of a table; it may be changed between runs of a statement.</summary>
    public interface ITableName : IFromClause
    {
        string Name { get; set; }
    }
}
