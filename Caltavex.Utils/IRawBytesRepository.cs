namespace Caltavex.Utils
{
    /// <summary>
    /// The store an item's raw bytes belong to (memory or a folder of the agent); a RawBytes is
    /// created over one and keeps it for as long as it lives.
    /// </summary>
    public interface IRawBytesRepository
    {
    }
}
