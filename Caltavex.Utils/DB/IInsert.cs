namespace Caltavex.Utils.DB
{
    /// <summary>A statement that inserts rows.</summary>
    public interface IInsert
    {
    }
}
