namespace Caltavex.Utils.DB
{
    /// <summary>Several updates run one after the other.</summary>
    public interface IBulkUpdate : IUpdate
    {
    }
}
