namespace Caltavex.Utils.DB
{
    /// <summary>A statement that empties a table.</summary>
    public interface ITruncateTable
    {
    }
}
