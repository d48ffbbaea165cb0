namespace Caltavex.Utils.DB
{
    /// <summary>Several deletes run one after the other.</summary>
    public interface IBulkDelete : IDelete
    {
    }
}
