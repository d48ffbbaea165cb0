namespace Caltavex.Utils.DB
{
    /// <summary>A table named in a FROM clause.</summary>
    public interface IFromTable : IFromClause
    {
        ITableName Table { get; }
    }
}
