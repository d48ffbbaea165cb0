namespace Caltavex.Utils.DB
{
    /// <summary>DELETE FROM table WHERE predicate.</summary>
    public interface IDeleteWhere : IDelete
    {
    }
}
