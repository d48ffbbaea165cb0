namespace Caltavex.Utils.DB
{
    /// <summary>The direction of IQueryBuilder.OrderBy.</summary>
    public enum SortTypes
    {
        Ascending,
        ASC = Ascending,
        ASCENDING = Ascending,

        Descending,
        DESCENDING = Descending,
    }
}
