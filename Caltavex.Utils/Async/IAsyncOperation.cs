namespace Caltavex.Utils.Async
{
    /// <summary>An operation that goes on after the call that started it has returned.</summary>
    public interface IAsyncOperation
    {
    }
}
