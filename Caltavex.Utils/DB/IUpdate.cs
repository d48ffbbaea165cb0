namespace Caltavex.Utils.DB
{
    /// <summary>A statement that updates rows.</summary>
    public interface IUpdate
    {
    }
}
