namespace Caltavex.Utils.DB
{
    /// <summary>How IQueryBuilder.FromClause joins two sources of rows.</summary>
    public enum JoinTypes
    {
        Inner,
        Left,
    }
}
