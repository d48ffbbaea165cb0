/*
 * Disposable lock handle that exposes an opaque State object.
 */
namespace Caltavex
{
    public interface ILock : System.IDisposable
    {
        object State
        {
            get;
        }
    }
}
