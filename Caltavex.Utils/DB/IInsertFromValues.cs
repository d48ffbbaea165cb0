namespace Caltavex.Utils.DB
{
    /// <summary>INSERT INTO table (columns) VALUES (values).</summary>
    public interface IInsertFromValues : IInsert
    {
    }
}
