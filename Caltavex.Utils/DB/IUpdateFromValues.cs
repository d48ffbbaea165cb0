namespace Caltavex.Utils.DB
{
    /// <summary>UPDATE table SET assignments WHERE predicate; the table and the predicate may be changed between runs.</summary>
    public interface IUpdateFromValues : IUpdate
    {
        ITableName Table { get; set; }

        IPredicate Where { get; set; }
    }
}
