namespace Caltavex.Utils.DB
{
    /// <summary>A statement that deletes rows.</summary>
    public interface IDelete
    {
    }
}
