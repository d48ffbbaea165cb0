namespace Caltavex.Utils.DB
{
    /// <summary>Several inserts run one after the other.</summary>
    public interface IBulkInsert : IInsert
    {
    }
}
